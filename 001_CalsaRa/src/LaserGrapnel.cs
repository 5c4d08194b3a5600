/*
 * Drives a grappling laser that runs as a pair: activating it in one screen slot also activates a
 * grapnel in the opposite slot (bottom or right). Both instances share static state for the target
 * enemy, crosshair scale, impact colour and four flux visuals. Enemies are vetted with
 * IsInteressant and set through TargetEnemy, and StartGrapnelProcess switches the scale state
 * machine to grow towards the enemy or shrink back. Only the bottom instance's Update advances
 * that machine. After OnEnemyCaught the crosshair shrinks to zero, both slots are handed back to
 * the mirror laser, and the capture feedback is shown.
 */
using JalbeVio;
using JalbeVio.Asset;
using System;
using UnityEngine;

public sealed class LaserGrapnel : LaserWagon
{
    /// <summary>
    /// ToEnemy grows the crosshair to enemy size, ToEnemyMax and ToEnemyMin alternate to make it
    /// pulse, ToDefault shrinks it back, Caught shrinks it to zero, and None holds it still.
    /// </summary>
    public enum EState : byte { None = 0, ToDefault, ToEnemy, ToEnemyMax, ToEnemyMin, Caught }

    private const float c_CatchThreshold = 10f;
    /// <summary>
    /// Compared against a difference of squared XY distances, so a new enemy must be closer by more
    /// than 100 in squared distance, not by 10 units.
    /// </summary>
    private const float c_CatchThresholdSqr = c_CatchThreshold * c_CatchThreshold;

    private const float c_CrossScaleBase = 0.7f;
    private const float c_EnemyCrossScaleDefault = 1.45f;
    private const float c_DisappearCrossScale = 0f;// must be lower than c_CrossScaleBase for the laser to deactivate after a catch

    private const float c_EnemyScaleOffset = 0.04f;
    /// <summary>
    /// The pulse swings between about 1.41 and 1.49; at 0.55 per second each half-swing of 0.08
    /// takes roughly 0.15 seconds.
    /// </summary>
    private const float c_EnemyCrossScaleMax = c_EnemyCrossScaleDefault + c_EnemyScaleOffset;
    private const float c_EnemyCrossScaleMin = c_EnemyCrossScaleDefault - c_EnemyScaleOffset - float.Epsilon;// -float.Epsilon to ensure that the two bool are strictly differents

    private const float c_CrossScaleSpeed = 1f;
    private const float c_EnemyScaleSpeed = 0.55f;
    private const float c_DisappearScaleSpeed = 3f;

    public static readonly Color c_ColorBase = new Color32(69, 0, 184, 255);
    public static readonly Color c_UnCaughtColor = new Color32(26, 11, 53, 255);

    /// <summary>
    /// Shared by every grapnel; the first constructor call fills the array, and later calls find
    /// index 0 set and reuse it.
    /// </summary>
    private static readonly LaserGrapnelFlux[] s_LaserFluxes = new LaserGrapnelFlux[4];

    /// <summary>
    /// Static so the bottom and right grapnels share one target, one crosshair scale, one state and
    /// one colour.
    /// </summary>
    private static Enemy s_TargetEnemy = null;
    private static Vector3 s_CurrentCrossScale;
    private static float s_CrossScaleCoef;
    private static EState s_State = EState.None;

    private static Color s_CurrentColor;

    private const string c_TmpVisualPath = "Prefabs/Gameplay/Equipments/TmpVisualGrapnel";
    private const float c_TmpVisualOffset = 5f;
    /// <summary>
    /// Tiled sprite stretched from the beam towards the crosshair; parented under the beam sprite
    /// in StartLaser and detached in StopLaser.
    /// </summary>
    private readonly tk2dTiledSprite m_TmpVisual;
    /// <summary>
    /// Full tiled length, the cap Update applies to the stretch.
    /// </summary>
    private readonly float m_TmpVisualBaseSizeY;

    public LaserGrapnel() : base(ELaserType.LaserGrapnel, true, false, false)
    {
        if (s_LaserFluxes[0] == null)
        {
            for (int i = 0; i < s_LaserFluxes.Length; i++)
            {
                s_LaserFluxes[i] = new LaserGrapnelFlux(i);
            }
        }

        m_TmpVisual = Singleton<AssetManager>.Instance.InstantiateResource<tk2dTiledSprite>(c_TmpVisualPath);
        m_TmpVisual.gameObject.SetActive(false);
        m_TmpVisual.color = c_ColorBase;
        m_TmpVisualBaseSizeY = m_TmpVisual.dimensions.y;
    }

