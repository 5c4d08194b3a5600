/*
 * A fish-like enemy with a mouth under its body. It turns gradually toward its velocity and hides
 * its mouth while frozen. It plays eat or no-eat mouth animations when the base class signals that
 * eating starts or ends. When released, it returns itself to the FishStick pool of the game
 * manager's AI factory.
 */
using static AI;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

public sealed class FishStick : Enemy, IMouth, ICompoundableEnemy
{
    #region Statics

    private static readonly Vector3 c_HitableCenterOffset = new Vector3(0f, 30f, 0f);

    private const float c_PosZ = 20f;
    /// <summary>
    /// Turn rate in radians per second. RotateTowards gets it multiplied by Time.deltaTime, so at
    /// 0.02 s per frame the heading moves at most about 0.126 rad.
    /// </summary>
    private const float c_AngleMax = 6.2831855f;

    #endregion

    #region Members

    private CompoundMouth m_Mouth;
    
    #endregion

    #region Enemy Interface

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<FishStick>().ReleaseElement(this);
    }

    protected override void ComputeNewForward()
    {
        // No turning happens while m_SCSlicer is set.
        if(m_SCSlicer == null)
        {
            Vector3 newRotation = Vector3.RotateTowards(transform.up, Velocity, c_AngleMax * Time.deltaTime, 0);
            // Keeps the sprite facing +Z and points its up axis along the new direction, so
            // rotation stays in the XY plane.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, newRotation);
        }
    }

    protected override CompoundBase CreateCompounds()
    {
        // The mouth compound is kept in m_Mouth because IsFrozen and the eating hooks call it.
        // This must run before either of them is used.
        return m_Mouth = new CompoundMouth(base.CreateCompounds(), this, CompoundMouth.c_UnderMouthLocalPos);
    }

    public override bool IsFrozen
    {
        get
        {
            return base.IsFrozen;
        }
        set
        {
            base.IsFrozen = value;
            m_Mouth.Show(!value);
        }
    }

    protected override Vector3 ComputeHitableCenter()
    {
        Vector3 scale = Scale;

        Bounds localBounds = m_Sprite.GetBounds();
        localBounds.Expand(Matht.ScaleXY(localBounds.size, scale));

        // The hit centre is the centre of the sprite bounds, moved by the 30-unit upward offset
        // after Matht.ScaleXY applies the current Scale, then taken to world space.
        Vector3 center = Matht.AddXY(localBounds.center, Matht.ScaleXY(c_HitableCenterOffset, scale));

        return transform.TransformPoint(center);
    }

    public override ESpriteType SpriteType
    { get { return ESpriteType.FishStick; } }

    public override float ScaleNibble
    { get { return 1f; } }

    protected override float PosZ
    { get { return c_PosZ; } }

    public override float BaseHeight
    { get { return 15f; }}

    protected override void OnBeganEating()
    {
        base.OnBeganEating();
        m_Mouth.PlayAnimationEat();
    }

    protected override void OnEndEating()
    {
        base.OnEndEating();
        m_Mouth.PlayAnimationNoEat();
    }

    protected override object SpawnSoundRef
    { get { return SoundConfig.EEnemySound.FishStick; } }

    #endregion
}
