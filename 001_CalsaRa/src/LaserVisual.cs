using UnityEngine;
using JalbeVio;

/// <summary>
/// Graphic part of a laser, the base of the LaserVisual* classes. While the laser runs
/// (Initialize to Shutdown) it holds a LaserBehaviour of the "Lasers" pool: a sprite laid from
/// the laser's start along its direction, as long as the laser and as wide as the pool's sprite
/// times the laser's width and the visual's scale. Its transitions open (in) or close (out) the
/// sprite over TransitionInDuration / TransitionOutDuration: a Flip transition scales its width
/// (EStart.ZeroSizeCentered) or its length (EStart.ZeroSized) from zero, EStart.Lock keeps it whole.
/// A shifting visual (ERun.Shifting) runs its texture along the laser at ShiftingSpeed times the
/// boost factor, from a random start. It also cuts the laser into bounds parts, used to test hits
/// and crossings.
/// </summary>
public class LaserVisual
{
    #region enums

    public enum ETransition : byte
    {
        None,
        Flip,
    }

    public enum EStart : byte
    {
        Lock,
        ZeroSizeCentered,
        ZeroSized,
    }

    public enum ERun : byte
    {
        Idle,
        Shifting,
    }

    #endregion

    #region fields

    /// <summary>
    /// Const transition durations (seconds).
    /// </summary>
    private const float c_TransitionInDuration = 0.15f;
    private const float c_TransitionOutDuration = 0.15f;
    /// <summary>
    /// Const default shifting speed (units per second).
    /// </summary>
    private const float c_ShiftingSpeed = 500f;
    /// <summary>
    /// Const randomize shift start for first frame.
    /// </summary>
    private const float c_RandomizedShiftStart = 10f;
    /// <summary>
    /// Const position Z.
    /// </summary>
    private const float c_PosZ = 12f;
    /// <summary>
    /// Addition pos Z for generated (cloned) lasers.
    /// </summary>
    private const float c_GeneratedAddPosZ = 1f;
    /// <summary>
    /// Length of one bounds part.
    /// </summary>
    private const float c_BoundsPartLength = 64f;
    /// <summary>
    /// Width used when the pool's sprite gives none.
    /// </summary>
    private const float c_DefaultWidth = 32f;

    /// <summary>
    /// Pool of laser behaviours, and the width of their sprite as the prefab gives it.
    /// </summary>
    private static FactoryBase<LaserBehaviour> s_LaserFactory;
    private static float s_BaseWidth;

    /// <summary>
    /// Laser associated to the graphic laser, and the behaviour showing it while it runs.
    /// </summary>
    protected readonly Laser m_Laser;
    protected LaserBehaviour m_LaserBehaviour;

    private ETransition m_Transition;
    private readonly EStart m_Start;
    private readonly ERun m_Run;

    private bool m_Shown = true;
    private bool m_Dirty = true;
    private float m_Alpha = 1f;
    private Color m_VisualColor = Color.white;
    private float m_Scale = 1f;
    private float m_AdditionnalPosZ;
    private float m_BoostShiftingFactor = 1f;
    private float m_Shift;
    /// <summary>
    /// Openness of the sprite: 0 closed, 1 open (set by the transitions).
    /// </summary>
    private float m_TransitionCoef = 1f;
    /// <summary>
    /// Start and direction last applied to the behaviour's transform (it follows the laser's
    /// parent in between).
    /// </summary>
    private Vector3 m_AppliedStartPos;
    private Vector3 m_AppliedDirection;
    private SLaserBoundsPart[] m_BoundsParts;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the subclasses.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    /// <param name="transition">How the visual opens and closes.</param>
    /// <param name="start">What the transition scales.</param>
    /// <param name="run">How the visual runs once open.</param>
    public LaserVisual(Laser laser, ETransition transition, EStart start, ERun run)
    {
        m_Laser = laser;
        m_Transition = transition;
        m_Start = start;
        m_Run = run;
    }

