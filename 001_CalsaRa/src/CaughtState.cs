/*
 * Pulls an enemy targeted by the laser grapnel towards the grapnel cross and, once it is caught,
 * plays a flash and makes it vanish. Enter checks that the enemy is LaserGrapnel.TargetEnemy,
 * starts the grapnel process, stops arrival steering and takes an FX sprite from a factory shared
 * by all instances. Update stays in Default until LaserGrapnel.UpdateGrapnelFluxes reports a
 * catch, and goes through FailCatch when the cross is gone, the pull is too long or the cross
 * stalls. OnCatch then moves to Flash and Disappear, which end by releasing the entity. Leave
 * restores the scale, clears the grapnel target and returns the FX.
 */
using System;
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

/// <summary>Caught state.</summary>
public sealed class CaughtState : AIState
{
    #region Types
    public enum EState : byte
    {
        Default,
        Flash,
        Stretch,
        Disappear,
    }
    #endregion Types

    #region Constants
    /// <summary>
    /// Limits for one frame's pull. A step whose squared length minus the jitter's squared length
    /// reaches 30² = 900 fails the catch. A cross that moves 0.5 or less in XY (0.25 squared)
    /// counts as stalled.
    /// </summary>
    private const float c_MaxAutorizedMove = 30.0f;
    private const float c_SqrMaxAutorizedMove = c_MaxAutorizedMove * c_MaxAutorizedMove;
    private const float c_MinAutorizedMove = 0.5f;
    private const float c_SqrMinAutorizedMove = c_MinAutorizedMove * c_MinAutorizedMove;
    /// <summary>
    /// A stall lasting 2 s fails the catch. Its reciprocal, 0.5, turns stall time into a jitter
    /// factor from 0 to 1.
    /// </summary>
    private const float c_SlowMotionThreshold = 2.0f;
    private const float c_SlowMotionThresholdReverse = 1.0f / c_SlowMotionThreshold;
    /// <summary>
    /// Jitter amplitude reached at a full 2 s stall. The enemy speed is the per-second gain applied
    /// to the gap between enemy and cross.
    /// </summary>
    private const float c_MaxOffsetPos = 14.0f;
    private const float c_EnemySpeed = 30.0f;
    private const string c_FxAnimation = "Grapnel";
    public const string c_FlashAnimation = "GrapnelFlash";
    private const float c_FlashSpeed = 3.0f; // 3 times / seconds
    /// <summary>
    /// Shrink rate of the enemy: its scale reaches zero after 1 / 0.8 = 1.25 s of Flash plus
    /// Disappear.
    /// </summary>
    private const float c_DisappearSpeed = 0.8f;
    private const float c_FXPosZ = 6.5f;
    private static readonly Color c_Color = LaserGrapnel.c_ColorBase * 2.0f;
    private static readonly Color c_CaughtColor = new Color32(255, 255, 255, 255);
    #endregion Constants

    #region Fields
    private static FactoryBase<AnimatedSprite> s_FXFactory;
    private EState m_State;
    /// <summary>
    /// Seconds the cross has stayed within 0.5 XY units of its previous position; reset as soon as
    /// it moves further.
    /// </summary>
    private float m_SlowMotionTimer;
    private Vector3 m_OffsetPosition;
    private Vector3 m_PreviousCrossPos;
    private AnimatedSprite m_SpriteFx;
    private Vector3 m_EnemyStartScale;
    private Vector3 m_FlashScale;
    /// <summary>
    /// Progress from 0 to 1 of the current Flash or Disappear phase; the overflow at the end of
    /// Flash carries into Disappear.
    /// </summary>
    private float m_FlashScaleInc;
    /// <summary>
    /// Progress of the enemy shrink, spanning both phases after the catch.
    /// </summary>
    private float m_DisappearScaleInc;
    #endregion Fields

