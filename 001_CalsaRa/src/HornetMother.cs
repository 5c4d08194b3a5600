/*
 * The Hornet's adult form: a Hen that lays a HornetEgg every 10 seconds. Its mouth sits on top of
 * the body, hides while frozen and animates when eating starts and stops. It turns toward its
 * velocity every frame and returns itself to the HornetMother pool when released.
 */
using static AI;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

public sealed class HornetMother : Hen<HornetEgg>, IMouth, ICompoundableEnemy
{
    private static readonly Vector3 c_HitableCenterOffset = new Vector3(0f, 30f, 0f);

    private const float c_PosZ = 17.0f;
    /// <summary>
    /// Laying interval in seconds, handed to Hen through TimeBetweenLaying.
    /// </summary>
    private const float c_TimeBeforeLaying = 1e1f;
    private const float c_AngleMax = 6.2831855f;

    private CompoundMouth m_Mouth;

    public override ESpriteType SpriteType
    { get { return ESpriteType.HornetMother; } }

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<HornetMother>().ReleaseElement(this);
    }
    protected override CompoundBase CreateCompounds()
    {
        // The mouth uses the top position, while FishStick and Rot use the under position. It is
        // kept in m_Mouth for the frozen and eating hooks.
        return m_Mouth = new CompoundMouth(base.CreateCompounds(), this, CompoundMouth.c_TopMouthLocalPos);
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
            // The mouth is hidden while frozen and shown again when thawed.
            m_Mouth.Show(!value);
        }
    }
    protected override Vector3 ComputeHitableCenter()
    {
        Vector3 scale = Scale;

        Bounds localBounds = m_Sprite.GetBounds();
        localBounds.Expand(Matht.ScaleXY(localBounds.size, scale));

        // Same rule as FishStick: the bounds centre plus the scaled 30-unit offset, then taken to
        // world space.
        Vector3 center = Matht.AddXY(localBounds.center, Matht.ScaleXY(c_HitableCenterOffset, scale));

        return transform.TransformPoint(center);
    }
    protected override void ComputeNewForward()
    {
        // There is no m_SCSlicer check here, so this enemy always turns, by at most c_AngleMax
        // times deltaTime radians per frame.
        Vector3 newRotation = Vector3.RotateTowards(transform.up, Velocity, c_AngleMax * Time.deltaTime, 0);
        transform.rotation = Quaternion.LookRotation(Vector3.forward, newRotation);
    }

    protected override float TimeBetweenLaying
    {
        get { return c_TimeBeforeLaying; }
    }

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
    { get { return SoundConfig.EEnemySound.HornetMother; } }
}
