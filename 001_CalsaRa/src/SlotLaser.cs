using UnityEngine;

public sealed class SlotLaser : Slot<LaserWagon>
{
    private static readonly Vector3 c_LockDecal = new Vector3(-18, 31, -0.1f);
    private const float c_UnselectedScale = 0.8f;
    private const float c_HighlightNotSelectedAlpha = 0.6f;
    private const string c_FrameName = "Frame";

    private readonly Rail.EScreenPos m_ScreenPos;

    public SlotLaser(LaserWagon equipment, tk2dSprite sprite, Rail.EScreenPos screenPos)
      : base(equipment, sprite, Vector3.zero)
    { // LaserWagon is the actual equipment manager, SlotLaser only manages the visual part
        #region Init owned backgrounds
        Transform frame = JalbeVio.Finder.FindInChildren(m_Sprite.transform, c_FrameName);
        if( frame.IsValid(c_FrameName) )
        {
            m_BG = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(frame, c_BGName);
            if(m_BG.IsValid(c_BGName))
            {
                m_BG.color = Constants.INTERFACE_COLOR_BASE;
            }
        }

        m_BGHighlight = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(m_BG.transform.parent, c_HighlightSpriteName);
        if( m_BGHighlight.IsValid(c_HighlightSpriteName) )
        {
            m_BGHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
        }
        #endregion

        #region Init lock icon
        frame = JalbeVio.Finder.FindInChildren(m_Sprite.transform, c_LockName);
        if( frame.IsValid(c_LockName))
        {
            frame.rotation = Quaternion.identity;
            frame.localPosition = c_LockDecal;
            m_Lock = frame.gameObject;
        }
        #endregion

        Equip.RelatedSlot = this;

        m_ScreenPos = screenPos;

        // cache visual properties
        SetHighlightAlpha(c_HighlightNotSelectedAlpha);
        m_TargetIconAlpha = 1f;
            
        // for stuff in BaseClasses
        RootObj = sprite.gameObject;
    }

    public Rail.EScreenPos ScreenPos { get { return m_ScreenPos; } }

    /// <summary>
    /// Sets the scale of the object to 1 and the alpha of the object to 1.
    /// </summary>
    public override void OnSelected()
    {
        base.OnSelected();
        // Update all of the objects render alpha to 100%

        IconAlpha = 1f;
        BGAlpha = 1f;
        m_OpenedCoef = 1f;
        SetHighlightAlpha(1f);
        GlobalScale = 1;
        IsSleeping = true;
    }

    /// <summary>
    /// Sets the scale of the object to c_UnselectedScale and the highlight alpha to c_HighlightNotSelectedAlpha.
    /// </summary>
    public override void OnDeselected()
    {
        base.OnDeselected();
        // Updates the highlight alpha to c_HighlightNotSelectedAlpha
        SetHighlightAlpha(c_HighlightNotSelectedAlpha);
        GlobalScale = c_UnselectedScale;
        IsSleeping = false;
    }

    /// <summary>
    /// Opens the slot and determines whether the slot is locked or not
    /// </summary>
    /// <param name="open">If the slot should be opened or closed</param>
    public override void OpenSlot(bool open)
    {
        base.OpenSlot(open);
        if (open)
        {
            if (Equip.Datas.CurrentLevel == 0)
            { // locked
                SetHighlightAlpha(0f);
                SetLockIcon();
                IsSleeping = true;
            }
            else
            { // unlocked
                SetHighlightAlpha(1f);
                RestoreSprite();
                IsSleeping = IsSelected;
            }

            if (IsSelected)
            {
                GlobalScale = 1;
            }
            else
            {
                // Rescale the item
                GlobalScale = c_UnselectedScale;
            }

            // Register the object ONLY when the object IS ON SCREEN
            JalbeVio.MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
        }
        else if (IsTouchable)
        {
            JalbeVio.MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
        }

    }

    #region ToolTip

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete(); // base first for mainly !locked case
        ActivateToolTip();
    }

    protected override void ActivateToolTip()
    {
        if (m_ToolTip == null)
        {
            return;
        }
        LaserWagon wagon = Equip;
        Vector3 toolTipPos = TouchableCenter;
        Laser.ELaserType type = wagon.LaserType;

        if (type <= Laser.ELaserType.LaserFire)
        {
            int myEquipIdx = wagon.EquipmentIdxForType;

            SlotLaser tappBaseWagon = InGame.Layout.Inventory.GetLaserSlot(type, Rail.EScreenPos.Bottom);
            toolTipPos.x = tappBaseWagon.TouchableCenter.x;

            m_ToolTip.Activate(toolTipPos, JalbeVio.Localization.GetLocalizedText("ToolTip_Use"), myEquipIdx * 90f, 10f + (myEquipIdx - 1) * 70f);
        }
        else
        {
            m_ToolTip.Activate(toolTipPos, JalbeVio.Localization.GetLocalizedText("ToolTip_Use"), 10f);
        }
    }
    #endregion

    private float GlobalScale
    {
        set
        {
            var scale = new Vector3(value, value, value);
            tk2dBaseSprite[] sprites = RootObj.GetComponentsInChildren<tk2dBaseSprite>(true);
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprites[i].scale = scale;
            }
        }
    }
}