    /// <summary>
    /// Creates the visual matching the laser's type.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    /// <param name="generated">Is it a laser generated from another one (no transition, drawn above)?</param>
    /// <returns>The created visual.</returns>
    public static LaserVisual CreateWithLaser(Laser laser, bool generated)
    {
        LaserVisual result;
        switch (laser.LaserType)
        {
            case Laser.ELaserType.LaserFire: result = new LaserVisualFire(laser); break;
            case Laser.ELaserType.LaserIce: result = new LaserVisualIce(laser); break;
            case Laser.ELaserType.LaserRepel: result = new LaserVisualRepel(laser); break;
            case Laser.ELaserType.LaserChirurgical: result = new LaserVisualChirurgical(laser); break;
            case Laser.ELaserType.LaserMicrowaves: result = new LaserVisualMicrowaves(laser); break;
            case Laser.ELaserType.LaserGrapnel: result = new LaserVisualGrapnel(laser); break;
            case Laser.ELaserType.LaserElectric: result = new LaserVisualElectric(laser); break;
            case Laser.ELaserType.LaserElectricShort: result = new LaserVisualElectricShort(laser); break;
            case Laser.ELaserType.LaserGrapnelFlux: result = new LaserVisualGrapnelFlux(laser); break;
            default: result = new LaserVisualBase(laser); break;
        }

        if (generated)
        {
            result.AdditionnalPosZ = c_GeneratedAddPosZ;
            result.Transition = ETransition.None;
        }

        return result;
    }

    /// <summary>
    /// Initialization: takes a behaviour from the pool and shows the laser, open.
    /// </summary>
    public virtual void Initialize()
    {
        if (m_LaserBehaviour == null)
        {
            if (s_LaserFactory == null)
            {
                s_LaserFactory = GameManager.Instance.EquipmentFact.GetFactoryOfType<LaserBehaviour>();
            }
            m_LaserBehaviour = s_LaserFactory.GetElement();
            if (m_LaserBehaviour == null)
            {
                XKLog.Log("Error", string.Format("LaserVisual :: Initialize -> no free laser behaviour for {0}", m_Laser.LaserType));
                return;
            }

            DistortingSprite sprite = m_LaserBehaviour.Sprite;
            if (s_BaseWidth <= 0f)
            {
                s_BaseWidth = (sprite != null && sprite.dimensions.x > 0f) ? sprite.dimensions.x : c_DefaultWidth;
            }

            m_LaserBehaviour.ActiveLaser = this;
            m_Shift = UnityEngine.Random.Range(0f, RandomizedShiftStart);
            m_TransitionCoef = 1f;

            tk2dSpriteAnimator animator = m_LaserBehaviour.SpriteAnimator;
            string clipName = ClipName;
            if (animator != null && !string.IsNullOrEmpty(clipName))
            {
                animator.Play(clipName);
            }

            tk2dSprite laserEnd = m_LaserBehaviour.LaserEndSprite;
            if (laserEnd != null)
            {
                bool enabledEnd = m_Laser.EnabledLaserEnd;
                laserEnd.gameObject.SetActive(enabledEnd);
                tk2dSpriteAnimator endAnimator = m_LaserBehaviour.LaserEndSpriteAnimator;
                if (enabledEnd && endAnimator != null && !string.IsNullOrEmpty(m_Laser.LaserEndClipName))
                {
                    endAnimator.Play(m_Laser.LaserEndClipName);
                }
            }

            ApplyColor();
            ApplyShown();
        }

        m_Dirty = false;
        UpdateLaserTransform(m_LaserBehaviour, true);
    }

    /// <summary>
    /// Shutdown: gives the behaviour back to the pool.
    /// </summary>
    public virtual void Shutdown()
    {
        if (m_LaserBehaviour == null)
        {
            return;
        }

        tk2dSprite laserEnd = m_LaserBehaviour.LaserEndSprite;
        if (laserEnd != null)
        {
            laserEnd.gameObject.SetActive(false);
        }
        tk2dSpriteAnimator animator = m_LaserBehaviour.SpriteAnimator;
        if (animator != null)
        {
            animator.Stop();
        }

        m_LaserBehaviour.ActiveLaser = null;
        s_LaserFactory.ReleaseElement(m_LaserBehaviour);
        m_LaserBehaviour = null;
        m_BoundsParts = null;
    }

    #endregion

    #region visual / display stuff

    /// <summary>
    /// State update: shifting, then the sprite and the bounds parts follow the laser.
    /// </summary>
    public virtual void Update()
    {
        if (m_LaserBehaviour == null)
        {
            return;
        }

        if (m_Run == ERun.Shifting)
        {
            m_Shift += ShiftingSpeed * m_BoostShiftingFactor * Time.deltaTime;
            DistortingSprite sprite = m_LaserBehaviour.Sprite;
            if (sprite != null)
            {
                float period = sprite.CurrentSprite.untrimmedBoundsData[1].y;
                if (period > 0f)
                {
                    m_Shift = Mathf.Repeat(m_Shift, period);
                }
                sprite.Shift = m_Shift;
            }
        }

        bool force = m_Dirty;
        m_Dirty = false;
        UpdateLaserTransform(m_LaserBehaviour, force);
    }

