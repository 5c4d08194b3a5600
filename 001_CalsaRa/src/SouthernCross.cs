/*
 * Draws the marker where two lasers cross. Each unpaused Update first recomputes the damage
 * coefficient, sprite scale and animation from both parent lasers, then orients and tints the
 * sprites. Two chirurgical lasers show both half-cross sprites, each aligned with its own laser;
 * one chirurgical laser aligns the main sprite with it. A grapnel first laser takes the Both
 * branch, so both sprites are turned and tinted while the second stays hidden. Otherwise the main
 * sprite gets the average of the two laser colours. InitializeSouthernCross must fill both laser
 * slots before the first Update.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

public sealed class SouthernCross : XKBehaviour
{
    public enum ELaserDirection : byte
    {
        FirstLaser,
        SecondLaser,
        Both,
        None
    }

    private const float c_HurtDist = 35f;
    private const float c_SqrHurtDist = c_HurtDist * c_HurtDist;
    private const float c_MinDistBetweenSc = 20f;
    /// <summary>
    /// 20 squared, 400, for comparing against squared distances.
    /// </summary>
    public const float c_SqrMinDistBetweenSc = c_MinDistBetweenSc*c_MinDistBetweenSc;
    private const int c_DamagesCoefBase = 2;

    private const float c_ScaleBaseValue = 0.6f;
    /// <summary>
    /// Only x and y carry the 0.6 base, and laser coefficients are folded into x and y only; z
    /// stays 1.
    /// </summary>
    private static readonly Vector3 c_ScaleBase = new Vector3(c_ScaleBaseValue, c_ScaleBaseValue, 1f);

    private const float c_PosZ = 7f;

    private tk2dBaseSprite m_FirstSprite;
    private tk2dSpriteAnimator m_FirstSpriteAnimator;

    private tk2dBaseSprite m_SecondSprite;
    private tk2dSpriteAnimator m_SecondSpriteAnimator;

    private ELaserDirection m_LaserDirection;
    private float m_DamagesCoef;

    /// <summary>
    /// Index 0 is the first laser and index 1 the second; these match the FirstLaser and
    /// SecondLaser enum values used as indices in Update.
    /// </summary>
    private readonly Laser[] m_ParentLasers = new Laser[2]; //Only two ways

    private Vector3 m_PreviousPosition;

    /// <summary>
    /// Holds an EDirty value as a byte; the Dirty property maps it to and from a bool.
    /// </summary>
    private byte m_Dirty;

    public float DamagesCoef
    {
        get { return m_DamagesCoef; }
    }

    /// <summary>
    /// The laser this very SouthernCross is associated to in game. Contains the direction of the cross.
    /// </summary>
    public Laser FirstLaser
    {
        get { return m_ParentLasers[0]; }
    }

    public Laser SecondLaser
    {
        get { return m_ParentLasers[1]; }
    }

    public bool Dirty //Used to know if Update has been called on the same frame or not
    {
        get { return m_Dirty == (byte) EDirty.OscParsed; }
        set { m_Dirty = value ? (byte) EDirty.OscParsed : (byte) EDirty.OscNotParsed; }
    }

    public Vector3 PreviousPos
    {
        get { return m_PreviousPosition; }
    }

    public Vector3 CurrentPos
    {
        get { return transform.position; }
    }

    public void SetToPos(float x, float y)
    {
        // The old position is saved before moving, so the chirurgical check can use where the
        // cross was on the previous placement.
        m_PreviousPosition = transform.position; //New PreviousPos
        // z is always forced to 7, whatever depth the cross had before.
        transform.position = new Vector3(x, y, c_PosZ);
    }

    public tk2dBaseSprite FirstSprite { get { return m_FirstSprite; } }
    public tk2dBaseSprite SecondSprite { get { return m_SecondSprite; } }

    protected override void Awake()
    {
        base.Awake();

        m_FirstSprite = GetComponent<tk2dBaseSprite>();
        m_FirstSpriteAnimator = GetComponent<tk2dSpriteAnimator>();
        m_FirstSprite.IsValid();
        m_FirstSpriteAnimator.IsValid();

        // The second half-cross sprite must be on the first child; Awake fails without one.
        Transform chld1 = transform.GetChild(0);
        m_SecondSprite = chld1.GetComponent<tk2dBaseSprite>();
        m_SecondSpriteAnimator = chld1.GetComponent<tk2dSpriteAnimator>();
        m_SecondSprite.IsValid();
        m_SecondSpriteAnimator.IsValid();
    }

    protected override void Update()
    {
        base.Update();

        // While gameplay is paused, scale, animation, rotation and colour all stay as they were.
        if (PauseManager.Instance.IsLayerPaused(PauseManager.ELayer.Gameplay))
        {
            return;
        }

        ApplyLasers();

        Laser firstLaser = FirstLaser;
        Laser secondLaser = SecondLaser;

        if (m_LaserDirection == ELaserDirection.Both)
        {
            m_FirstSprite.transform.rotation = Quaternion.LookRotation(Vector3.forward,
                                                                       firstLaser.RealDirection);
            m_SecondSprite.transform.rotation = Quaternion.LookRotation(Vector3.forward,
                                                                        secondLaser.RealDirection);

            m_FirstSprite.color = firstLaser.SCImpactColor;
            m_SecondSprite.color = secondLaser.SCImpactColor;
        }
        else if(m_LaserDirection != ELaserDirection.None) //FirstLaser or SecondLaser
        {
            // Casting FirstLaser (0) or SecondLaser (1) picks the matching slot in m_ParentLasers.
            Laser neededLaser = m_ParentLasers[(int) m_LaserDirection];
            m_FirstSprite.transform.rotation = Quaternion.LookRotation(Vector3.forward,
                                                                       neededLaser.RealDirection);
            m_FirstSprite.color = neededLaser.SCImpactColor;
        }
        else //None
        {
            m_FirstSprite.color = (firstLaser.SCImpactColor + secondLaser.SCImpactColor)*.5f;
        }
    }

    public void InitializeSouthernCross(Laser firstLaser, Laser secondLaser, Transform root)
    {
        m_ParentLasers[0] = firstLaser;
        m_ParentLasers[1] = secondLaser;

        transform.parent = root;
    }

    public void ReleaseSouthernCross()
    {
        MonoBehaviourPersistantSingleton<GameManager>.Instance.SouthernCrossFact.ReleaseElement(this);
    }

    public bool CheckChirurgicalModifierApplicable(Vector3 previousEnemyPos)
    {
        Laser firstLaser = m_ParentLasers[0];
        Laser secondLaser = m_ParentLasers[1];

        // With both lasers chirurgical the modifier applies regardless of direction.
        if (firstLaser.LaserType == Laser.ELaserType.LaserChirurgical &&
            secondLaser.LaserType == Laser.ELaserType.LaserChirurgical)
            return true;

        // If both positions coincide, the normalised vector is zero, the dot product is 0, and a
        // single chirurgical laser counts as applicable.
        Vector2 enemyDir = previousEnemyPos.SubstractXY(m_PreviousPosition);
        enemyDir.Normalize();

        // The first laser takes priority; the second is checked only when the first is not
        // chirurgical.
        if (firstLaser.LaserType == Laser.ELaserType.LaserChirurgical)
            return CheckChirurgicalDirection(firstLaser, enemyDir);

        if (secondLaser.LaserType == Laser.ELaserType.LaserChirurgical)
            return CheckChirurgicalDirection(secondLaser, enemyDir);

        return false;
    }

    private static bool CheckChirurgicalDirection(Laser laser, Vector2 enemyDir)
    {
        float dotProduct = Vector2.Dot(laser.RealDirection, enemyDir);
        // For unit vectors, a dot product under 0.5 in magnitude means an angle between 60 and 120
        // degrees, so the enemy must move roughly across the laser.
        return Mathf.Abs(dotProduct) < 0.5f;
    }

    private void ApplyLasers()
    {
        // Reset each frame, then rebuilt as the sum of both lasers' additional coefficients, so
        // values never pile up across frames.
        m_DamagesCoef = 0f;

        Vector3 lScaleCoef = c_ScaleBase;
        for (int i = 0; i < m_ParentLasers.Length; i++)
        {
            Laser l = m_ParentLasers[i];
            m_DamagesCoef += l.SCAdditionalDamagesCoef;
            lScaleCoef = lScaleCoef.ScaleXY(l.SCScaleCoef);
        }

        m_FirstSprite.scale = lScaleCoef;

        string animName;

        if (FirstLaser.LaserType == Laser.ELaserType.LaserChirurgical && SecondLaser.LaserType == Laser.ELaserType.LaserChirurgical)
        {
            m_LaserDirection = ELaserDirection.Both;
            m_SecondSprite.gameObject.SetActive(true);
            m_SecondSprite.scale = lScaleCoef;
            animName = "SouthernCrossHalfCross";
            // Playing only when not already playing keeps the clip from restarting every frame.
            if (!m_FirstSpriteAnimator.IsPlaying(animName))
                m_FirstSpriteAnimator.Play(animName);
            if (!m_SecondSpriteAnimator.IsPlaying(animName))
                m_SecondSpriteAnimator.Play(animName);
        }
        else
        {
            // The second sprite is hidden in every case except two chirurgical lasers.
            m_SecondSprite.gameObject.SetActive(false);
            if (FirstLaser.LaserType == Laser.ELaserType.LaserChirurgical)
            {
                m_LaserDirection = ELaserDirection.FirstLaser;
                animName = "SouthernCrossHalfCross";
            }
            else if (SecondLaser.LaserType == Laser.ELaserType.LaserChirurgical)
            {
                m_LaserDirection = ELaserDirection.SecondLaser;
                animName = "SouthernCrossHalfCross";
            }
            else if (FirstLaser.LaserType == Laser.ELaserType.LaserGrapnel)
            {
                // Grapnel is checked only on the first laser, and only when neither laser is
                // chirurgical.
                m_LaserDirection = ELaserDirection.Both; //Only sprite is modified
                animName = "SouthernCrossGrapnel";
            }
            else
            {
                m_LaserDirection = ELaserDirection.None;
                animName = "SouthernCrossDefault";
            }

            if(!m_FirstSpriteAnimator.IsPlaying(animName))
                m_FirstSpriteAnimator.Play(animName);
        }
    }
}