    #region Methods
    public override void Enter()
    {
        base.Enter();
        // The owner must be an Enemy; the cast throws otherwise.
        Enemy e = (Enemy) m_Owner;
        // Captured before the early exit, so the scale that Leave writes back belongs to this
        // entry.
        m_EnemyStartScale = e.Scale;

        if(LaserGrapnel.TargetEnemy != e)
        {
            AskForNewState<FollowPathState>();
            return;
        }

        LaserGrapnel.StartGrapnelProcess(true);
        e.IsBeingCaught = true;

        // Seeds the stall test, so the first frame compares against where the cross actually was.
        m_PreviousCrossPos = e.GrapnelCross.transform.position;
        SteerForArrival sfa = m_Owner.SteerArrival;
        sfa.Active = false;

        m_State = EState.Default;
        m_SlowMotionTimer = 0.0f;

        m_EnemyStartScale = e.Scale;

        // Fetched lazily once and shared by every CaughtState through the static field.
        if(s_FXFactory == null)
            s_FXFactory = GameManager.Instance.FXFact.GetFactoryOfType<AnimatedSprite>();
        // A null element is tolerated: every later FX access checks for null.
        m_SpriteFx = s_FXFactory.GetElement();

        if(m_SpriteFx != null)
        {
            Transform zone = m_SpriteFx.transform;
            // While parented to the enemy, the FX moves with it; OnCatch unparents it.
            zone.parent = e.transform;
            Vector3 center = e.HitableCenter;
            center.z = c_FXPosZ;
            zone.position = center;
            m_SpriteFx.SpriteAnimator.Play(c_FxAnimation);
            m_SpriteFx.Sprite.color = LaserGrapnel.c_ColorBase;
        }
    }

    public override void Update()
    {
        base.Update();
        Enemy e = (Enemy) m_Owner;
        SouthernCross sc = e.GrapnelCross;

        #region Out of control test
        if(sc == null)
        {
            FailCatch();
            return;
        }
        #endregion Out of control test

        Vector3 crossPos = sc.transform.position;
        // The cross is flattened to the enemy's depth before it is used as the pull target.
        crossPos.z = e.Position.z;
        if(m_State == EState.Default)
        {
            if(!GetEnemyCloserToCross(e, crossPos))
            {
                FailCatch();
                return;
            }

            if(LaserGrapnel.UpdateGrapnelFluxes(crossPos))
                OnCatch(e);
        }
        else
        {
            // Adding the Position minus HitableCenter offset places the hitable centre on the
            // cross, not the pivot.
            e.transform.position = crossPos + e.Position - e.HitableCenter;
            // With flash and disappear at 3 per second each, release comes after about 0.67 s,
            // when progress is 0.8 × 0.67 ≈ 0.53, so about 47% of the start scale is left.
            m_DisappearScaleInc += c_DisappearSpeed * Time.deltaTime;
            if(m_DisappearScaleInc > 1.0f)
                e.Scale = Vector3.zero;
            else
                e.Scale = Vector3.Lerp(m_EnemyStartScale, Vector3.zero, m_DisappearScaleInc);

            // Only Flash and Disappear are handled here; any other value throws.
            if(m_State == EState.Flash)
                UpdateFlash(m_Owner);
            else if(m_State == EState.Disappear)
                UpdateDisappear(m_Owner);
            else
                throw new NotImplementedException(m_State.ToString());
        }
        // Before the catch the colour is tinted by twice the grapnel base colour; after it, plain
        // white is forced.
        if(m_State == EState.Default)
            e.ComputedColor = Matht.ScaleRGB(e.ComputedColor, c_Color);
        else
            e.ComputedColor = c_CaughtColor;

        if(m_SpriteFx != null)
        {
            // Once unparented, the FX is kept on the cross at a fixed depth of 6.5.
            crossPos.z = c_FXPosZ;
            m_SpriteFx.transform.position = crossPos;
        }
    }

    public override void Leave()
    {
        base.Leave();

        Enemy e = (Enemy) m_Owner;
        e.IsBeingCaught = false;

        // Undoes the shrink applied during the catch.
        e.Scale = m_EnemyStartScale;
        // The grapnel target is cleared only if it still points at this enemy.
        if(LaserGrapnel.TargetEnemy == e)
            LaserGrapnel.TargetEnemy = null;

        ReleaseFx();
    }

    private void ReleaseFx()
    {
        if(m_SpriteFx != null)
        {
            // Scale and colour are reset before the sprite goes back to the factory, and the field
            // is nulled so a second call does nothing.
            tk2dBaseSprite sprite = m_SpriteFx.Sprite;
            sprite.scale = Vector3.one;
            sprite.color = Color.white;
            m_SpriteFx.SpriteAnimator.Stop();
            s_FXFactory.ReleaseElement(m_SpriteFx);
            m_SpriteFx = null;
        }
    }

