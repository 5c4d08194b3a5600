/*
 * Builds and drives the in-game interface frame. The constructor instantiates the layout prefab
 * and sorts its batched sprites into glow, warning and ordinary groups. When the ToolTips node is
 * found, it also creates the inventory, the pause button and one tooltip for every
 * ToolTip.EToolTip value. Game events reach the public On* methods, which recolor or rescale the
 * sprite groups and rebuild the batcher, or move tooltips between owners. Tooltip owners are
 * chosen from per-type bit masks read from SaveManager, so a tooltip points at the first unlocked
 * slot whose bit is still clear. Initialize must run after construction, and tooltips get their
 * first owners only in OnWagonsStarted.
 */
using System.Collections.Generic;
using UnityEngine;
using SaveManager = JalbeVio.SaveManager;
using Finder = JalbeVio.Finder;
using JalbeVio.Asset;

public sealed class Layout : JalbeVio.XKObject
{
    /// <summary>
    /// Color the LayoutColor setter applies to the ordinary sprites while energy is not low;
    /// c_WarningColor replaces it while the energy warning runs.
    /// </summary>
    public static readonly Color c_NormalColor = Color.white;
    public static readonly Color c_WarningColor = Color.red;

    /// <summary>
    /// Resource path handed to AssetManager.InstantiatePrefab in the constructor; the sprite
    /// batcher, the Corner and the ToolTips node are all looked up under the instance it returns.
    /// </summary>
    private const string c_PathToPrefab = "Prefabs/Interface/InGame/Layout";

    /// <summary>
    /// Laser types up to and including this one get the single two-arrow Laser tooltip in
    /// InitializeToolTip. Types above it get LaserRight plus one of the LaserBottom variants.
    /// </summary>
    public const Laser.ELaserType c_LaserGroupToolTipLimit = Laser.ELaserType.LaserFire;

    /// <summary>
    /// Bit flags kept together in m_BoolsMask and read and written only through IsBool and SetBool.
    /// </summary>
    [System.FlagsAttribute]
    public enum EBools : byte
    {
        None = 0,

        IsHighlighted = 1 << 0,
        IsToolTipActivated = 1 << 1,
    }

    /// <summary>
    /// Every layout sprite is batched into this one mesh, so each color or matrix change below must
    /// be followed by Build before it shows.
    /// </summary>
    private readonly tk2dStaticSpriteBatcher m_SpriteBatcher;
    /// <summary>
    /// Sprites whose names end in _H, except the pause glow. LayoutGlowScale shows or hides them as
    /// a group.
    /// </summary>
    private readonly tk2dBatchedSprite[] m_LayoutGlowSprites;
    /// <summary>
    /// Sprites not claimed by any named case in the constructor's switch. They are the only ones
    /// LayoutColor recolors.
    /// </summary>
    private readonly tk2dBatchedSprite[] m_LayoutOtherSprites;

    /// <summary>
    /// Indexed by casting an EToolTip value to byte, so the array holds one slot per enum member
    /// before Count.
    /// </summary>
    private readonly ToolTip[] m_ToolTips = new ToolTip[(byte)ToolTip.EToolTip.Count];

    private readonly InGameState m_InGame;
    private readonly Inventory m_Inventory;
    private readonly Corner m_Corner;
    private readonly LayoutPause m_PauseButton;
    /// <summary>
    /// Kept out of both groups so that UpdateWarningEatenMapColor can recolor it on its own,
    /// unaffected by LayoutColor.
    /// </summary>
    private readonly tk2dBatchedSprite m_WarningEatenMap;

    /// <summary>
    /// Combination of EBools flags. Only IsHighlighted is read or written in the shown code.
    /// </summary>
    private EBools m_BoolsMask;