    /// <summary>
    /// Transition in.
    /// </summary>
    /// <param name="time">Time elapsed since transition begining.</param>
    public virtual void UpdateTransitionIn(float time)
    {
        m_TransitionCoef = Mathf.Clamp01(time / TransitionInDuration);
    }

    /// <summary>
    /// Transition out.
    /// </summary>
    /// <param name="time">Time elapsed since transition begining.</param>
    public virtual void UpdateTransitionOut(float time)
    {
        m_TransitionCoef = 1f - Mathf.Clamp01(time / TransitionOutDuration);
    }

    /// <summary>
    /// Is the visual running this way?
    /// </summary>
    public bool Is(ERun run)
    {
        return m_Run == run;
    }

    /// <summary>
    /// Nearest point of the laser (from its start to its end) to a position.
    /// </summary>
    public Vector3 FindNearestPoint(Vector3 position)
    {
        Vector3 start = m_LaserBehaviour != null ? m_LaserBehaviour.transform.position : m_Laser.StartPos;
        Vector3 direction = Direction;
        float along = Mathf.Clamp(Vector2.Dot(position - start, direction), 0f, VisualLength);
        Vector3 result = start + direction * along;
        result.z = start.z;
        return result;
    }

    /// <summary>
    /// Places the behaviour at the laser's start, turned toward its direction (only when they
    /// changed, or when forced: in between it follows the laser's parent), sizes its sprite and
    /// cuts the laser into bounds parts.
    /// </summary>
    protected void UpdateLaserTransform(LaserBehaviour behaviour)
    {
        UpdateLaserTransform(behaviour, true);
    }

    private void UpdateLaserTransform(LaserBehaviour behaviour, bool force)
    {
        if (behaviour == null)
        {
            return;
        }

        Transform t = behaviour.transform;
        Transform parent = m_Laser.Parent;
        if (parent != null && t.parent != parent)
        {
            t.parent = parent;
        }

        Vector3 startPos = m_Laser.StartPos;
        Vector3 direction = m_Laser.RealDirection;
        direction.z = 0f;
        if (force || startPos != m_AppliedStartPos || direction != m_AppliedDirection)
        {
            m_AppliedStartPos = startPos;
            m_AppliedDirection = direction;
            t.position = startPos;
            if (direction.sqrMagnitude > 0.000001f)
            {
                t.rotation = Quaternion.LookRotation(Vector3.forward, direction.normalized);
            }
        }

        Vector3 pos = t.position;
        pos.z = PosZ + m_AdditionnalPosZ;
        t.position = pos;

        float length = VisualLength;
        float width = VisualWidth;
        DistortingSprite sprite = behaviour.Sprite;
        if (sprite != null)
        {
            sprite.dimensions = new Vector2(width, length);
        }
        tk2dSprite laserEnd = behaviour.LaserEndSprite;
        if (laserEnd != null && laserEnd.gameObject.activeSelf)
        {
            laserEnd.transform.localPosition = new Vector3(0f, length, 0f);
        }

        ComputeBoundsParts(t, length, width);
    }

    private void ComputeBoundsParts(Transform t, float length, float width)
    {
        int count = length > 0f ? Mathf.CeilToInt(length / c_BoundsPartLength) : 0;
        if (m_BoundsParts == null || m_BoundsParts.Length != count)
        {
            m_BoundsParts = new SLaserBoundsPart[count];
        }

        Vector2 start = t.position;
        Vector2 up = t.up;
        up = up.sqrMagnitude > 0.000001f ? up.normalized : Vector2.up;
        Vector2 halfRight = new Vector2(up.y, -up.x) * (width * 0.5f);
        bool fromEnd = BoundsPartEnds;
        for (int i = 0; i < count; i++)
        {
            float from, to;
            if (fromEnd)
            {
                to = length - i * c_BoundsPartLength;
                from = Mathf.Max(to - c_BoundsPartLength, 0f);
            }
            else
            {
                from = i * c_BoundsPartLength;
                to = Mathf.Min(from + c_BoundsPartLength, length);
            }
            Vector2 bottom = start + up * from;
            Vector2 top = start + up * to;
            m_BoundsParts[i].Set(top - halfRight, bottom - halfRight, top + halfRight, bottom + halfRight);
        }
    }

    private void ApplyColor()
    {
        if (m_LaserBehaviour == null)
        {
            return;
        }
        Color color = m_VisualColor;
        color.a = m_Alpha;
        if (m_LaserBehaviour.Sprite != null)
        {
            m_LaserBehaviour.Sprite.color = color;
        }
        if (m_LaserBehaviour.LaserEndSprite != null)
        {
            m_LaserBehaviour.LaserEndSprite.color = color;
        }
    }