    public LaserGrapnel(LaserGrapnel other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }

    /// <summary>
    /// Assigning the current enemy again does nothing; otherwise the previous target gets
    /// OnEndGrapnel first. Clearing starts the shrink back to default, while setting a new enemy
    /// does not start the grow; that is left to StartGrapnelProcess(true).
    /// </summary>
    public static Enemy TargetEnemy
    {
        set
        {
            if (s_TargetEnemy == value) { return; }

            if (s_TargetEnemy != null)
            {
                s_TargetEnemy.OnEndGrapnel();
            }

            s_TargetEnemy = value;

            if (value == null)
            {
                StartGrapnelProcess(false);
            }
        }

        get { return s_TargetEnemy; }
    }

    /// <summary>
    /// True when there is no target, e is the target, or the target is not yet being caught and e
    /// is clearly closer to the crosshair. Example: target at squared distance 400 and e at 250
    /// differ by 150, above 100, so e wins; e at 350 differs by 50 and is rejected.
    /// </summary>
    public static bool IsInteressant(Enemy e, Vector3 southernCrossPos)
    {
        if (s_TargetEnemy == null || s_TargetEnemy == e) { return true; }

        if (!s_TargetEnemy.IsBeingCaught)
        {
            float distTarget = Matht.SquareDistXY(southernCrossPos, s_TargetEnemy.transform.position);
            float distNew = Matht.SquareDistXY(southernCrossPos, e.transform.position);
            if (distTarget > distNew && distTarget - distNew > c_CatchThresholdSqr) { return true; }
        }

        return false;
    }

    /// <summary>
    /// Fluxes are shown or hidden on every call, but once Caught the colour and state are left as
    /// they are, so the capture shrink runs to its end.
    /// </summary>
    public static void StartGrapnelProcess(bool b)
    {
        ShowFlux(b);
        if (s_State == EState.Caught) { return; }

        if (b)
        {
            s_CurrentColor = c_ColorBase;
            s_State = EState.ToEnemy;
        }
        else
        {
            s_CurrentColor = c_UnCaughtColor;
            s_State = EState.ToDefault;
        }
    }

    /// <summary>
    /// Every flux is updated on each call, with no early exit; returns true only when all four
    /// report HasBeenActivated.
    /// </summary>
    public static bool UpdateGrapnelFluxes(Vector3 enemyPos)
    {
        bool allCompleted = true;
        for (int i = 0; i < s_LaserFluxes.Length; i++)
        {
            LaserGrapnelFlux flux = s_LaserFluxes[i];
            flux.UpdateFlux(enemyPos);
            if (!flux.HasBeenActivated)
            {
                allCompleted = false;
            }
        }
        return allCompleted;
    }

    /// <summary>
    /// Entering Caught makes the bottom grapnel's Update shrink the crosshair and then restore the
    /// lasers.
    /// </summary>
    public static void OnEnemyCaught()
    {
        s_State = EState.Caught;
        if (s_TargetEnemy != null) { Equipment.InGame.OnEnemyCaptured(s_TargetEnemy.SpriteType); }
        else { XKLog.Log("Warning", "Not able to tell which enemy was captured because it is null"); }
        ShowFlux(false);
    }

    /// <summary>
    /// Restores the mirror laser at pos unless the wagon has moved on to another laser: a queued
    /// non-grapnel next laser, a pending transition to a non-grapnel laser, or an active
    /// non-grapnel laser with nothing queued each make it return early.
    /// </summary>
    private static void ResetLaserAt(Rail.EScreenPos pos)
    {
        Wagon w = Equipment.InGame.GetWagonAt(pos);

        LaserWagon nextLaser = w.NextLaser;
        if (nextLaser != null && nextLaser.LaserType != ELaserType.LaserGrapnel) { return; }// If another laser was requested after this one, keep the other laser

        LaserWagon laser = w.ActiveLaser;
        if (laser != null)
        {
            LaserWagon transitToLaser = laser.TransitToLaser;
            if (transitToLaser != null && transitToLaser.LaserType != ELaserType.LaserGrapnel) { return; } // Now check if another laser must be loaded after a small transition
            if(nextLaser == null && transitToLaser == null && laser.LaserType != ELaserType.LaserGrapnel) { return;}
        }

        LaserWagon lw = GameManager.Instance.Equipments.GetLaserWagon(ELaserType.LaserMirror, pos);
        if (lw != null) { lw.ActivateEquipment(); }
    }

