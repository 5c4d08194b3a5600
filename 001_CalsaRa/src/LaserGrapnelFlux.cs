/*
 * Runs one of four grapnel flux emitters fixed near screen corners, each with its own inactive
 * effect object. DisplayBeginningFlux shows or hides that effect, stops a running laser and resets
 * activation. UpdateFlux takes an enemy position: once the enemy is within 130 units on X and Y,
 * the laser is aimed at the enemy plus a diagonal offset and started, and the effect plays its On
 * animation. After that, each call re-aims the laser and runs the inherited flicker update.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class LaserGrapnelFlux : LaserBowBase
{
    private const string c_PathToFluxPrefab = "Prefabs/Gameplay/FXs/FluxFX";
    private const string c_AnimationFluxFxOn = "LaserGrapnelArmOn";
    private const string c_AnimationFluxFxOff = "LaserGrapnelArmOff";

    /// <summary>
    /// Indexed by the constructor's idx, from 0 to 3 in the order upper-right, down-right,
    /// down-left, upper-left; any other idx throws.
    /// </summary>
    private static readonly Vector3[] c_FluxesPositions =
    {
        // UR
        new Vector3(844f, 628f, c_PosZ),
        // DR
        new Vector3(844f, 140f, c_PosZ),
        // DL
        new Vector3(180f, 140f, c_PosZ),
        // UL
        new Vector3(180f, 628f, c_PosZ),
    };

    /// <summary> relative pos compared to the origin defined by c_FluxesPositions</summary>
    private static readonly Vector3[] c_FluxesRelTargetPos =
    {
        new Vector3(45f, 45f, c_PosZ),
        new Vector3(45f, -45f, c_PosZ),
        new Vector3(-45f, -45f, c_PosZ),
        new Vector3(-45f, 45f, c_PosZ),
    };

    private const float c_PosZ = 10f;

    private const float c_ActivationThreshold = 130f;

    /// <summary>
    /// Compared with a squared XY distance, so no square root is needed: 130 squared is 16900.
    /// </summary>
    private const float c_SqrActivationThreshold = c_ActivationThreshold * c_ActivationThreshold;

    /// <summary> Used to determine how far from the beginning of the laser the enemy must be
    /// to make the laser hit them (they're not travelling towards them, they have to be at
    /// a specific distance in front of them)</summary>
    private const float c_DecalTargetCoef = 45f;

    /// <summary>
    /// These match the coordinates used in c_FluxesPositions.
    /// </summary>
    private const float c_FluxDecalFromBorderX = 180f;

    private const float c_FluxDecalFromBorderY = 140f;

    private const float c_FluxRightPosX = 844f;

    private const float c_FluxUpperPosY = 628f;

    /// <summary>
    /// Only Shown lasts, 0.1 to 0.2 seconds. When it expires, one base Update passes through
    /// Hiding, Hided (which calls StopLaser) and Showing, then back to Shown.
    /// </summary>
    private const float c_ShowingDurationMin = 0f;
    private const float c_ShowingDurationMax = 0f;

    private const float c_ShownDurationMin = 0.1f;
    private const float c_ShownDurationMax = 0.2f;

    private const float c_HidingDurationMin = 0f;
    private const float c_HidingDurationMax = 0f;

    private const float c_HidedDurationMin = 0f;
    private const float c_HidedDurationMax = 0f;

    private readonly GameObject m_FluxBeginningGO;
    private readonly tk2dSpriteAnimator m_FluxAnimator;
    private readonly Vector3 m_DecalTargetPos;
    /// <summary>
    /// Set to 1 once UpdateFlux starts the laser, and back to 0 by DisplayBeginningFlux.
    /// </summary>
    private byte m_HasBeenActivated;

    /// <summary>
    /// idx picks the corner and its target offset; the effect is placed there but stays inactive
    /// until DisplayBeginningFlux.
    /// </summary>
    public LaserGrapnelFlux(int idx)
        : base(ELaserType.LaserGrapnelFlux, false)
    {
        Vector3 pos = c_FluxesPositions[idx];
        m_StartPosition = pos;

        m_DecalTargetPos = c_FluxesRelTargetPos[idx];

        m_FluxBeginningGO = Singleton<AssetManager>.Instance.InstantiateResource<GameObject>(c_PathToFluxPrefab);
        m_FluxBeginningGO.transform.position = pos;
        m_FluxBeginningGO.SetActive(false);

        m_FluxAnimator = m_FluxBeginningGO.GetComponent<tk2dSpriteAnimator>();
        m_FluxAnimator.IsValid();
    }

    public override string GetClipName(int subVisualLaser)
    {
        return "LaserGrapnelFlux";
    }

    protected override float DamagesBase
    {
        get { return 0f; }
    }

    protected override float ShowingDurationMin
    {
        get { return c_ShowingDurationMin; }
    }

    protected override float ShowingDurationMax
    {
        get { return c_ShowingDurationMax; }
    }

    protected override float ShownDurationMin
    {
        get { return c_ShownDurationMin; }
    }

    protected override float ShownDurationMax
    {
        get { return c_ShownDurationMax; }
    }

    protected override float HidingDurationMin
    {
        get { return c_HidingDurationMin; }
    }

    protected override float HidingDurationMax
    {
        get { return c_HidingDurationMax; }
    }

    protected override float HidedDurationMin
    {
        get { return c_HidedDurationMin; }
    }

    protected override float HidedDurationMax
    {
        get { return c_HidedDurationMax; }
    }

    protected override Color VisualColor
    {
        get { return LaserGrapnel.c_ColorBase; }
    }

    public bool HasBeenActivated
    {
        get { return m_HasBeenActivated == 1; }
    }

    /// <summary>
    /// Reparenting and SetActive run only when they would change something. The laser is stopped
    /// only if it was started, so the flux is ready to activate again.
    /// </summary>
    public void DisplayBeginningFlux(bool b)
    {
        if (m_FluxBeginningGO.transform.parent != Equipment.InGame.GrapnelFluxesRoot)
        {
            m_FluxBeginningGO.transform.parent = Equipment.InGame.GrapnelFluxesRoot;
        }

        if (m_FluxBeginningGO.activeSelf != b)
        {
            m_FluxBeginningGO.SetActive(b);
        }

        if (m_HasBeenActivated == 1)
        {
            StopLaser();
        }

        m_HasBeenActivated = 0;

        m_FluxAnimator.Play(c_AnimationFluxFxOff);
    }

    public void UpdateFlux(Vector3 enemyPos)
    {
        if (m_HasBeenActivated == 0)
        {
            // Example: a flux at (844,628) and an enemy at (900,700) give 56²+72²=8320, which is
            // at most 16900, so the laser starts.
            if (Matht.SquareDistXY(enemyPos, m_StartPosition) <= c_SqrActivationThreshold)
            {
                ComputeLaser(this, enemyPos + m_DecalTargetPos);
                StartLaser();

                m_HasBeenActivated = 1;

                m_FluxAnimator.Play(c_AnimationFluxFxOn);
            }
        }
        else
        {
            // Re-aims on every call so the beam follows the enemy, then advances the show cycle.
            ComputeLaser(this, enemyPos + m_DecalTargetPos);
            Update();
        }
    }

    /// <summary>
    /// Length and direction come from the XY difference between the target and laser.StartPos, so Z
    /// is ignored.
    /// </summary>
    private static void ComputeLaser(Laser laser, Vector3 enemyPos)
    {
        Vector2 dir = Matht.SubstractXY(enemyPos, laser.StartPos);

        laser.Length = dir.magnitude;
        laser.Direction = dir.normalized;
    }
}