    private void ApplyShown()
    {
        if (m_LaserBehaviour == null)
        {
            return;
        }
        Renderer[] renderers = m_LaserBehaviour.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = m_Shown;
        }
    }

    #endregion

    #region properties

    /// <summary>
    /// Durations of the transitions, and waiting before each starts.
    /// </summary>
    public float TransitionInDuration
    {
        get { return c_TransitionInDuration; }
    }

    public float TransitionOutDuration
    {
        get { return c_TransitionOutDuration; }
    }

    public float WaitingDurationToStartTransitionIn
    {
        get { return 0f; }
    }

    public float WaitingDurationToStartTransitionOut
    {
        get { return 0f; }
    }

    /// <summary>
    /// The visual opens once the previous laser is closed.
    /// </summary>
    public bool StartingTransitionInAfterTransitionOut
    {
        get { return true; }
    }

    /// <summary>
    /// Units per second.
    /// </summary>
    public virtual float ShiftingSpeed
    {
        get { return c_ShiftingSpeed; }
    }

    /// <summary>
    /// Laser Clip name.
    /// </summary>
    public virtual string ClipName
    {
        get { return m_Laser.GetClipName(1); }
    }

    /// <summary>
    /// Main laser body sprite (null while the laser does not run).
    /// </summary>
    public virtual tk2dBaseSprite Sprite
    {
        get { return m_LaserBehaviour != null ? m_LaserBehaviour.Sprite : null; }
    }

    /// <summary>
    /// Bounds parts array (null while the laser does not run).
    /// </summary>
    public virtual SLaserBoundsPart[] BoundsParts
    {
        get { return m_BoundsParts; }
    }

    /// <summary>
    /// Are flags dirty? (the laser's geometry changed: replace the sprite on the next update)
    /// </summary>
    public virtual bool Dirty
    {
        set { m_Dirty = value; }
    }

    public virtual Color VisualColor
    {
        get { return m_VisualColor; }
        set
        {
            m_VisualColor = value;
            ApplyColor();
        }
    }

    public virtual float Alpha
    {
        get { return m_Alpha; }
        set
        {
            m_Alpha = value;
            ApplyColor();
        }
    }

    public virtual float BoostShiftingFactor
    {
        set { m_BoostShiftingFactor = value; }
    }

    public virtual bool Shown
    {
        get { return m_Shown; }
        set
        {
            m_Shown = value;
            ApplyShown();
        }
    }

    public virtual float Scale
    {
        set { m_Scale = value; }
    }

    public virtual ETransition Transition
    {
        set { m_Transition = value; }
    }

    public virtual float AdditionnalPosZ
    {
        set { m_AdditionnalPosZ = value; }
    }

    /// <summary>
    /// Laser pos Z.
    /// </summary>
    protected virtual float PosZ
    {
        get { return c_PosZ; }
    }

    /// <summary>
    /// Are bounds parts built from the laser's end (the shorter part at its start)?
    /// </summary>
    protected virtual bool BoundsPartEnds
    {
        get { return false; }
    }

    /// <summary>
    /// Largest random shift at start.
    /// </summary>
    protected virtual float RandomizedShiftStart
    {
        get { return c_RandomizedShiftStart; }
    }

    /// <summary>
    /// Openness applied by the transitions to the scaled side.
    /// </summary>
    private float OpenCoef(EStart scaledSide)
    {
        return (m_Transition == ETransition.Flip && m_Start == scaledSide) ? m_TransitionCoef : 1f;
    }

    private float VisualLength
    {
        get { return Mathf.Max(m_Laser.RealLength, 0f) * OpenCoef(EStart.ZeroSized); }
    }

    private float VisualWidth
    {
        get
        {
            float widthFactor = m_Laser.RealWidth / Mathf.Max(m_Laser.PixelWidthBase, 1);
            float baseWidth = s_BaseWidth > 0f ? s_BaseWidth : c_DefaultWidth;
            return baseWidth * widthFactor * m_Scale * OpenCoef(EStart.ZeroSizeCentered);
        }
    }

    private Vector3 Direction
    {
        get
        {
            Vector3 direction = m_LaserBehaviour != null ? m_LaserBehaviour.transform.up : m_Laser.RealDirection;
            direction.z = 0f;
            return direction.sqrMagnitude > 0.000001f ? direction.normalized : Vector3.up;
        }
    }

    #endregion

    #endregion
}