    private void UpdateFlash(AI owner)
    {
        // At 3 per second the flash lasts about 0.33 s. For example, with dt 0.02 each frame adds
        // 0.06, and after 17 frames progress is 1.02.
        m_FlashScaleInc += c_FlashSpeed * Time.deltaTime;

        if(m_FlashScaleInc > 1.0f)
        {
            m_State = EState.Disappear;
            if(m_SpriteFx != null)
                m_SpriteFx.Sprite.scale = m_FlashScale;
            // The overflow (0.02 in that example) becomes the starting progress of Disappear; the
            // renderers are hidden at the same time.
            m_FlashScaleInc -= 1.0f;
            owner.PrepareReleaseEntity();
            XKScene.ActivateRendererRecursively(owner.transform, false);
        }
        else if(m_SpriteFx != null)
            m_SpriteFx.Sprite.scale = Vector3.Lerp(Vector3.zero, m_FlashScale, m_FlashScaleInc);
    }

    private void UpdateDisappear(AI owner)
    {
        m_FlashScaleInc += c_FlashSpeed * Time.deltaTime;

        if(m_FlashScaleInc > 1.0f)
        {
            owner.ReleaseEntity();
            // Renderers are switched back on after the release, undoing the hiding done when Flash
            // ended.
            XKScene.ActivateRendererRecursively(owner.transform, true);
        }
        else if(m_SpriteFx != null)
            m_SpriteFx.Sprite.scale = Vector3.Lerp(m_FlashScale, Vector3.zero, m_FlashScaleInc);
    }

    private void OnCatch(Enemy owner)
    {
        m_State = EState.Flash;
        owner.IsCondemned = true;
        // The flash FX target size combines the enemy's starting scale with GrapnelScale in X and
        // Y.
        m_FlashScale = Matht.ScaleXY(m_EnemyStartScale, owner.GrapnelScale);
        m_FlashScaleInc = 0.0f;
        m_DisappearScaleInc = 0.0f;

        if(m_SpriteFx != null)
        {
            // Detached so the FX stays on the cross instead of following the shrinking enemy; it
            // starts at zero scale so UpdateFlash can grow it.
            m_SpriteFx.transform.parent = null;
            m_SpriteFx.SpriteAnimator.Play(c_FlashAnimation);
            m_SpriteFx.Sprite.scale = Vector3.zero;
        }

        LaserGrapnel.OnEnemyCaught();
    }

    private bool GetEnemyCloserToCross(Enemy enemy, Vector3 crossPos)
    {
        // The jitter grows with the stall time. For example, a 1 s stall gives 0.5 × 14 = 7, so
        // each axis is offset by up to ±7.
        float sl = m_SlowMotionTimer * c_SlowMotionThresholdReverse;
        float mp = sl * c_MaxOffsetPos;
        Vector3 randOffset = new Vector3(UnityEngine.Random.Range(-mp, mp), UnityEngine.Random.Range(-mp, mp), 0.0f);
        float dt = Time.deltaTime;
        // The step is the gap times 30 × dt; at dt ≈ 0.0167 that is half the gap. A 100-unit gap
        // gives a 50-unit step, and 2500 ≥ 900, so the catch fails.
        Vector3 disp = (crossPos + randOffset - enemy.HitableCenter) * c_EnemySpeed * dt;
        float absDisp = disp.sqrMagnitude;
        absDisp -= randOffset.sqrMagnitude;

        // Too long distance not yet to be cross!
        if(absDisp >= c_SqrMaxAutorizedMove)
            return false;

        // Stall time builds only on frames where the cross barely moved, and any larger move
        // resets it.
        if(Matht.SquareDistXY(m_PreviousCrossPos, crossPos) <= c_SqrMinAutorizedMove)
        {
            m_SlowMotionTimer += dt;
            if(m_SlowMotionTimer >= c_SlowMotionThreshold)
                return false;
        }
        else
            m_SlowMotionTimer = 0.0f;

        m_PreviousCrossPos = crossPos;
        Vector3 pos = enemy.transform.position + disp;
        enemy.transform.position = pos;
        return true;
    }

    /// <summary>
    /// Picks the fallback state by owner type, tested in order: Rot first, then IChrysalis, then
    /// FollowPathState for every other type.
    /// </summary>
    private void FailCatch()
    {
        if(m_Owner is Rot)
            AskForNewState<MoveTargetEatRot>();
        else if(m_Owner is IChrysalis)
            AskForNewState<EvolvingState>();
        else
            AskForNewState<FollowPathState>();
    }
    #endregion Methods
}
