/*
 * A stationary energy-producing ally. On spawn it resets its smoke to half-transparent white at
 * zero scale, makes the center half transparent, starts StartingNuclearStation, and registers with
 * the game's Energy as a producer. On release it unregisters, if it is still registered. Its
 * output per second is the equipped item's SpecialEffect. The smoke and center sprites are chained
 * as compound parts at fixed local offsets and exposed for other code to drive.
 */
using UnityEngine;
using JalbeVio;

public sealed class NuclearStation : Ally, IEnergyProducer
{
    #region CONST

    static readonly Vector3 c_LocalPositionSmoke = new Vector3(18.52f, 3.15f, -0.1f);
    static readonly Vector3 c_LocalPositionCenter = new Vector3(-18.69272f, 4.946564f, -0.1f);

    const float c_PosZ = 19;

    const string c_SmokeSpriteName = "Smoke";
    const string c_CenterSpriteName = "Center";

    #endregion

    #region Variables Declaration

    tk2dBaseSprite m_Smoke;
    tk2dBaseSprite m_CenterNuclear;

    tk2dSpriteAnimator m_SmokeAnimator;

    #endregion
    
    #region AI

    public override AI.ESpriteType SpriteType
    {
        get { return AI.ESpriteType.NuclearStation; }
    }

    #endregion

    #region Anomaly

    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);

        //Centralized in the hierarchy,
        // but necessary to adjust value when spawning
        m_Smoke.color = new Color(1, 1, 1, 0.5f);
        // At zero scale the smoke cannot be seen until something scales it up.
        m_Smoke.scale = Vector3.zero;
        m_CenterNuclear.color = new Color(1, 1, 1, 0.5f);

        // Sprite values are reset before the state machine starts, so its first state sees the
        // reset values.
        m_AIFSM.InitializeFSM<StartingNuclearStation>();

        // Registration happens on every spawn; ReleaseEntity undoes it.
        DynamicEntity.InGame.Energy.RegisterProducer(this);

        return result;
    }

    #endregion

    #region DynamicEntity

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();

        // The check stops ReleaseEntity from unregistering a station that is not registered, for
        // example one released twice.
        if (DynamicEntity.InGame.Energy.IsProducerRegistered(this))
        {
            DynamicEntity.InGame.Energy.UnregisterProducer(this);
        }
    }

    #endregion

    #region XKBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Cleared after base.Awake so that the base setup cannot turn movement back on.
        m_CanMove = false;
    }

    #endregion

    #region Entity

    protected override float PosZ
    {
        get { return c_PosZ; }
    }

    #endregion

    #region BodyBase

    /// <summary>
    /// The smoke part wraps the base compound and the center wraps the smoke; the center part is
    /// returned.
    /// </summary>
    protected override CompoundBase CreateCompounds()
    {
        //Here is done : one animator by part + integrate the effect in the anim
        //If done differently : ex: smoke ok, due to the effect, we need to animate teh center too

        //Body part
        tk2dBaseSprite sprite;
        tk2dSpriteAnimator animator, meshAnimator;
        CompoundBase.RetrieveSprites(transform, c_SmokeSpriteName, out m_Smoke, out m_SmokeAnimator, out sprite, out meshAnimator);
        var bodyCompound = new CompoundBodyPart(base.CreateCompounds(), this,
            m_Smoke, m_SmokeAnimator, c_LocalPositionSmoke, sprite, meshAnimator);

        //Geometry part
        CompoundBase.RetrieveSprites(transform, c_CenterSpriteName, out m_CenterNuclear, out animator, out sprite, out meshAnimator);
        return new CompoundBodyPart(bodyCompound, this,
            m_CenterNuclear, animator, c_LocalPositionCenter, sprite, meshAnimator);
    }

    #endregion

    #region Public

    public float EnergyPerSecond
    {
        // The item's integer SpecialEffect is read as energy per second, so a value of 5 yields
        // 5.0.
        get { return m_AllyGroup.Equip.ItemDatas.SpecialEffect; }
    }

    public tk2dBaseSprite Smoke
    {
        get { return m_Smoke; }
        set { m_Smoke = value; }
    }

    public tk2dBaseSprite CenterNuclear
    {
        get { return m_CenterNuclear; }
        set { m_CenterNuclear = value; }
    }

    public tk2dSpriteAnimator SmokeAnimator
    {
        get { return m_SmokeAnimator; }
    }

    public override float BaseHeight
    {
        get { return 2; }
    }

    #endregion
}