    /// <summary>
    /// Parents the prefab instance under root, then collects everything the other methods use.
    /// Glow, warning and pause sprites are found by their exact names, so renaming them in the
    /// prefab moves them into the ordinary group.
    /// </summary>
    public Layout(Transform root, InGameState inGame)
    {
        m_InGame = inGame;

        GameObject obj = AssetManager.Instance.InstantiatePrefab(c_PathToPrefab);
        obj.transform.parent = root;

        m_SpriteBatcher = Finder.FindComponent<tk2dStaticSpriteBatcher>(obj, "Layout", false);
        if (m_SpriteBatcher.IsValid("Layout"))
        {
            Vector3 pos = Vector3.zero;
            // Places the layout mesh at depth 3.2, while ToolTip puts its tooltips at 3.0.
            pos.z = 3.2f;
            m_SpriteBatcher.transform.position = pos;

            tk2dBatchedSprite pauseGlow = null;

            List<tk2dBatchedSprite> glowLayout = new List<tk2dBatchedSprite>();
            List<tk2dBatchedSprite> otherSprites = new List<tk2dBatchedSprite>();
            // Glow sprites are tinted with the base glow color before the first Build. The pause
            // glow is kept aside for LayoutPause, and LayoutWarning is held alone.
            foreach (tk2dBatchedSprite batchedSprite in m_SpriteBatcher.batchedSprites)
            {
                switch (batchedSprite.name)
                {
                    case "LayoutCornerLeft_H":
                    case "LayoutCornerTop_H":
                    case "LayoutLineLeft_H":
                    case "LayoutLineTop_H":
                    case "LayoutMenu_H":
                    case "LayoutWarning_H":
                        glowLayout.Add(batchedSprite);
                        batchedSprite.color = Constants.INTERFACE_GLOW_COLOR_BASE;
                        break;
                    case "LayoutPause_H":
                        pauseGlow = batchedSprite;
                        batchedSprite.color = Constants.INTERFACE_GLOW_COLOR_BASE;
                        break;
                    case "LayoutWarning":
                        m_WarningEatenMap = batchedSprite;
                        break;
                    default:
                        otherSprites.Add(batchedSprite);
                        break;
                }
            }

            // The first Build bakes the glow tints set in the loop.
            m_SpriteBatcher.Build();

            m_LayoutGlowSprites = glowLayout.ToArray();
            m_LayoutOtherSprites = otherSprites.ToArray();

            // Without a pause glow sprite no LayoutPause is created, and m_PauseButton stays null.
            if (pauseGlow.IsValid("LayoutPause"))
            {
                m_PauseButton = new LayoutPause(inGame, pauseGlow);
            }
        }

        m_Inventory = new Inventory(root);

        // Gives the corner a back-reference to this layout.
        m_Corner = Finder.FindComponent<Corner>(obj, "Corner");
        if (m_Corner.IsValid("Corner"))
        {
            m_Corner.SetLayout(this);
        }

        GameObject toolTipRoot = Finder.FindGameObject(obj, "ToolTips");

        // The two flags are passed on as finger and second. Cannon tooltips get a finger on their
        // only renderer, Corner and laser tooltips get none, and FieldItem and weapon tooltips get
        // a second renderer that carries the finger.
        if (toolTipRoot.IsValid("ToolTips"))
        {
            m_ToolTips[(byte)ToolTip.EToolTip.CannonBottom] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.CannonBottom, true, false);
            m_ToolTips[(byte)ToolTip.EToolTip.CannonBottomReverse] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.CannonBottomReverse, true, false);
            m_ToolTips[(byte)ToolTip.EToolTip.CannonRight] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.CannonRight, true, false);
            m_ToolTips[(byte)ToolTip.EToolTip.CannonRightReverse] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.CannonRightReverse, true, false);

            m_ToolTips[(byte)ToolTip.EToolTip.Corner] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.Corner, false, false);

            m_ToolTips[(byte)ToolTip.EToolTip.Laser] = new ToolTip2Arrows(toolTipRoot, ToolTip.EToolTip.Laser, false, false);
            m_ToolTips[(byte)ToolTip.EToolTip.LaserRight] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.LaserRight, false, false);
            m_ToolTips[(byte)ToolTip.EToolTip.LaserBottom] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.LaserBottom, false, false);
            m_ToolTips[(byte)ToolTip.EToolTip.LaserBottomReverse] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.LaserBottomReverse, false, false);

            m_ToolTips[(byte)ToolTip.EToolTip.FieldItem] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.FieldItem, true, true);
            m_ToolTips[(byte)ToolTip.EToolTip.Weapon] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.Weapon, true, true);
            m_ToolTips[(byte)ToolTip.EToolTip.WeaponReverse] = new ToolTip1Arrow(toolTipRoot, ToolTip.EToolTip.WeaponReverse, true, true);
        }
    }

    /// <summary>
    /// Registers the corner on the InGame pause layer but leaves it inactive until OnWagonsStarted.
    /// It also resets the warning sprite to white and the other sprites to the normal color.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        m_Inventory.Initialize();

        // Registers the corner on the InGame pause layer.
        m_Corner.Register(JalbeVio.Pause.PauseManager.ELayer.InGame);
        m_Corner.Activate(false);

        m_WarningEatenMap.color = Color.white;
        LayoutColor = c_NormalColor;
    }
    /// <summary>
    /// Undoes Initialize, OnEndLoading and OnWagonsStarted. ToolTip.Shutdown clears each tooltip's
    /// owner, so no slot keeps a reference to a tooltip afterwards.
    /// </summary>
    public override void Shutdown()
    {
        base.Shutdown();

        m_Inventory.Shutdown();

        TouchManager touchManager = TouchManager.Instance;
        touchManager.UnregisterTouchable(m_Corner);
        touchManager.UnregisterTouchable(m_PauseButton);

        m_Corner.Unregister();
        m_Corner.OnLeaveInGame();

        for (int i = 0; i < m_ToolTips.Length; i++)
        {
            m_ToolTips[i].Shutdown();
        }
    }

    /// <summary>
    /// Passes the per-frame update on to the inventory.
    /// </summary>
    public override void Update()
    {
        base.Update();

        m_Inventory.Update();
    }

    public Inventory Inventory { get { return m_Inventory; } }

    /// <summary>
    /// Runs only when the open state really changes, because the IsHighlighted flag stores the last
    /// state. Every tooltip is hidden except the weapon and field-item ones whose owning slot is
    /// the selected one. After that, the glow sprites are shown at scale 1 when opening or
    /// flattened to scale 0 when closing, and the corner is toggled.
    /// </summary>
    public void OnInventoryOpened(bool b)
    {
        if (IsBool(EBools.IsHighlighted) == b)
        {
            return;
        }

        for (int i = 0; i < m_ToolTips.Length; i++)
        {
            ToolTip tip = m_ToolTips[i];
            // Turns the array index back into the tooltip type it was stored under in the
            // constructor.
            switch ((ToolTip.EToolTip)(byte)i)
            {
                case ToolTip.EToolTip.Weapon:
                case ToolTip.EToolTip.WeaponReverse:
                {
                    SlotEquipment<Weapon> slot = (SlotEquipment<Weapon>)tip.Owner;
                    if (slot == null || !slot.IsSelected)
                    {
                        tip.Deactivate();
                    }
                }
                break;
                case ToolTip.EToolTip.FieldItem:
                {
                    SlotEquipment<FieldItem> slot = (SlotEquipment<FieldItem>)tip.Owner;
                    if (slot == null || !slot.IsSelected)
                    {
                        tip.Deactivate();
                    }
                }
                break;
                default:
                {
                    tip.Deactivate();
                }
                break;
            }
        }

        SetBool(EBools.IsHighlighted, b);

        LayoutGlowScale = b ? 1.0f : 0.0f;

        m_Corner.ToggleCorner();
        m_Corner.UpdateSlideDirection();
    }

    /// <summary>
    /// The pause button becomes touchable only after loading ends.
    /// </summary>
    public void OnEndLoading()
    {
        TouchManager.Instance.RegisterTouchable(m_PauseButton);
    }
    /// <summary>
    /// The IsTouchable check keeps the corner from being activated and registered with TouchManager
    /// twice. The corner gets Corner priority. Tooltip owners are then chosen for the first time.
    /// </summary>
    public void OnWagonsStarted()
    {
        if (!m_Corner.IsTouchable)
        {
            m_Corner.Activate(true);
            TouchManager.Instance.RegisterTouchable(m_Corner, TouchManager.EPriority.Corner);
        }

        m_Inventory.MakeSlotsInteractive(true);

        InitializeToolTip();
    }

    /// <summary>
    /// Rebuilds the batcher only when the color differs, so calling this every frame with the same
    /// color costs nothing.
    /// </summary>
    public void UpdateWarningEatenMapColor(Color col)
    {
        if (m_WarningEatenMap.color != col)
        {
            m_WarningEatenMap.color = col;
            m_SpriteBatcher.Build();
        }
    }
    /// <summary>
    /// Passes the full-energy event on to the inventory.
    /// </summary>
    public void OnEnergyMax()
    {
        m_Inventory.OnEnergyMax();
    }
    /// <summary>
    /// Ends the warning: the ordinary sprites go back to the normal color and the inventory is told
    /// energy is no longer low.
    /// </summary>
    public void OnStopEnergyWarning()
    {
        LayoutColor = c_NormalColor;

        m_Inventory.OnEnergyLow(false);
    }
    /// <summary>
    /// Starts the warning: the inventory is told energy is low and the ordinary sprites turn to
    /// c_WarningColor.
    /// </summary>
    public void OnEnergyLow()
    {
        m_Inventory.OnEnergyLow(true);

        LayoutColor = c_WarningColor;
    }
    /// <summary>
    /// Using the battery also returns the ordinary sprites to the normal color.
    /// </summary>
    public void OnUseNuclearBattery()
    {
        m_Inventory.OnUseNuclearBattery();

        LayoutColor = c_NormalColor;
    }
    /// <summary>
    /// Giving an impulsion asks every wagon to show its tooltip again.
    /// </summary>
    public void OnGiveImpulsion()
    {
        ActivateWagonsToolTip();
    }

    /// <summary>
    /// Achieving a boost asks every wagon to show its tooltip again.
    /// </summary>
    public void OnAchieveBoost()
    {
        ActivateWagonsToolTip();
    }

    /// <summary>
    /// Opening a slot hands its tooltip decision to OnSlotSelected. Closing one recomputes the
    /// default candidate and moves the tooltip there, unless the candidate is the slot being
    /// closed. Equipment types other than Weapon and FieldItem are ignored here.
    /// </summary>
    public void OnSlotOpen<T>(Slot<T> slot, bool b) where T : Equipment
    {
        if (b)
        {
            OnSlotSelected(slot);
        }
        else
        {
            Equipment equipment = slot.Equip;
            switch (equipment.EquipmentType)
            {
                case Equipment.EEquipmentType.Weapon:
                {
                    SlotEquipment<Weapon> wSlot = GetSlotWeaponToolTipCandidate();
                    // Both sides are cast to object because Slot<T> and SlotEquipment<Weapon> are
                    // different static types, so this compares references.
                    if ((object)wSlot != (object)slot)
                    {
                        SetWeaponToolTip(wSlot);
                    }
                }
                break;
                case Equipment.EEquipmentType.FieldItem:
                {
                    SlotEquipment<FieldItem> fiSlot = GetSlotFieldItemToolTipCandidate();
                    if ((object)fiSlot != (object)slot)
                    {
                        SetFieldItemToolTip(fiSlot);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reads the saved used-equipment mask for the slot's equipment type. The tooltip follows the
    /// slot only when the bit at its EquipmentIdxForType is clear; otherwise the tooltip is
    /// cleared. For example, a mask of 0b101 and index 1 gives 0b101 &amp; 0b010 = 0, so the
    /// tooltip moves to this slot. Index 2 gives 0b100, so the tooltip is removed.
    /// </summary>
    public void OnSlotSelected<T>(Slot<T> slot) where T : Equipment
    {
        SaveManager saveManager = SaveManager.Instance;

        Equipment equipment = slot.Equip;
        switch (equipment.EquipmentType)
        {
            case Equipment.EEquipmentType.Weapon:
            {
                byte usedEquipMask = (byte)saveManager.GetValue(string.Format("EquipAlreadyUsed_{0}", ((byte)XKAssetLink.EType.Weapon).ToString()));
                if ((usedEquipMask & (1 << equipment.EquipmentIdxForType)) == 0)
                {
                    SetWeaponToolTip((SlotEquipment<Weapon>)(object)slot);
                }
                else
                {
                    SetWeaponToolTip(null);
                }
            }
            break;
            case Equipment.EEquipmentType.FieldItem:
            {
                // The field-item mask is stored under the Potion asset type key, the same key
                // GetSlotFieldItemToolTipCandidate reads.
                byte usedEquipMask = (byte)saveManager.GetValue(string.Format("EquipAlreadyUsed_{0}", ((int)XKAssetLink.EType.Potion).ToString()));
                if ((usedEquipMask & (1 << equipment.EquipmentIdxForType)) == 0)
                {
                    SetFieldItemToolTip((SlotEquipment<FieldItem>)(object)slot);
                }
                else
                {
                    SetFieldItemToolTip(null);
                }
            }
            break;
        }
    }

    /// <summary>
    /// Called after a piece of equipment is used. For a laser it first clears the Corner and every
    /// laser tooltip if no candidate laser slot remains. It then gives the wagon's cannon tooltips
    /// only when the wagon's SpamAlreadyUsedMask bit for its laser type is clear and the laser data
    /// carries the Spam or Boost flag. For weapons and field items it recomputes the candidate
    /// slot.
    /// </summary>
    public void OnUsedEquipment(Equipment equipment)
    {
        switch (equipment.EquipmentType)
        {
            case Equipment.EEquipmentType.Laser:
            {
                SlotLaser slotLaser = GetSlotLaserToolTipCandidate();
                if (slotLaser == null)
                {
                    m_ToolTips[(byte)ToolTip.EToolTip.Corner].Owner = null;
                    m_ToolTips[(byte)ToolTip.EToolTip.Laser].Owner = null;
                    m_ToolTips[(byte)ToolTip.EToolTip.LaserBottom].Owner = null;
                    m_ToolTips[(byte)ToolTip.EToolTip.LaserBottomReverse].Owner = null;
                    m_ToolTips[(byte)ToolTip.EToolTip.LaserRight].Owner = null;
                }

                LaserWagon lasWag = (LaserWagon)equipment;
                Laser.SLaserDatas laserDatas = lasWag.LaserDatas;
                // One bit per laser type. For example, LaserType value 3 gives mask 0b1000.
                int mask = (1 << (byte)lasWag.LaserType);
                if ((((lasWag.SpamAlreadyUsedMask & mask) == 0) && laserDatas.Is(Laser.ELaserDataBools.Spam))
                    || ((lasWag.SpamAlreadyUsedMask & mask) == 0) && laserDatas.Is(Laser.ELaserDataBools.Boost))
                {
                    Wagon wagon = lasWag.OwnerWagon;
                    // A vertical rail gets the Right cannon pair and any other rail the Bottom
                    // pair, each as a normal and a reverse tooltip.
                    if (wagon.ParentRail.IsVertical())
                    {
                        wagon.SetToolTips(m_ToolTips[(byte)ToolTip.EToolTip.CannonRight], m_ToolTips[(byte)ToolTip.EToolTip.CannonRightReverse]);
                    }
                    else
                    {
                        wagon.SetToolTips(m_ToolTips[(byte)ToolTip.EToolTip.CannonBottom], m_ToolTips[(byte)ToolTip.EToolTip.CannonBottomReverse]);
                    }
                }
            }
            break;
            case Equipment.EEquipmentType.Weapon:
            {
                SetWeaponToolTip();
            }
            break;
            case Equipment.EEquipmentType.FieldItem:
            {
                SetFieldItemToolTip();
            }
            break;
        }


    }

    /// <summary>
    /// Handles the four pause combinations. A tutorial pause draws lines to the laser slots and
    /// wakes the pause button, and resuming from it erases the lines and puts the button back to
    /// sleep. A normal pause makes the slots interactive, and resuming from it closes the inventory
    /// and locks the slots unless GameManager is in debug mode.
    /// </summary>
    public void OnTriggerPause(bool isPaused, bool tutoPause)
    {
        if (isPaused)
        {
            if (tutoPause)
            {
                m_Inventory.DisplayLinesToSlotLasers();
                m_PauseButton.IsSleeping = false;
            }
            else
            {
                m_Inventory.MakeSlotsInteractive(true);
            }
        }
        else
        {
            if (tutoPause)
            {
                m_Inventory.EraseLines();
                m_PauseButton.IsSleeping = true;
            }
            else if (!JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.IsDebug)
            {
                m_Inventory.Open(false);
                m_Inventory.MakeSlotsInteractive(false);
            }
        }
    }


    /// <summary>
    /// Scales every glow sprite and the pause glow uniformly while keeping their position and
    /// rotation, then rebuilds. Scale 0 collapses them to nothing and scale 1 restores them. The
    /// pause glow is read through m_PauseButton, so this setter needs the pause button to exist.
    /// </summary>
    private float LayoutGlowScale
    {
        set
        {
            Vector3 scale = new Vector3(value, value, value);

            for (int i = 0; i < m_LayoutGlowSprites.Length; i++)
            {
                tk2dBatchedSprite glowSprite = m_LayoutGlowSprites[i];

                glowSprite.relativeMatrix.SetTRS(glowSprite.position, glowSprite.rotation, scale);
            }

            m_PauseButton.GlowSprite.relativeMatrix.SetTRS(m_PauseButton.GlowSprite.position, m_PauseButton.GlowSprite.rotation, scale);

            m_SpriteBatcher.Build();
        }
    }

    /// <summary>
    /// Recolors only the ordinary sprites. The glow sprites keep their base tint and the warning
    /// sprite keeps its own color.
    /// </summary>
    private Color LayoutColor
    {
        set
        {
            for (int i = 0; i < m_LayoutOtherSprites.Length; i++)
            {
                tk2dBatchedSprite baseSprite = m_LayoutOtherSprites[i];
                baseSprite.color = value;
            }
            m_SpriteBatcher.Build();
        }
    }

    /// <summary>
    /// True only when every bit of b is set. For example, with a mask of IsHighlighted |
    /// IsToolTipActivated, IsBool(IsHighlighted) gives (mask &amp; IsHighlighted) == IsHighlighted,
    /// which is true.
    /// </summary>
    private bool IsBool(EBools b)
    {
        return (m_BoolsMask & b) == b;
    }
    /// <summary>
    /// Sets or clears just the bits of b. For example, clearing IsHighlighted from IsHighlighted |
    /// IsToolTipActivated leaves IsToolTipActivated.
    /// </summary>
    private void SetBool(EBools b, bool value)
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

    /// <summary>
    /// Walks weapon types in enum order from NuclearMissile up to Count. It returns the first slot
    /// whose used bit is clear and which is not locked, or null when every such weapon is used or
    /// locked.
    /// </summary>
    private SlotEquipment<Weapon> GetSlotWeaponToolTipCandidate()
    {
        byte usedEquipMask = (byte)SaveManager.Instance.GetValue(string.Format("EquipAlreadyUsed_{0}", ((byte)XKAssetLink.EType.Weapon).ToString()));

        for (int i = (byte)Weapon.EWeaponType.NuclearMissile; i < (byte)Weapon.EWeaponType.Count; i++)
        {
            byte mask = (byte)(1 << i);
            if ((usedEquipMask & mask) == 0)
            {
                SlotEquipment<Weapon> wSlot = m_Inventory.GetWeaponSlot((Weapon.EWeaponType)i);
                if (!wSlot.IsLocked())
                {
                    return wSlot;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Same search as for weapons, over field-item types from Drone up to Count, using the mask
    /// stored under the Potion key.
    /// </summary>
    private SlotEquipment<FieldItem> GetSlotFieldItemToolTipCandidate()
    {
        SaveManager saveManager = SaveManager.Instance;
       
        byte usedEquipMask = (byte)saveManager.GetValue(string.Format("EquipAlreadyUsed_{0}", ((int)XKAssetLink.EType.Potion).ToString()));

        for (int i = (byte)FieldItem.EFieldItemType.Drone; i < (byte)FieldItem.EFieldItemType.Count; i++)
        {
            byte mask = (byte)(1 << i);
            if ((usedEquipMask & mask) == 0)
            {
                SlotEquipment<FieldItem> fiSlot = m_Inventory.GetFieldItemSlot((FieldItem.EFieldItemType)i);
                if (!fiSlot.IsLocked())
                {
                    return fiSlot;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Offers a laser candidate only while no laser bit other than LaserBase's is set in the saved
    /// mask, so once any other laser has been used this returns null. Otherwise it returns the
    /// first unlocked right-side slot after LaserBase, in enum order below WagonsLasersCount.
    /// </summary>
    private SlotLaser GetSlotLaserToolTipCandidate()
    {
        SaveManager saveManager = SaveManager.Instance;

        byte usedEquipMask = (byte)saveManager.GetValue(string.Format("EquipAlreadyUsed_{0}", ((byte)XKAssetLink.EType.Laser).ToString()));

        if ((usedEquipMask & ~(1 << (byte)Laser.ELaserType.LaserBase)) == 0)
        {
            for (int i = (byte)Laser.ELaserType.LaserBase; i < (byte)Laser.ELaserType.WagonsLasersCount; i++)
            {
                if (i == (byte)Laser.ELaserType.LaserBase)
                {
                    continue;
                }

                SlotLaser laserSlot = m_Inventory.GetLaserSlot((Laser.ELaserType)i, Rail.EScreenPos.Right);
                if (!laserSlot.IsLocked())
                {
                    return laserSlot;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Recomputes the weapon candidate and assigns it, passing null when there is none.
    /// </summary>
    private void SetWeaponToolTip()
    {
        SlotEquipment<Weapon> wSlot = GetSlotWeaponToolTipCandidate();
        if (wSlot != null)
        {
            SetWeaponToolTip(wSlot);
        }
        else
        {
            SetWeaponToolTip(null);
        }
    }
    /// <summary>
    /// Clears both weapon tooltips first, so that at most one of them has an owner afterwards. A
    /// null slot leaves both empty and hidden.
    /// </summary>
    private void SetWeaponToolTip(SlotEquipment<Weapon> slotWeapon)
    {
        m_ToolTips[(byte)ToolTip.EToolTip.Weapon].Owner = null;
        m_ToolTips[(byte)ToolTip.EToolTip.WeaponReverse].Owner = null;

        if (slotWeapon == null)
        {
            return;
        }

        bool isReverse = (slotWeapon.Equip.EquipmentIdxForType >= (byte)Weapon.EWeaponType.RepulsiveGaz); // first weapon slot right of the screen middle (Inventory.FillWeapons)

        ToolTip.EToolTip fToolTip = isReverse ? ToolTip.EToolTip.WeaponReverse : ToolTip.EToolTip.Weapon;
        m_ToolTips[(byte)fToolTip].Owner = slotWeapon;
    }
    /// <summary>
    /// Recomputes the field-item candidate and assigns it; a null candidate clears the tooltip.
    /// </summary>
    private void SetFieldItemToolTip()
    {
        SlotEquipment<FieldItem> fiSlot = GetSlotFieldItemToolTipCandidate();
        SetFieldItemToolTip(fiSlot);
    }
    /// <summary>
    /// Field items use a single tooltip, so the new owner simply replaces the old one.
    /// </summary>
    private void SetFieldItemToolTip(SlotEquipment<FieldItem> slotFieldItem)
    {
        m_ToolTips[(byte)ToolTip.EToolTip.FieldItem].Owner = slotFieldItem;
    }

    /// <summary>
    /// Gives every tooltip its first owner. When a laser candidate exists, the Corner tooltip is
    /// tied to the corner. The laser type then chooses between the single Laser tooltip and a
    /// LaserRight tooltip plus a bottom one, taken from the matching bottom-side slot. Wagon
    /// tooltips are activated last.
    /// </summary>
    private void InitializeToolTip()
    {
        SetWeaponToolTip();
        SetFieldItemToolTip();

        SlotLaser slot = GetSlotLaserToolTipCandidate();
        if (slot != null)
        {
            m_ToolTips[(byte)ToolTip.EToolTip.Corner].Owner = m_Corner;

            Laser.ELaserType lType = slot.Equip.LaserType;

            if (lType <= c_LaserGroupToolTipLimit)
            {
                m_ToolTips[(byte)ToolTip.EToolTip.Laser].Owner = slot;
            }
            else
            {
                m_ToolTips[(byte)ToolTip.EToolTip.LaserRight].Owner = slot;

                // From here on, slot refers to the bottom-side slot of the same laser type, not
                // the right-side one.
                slot = m_Inventory.GetLaserSlot(lType, Rail.EScreenPos.Bottom);

                bool isReverse = (slot.Equip.EquipmentIdxForType >= (byte)Laser.ELaserType.LaserChirurgical); // first bottom laser slot left of the screen middle (Inventory.FillLasers)

                ToolTip.EToolTip lToolTip = isReverse ? ToolTip.EToolTip.LaserBottomReverse : ToolTip.EToolTip.LaserBottom;
                m_ToolTips[(byte)lToolTip].Owner = slot;
            }
        }

        ActivateWagonsToolTip();
    }

    /// <summary>
    /// Visits each screen position from Right up to Count, and asks the wagon at that position to
    /// show its tooltip.
    /// </summary>
    private void ActivateWagonsToolTip()
    {
        for (Rail.EScreenPos screenPos = Rail.EScreenPos.Right; screenPos < Rail.EScreenPos.Count; screenPos++)
        {
            Wagon wagon = m_InGame.GetWagonAt(screenPos);

            wagon.ActivateToolTip();
        }
    }
}
