/*
 * A lure ally placed at the requested x,y on plane z 19. Its radius and influence come from the
 * equipped item. After each base update it reports its position, radius and influence to the
 * game's RadiusLure. A child "Particles" sprite, if found in Awake, is placed slightly behind the
 * lure, and ShowParticles toggles it.
 */
using UnityEngine;
using JalbeVio;

public sealed class Lure : Ally
{
    #region CONST

    const string c_ParticlesSpriteName = "Particles";

    #endregion

    #region Variables Declaration

    tk2dSprite m_Particles;
    tk2dSpriteAnimator m_ParticlesAnimator;

    float m_RadiusLure;
    short m_Influence;

    #endregion
    
    #region DynamicEntity
    
    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);
        // Only x and y are kept from the request; z is always forced to 19.
        transform.position = new Vector3(position.x, position.y, 19);
        m_RadiusLure = m_AllyGroup.Equip.ItemDatas.Radius;
        m_Influence = m_AllyGroup.Equip.ItemDatas.SpecialEffect;

        m_AIFSM.InitializeFSM<LandingLureState>();

        return result;
    }
    #endregion

    #region XKBehaviour

    protected override void Awake()
    {
        base.Awake();

        //Take into account the Lure is not influenced by the laser.
        //Could be interesting to have lasers penalities.
        CreateSteerArrival(false);

        var sprites = Finder.FindInChildren(transform, c_ParticlesSpriteName);

        // The particle sprite and animator are assigned only when the child is found.
        if (sprites.IsValid(c_ParticlesSpriteName))
        {
            // Puts the particles 0.2 units behind the lure on the local z axis.
            sprites.localPosition = new Vector3(0, 0, 1 / 5f);

            m_Particles = sprites.GetComponent<tk2dSprite>();
            m_ParticlesAnimator = sprites.GetComponent<tk2dSpriteAnimator>();

            m_Particles.IsValid(c_ParticlesSpriteName);
            m_ParticlesAnimator.IsValid(c_ParticlesSpriteName);
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        DynamicEntity.InGame.RadiusLure(transform.position, m_RadiusLure, m_Influence);;
    }

    #endregion

    #region AI

    public override AI.ESpriteType SpriteType
    {
        get { return AI.ESpriteType.Lure; }
    }

    #endregion

    #region Public

    public void ShowParticles(bool b)
    {
        m_Particles.gameObject.SetActive(b);
    }

    public override float BaseHeight
    {
        get { return 2; } 
    }

    #endregion
}
