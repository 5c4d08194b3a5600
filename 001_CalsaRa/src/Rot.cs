/*
 * A slow-turning enemy whose eating state follows the ground ahead of it. Every frame, unless it
 * is condemned or frozen, it probes a point 10 units along its up axis and sets IsEating to the
 * opposite of that probe. Its mouth sits under the body, hides while frozen and plays eat or
 * no-eat animations from the eating hooks. Released entities go back to the Rot pool.
 */
using static AI;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

public sealed class Rot : Enemy, IMouth, ICompoundableEnemy
{
    #region Statics

    private const float c_PosZ = 20f;
    /// <summary>
    /// A quarter of FishStick's turn rate: at 0.02 s per frame the heading moves at most about
    /// 0.031 rad.
    /// </summary>
    private const float c_AngleMax = 1.5707964f;

    #endregion

    private CompoundMouth m_Mouth;

    #region Enemy Implementation

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // IsBoolOr skips the whole eating update if either bit is set.
        if (!IsBoolOr(EAIBools.IsCondemned | EAIBools.IsFrozen))
        {
            // IsEating is only assigned when it disagrees with the probe, so its setter runs once
            // per change rather than every frame. Example: a false probe while not eating sets it
            // true; a later true probe sets it false again.
            if (!IsEating)
            {
                if (!Eating(transform))
                {
                    IsEating = true;
                }
            }
            else
            {
                if (Eating(transform))
                {
                    IsEating = false;
                }
            }
        }
    }

    #endregion

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Rot>().ReleaseElement(this);
    }

    protected override void ComputeNewForward()
    {
        if (m_SCSlicer == null)
        {
            Vector3 newRotation = Vector3.RotateTowards(transform.up, Velocity, c_AngleMax * Time.deltaTime, 0);
            transform.rotation = Quaternion.LookRotation(Vector3.forward, newRotation);
        }
    }

    protected override CompoundBase CreateCompounds()
    {
        // The mouth compound is kept in m_Mouth because IsFrozen and the eating hooks call it, so
        // this must run first.
        return m_Mouth = new CompoundMouth(base.CreateCompounds(), this, CompoundMouth.c_UnderMouthLocalPos);
    }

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
        // Unlike FishStick, no offset is added; the hit centre is simply the centre of the sprite
        // bounds taken to world space.
        Bounds localBounds = m_Sprite.GetBounds();
        localBounds.Expand(Matht.ScaleXY(localBounds.size, Scale));

        return transform.TransformPoint(localBounds.center);
    }

    public override ESpriteType SpriteType
    { get { return ESpriteType.Rot; } }

    /// <summary>
    /// Larger than FishStick's 1 and Hornet's 0.
    /// </summary>
    public override float ScaleNibble
    { get { return 1.7f; } }
    
    protected override float PosZ
    { get { return c_PosZ; } }

    public override float BaseHeight
    { get { return 2f; } }

    protected override object SpawnSoundRef
    { get { return SoundConfig.EEnemySound.Rot; } }

    public bool Eating(Transform t)
    {
        // Only the position comes from t; the direction is always this enemy's up axis, which
        // ComputeNewForward turns toward the velocity.
        Vector3 pos = t.position + (transform.up * 1e1f);
        // The probe point is checked against the Water and Wall states through MapInGame.Is.
        return DynamicEntity.InGame.MapInGame.Is(pos, Map.EGridSquareState.Water, Map.EGridSquareState.Wall);
    }
}