    private static void ShowFlux(bool b)
    {
        for (int i = 0; i < s_LaserFluxes.Length; i++)
        {
            s_LaserFluxes[i].DisplayBeginningFlux(b);
        }
    }

    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        throw new System.NotSupportedException("LaserBow can't be cloned");
    }

    public override UnityEngine.Color GetColorImpact() { return Color.magenta; }
    public override UnityEngine.Color GetColorBoost() { return Color.white; }

    /// <summary>
    /// The shared state is reset only when this call started the opposite grapnel; a nested
    /// activation that finds a grapnel already queued, transiting or active in the opposite slot
    /// returns early and leaves the state alone.
    /// </summary>
    public override void ActivateEquipment()
    {
        base.ActivateEquipment();

        if (!SetGrapnelAtOppositePos()) { return; }

        s_TargetEnemy = null;
        s_CrossScaleCoef = c_CrossScaleBase;
        s_CurrentColor = c_UnCaughtColor;
        s_State = EState.None;
    }

    /// <summary>
    /// Deselecting one grapnel also hands the opposite slot back to the mirror laser, under
    /// ResetLaserAt's checks.
    /// </summary>
    public override void OnDeselectEquipment()
    {
        base.OnDeselectEquipment();
        ResetLaserAt(GetOppositeScreenPos());
    }

    public override void  StartLaser()
    {
        base.StartLaser();

        // Attaching at zero local offset and rotation makes the tiled sprite follow the beam;
        // nothing is shown when the beam has no sprite.
        tk2dBaseSprite transitLaser = m_Visual.Sprite;
        if (transitLaser != null)
        {
            Transform t = m_TmpVisual.transform;
            t.parent = transitLaser.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            m_TmpVisual.gameObject.SetActive(true);
        }
    }

    public override void Update()
    {
        base.Update();

        SouthernCross sc = null;
        // Screen middle is the fallback when there is no crosshair; this position also places the
        // capture feedback.
        Vector3 scPos = Constants.SCREEN_MIDDLE;
        if(m_SoutherCrosses.Count > 0)
        {
            sc = m_SoutherCrosses[0];
            scPos = sc.CurrentPos;
        }

        // The stretch is the crosshair-to-visual distance minus the first crosshair sprite's
        // scaled half size along the beam (height for the bottom slot, width otherwise), capped at
        // the base length. Example: distance 10, extent 1, scale 2 gives 8, which a base length of
        // 6 caps to 6.
        if (m_TmpVisual.gameObject.activeInHierarchy && sc != null)
        {
            tk2dBaseSprite firstSp = sc.FirstSprite;
            Bounds b = firstSp.GetBounds();
            float dist = Vector2.Distance(scPos, m_TmpVisual.transform.position);
            dist -=  RelatedSlot.ScreenPos == Rail.EScreenPos.Bottom ? b.extents.y*firstSp.scale.y : b.extents.x*firstSp.scale.x;
            Vector2 dimensions = m_TmpVisual.dimensions;
            dimensions.y = dist > m_TmpVisualBaseSizeY ? m_TmpVisualBaseSizeY:dist;
            m_TmpVisual.dimensions = dimensions;
        }

        // Only the bottom grapnel advances the shared machine, so the static scale moves once per
        // frame rather than once per instance.
        if (RelatedSlot.ScreenPos == Rail.EScreenPos.Bottom)
        {
            switch (s_State)
            {
                case EState.ToDefault:

                    s_CrossScaleCoef -= c_CrossScaleSpeed * Time.deltaTime;
                    if (s_CrossScaleCoef < c_CrossScaleBase)
                    {
                        s_CrossScaleCoef = c_CrossScaleBase;
                        s_State = EState.None;
                    }


                    break;

                case EState.ToEnemy:

                    // Growing from 0.7 to 1.45 at 1 per second takes about 0.75 seconds before the
                    // pulse starts; ToDefault takes as long coming back.
                    s_CrossScaleCoef += c_CrossScaleSpeed * Time.deltaTime;
                    if (s_CrossScaleCoef > c_EnemyCrossScaleDefault)
                    {
                        s_CrossScaleCoef = c_EnemyCrossScaleDefault;
                        s_State = EState.ToEnemyMax;
                    }

                    break;

                case EState.ToEnemyMax:
                    s_CrossScaleCoef += c_EnemyScaleSpeed * Time.deltaTime;
                    if (s_CrossScaleCoef > c_EnemyCrossScaleMax)
                    {
                        s_CrossScaleCoef = c_EnemyCrossScaleMax;
                        s_State = EState.ToEnemyMin;
                    }

                    break;

                case EState.ToEnemyMin:
                    s_CrossScaleCoef -= c_EnemyScaleSpeed * Time.deltaTime;
                    if (s_CrossScaleCoef < c_EnemyCrossScaleMin)
                    {
                        s_CrossScaleCoef = c_EnemyCrossScaleMin;
                        s_State = EState.ToEnemyMax;
                    }

                    break;

                case EState.Caught:

                    // At 3 per second the crosshair drops from about 1.45 to 0 in roughly half a
                    // second; both slots then return to the mirror laser.
                    s_CrossScaleCoef -= c_DisappearScaleSpeed * Time.deltaTime;
                    if (s_CrossScaleCoef < c_DisappearCrossScale)
                    {
                        s_CrossScaleCoef = c_DisappearCrossScale;// c_DisappearCrossScale must be 0
                        ResetLaserAt(Rail.EScreenPos.Bottom);
                        ResetLaserAt(Rail.EScreenPos.Right);
                        Equipment.InGame.ShowEnemyCapturedFeedback(scPos);
                        s_State = EState.None;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Clearing a remaining target goes through the setter, so the enemy gets OnEndGrapnel and the
    /// crosshair starts shrinking back.
    /// </summary>
    public override void StopLaser()
    {
        base.StopLaser();
        m_TmpVisual.transform.parent = null;
        m_TmpVisual.gameObject.SetActive(false);

        if (s_TargetEnemy != null) { TargetEnemy = null; }
    }

    /// <summary>
    /// Only the bottom grapnel shows the animated scale; the right one keeps unit scale.
    /// </summary>
    public override UnityEngine.Vector3 SCScaleCoef
    { get { return RelatedSlot.ScreenPos == Rail.EScreenPos.Bottom ? new Vector3(s_CrossScaleCoef, s_CrossScaleCoef, 1f) : Vector3.one; } }

    /// <summary>
    /// c_ColorBase while chasing an enemy, c_UnCaughtColor after activation or once the target is
    /// lost.
    /// </summary>
    public override UnityEngine.Color SCImpactColor { get { return s_CurrentColor; } }

    public override string GetClipName(int subVisualLaser)
    {
        return null;
    }

    /// <summary>
    /// Bottom maps to Right; every other slot maps to Bottom.
    /// </summary>
    private Rail.EScreenPos GetOppositeScreenPos()
    {
        Rail.EScreenPos pos = Rail.EScreenPos.Bottom;
        if (RelatedSlot.ScreenPos == pos) { pos = Rail.EScreenPos.Right; }
        return pos;
    }

    /// <summary>
    /// Mirrors ResetLaserAt's checks: returns false without activating anything when the opposite
    /// wagon already has a grapnel queued, in transition, or active with nothing queued. Otherwise
    /// it activates the grapnel there and returns true, even when no grapnel wagon exists for that
    /// slot.
    /// </summary>
    private bool SetGrapnelAtOppositePos()
    {
        Rail.EScreenPos pos = GetOppositeScreenPos();
        Wagon w = Equipment.InGame.GetWagonAt(pos);

        LaserWagon nextLaser = w.NextLaser;
        if (nextLaser != null && nextLaser.LaserType == ELaserType.LaserGrapnel) { return false; }// If another laser was requested after this one, abort

        LaserWagon laser = w.ActiveLaser;
        if (laser != null)
        {
            LaserWagon transitToLaser = laser.TransitToLaser;
            if (transitToLaser != null && transitToLaser.LaserType == ELaserType.LaserGrapnel) { return false; } // Now check if another laser must be loaded after a small transition
            if(nextLaser == null && transitToLaser == null && laser.LaserType == ELaserType.LaserGrapnel) { return false;}
        }

        LaserWagon lw = GameManager.Instance.Equipments.GetLaserWagon(ELaserType.LaserGrapnel, pos);
        if (lw != null) { lw.ActivateEquipment(); }

        return true;
    }
}
