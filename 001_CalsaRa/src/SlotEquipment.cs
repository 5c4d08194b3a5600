/*
 * Concrete slot for items: it rebuilds the sprite hierarchy around an item frame, then drives
 * frame height, background, highlight, progress bar, count dots and tooltip from the base
 * open/close animation and selection. A SlotEquipmentFSM, whose starting state comes from the
 * equipment's own FSM state, is updated each frame after the base slot logic. Selection tints the
 * frame green and registers the icon, bar and highlight with the global highlighter; deselection
 * undoes this and restores the remembered or energy-warning frame colour. The tooltip text and
 * position are recomputed on every open, close, selection and production event through
 * ActivateToolTip.
 */
using UnityEngine;
using JalbeVio;

using JalbeVio.UI;
public sealed class SlotEquipment<T> : Slot<T>, IFSMOwner<SlotEquipment<T>>, ISlotEquipment
    where T : Item
{
    private const string c_ItemFrameSpriteName = "ItemFrame";
    private const string c_ItemPauseSpriteName = "ItemPause";
    private const string c_ItemCountName = "ItemCount";
    private const string c_ProgressBarSpriteName = "ProgressBar";
    private const string c_BGSpriteName = "ItemFrame_BG";

    /// <summary>
    /// Shared per T and set once, from the first constructed slot's highlight colour.
    /// </summary>
    private static Color s_HighlightColorBase;
    private static bool s_HighlightColorBaseSet = false;

    #region Item specifite params
    private static readonly Vector3 c_ItemPauseLocalPos = new Vector3(0f,0f,-0.1f);
    /// <summary>
    /// Lock icon offsets: index 0 for FieldItem equipment, index 1 for every other type.
    /// </summary>
    private static readonly Vector3[] c_ItemLockPositions = new Vector3[]{ new Vector3(30f, 19f, 0f) , new Vector3(16f,-25f, 0f)};
    private static readonly Color c_ItemFrameWarningColor = Color.red;   
    #endregion

    private readonly tk2dSlicedSprite m_ItemFrame;
    /// <summary>
    /// x is the collapsed frame height and y the authored full height; FrameDimensionY interpolates
    /// between them.
    /// </summary>
    private readonly Vector2 m_FrameDimensionsYLimits = Vector2.zero;

    private readonly tk2dSlicedSprite m_ItemFrameHighlight;
    private readonly Vector2 m_FrameGlowDimensionsYLimits = Vector2.zero;

    private readonly tk2dSlicedSprite m_ProgressBar;
    private readonly float m_BarDefaultBorderRight;
    private readonly float m_BarMaxDimensionsX;
    private readonly tk2dBaseSprite m_ItemPauseSprite;

    private readonly GameObject m_ItemCountRoot;
    private readonly GameObject[] m_ItemCounts;

    /// <summary>
    /// Remembered frame colour restored after selection or the energy warning ends.
    /// </summary>
    private Color m_CurrentItemFrameColor = Color.white;

    private const float c_IconLocalPosX = -3;
    private const float c_IconLocalPosY = -44;
    private const float c_ItemFrameMinDimensionY = 23f;
    private const float c_ItemFrameGlowMinDimensionY = 40f;

    private readonly SlotEquipmentFSM<T> m_FSM;
    private const float c_TouchableCenterDecal = 80f;
    /// <summary>
    /// Offset added to the touch centre while another equipment is selected; zero otherwise.
    /// </summary>
    private Vector3 m_CurrentTouchableCenterDecal;
    private const float c_ToolTipOpenedOffset = 65f;

    public SlotEquipment(T equipment, tk2dSprite sprite, Vector3 slideDir)
        : base(equipment, sprite, slideDir)
    {
        Transform t = Finder.FindInChildren(sprite.transform, c_ItemFrameSpriteName);
        if (t.IsValid(c_ItemFrameSpriteName))
        {
            // Swaps the hierarchy: the frame moves up to the sprite's former parent and the sprite
            // becomes its child, so the frame is the root that is returned as RootObj.
            t.parent = m_Sprite.transform.parent;
            m_Sprite.transform.parent = t;

            RootObj = t.gameObject;
            m_Sprite.transform.localPosition = new Vector3(c_IconLocalPosX, c_IconLocalPosY, m_Sprite.transform.localPosition.z);

            m_ItemFrame = t.GetComponent<tk2dSlicedSprite>();
            m_ItemFrame.IsValid(c_ItemFrameSpriteName);

            m_FrameDimensionsYLimits.x = c_ItemFrameMinDimensionY;
            // Frame height range: 23 when closed, the authored height when open.
            m_FrameDimensionsYLimits.y = m_ItemFrame.dimensions.y;
        }

        t = Finder.FindInChildren(sprite.transform, c_LockName);
        if (t.IsValid(c_LockName))
        {
            m_Lock = t.gameObject;
            t.rotation = Quaternion.identity;
            // Lock rotation is reset and its position chosen by equipment type, keeping the
            // authored z.
            Vector3 pos = Equip.EquipmentType == Equipment.EEquipmentType.FieldItem ? c_ItemLockPositions[0] : c_ItemLockPositions[1];
            pos.z = t.localPosition.z;
            t.localPosition = pos;
            m_Lock.SetActive(false);
        }

        m_BG = Finder.FindComponent<tk2dBaseSprite>(m_ItemFrame.transform, c_BGName);
        m_BG.SetSprite(c_BGSpriteName);
        BGColorRGB = Constants.INTERFACE_COLOR_BASE;
        // Hidden at start; the BGAlpha setter also deactivates the background object.
        BGAlpha = 0f;

        // Both fields point to the same sliced sprite: the base uses it for alpha, this class for
        // glow height.
        m_BGHighlight = m_ItemFrameHighlight = Finder.FindComponent<tk2dSlicedSprite>(m_ItemFrame.transform, c_HighlightSpriteName);
        m_BGHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;

        m_FrameGlowDimensionsYLimits.x = c_ItemFrameGlowMinDimensionY;
        m_FrameGlowDimensionsYLimits.y = m_ItemFrameHighlight.dimensions.y;

        m_ItemPauseSprite = Finder.FindComponent<tk2dBaseSprite>(sprite.transform, c_ItemPauseSpriteName);
        m_ItemPauseSprite.transform.localPosition = c_ItemPauseLocalPos;
        m_ItemPauseSprite.gameObject.SetActive(false);

        m_ProgressBar = Finder.FindComponent<tk2dSlicedSprite>(m_ItemFrame.transform, c_ProgressBarSpriteName);
        // The authored right border and full width are saved, then the bar is collapsed to zero
        // width and border until SetProgressBarDimensionsX fills it.
        m_BarDefaultBorderRight = m_ProgressBar.borderRight;
        m_ProgressBar.borderRight = 0;
        m_BarMaxDimensionsX = m_ProgressBar.dimensions.x;
        m_ProgressBar.dimensions = new Vector2(0f,m_ProgressBar.dimensions.y);

        t = Finder.FindInChildren(m_ItemFrame.transform, c_ItemCountName);
        if (t.IsValid(c_ItemCountName))
        {
            m_ItemCountRoot = t.gameObject;
            // Exactly four count indicators, looked up as children named "1" to "4".
            m_ItemCounts = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                string n = (i + 1).ToString();
                Transform sub = Finder.FindInChildren(t, n);
                if (sub.IsValid(n))
                {
                    m_ItemCounts[i] = sub.gameObject;
                }
            }

            UpdateItemCount();
        }

        m_FSM = new SlotEquipmentFSM<T>(this);

        // Only the first slot of this T records the colour; later assignments are ignored by the
        // setter.
        HighlightColorBase = m_BGHighlight.color;

        m_Sprite.gameObject.SetActive(false);
        m_ItemCountRoot.SetActive(false);
        // Collapses frame and glow to their minimum heights to match the closed state.
        FrameDimensionY = 0f;

        ResetTouchableCenterDecal();
    }

    #region Accessors

    /// <summary>
    /// Replaces only RGB; the current alpha is kept so fades are not disturbed.
    /// </summary>
    public Color IconColorRGB
    {
        set
        {
            Color c = value;
            c.a = m_Sprite.color.a;
            m_Sprite.color = c;
        }
    }

    public Color HighlightColorRGB
    {
        get { return m_BGHighlight.color; }
        set
        {
            Color c = value;
            c.a = m_BGHighlight.color.a;

            m_BGHighlight.color = c;
        }
    }

    /// <summary>
    /// Write-once static: the first value stays for every slot of this T.
    /// </summary>
    public Color HighlightColorBase{ get{ return s_HighlightColorBase; } private set { if (!s_HighlightColorBaseSet) { s_HighlightColorBase = value; s_HighlightColorBaseSet = true; } } }

    public Color BGColorRGB
    {
        set
        {
            Color c = value;
            c.a = BGAlpha;
            m_BG.color = c;
        }
    }
    public tk2dBaseSprite ItemPauseSprite{ get{ return m_ItemPauseSprite; } }
    public tk2dSlicedSprite ProgressBar{ get{ return m_ProgressBar; } }

    public Color CurrentItemFrameColor { get { return m_CurrentItemFrameColor; } set { m_CurrentItemFrameColor = value; } }
    /// <summary>
    /// Sets both the remembered colour and the frame, so the colour survives later restores.
    /// </summary>
    public Color ItemFramePersistentColor { get { return CurrentItemFrameColor; } set { CurrentItemFrameColor = ItemFrameColor = value; } }

    public Color ItemFrameColor { get { return m_ItemFrame.color; } set { m_ItemFrame.color = value; } }

    public float MaxProgressBarWidth{ get{ return m_BarMaxDimensionsX; } }
    public float DefaultProgressBarBorderRight { get { return m_BarDefaultBorderRight; } }

    #endregion



    #region Events

    public void SetIconSprite(string spriteName)
    {
        m_Sprite.SetSprite(spriteName);
    }

    public void SetIconAlpha(float a)
    {
        IconAlpha = m_TargetIconAlpha = a;
    }

    #endregion

    #region ITouchable

    public override Vector3 TouchableCenter
    {
        get
        {
            return Matht.AddXY(base.TouchableCenter, m_CurrentTouchableCenterDecal);
        }
    }

    #endregion

    #region Slot

    public override void Initialize()
    {
        base.Initialize();
        // The slot FSM's starting state follows the equipment state: locked, unavailable, or
        // produced when it is in the inventory; in any other state no initial state is set here.
        SimpleFSM<Equipment> equipmentFSM = Equip.GetFSM();
        if (equipmentFSM.IsInState<LockedState>())
        {
            m_FSM.InitializeFSM<SlotLockedState<T>>();
        }
        else if (equipmentFSM.IsInState<UnavailableState>())
        {
            m_FSM.InitializeFSM<SlotUnavailableState<T>>();
        }
        else if (equipmentFSM.IsInState<InInventoryState>())
        {
            m_FSM.InitializeFSM<SlotProducedState<T>>();
        }
    }

    public override void OnSelected()
    {
        // Opens a closed slot through the internal path first, so the in-game state is notified of
        // the open before the selection.
        if (!IsOpened)
        {
            OpenSlotWithAnimInternal(true);
        }
        base.OnSelected();

        HighlightAlpha = 1f;
        // Green marks selection; OnEnergyLow leaves the frame alone while selected.
        ItemFrameColor = Color.green;

        Highlighter h = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter();

        h.Add(m_BGHighlight);
        h.Add(m_ProgressBar);
        h.Add(m_Sprite);

        ActivateToolTip();
    }

    public override void OnDeselected()
    {
        // With the inventory closed the slot animates shut; with it open the slot stays visible
        // and only its icon tint is reset.
        if (IsOpened)
        {
            if (!InGame.Layout.Inventory.IsOpened())
            {
                // OpenSlot(false) re-enters OnDeselected while IsSelected is still true; the
                // nested call skips this block because IsOpened is already false by then.
                OpenSlotWithAnim(false);
            }
            else
            {
                IconColorRGB = Color.white;
            }
        }
        // Forces the open flag off in every case, including when the inventory kept the slot
        // visible.
        IsOpened = false;

        // Red while energy is in warning, otherwise the remembered persistent colour.
        ItemFrameColor = InGame.Energy.IsEnergyWarning? c_ItemFrameWarningColor : m_CurrentItemFrameColor;

        base.OnDeselected();

        Highlighter h = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter();

        h.Remove(m_BGHighlight);
        h.Remove(m_ProgressBar);
        h.Remove(m_Sprite);

        ActivateToolTip();
    }

    public override void OpenSlot(bool open)
    {
        base.OpenSlot(open);

        if (open)
        {
            Inventory inventory = InGame.Layout.Inventory;
            // Opening activates the equipment only when at least one is available and the
            // inventory is closed.
            if (Equip.AvailablesCount > 0 && !inventory.IsOpened())
            {
                Equip.ActivateEquipment();
            }
        }
        else if (IsSelected)
        {
            OnDeselected();
        }
    }

    public override void Update()
    {
        base.Update();

        
        m_FSM.UpdateFSM();

        // Count dots are redrawn only when the equipment flags a change, then the flag is reset.
        if (Equip.AvailablesCountUpdated)
        {
            UpdateItemCount();
            Equip.AvailablesCountUpdated = false;
        }

        // Reset every frame after m_FSM.UpdateFSM, so the flag lasts for one update of the slot
        // states.
        Equip.ProductionCoefUpdated = false;
    }

    public override void Shutdown()
    {
        base.Shutdown();
        m_FSM.Shutdown();
        // After the base shutdown the slot is closed and the frame and bar are returned to their
        // defaults, so a reused slot starts blank.
        OpenSlotWithAnim(false);
        ResetTouchableCenterDecal();

        ItemFramePersistentColor = Color.white;
        SetProgressBarDimensionsX(0f);
    }

    /// <summary>
    /// The same opening progress also sets the frame and glow heights.
    /// </summary>
    protected override float OpenedCoef { set { base.OpenedCoef = value; FrameDimensionY = value; } }

    #region Coroutines

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        if (!m_ItemCountRoot.activeSelf)
        {
            m_ItemCountRoot.SetActive(true);
        }

        // Registers as the inventory's open slot only once the open animation has finished.
        InGame.Layout.Inventory.OpenedSlot = this;
        ActivateToolTip();
    }
    protected override void OnCloseComplete()
    {
        base.OnCloseComplete();
        if (m_ItemCountRoot.activeSelf)
        {
            m_ItemCountRoot.SetActive(false);
        }

        IconColorRGB = Color.white;

        Inventory slotManager = InGame.Layout.Inventory;
        // Clears the inventory's reference only if it still points to this slot, so another slot
        // that opened in the meantime stays registered.
        if (slotManager.OpenedSlot == this)
        {
            slotManager.OpenedSlot = null;
        }
        ActivateToolTip();
    }

    #endregion

    #region ToolTip

    public override void SetToolTip(ToolTip toolTip)
    {
        base.SetToolTip(toolTip);
        ActivateToolTip();
    }

    protected override void ActivateToolTip()
    {
        if (null == m_ToolTip)
        {
            return;
        }

        // No tooltip while production is actively running; a paused production shows one.
        if (m_FSM.IsInState<SlotInProductionState<T>>() && !Equip.ProductionPaused)
        {
            return;
        }

        Equipment.EEquipmentType equipmentType = Equip.EquipmentType;

        Vector3 pos = m_Sprite.transform.position;
        // An open weapon slot shows its tooltip 65 units below the icon; other types show it 65
        // units to the right.
        if (IsOpened)
        {
            if (equipmentType == Equipment.EEquipmentType.Weapon)
            {
                pos.y -= c_ToolTipOpenedOffset;
            }
            else
            {
                pos.x += c_ToolTipOpenedOffset;
            }
        }

        string anim = null;
        string localizedName;
        bool isTrigger = true;
        // Text priority: selected gives Use with the equipment animation and isTrigger false,
        // closed gives Open, produced gives Select, anything else Produce.
        if (IsSelected)
        {
            localizedName = "ToolTip_Use";
            anim = Equip.ToolTipAnimationName;
            isTrigger = false;
        }
        else if (!IsOpened)
        {
            localizedName = "ToolTip_Open";
        }
        else if (m_FSM.IsInState<SlotProducedState<T>>())
        {
            localizedName = "ToolTip_Select";
        }
        else
        {
            localizedName = "ToolTip_Produce";
        }

        m_ToolTip.Activate(pos, Localization.GetLocalizedText(localizedName), 10f, anim, isTrigger);
    }

    public void OnProductionStart()
    {
        if (null != m_ToolTip)
        {
            m_ToolTip.Deactivate();
        }
    }

    /// <summary>
    /// Production pause shows the tooltip, resume hides it.
    /// </summary>
    public void OnProductionPause(bool b)
    {
        if (null == m_ToolTip)
        {
            return;
        }

        if (b)
        {
            ActivateToolTip();
        }
        else
        {
            m_ToolTip.Deactivate();
        }
    }

    public void OnProductionEnded()
    {
        // When production ends on an open slot with the inventory closed, the equipment is
        // activated right away.
        if (IsOpened && !InGame.Layout.Inventory.IsOpened())
        {
            Equip.ActivateEquipment();
        }

        ActivateToolTip();
    }

    #endregion

    #endregion

    /// <summary>
    /// Width is coef times the full width, e.g. 0.5 with a full width of 200 gives 100; the right
    /// border follows coef only while coef is at most the saved border.
    /// </summary>
    public void SetProgressBarDimensionsX(float coef)
    {
        m_ProgressBar.dimensions = new Vector2(coef * m_BarMaxDimensionsX, m_ProgressBar.dimensions.y);
        if (coef <= m_BarDefaultBorderRight)
        {
            m_ProgressBar.borderRight = coef;
        }
        // Near-empty values force a rebuild of the sliced sprite.
        if (coef < 0.001f)
        {
            m_ProgressBar.Build();
        }
    }

    public void OnOtherEquipmentSelected(bool b)
    {
        ResetTouchableCenterDecal();
        if (b)
        {
            // Shifts the touch centre opposite the closed slide direction, e.g. a base of (1,0,0)
            // gives (-80,0,0); TouchableCenter adds only its x and y.
            m_CurrentTouchableCenterDecal = -m_SlideDirectionBase * c_TouchableCenterDecal;
        }
    }

	public void OnEnergyLow( bool b )
		{
		// A selected slot keeps its green frame; the colour is applied at deselection instead.
		if (!IsSelected)
			ItemFrameColor = b ? c_ItemFrameWarningColor : m_CurrentItemFrameColor;
		}

    public SimpleFSM<SlotEquipment<T>> GetFSM()
    {
        return m_FSM;
    }

	#region Display

	private float FrameDimensionY
	{
		set
			{
			// Values within 0.001 of either end snap to the exact limits; between them, e.g. 0.5
			// with limits 23 and 83 gives a frame height of 53.
			bool open = value > 0.999f;
			bool close = value < 0.001f;
        
			Vector2 d = m_ItemFrame.dimensions;
			if (open)
				{
				d.y = m_FrameDimensionsYLimits.y;
				}
			else if (close)
				{
				d.y = m_FrameDimensionsYLimits.x;
				}
			else
				{
				d.y = Mathf.Lerp(m_FrameDimensionsYLimits.x, m_FrameDimensionsYLimits.y, value);
				}
			m_ItemFrame.dimensions = d;

			d = m_ItemFrameHighlight.dimensions;
			if (open)
				{
				d.y = m_FrameGlowDimensionsYLimits.y;
				}
			else if (close)
				{
				d.y = m_FrameGlowDimensionsYLimits.x;
				}
			else
				{
				d.y = Mathf.Lerp(m_FrameGlowDimensionsYLimits.x, m_FrameGlowDimensionsYLimits.y, value);
				}
			m_ItemFrameHighlight.dimensions = d;
			}
		}

    /// <summary>
    /// Shows the first AvailablesCount indicators, e.g. 2 lights "1" and "2"; counts of 4 or more
    /// light all four.
    /// </summary>
    private void UpdateItemCount()
    {
        int count = Equip.AvailablesCount;
        for (int i = 0; i < 4; i++)
        {
            m_ItemCounts[i].SetActive(i < count);
        }

    }


    #endregion
    #region Private Helpers

    private void ResetTouchableCenterDecal()
    {
        m_CurrentTouchableCenterDecal = Vector3.zero;
    }
    #endregion

    #region ISlotEquipment
    /// <summary>
    /// Explicit interface members forward to the base implementations.
    /// </summary>
    void ISlotEquipment.OpenSlotWithAnim(bool b) { OpenSlotWithAnim(b); }
    bool ISlotEquipment.IsSelected { get{ return IsSelected; } }
    #endregion
}
