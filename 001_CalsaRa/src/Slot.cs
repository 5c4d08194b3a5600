/*
 * Base for an inventory slot that shows one piece of equipment and opens or closes with an
 * animated fade driven by touch. Taps and slides arrive through the touch interfaces and go
 * through OpenSlotWithAnimInternal, which first notifies the in-game state and then flips IsOpened
 * and starts the Display coroutine. Display sets OpenedCoef each frame, which scales icon,
 * background and highlight alpha. Per-slot flags live in one byte mask, and Update keeps the
 * highlighter entry in step with whether the equipment is unlocked and not yet seen. Derived
 * classes assign m_BG, m_BGHighlight and m_Lock before these members are used.
 */
using System;
using System.Collections;
using UnityEngine;
using JalbeVio;
using JalbeVio.UI;

public abstract class Slot<T> : XKObject, IToolTipOwner, ISlidable, ITouchable
    where T : Equipment
{
    protected const float c_IconUnavailableAlpha = 0.5f;
    protected const float c_HighlightUnavailableAlpha = 0.2f;

    private const float c_MaxThreshold = 70f;
    private const float c_MaxSqrThreshold = c_MaxThreshold * c_MaxThreshold;
    private const float c_OpenCloseDurationReverse = 10f;

    protected const string c_BGName = "BG";
    protected const string c_HighlightSpriteName = "Highlight";
    private const string c_BWName = "_BW";
    protected const string c_LockName = "Lock";

    /// <summary>
    /// Bit flags kept in m_BoolsMask. Count is 0x09, the IsSelected and AddedToHighlighter bits
    /// together, so SetBool(EBools.Count, false) clears just those two.
    /// </summary>
    [Flags]
    public enum EBools : byte
    {
        None = 0,
        IsSelected  = 0x01,
        IsOpened    = 0x02,
        Opening     = 0x04,
        AddedToHighlighter = 0x08,
        Count = 0x09
    }

    /// <summary>
    /// Current sprite name plus "_BW", captured at construction and shown by SetLockIcon.
    /// </summary>
    private readonly string m_BWSpriteName;

    /// <summary>
    /// Static in a generic class, so one cached instance per T, filled lazily by InGame.
    /// </summary>
    private static InGameState s_InGameState;

    private readonly T m_Equipment;
    protected readonly EquipmentFSM m_EquipmentFsm;
    protected readonly tk2dSprite m_Sprite;
    /// <summary>
    /// Original sprite id, restored by RestoreSprite after SetLockIcon swapped the icon.
    /// </summary>
    private readonly int m_SpriteId;
    protected tk2dBaseSprite m_BG;
    protected tk2dBaseSprite m_BGHighlight;
    /// <summary>
    /// Closed-state slide direction; OpenSlot flips it so the next slide goes the other way.
    /// </summary>
    protected readonly Vector3 m_SlideDirectionBase;

    private GameObject m_RootObj;
    protected GameObject m_Lock;

    /// <summary>
    /// Alpha the icon reaches when fully open; OpenedCoef multiplies it by the opening progress.
    /// </summary>
    protected float m_TargetIconAlpha;
    private float m_TargetHighlightAlpha;

    private EBools m_BoolsMask;
    /// <summary>
    /// Current opening progress from 0 (closed) to 1 (open); Display starts its interpolation from
    /// this value.
    /// </summary>
    protected float m_OpenedCoef;

    protected ToolTip m_ToolTip;

    protected abstract void ActivateToolTip();

    protected Slot(T equipment, tk2dSprite sprite, Vector3 slideDirBase)
    {
        m_Equipment = equipment;
        // The cast assumes the equipment's FSM is an EquipmentFSM; any other type throws
        // InvalidCastException here.
        m_EquipmentFsm = (EquipmentFSM)m_Equipment.GetFSM();

        m_Sprite = sprite;

        m_SpriteId = sprite.spriteId;
        m_BWSpriteName = string.Format("{0}{1}", sprite.CurrentSprite.name, c_BWName);

        m_Sprite.gameObject.SetActive(false);

        m_SlideDirectionBase = slideDirBase;
        WantedSlideDirection = slideDirBase;

        // Both flags are cleared in one call because SetBool masks with the combined bits.
        SetBool(EBools.IsSelected | EBools.IsOpened, false);
    }

    public T Equip{ get { return m_Equipment; } }

    public tk2dBaseSprite BGSprite{ get{ return m_BG; } }

    public bool IsSelected{ get { return IsBool(EBools.IsSelected); } set { SetBool(EBools.IsSelected, value); } }

    public float IconAlpha
    {
        get{ return m_Sprite.color.a; }
        set{ m_Sprite.SetAlpha(value); }
    }

    public float BGAlpha
    {
        get{ return m_BG.color.a; }
        set
        {
            m_BG.SetAlpha(value);
            // Below 0.001 the background object is also deactivated, and it is reactivated once
            // the alpha rises again.
            if (value < 0.001f)
            {
                if (m_BG.gameObject.activeSelf)
                {
                    m_BG.gameObject.SetActive(false);
                }
            }
            else if (!m_BG.gameObject.activeSelf)
            {
                m_BG.gameObject.SetActive(true);
            }
        }
    }

    public float HighlightAlpha
    {
        get{ return m_BGHighlight.color.a; }
        set
        {
            m_BGHighlight.SetAlpha(value);
            if (value < 0.001f)
            {
                if (m_BGHighlight.gameObject.activeSelf)
                {
                    m_BGHighlight.gameObject.SetActive(false);
                }
            }
            else if (!m_BGHighlight.gameObject.activeSelf)
            {
                m_BGHighlight.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Stores the target even while closed, so OpenSlot and OpenedCoef can apply it later; a closed
    /// slot shows 0.
    /// </summary>
    public void SetHighlightAlpha(float a)
    {
        m_TargetHighlightAlpha = a;
        HighlightAlpha = IsOpened? a : 0f;
    }

    public void RestoreSprite()
    {
        if (m_Sprite.spriteId != m_SpriteId)
        {
            m_Sprite.SetSprite(m_SpriteId);
        }

        // m_Lock is dereferenced without a null check, so the derived constructor must have
        // assigned it.
        if (m_Lock.activeSelf)
        {
            m_Lock.SetActive(false);
        }
    }

    public void SetLockIcon()
    {
        m_Sprite.SetSprite(m_BWSpriteName);

        if (!m_Lock.activeSelf)
        {
            m_Lock.SetActive(true);
        }
    }

    public bool IsLocked()
    {
        return Equip.GetFSM().IsInState<LockedState>();
    }

    protected GameObject RootObj{ get{ return m_RootObj; } set { m_RootObj = value; } }

    protected InGameState InGame{ 
        get
        {
            if (null == s_InGameState)
            {
                s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            }
            return s_InGameState;
        }
    }

    /// <summary>
    /// BG alpha follows the coefficient directly, while icon and highlight scale their targets;
    /// e.g. a coef of 0.5 with target icon alpha 0.5 gives an icon alpha of 0.25.
    /// </summary>
    protected virtual float OpenedCoef
    {
        set 
        { 
            m_OpenedCoef = value;
            IconAlpha = m_TargetIconAlpha * value;
            BGAlpha = value;
            HighlightAlpha = m_TargetHighlightAlpha * value;
        }
    }

    protected bool IsOpened{ get{ return IsBool(EBools.IsOpened); } set{ SetBool(EBools.IsOpened, value); } }

    /// <summary>
    /// All bits of b must be set, so a combined mask returns true only when every flag in it is on.
    /// </summary>
    protected bool IsBool(EBools b){ return (m_BoolsMask & b) == b; }
    protected void SetBool(EBools b, bool value)
    {
        if (value)
        {
            m_BoolsMask |= b;
        }
        else
        {
            m_BoolsMask &= ~b;
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        Equip.Initialize();

        // Starts fully collapsed and transparent, which also deactivates the BG and highlight
        // objects through their alpha setters.
        OpenedCoef = 0f;
    }

    /// <summary>
    /// Sets state and targets immediately; the visual fade is driven separately by Display when
    /// called through OpenSlotWithAnim.
    /// </summary>
    public virtual void OpenSlot(bool open)
    {
        IsOpened = open;
        if (open)
        {
            IconAlpha = m_TargetIconAlpha;
            HighlightAlpha = m_TargetHighlightAlpha;
            WantedSlideDirection = -m_SlideDirectionBase;
            InGame.Layout.Inventory.OnSlotOpened(Equip);
        }
        else
        {
            WantedSlideDirection = m_SlideDirectionBase;
        }
    }

    public virtual void OnSelected()
    {
        SetBool(EBools.IsSelected | EBools.IsOpened, true);
        InGame.OnSlotSelected(this);
    }

    public virtual void OnDeselected()
    {
        IsSelected = false;
        // Re-registers for touches only while the inventory is open and the slot is not already
        // registered.
        if (InGame.Layout.Inventory.IsOpened() && !IsTouchable)
        {
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
        }
    }

    public override void Update()
    {
        base.Update();
        UpdateHighlight();

        // The highlight is refreshed before the equipment FSM runs, so it reflects last frame's
        // locked/seen state.
        Equip.UpdateFSM();
    }

    public override void Shutdown()
    {
        base.Shutdown();

        if (IsTouchable)
        {
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
        }

        Equip.Release();
        
        // Only removes the highlight if UpdateHighlight had added it, keeping Add and Remove
        // paired.
        if (IsBool(EBools.AddedToHighlighter))
        {
            MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter().Remove(m_BGHighlight);
        }
        SetBool(EBools.Count, false);
    }

    public void OpenSlotWithAnim(bool b)
    {
        // Ignores a request for the state the slot is already in, so the coroutine and tooltip are
        // not restarted.
        if (IsOpened == b)
        {
            return;
        }

        // Marks an animated open in progress; OnTapped ignores taps on an open slot until
        // OnBeganTouch clears this at the next touch.
        SetBool(EBools.Opening, true);

        OpenSlot(b);
        StartDisplayCoroutine(b);

        if (null != m_ToolTip)
        {
            m_ToolTip.Deactivate();
        }
    }

    public void StartDisplayCoroutine(bool b)
    {
        CoroutineManager.Instance.StartCoroutine(Display(b), this, true);
    }

    public virtual void SetToolTip(ToolTip toolTip)
    {
        m_ToolTip = toolTip;
    }

    #region ITouchable

    public virtual Vector3 TouchableCenter
    {
        get
        {
            return m_Sprite.transform.position;
        }
    }

    public Vector3 TouchPos{ get; set; }

    public Vector3 Velocity{ get; set; }

    public string TouchableName
    {
        get
        {
            return "Tuto_" + Equipment.GetEquipmentName(Equip.EquipmentType, Equip.EquipmentIdxForType);
        }
    }

    /// <summary>
    /// Returns the squared value, 70 * 70 = 4900.
    /// </summary>
    public float TouchedThreshold{ get { return c_MaxSqrThreshold; } }
    public bool IsTouched{ get; set; }
    public bool HasTouchMoved{ get; set; }
    public int FingerId{ get; set; }
    public int Priority{ get; set; }
    public bool IsTouchable{get;set;}
    public bool IsSleeping{get;set;}
    public bool BeganTouchOutsideEnabled{ get { return true; } }

    public void OnBeganTouch()
    {
        SetBool(EBools.Opening, false);
    }

    public void OnReleaseTouch()
    {
    }

	public void OnTapped()
	{
		// On an open slot a tap first deselects every item and then uses the equipment only if
		// this slot was not already selected, so a second tap on a selected slot just deselects
		// it.
		if (IsOpened)
			{
			if (!IsBool(EBools.Opening))
				{

				bool wasSelected = IsSelected;

				// Deselect all other items
				InGame.Layout.Inventory.SelectItem( null );

				// Use if it wasn't selected
				if (!wasSelected)
					{
					m_EquipmentFsm.OnTouched();
					}
				}
			}
		else
			{
			T equip = Equip;
			// Opening a slot counts as seeing the equipment, which stops UpdateHighlight from
			// highlighting it again.
			equip.AlreadySaw = true;

			OpenSlotWithAnimInternal( true );
			}
    }

    public bool IsMine(ITouchable touchable)
    {
        // The as-cast yields null for other touchable types, so only this same instance matches.
        return touchable as Slot<T> == this;
    }

     #endregion


    #region ISlidable

    public Vector3 FirstTouchPos{ get; set; }
    public Vector3 WantedSlideDirection{ get; set; }
    public bool HasBeenSlided{ get; set; }

    public void OnSlide()
    {
        Inventory inventory = InGame.Layout.Inventory;
        // A closed slot treats a slide like a tap and opens; an open slot reacts only while the
        // inventory is closed, closing if unselected or clearing selection if selected.
        if (!IsOpened)
        {
            OnTapped();
        }
        else if (!inventory.IsOpened())
        {
            if (!IsSelected)
            {
                OpenSlotWithAnimInternal(false);
            }
            else
            {
                inventory.SelectItem(null);
            }
        }
    }
    #endregion


    #region Coroutines

    protected virtual void OnOpenComplete()
    {
        m_Sprite.gameObject.SetActive(true);
    }
    protected virtual void OnCloseComplete()
    {
        m_Sprite.gameObject.SetActive(false);
    }


    /// <summary>
    /// Notifies the in-game state before changing the slot so it sees the pre-change state.
    /// </summary>
    protected void OpenSlotWithAnimInternal(bool b)
    {
        InGame.OnSlotOpen(this, b);
        OpenSlotWithAnim(b);
    }

    private IEnumerator Display(bool b)
    {
        float coefEnd = b? 1f: 0f;
        float initialCoef = m_OpenedCoef;

        // The duration is 0.1 s per unit of travel; opening from 0 to 1 lasts 0.1 s.
        float timer = Mathf.Abs(coefEnd - initialCoef) * 0.1f;

        while (true)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                OpenedCoef = coefEnd;
                if (coefEnd < 0.5f)
                {
                    OnCloseComplete();
                }
                else
                {
                    OnOpenComplete();
                }
                yield break;
            }

            // timer * 10 runs from the travel distance down to 0, so a full open from 0 passes
            // OpenedCoef 1.0 then 0.5 after 0.05 s, then snaps to exactly 1 when timer goes
            // negative.
            OpenedCoef = Mathf.Lerp(coefEnd, initialCoef, timer * c_OpenCloseDurationReverse);
            yield return null;
        }
    }

    #endregion

    #region Highlight

    private void UpdateHighlight()
    {
        // Unlocked equipment not yet seen gets a highlight, added to the highlighter once; the
        // flag prevents duplicate adds and guards the removal when the condition ends.
        if (!IsLocked() && !Equip.AlreadySaw)
        {
            if (!m_BGHighlight.gameObject.activeSelf)
            {
                m_BGHighlight.gameObject.SetActive(true);
            }

            if (!IsBool(EBools.AddedToHighlighter))
            {
                MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter().Add(m_BGHighlight);
                SetBool(EBools.AddedToHighlighter, true);
            }
        }
        else if (IsBool(EBools.AddedToHighlighter))
        {
            MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter().Remove(m_BGHighlight);
            SetBool(EBools.AddedToHighlighter, false);
        }
    }

    #endregion
}
