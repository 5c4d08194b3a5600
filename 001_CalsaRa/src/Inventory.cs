using System.Collections;
using JalbeVio;
using JalbeVio.Asset;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// <c>Inventory</c> is the class that hold all the references for the items display in the inventory.
/// </summary>
public sealed class Inventory : XKObject, ITouchable
{
    private static readonly Vector3 c_ScreenTouchPos = Constants.SCREEN_MIDDLE;
    private static readonly float c_MaxTouchedThreshold = Matht.SquareDistXY(Vector3.zero, c_ScreenTouchPos);
#region CONFIG
    /// <summary> Move slots depending on this decal for laser slots.</summary>
    /// <remarks> The decal moves the top-left corner or bottom-left corner of the screen, depending on the Laser slot (top or left lasers).</remarks>
    private const float c_DecalFromBorderScreenToSlotLaser = 140.0f;

    /// <summary> Move slots depending on this decal for Field Item slots.</summary>
    /// <remarks> The decal moves the top-left corner of the screen.</remarks>
    private const float c_DecalFromBorderScreenToSlotFieldItem = 8.0f;

    /// <summary> Move slots depending on this decal for weapons slots.</summary>
    /// <remarks> The decal moves the top-left corner of the screen.</remarks>
    private const float c_DecalFromBorderScreenToSlotWeapon = 44.0f;

    /// <summary>Decal applied to compute the distance between two laser slots.</summary>
    /// <remarks>The inventory is not arranged by default, so the default distance between laser slots is really small.</remarks>
    private const float c_LaserSlotsDecal = 2.0f;

    /// <summary> Move the timer frame to this decal from the top right corner of its current slot.</summary>
    private const float c_TimerFrameDecalX = -19.0f;
    private const float c_TimerFrameDecalY = -6.0f;
    private const float c_TimerFrameDecalZ = 0.5f;

    /// <summary>The path to the TimerFrame prefab</summary>
    private const string c_PathToTimerFramePrefab = "Prefabs/Gameplay/Inventory/TimerFrame";

    private const float c_PosZ = 3;

    private const float c_InactivityTimeBeforeClose = 2f;

    /// <summary> The Y decal to apply to the start line position compared to the slot position.</summary>
    private const float c_StartLineDecalY = 63.0f;

    /// <summary> The X decal to apply to the start line position compared to the slot position.</summary>
    private const float c_StartLineDecalX = 5.0f;

    /// <summary> The decal to the end point of regarding the slot.</summary>
    private const float c_DecalToSlotEndPoint = -3.0f;

    /// <summary> The distance between the start line point and the next point.</summary>
    private const float c_InterPointsDecal = 30.0f;

    private const string c_HighlightSpriteName = "Highlight";

    private const float c_OpenCloseInventoryDuration = 0.2f;
    public const float c_OpenCloseSlotDuration = 0.1f;

    private static InGameState s_InGameState;

    private static GameManager s_GameManager;

#endregion CONFIG

#region FIELDS
    // Array used to store each item of the inventory: 6 weapons, 6 field items and 14 lasers
    private readonly SlotEquipment<Weapon>[] m_Weapons;
    private readonly SlotEquipment<FieldItem>[] m_FieldItems;
    private readonly SlotLaser[] m_Lasers;

    // Root of the Inventory
    private readonly Transform m_Root;

    // Timer frame of the item selected. 
    private readonly TimerFrame m_TimerFrame;

    // The currently selected Item in the inventory
    private Item m_SelectedItem;

    // The opened slot equipment if there is one
    private ISlotEquipment m_OpenedSlot;

    // Represents some booleans
    [System.FlagsAttribute]
    public enum EBools : byte
    {
        None = 0,
        IsOpened = 1 << 0,
        WasProcessingTouchEquipment = 1 << 1
    };

    // The boolean mask stored as a bit mask.
    private EBools m_BoolsMask;

    private readonly short[] m_WagonLinesIdx;
#endregion

#region CONSTRUCTOR
    public Inventory(Transform root)
    {
        AssetManager assMan = Singleton<AssetManager>.Instance;

        // Instantiate the root GameObject of the Inventory.
        GameObject goRoot = new GameObject("Inventory");
        m_Root = goRoot.transform;
        m_Root.position = Vector3.zero;
        m_Root.parent = root;


        // Instantiate timer frame
        m_TimerFrame = assMan.InstantiateResource<TimerFrame>(c_PathToTimerFramePrefab);
        m_TimerFrame.transform.parent = m_Root;

        // Instantiate arrays
        m_Weapons = new SlotEquipment<Weapon>[6];
        m_FieldItems = new SlotEquipment<FieldItem>[6];
        m_Lasers = new SlotLaser[14];

        m_WagonLinesIdx = new short[2];
        m_WagonLinesIdx[0] = -1;
        m_WagonLinesIdx[1] = -1;

        // Cache some references
        if(s_GameManager == null)
        {
            s_GameManager = MonoBehaviourPersistantSingleton<GameManager>.Instance;
        }

        InitializeSlots();
    }
#endregion

#region PUBLIC_PROPERTIES

    /// <summary>Get the weapon slot based on its weapon type.</summary>
    /// <param name="weapon">The weapon type.</param>
    /// <returns>The SlotEquipment asked.</returns>
    public SlotEquipment<Weapon> GetWeaponSlot(Weapon.EWeaponType weapon) { return m_Weapons[(int)(byte)weapon]; }

    /// <summary>Get the fieldItem slot based on its fieldItem type.</summary>
    /// <param name="fieldItem">The fieldItem type.</param>
    /// <returns>The SlotEquipment asked.</returns>
    public SlotEquipment<FieldItem> GetFieldItemSlot(FieldItem.EFieldItemType fieldItem) { return m_FieldItems[(int)(byte)fieldItem]; }

    /// <summary>Get the laser slot at the specified screen position with the specified laser type</summary>
    /// <param name="lType">The Laser Type.</param>
    /// <param name="scrPos">The screen Position.</param>
    /// <returns>The SlotEquipment asked.</returns>
    public SlotLaser GetLaserSlot(Laser.ELaserType lType, Rail.EScreenPos scrPos)
    {
        int idx = (int)lType;

        if(scrPos == Rail.EScreenPos.Bottom)
        {
            idx = 7 - idx - 1;
        }

        idx = (int)scrPos * 7 + idx;
        if(idx < m_Lasers.Length)
        {
            return m_Lasers[idx];
        }
        else
        {
            JalbeVio.XKLog.Log("Error", string.Format("Inventory :: GetLaserSlot -> Cannot find a laser slot for {0} at {1}", lType.ToString(), scrPos.ToString()));
            return null;
        }
    }

    /// <summary>Get the item selected</summary>
    public Item SelectedItem { get { return m_SelectedItem; } }

    /// <summary>Get the slotEquipment opened</summary>
    public ISlotEquipment OpenedSlot { get { return m_OpenedSlot; } set { m_OpenedSlot = value; } }

    /// <summary>Check if inventory is opened</summary>
    /// <returns>true if it is opened, false otherwise. </returns>
    public bool IsOpened()
    {
        return IsBool(EBools.IsOpened);
    }

#endregion
    private static InGameState InGame
    {
        get
        {
            if(s_InGameState == null)
            {
                s_InGameState = s_GameManager.GetState<InGameState>();
            }
            return s_InGameState;
        }
    }

    /// <summary>Get the field Item slot associated to the equipment</summary>
    /// <param name="equip">The equipment.</param>
    /// <returns>The SlotEquipment<FieldItem> associated to the equip.</returns>
    private SlotEquipment<FieldItem> GetFieldItemSlot(Equipment equip)
    {
        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            SlotEquipment<FieldItem> slotFI = m_FieldItems[i];
            if(slotFI.Equip == equip)
            {
                return slotFI;
            }
        }
        return null;
    }

    /// <summary>Get the weapon slot associated to the equipment</summary>
    /// <param name="equip">The equipment.</param>
    /// <returns>The SlotEquipment<Weapon> associated to the equip.</returns>
    private SlotEquipment<Weapon> GetWeaponSlot(Equipment equip)
    {
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            SlotEquipment<Weapon> slotW = m_Weapons[i];
            if(slotW.Equip == equip)
            {
                return slotW;
            }
        }
        return null;
    }

    /// <summary>Get the SlotEquipment of the first selected laser at the specified screen position.</summary>
    /// <param name="scrPos">The screen positon</param>
    /// <returns>The SlotLaser selected at screen position scrPos</returns>
    private SlotLaser GetSelectedLaserSlot(Rail.EScreenPos scrPos)
    {
        int id = GetSelectedLaserSlotId(scrPos);
        return id >= 0 ? m_Lasers[id] : null;
    }

    /// <summary>Get the id of the SlotEquipment of the first selected laser at the specified screen position.</summary>
    /// <param name="scrPos">The screen positon</param>
    /// <returns>The id of the SlotLaser selected at screen position scrPos</returns>
    private int GetSelectedLaserSlotId(Rail.EScreenPos scrPos)
    {
        for(int i = 0; i < m_Lasers.Length; ++i)
        {
            if(m_Lasers[i].ScreenPos == scrPos && m_Lasers[i].IsSelected)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>Get the decaled laser slot from an index and decal. This method takes in account the breakeage between slots laser (bottom is different from right)</summary>
    /// <param name="idx">The index of a laser slot in the array.</param>
    /// <param name="decal">The decal.</param>
    /// <returns>The index of the decaled laser slot, -1 if it does not exist.</returns>
    private int GetLaserSlotFromIdx(int idx, int decal)
    {
        int res = idx + decal;
        int resIdx = -1;
        if((idx < 7 && res < 7) || (idx >= 7 && res >= 7))
        {
            resIdx = res;
        }

        // ensure id is smaller than lasers length
        if(resIdx >= m_Lasers.Length)
        {
            resIdx = -1;
        }

        return resIdx;
    }

    /// <summary>Tells if a boolean is represented in the boolean mask by checking it is tru with a binary AND operator.</summary>
    /// <param name="b">The boolean checked.</param>
    /// <returns>true if the boolean is true in the boolean mask, false otherwise.</returns>
    private bool IsBool(EBools b)
    {
        return ((m_BoolsMask & b) == b);
    }

    /// <summary>Set a boolean in the boolean mask by doing add/remove operation on the mask.</summary>
    /// <param name="b">The boolean.</param>
    /// <param name="value">The value to set the boolean at.</param>
    private void SetBool(EBools b, bool value)
    {
        if(value)
        {
            m_BoolsMask |= b;
        }
        else
        {
            m_BoolsMask &= ~b;
        }
    }

    /// <summary>Allow or deny touches on BuyableEquipment slots</summary>
    public void MakeSlotsInteractive(bool b)
    {
        TouchManager tm;
        if(b)
        {
            tm = MonoBehaviourPersistantSingleton<TouchManager>.Instance;
            for(int i = 0; i < m_Weapons.Length; ++i)
            {
                tm.RegisterTouchable(m_Weapons[i]);
            }

            for(int i = 0; i < m_FieldItems.Length; ++i)
            {
                tm.RegisterTouchable(m_FieldItems[i]);
            }
        }
        else
        {
            tm = MonoBehaviourPersistantSingleton<TouchManager>.Instance;
            for(int i = 0; i < m_Weapons.Length; ++i)
            {
                tm.UnregisterTouchable(m_Weapons[i]);
            }

            for(int i = 0; i < m_FieldItems.Length; ++i)
            {
                tm.UnregisterTouchable(m_FieldItems[i]);
            }
        }
    }

    /// <summary> Called each frame.</summary>
    public override void Update()
    {
        base.Update();

        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            m_Weapons[i].Update();
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            m_FieldItems[i].Update();
        }

        for(int i = 0; i < m_Lasers.Length; ++i)
        {
            m_Lasers[i].Update();
        }

        if(IsBool(EBools.IsOpened))
        {
            return;
        }

        // process the user's inputs on the item
        if(m_SelectedItem != null && m_SelectedItem.InputType == Equipment.EInputType.Slide)
        {
            if(this.IsTouched)
            {
                if(!IsBool(EBools.WasProcessingTouchEquipment))
                {
                    SetBool(EBools.WasProcessingTouchEquipment, true);
                    m_SelectedItem.OnFirstTouch(this.TouchPos);
                }

                m_SelectedItem.ProcessTouchEquipment(this.TouchPos);
                if(m_TimerFrame.gameObject.activeSelf)
                {
                    m_TimerFrame.UpdateCounter(m_SelectedItem.CurrentTimerFrame);
                }
            }
            else if(IsBool(EBools.WasProcessingTouchEquipment))
            {
                SetBool(EBools.WasProcessingTouchEquipment, false);
                if(m_SelectedItem.WasInputSlideValid())
                {
                    UseSelectedEquipment();
                }
                else
                {
                    // Play animation for invalid touch.
                    m_SelectedItem.OnInvalidInput();
                }
            }
        }
    }

    /// <summary> Initialize the inventory.</summary>
    public override void Initialize()
    {
        base.Initialize();

        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            m_Weapons[i].Initialize();
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            m_FieldItems[i].Initialize();
        }

        for(int i = 0; i < m_Lasers.Length; ++i)
        {
            m_Lasers[i].Initialize();
        }
    }

    /// <summary> Shuts down the inventory.</summary>
    public override void Shutdown()
    {
        base.Shutdown();

        // Release all the equipments
        ReleaseEquipments();

        // Unselect the equipment
        if(m_SelectedItem != null)
        {
            UnselectEquipmentInternal();
        }

        // Unregister as Touchable if Inventory is touchable
        if(IsTouchable)
        {
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
        }
    }

    /// <summary> Releases the equipments.</summary>
    /// <remarks> It is used when using AdBonus.</remarks>
    public void ReleaseEquipments()
    {
        Open(false);
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            m_Weapons[i].Shutdown();
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            m_FieldItems[i].Shutdown();
        }

        for(int i = 0; i < m_Lasers.Length; ++i)
        {
            m_Lasers[i].Shutdown();
        }
    }

    /// <summary> Opens or close the inventory with animation</summary>
    /// <param name="b">Tells if the inventory should be opened or closed</param>
    public void Open(bool b)
    {
        if(IsBool(EBools.IsOpened) == b)
        {
            return;
        }
        s_GameManager.StopAllCoroutines();

        SetBool(EBools.IsOpened, b);

        if(b)
        {
            SelectItem(null);
        }

        InGame.OnInventoryOpened(b);

        // Open all slots.
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            SlotEquipment<Weapon> slot = m_Weapons[i];
            if(m_SelectedItem != slot.Equip)
            {
                slot.OpenSlot(b);
            }
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            SlotEquipment<FieldItem> slot = m_FieldItems[i];
            if(m_SelectedItem != slot.Equip)
            {
                slot.OpenSlot(b);
            }
        }

        for(int i = 0; i < m_Lasers.Length; ++i)
        {
            m_Lasers[i].OpenSlot(b);
        }

        if(b)
        {
            DisplayLinesToSlotLasers();
        }
        else
        {
            EraseLines();
        }

        // Animate slots
        s_GameManager.StartCoroutine(DisplayItems<Weapon>(m_Weapons, false, b));
        s_GameManager.StartCoroutine(DisplayItems<FieldItem>(m_FieldItems, true, b));
        s_GameManager.StartCoroutine(DisplayLasers(b));
    }

    /// <summary>Select an item in the inventory.</summary>
    /// <param name="item">The selected Item</param>
    public void SelectItem(Item item)
    {
        if(m_SelectedItem == item)
        {
            return;
        }

        if(m_SelectedItem != null && item != null)
        {
            m_SelectedItem.OnDeselectEquipment();
            SetBool(EBools.WasProcessingTouchEquipment, false);

            // Unselect the previous equipment before selecting the new one
            UnselectEquipmentInternal();
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
        }

        if(m_SelectedItem == null && item != null)
        {
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
            if(item.EquipmentType == Equipment.EEquipmentType.FieldItem)
            {
                // Equipment selected is a field item
                SlotEquipment<FieldItem> slotFI = GetFieldItemSlot(item);
                slotFI.OnSelected();
            }
            else if(item.EquipmentType == Equipment.EEquipmentType.Weapon)
            {
                // Equipment selected if a weapon
                SlotEquipment<Weapon> slotW = GetWeaponSlot(item);
                slotW.OnSelected();

                // Only weapon have timer. Display it
                if(item.TimerFrameBase > 0)
                {
                    PlaceTimerFrame(slotW.BGSprite, item.CurrentTimerFrame);
                }
            }
        }
        else if(m_SelectedItem != null && item == null)
        {
            m_SelectedItem.OnDeselectEquipment();
            SetBool(EBools.WasProcessingTouchEquipment, false);

            // Unselect the equipment
            UnselectEquipmentInternal();
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
        }

        m_SelectedItem = item;

        // Notify all other slots that one equipment is now selected (or not)
        if(m_SelectedItem != null)
        {
            OnEquipmentSelected(true);

            // Close the inventory, a equipment has been taken.
            Open(false);
        }
        else
        {
            OnEquipmentSelected(false);
        }
    }

    /// <summary>Called when a laser was selected.</summary>
    /// <param name="lType">The LaserType a new laser at screen position scrPos.</param>
    /// <param name="scrPos">The Screen position.</param>
    public void OnChangeLaser(Laser.ELaserType lType, Rail.EScreenPos scrPos)
    {
        SlotLaser slotLaser;

        // Find the previously selected and deselect it
        slotLaser = GetSelectedLaserSlot(scrPos);

        if(slotLaser != null)
        {
            slotLaser.OnDeselected();
            slotLaser.Equip.OnDeselectEquipment();
        }

        // Find new selected and select it
        slotLaser = GetLaserSlot(lType, scrPos);
        if(slotLaser != null)
        {
            slotLaser.OnSelected();
        }

        // Display the line from Wagon to the Laser slot if required
        if(IsBool(EBools.IsOpened))
        {
            DisplayLinesToSlotLasers();
        }
    }

    /// <summary>Called when a slot was opened.</summary>
    public void OnSlotOpened(Equipment equipment)
    {
        // If inventory is opened, don't close opened slots
        if(IsBool(EBools.IsOpened))
        {
            return;
        }

        // Unselect the selected item
        if(m_SelectedItem != null)
        {
            SelectItem(null);
        }

        // Close all slots
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            SlotEquipment<Weapon> slot = m_Weapons[i];
            if(equipment != slot.Equip)
            {
                slot.OpenSlotWithAnim(false);
            }
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            SlotEquipment<FieldItem> slot = m_FieldItems[i];
            if(equipment != slot.Equip)
            {
                slot.OpenSlotWithAnim(false);
            }
        }
    }

    public void OnWagonTouched()
    {
        if(IsBool(EBools.IsOpened))
        {
            Open(false);
        }
        else
        {
            // Close: it is only possible if the slot opened is not selected.
            if(m_OpenedSlot != null && !m_OpenedSlot.IsSelected)
            {
                m_OpenedSlot.OpenSlotWithAnim(false);
            }
        }
    }

    /// <summary>
    ///  Resumes the production of Weapon and FieldItem slots paused by low energy.
    /// </summary>
    public void OnEnergyMax()
    {
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            SlotEquipment<Weapon> slot = m_Weapons[i];
            if(slot.Equip.ProductionPausedByEnergyLow)
            {
                slot.Equip.ProductionPaused = false;
            }
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            SlotEquipment<FieldItem> slot = m_FieldItems[i];
            if(slot.Equip.ProductionPausedByEnergyLow)
            {
                slot.Equip.ProductionPaused = false;
            }
        }
    }

    /// <summary>
    ///  Call OnEnergyLow on Weapon and FieldItem slots.
    /// </summary>
    /// <param name="b">Tells if the production should be stopped or restored.</param>
    public void OnEnergyLow(bool b)
    {
        if(b)
        {
            // If energy is now low, check if both lasers are selected. If not, select the base slots.
            ResetLaserFor(Rail.EScreenPos.Bottom);
            ResetLaserFor(Rail.EScreenPos.Right);
        }

        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            m_Weapons[i].OnEnergyLow(b);
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            m_FieldItems[i].OnEnergyLow(b);
        }
    }

    /// <summary>Makes every equipment in the slots produce immediately.</summary>
    public void OnUseNuclearBattery()
    {
        // Unselect selected item
        SelectItem(null);

        // Produce immediately in every slot
        for(int i = 0; i < m_Weapons.Length; i++)
        {
            m_Weapons[i].Equip.ProduceImmediately();
        }

        for(int i = 0; i < m_FieldItems.Length; i++)
        {
            m_FieldItems[i].Equip.ProduceImmediately();
        }
    }

    /// <summary>Called when the debug interface is closed</summary>
    public void OnDebugInterfaceClosed()
    {
        // Get the selected laser slot for each screen position and mark them as selected.
        ResetSelectedStateForLaser(Rail.EScreenPos.Bottom);
        ResetSelectedStateForLaser(Rail.EScreenPos.Right);

        Initialize();
    }

    /// <summary>
    /// Displays the lines from wagon to slot laser when possible.
    /// </summary>
    public void DisplayLinesToSlotLasers()
    {
        if(!IsBool(EBools.IsOpened))
        {
            XKLog.Log("Error", "Inventory :: DisplayLinesToSlotLasers -> You cannot display the line from the wagon to the slot laser when the inventory is not opened");
            return;
        }

        // Erase old lines
        if(m_WagonLinesIdx[0] >= 0 || m_WagonLinesIdx[1] >= 0)
        {
            EraseLines();
        }

        // For Bottom
        ComputeLinesFor(Rail.EScreenPos.Bottom);

        // For Right
        ComputeLinesFor(Rail.EScreenPos.Right);
    }

    public void EraseLines()
    {
        LineRendererGL.EraseAllLines();
        m_WagonLinesIdx[0] = -1;
        m_WagonLinesIdx[1] = -1;
    }
#region PRIVATE_METHODS

    /// <summary>Initialize slots in the inventory.</summary>
    private void InitializeSlots()
    {
        SlotFactory fact = s_GameManager.SlotFact;

        // Get an element from the slot factory
        tk2dSprite elt = fact.SlotEquipFactory.GetElement();

        if(elt != null)
        {
            // Get width of slot to place laser slots
            elt.SetSprite("Bonus_LaserFramework");
            float laserDecal = elt.GetBounds().size.x + c_LaserSlotsDecal;

            // Get width of slot to place fieldItem slots
            elt.SetSprite("ItemFrame");

            float fieldItemDecal = elt.GetBounds().size.x;
            fact.SlotEquipFactory.ReleaseElement(elt);

            FillLasers(fact.SlotLaserFactory, laserDecal);
            FillWeapons(fact.SlotEquipFactory, fieldItemDecal);
            FillFieldItems(fact.SlotEquipFactory, fieldItemDecal);
        }
    }

    /// <summary>Fill the slots for lasers</summary>
    private void FillLasers(FactoryBase<tk2dSprite> factory, float decalBetweenSlots)
    {
        Vector3 pos = new Vector3();

        float halfDecal = 0.5f * decalBetweenSlots;
        float bottomStartX = 512.0f - 7.0f * halfDecal - halfDecal;
        float rightStartY = 384.0f - 7.0f * halfDecal - halfDecal * 0.5f;

        for(int i = 0; i < m_Lasers.Length; i++)
        {
            tk2dSprite slot = factory.GetElement();

            if(slot == null)
            {
                break;
            }

#region SlotPosition_LASERS

            // screenPos
            Rail.EScreenPos scrPos = (i < 7) ? Rail.EScreenPos.Right : Rail.EScreenPos.Bottom;

            // laserType
            int decalId = i % 7;
            Laser.ELaserType lType;
            if(scrPos == Rail.EScreenPos.Right)
            {
                lType = (Laser.ELaserType)decalId;
            }
            else
            {
                lType = (Laser.ELaserType)(7 - decalId - 1);
            }
            string lTypeString = lType.ToString();

            // Init slot sprite
            slot.SetSprite(string.Format("Bonus_{0}", lTypeString));

            Transform slotTranf = slot.transform;

            // Reference
            slotTranf.parent = m_Root;
            slot.name = string.Format("Slot_{0}_{1}", scrPos.ToString(), lTypeString);

            // Placement
            if(scrPos == Rail.EScreenPos.Bottom)
            {
                pos.x = bottomStartX + (decalBetweenSlots) * decalId + decalBetweenSlots;
                pos.y = c_DecalFromBorderScreenToSlotLaser;
                pos.z = c_PosZ;
                slotTranf.position = pos;
            }
            else
            {
                pos.x = 884.0f;
                pos.y = rightStartY + (decalBetweenSlots) * decalId + decalBetweenSlots;
                pos.z = c_PosZ;
                slotTranf.position = pos;

                // Rotate of 90 degrees
                slotTranf.rotation = Quaternion.Euler(0, 0, 90);
            }
#endregion SlotPosition_LASERS

            m_Lasers[i] = new SlotLaser(s_GameManager.Equipments.GetLaserWagon(lType, scrPos), slot, scrPos);
        }
    }

    /// <summary>Fill the slots for weapons</summary>
    private void FillWeapons(FactoryBase<tk2dSprite> factory, float decalBetweenSlots)
    {
        int i;
        Weapon.EWeaponType wType;
        tk2dSprite slot;
        Vector3 pos = new Vector3();

#region SlotPosition_TOP

        float halfDecal = 0.5f * decalBetweenSlots;
        float startX = 512.0f - 6.0f * halfDecal - halfDecal * 0.25f;
        float decalFromBorder = 724.0f;

        for(i = 0; i < m_Weapons.Length; i++)
        {
            wType = (Weapon.EWeaponType)i;

            slot = factory.GetElement();
            if(slot != null)
            {
                // Initialize sprite of slot
                string wTypeString = wType.ToString();
                slot.SetSprite(string.Format("Bonus_{0}", wTypeString));

                // Set references
                slot.transform.parent = m_Root;

                // Set placement
                pos.x = startX + (decalBetweenSlots * i) + decalBetweenSlots;
                pos.y = decalFromBorder;
                pos.z = c_PosZ;
                slot.transform.position = pos;

                slot.name = string.Format("Slot_{0}", wTypeString);

                m_Weapons[i] = new SlotEquipment<Weapon>(s_GameManager.Equipments.GetWeapon(wType), slot, Vector3.down);
            }
        }
#endregion SlotPosition_TOP
    }

    /// <summary>Fill the slots for fieldItems</summary>
    private void FillFieldItems(FactoryBase<tk2dSprite> factory, float decalBetweenSlots)
    {
        int i;
        FieldItem.EFieldItemType fType;
        tk2dSprite slot;
        Vector3 pos = new Vector3();

#region SlotPosition_LEFT

        float halfDecal = 0.5f * decalBetweenSlots;
        float decalFromBordger = c_DecalFromBorderScreenToSlotFieldItem;
        float startY = 384.0f - 6.0f * halfDecal - halfDecal;
        for(i = 0; i < m_FieldItems.Length; i++)
        {
            fType = (FieldItem.EFieldItemType)i;

            slot = factory.GetElement();
            if(slot != null)
            {
                // Initialize sprite of slot
                string fTypeString = fType.ToString();
                slot.SetSprite(string.Format("Bonus_{0}", fTypeString));

                // Set references 
                slot.transform.parent = m_Root;

                // Set placement
                pos.x = decalFromBordger;
                pos.y = startY + ((decalBetweenSlots) * i) + decalBetweenSlots;
                pos.z = c_PosZ;
                slot.transform.position = pos;

                Transform tr = Finder.FindInChildren(slot.transform, "ItemFrame");
                tr.rotation = Quaternion.Euler(0, 0, 90);

                slot.name = string.Format("Slot_{0}", fTypeString);

                m_FieldItems[i] = new SlotEquipment<FieldItem>(s_GameManager.Equipments.GetFieldItem(fType), slot, Vector3.right);
            }
        }
#endregion SlotPosition_LEFT
    }

    /// <summary>Use the selected equipment at the TouchScreenPos</summary>
    private void UseSelectedEquipment()
    {
        Vector3 usePos = this.TouchPos;
        if(m_SelectedItem.UseEquipment(usePos))
        {
            m_SelectedItem.OnUseEquipment();
            SelectItem(null);
        }
    }

    /// <summary>Notify other Equipment that an equipment was just selected</summary>
    /// <param name="b">Tells if an equipment is selected or not</param>
    private void OnEquipmentSelected(bool b)
    {
        for(int i = 0; i < m_Weapons.Length; ++i)
        {
            SlotEquipment<Weapon> slot = m_Weapons[i];
            if(m_SelectedItem != slot.Equip)
            {
                slot.OnOtherEquipmentSelected(b);
            }
        }

        for(int i = 0; i < m_FieldItems.Length; ++i)
        {
            SlotEquipment<FieldItem> slot = m_FieldItems[i];
            if(m_SelectedItem != slot.Equip)
            {
                slot.OnOtherEquipmentSelected(b);
            }
        }
    }

    /// <summary>Reset basic laser on both screen positions if needed</summary>
    /// <remarks>Except first basic laser</remarks>
    private void ResetLaserFor(Rail.EScreenPos scrPos)
    {
        SlotLaser slot = GetLaserSlot(Laser.ELaserType.LaserBase, scrPos);

        // Do not reset if already selected
        if(!slot.IsSelected)
        {
            // Find the previously selected at "scrPos" and transit the laser
            SlotLaser prevSelected = GetSelectedLaserSlot(scrPos);
            if(prevSelected == null)
            {
                XKLog.Log("Error", string.Format("Inventory :: ResetLaserFor -> Cannot find any selected SlotLaser at {0}", scrPos.ToString()));
                return;
            }

            prevSelected.Equip.TransitToLaser = slot.Equip;
        }
    }

    /// <summary>
    /// Resets the selected state for the laser slot at the screen position specified.
    /// </summary>
    /// <param name="scrPos">The screen position checked.</param>
    private void ResetSelectedStateForLaser(Rail.EScreenPos scrPos)
    {
        Wagon wagon = InGame.GetWagonAt(scrPos);
        if(wagon.ActiveLaser == null)
        {
            return;
        }

        SlotLaser selectedSlot = GetLaserSlot(wagon.ActiveLaser.LaserType, scrPos);
        selectedSlot.IsSelected = true;
    }

    /// <summary>Place the timerframe over the slot.</summary>
    /// <param name="slot">The slot to be placed.</param>
    /// <param name="counter">The counter of the timer frame.</param>
    private void PlaceTimerFrame(tk2dBaseSprite slot, int counter)
    {
        Vector3 pos = slot.transform.position + new Vector3(slot.GetBounds().extents.x + c_TimerFrameDecalX, c_TimerFrameDecalY, c_TimerFrameDecalZ);
        m_TimerFrame.Activate(pos, counter);
    }

    private void ComputeLinesFor(Rail.EScreenPos scrPos)
    {
        SlotLaser slot = GetSelectedLaserSlot(scrPos);
        if(slot == null)
        {
            return;
        }

        // Start point: the decal determine the safety distance to laser when we affect a new laser
        Vector3 decal = new Vector3(0, 0, 0);
        if(scrPos == Rail.EScreenPos.Bottom)
        {
            decal.x = c_StartLineDecalX;
            decal.y = c_StartLineDecalY;
        }
        else
        {
            decal.x = -c_StartLineDecalY;
            decal.y = c_StartLineDecalX;
        }

        Vector3 startPoint = InGame.GetCurrentPosOfWagon(scrPos) + decal;

        // End point

        // Retrieve the slot position
        decal = Vector3.zero;
        Vector3 endPoint = slot.BGSprite.transform.position;

        Vector3 extents = slot.BGSprite.GetBounds().extents;
        if(scrPos == Rail.EScreenPos.Bottom)
        {
            decal.y = -extents.y + c_DecalToSlotEndPoint;
        }
        else
        {
            decal.x = extents.y - (c_DecalToSlotEndPoint);
        }
        endPoint += decal;

        // Shift the line
        startPoint.z = 0;
        endPoint.z = 0;

        // Define the intermediate point
        decal = Vector3.zero;
        if(scrPos == Rail.EScreenPos.Bottom)
        {
            decal.y = c_InterPointsDecal;
        }
        else
        {
            decal.x = -(c_InterPointsDecal);
        }
        Vector3 intermediatePointStart = startPoint + decal;
        Vector3 intermediatePointEnd = Vector3.zero;

        // Place intermediates points
        if(scrPos == Rail.EScreenPos.Bottom)
        {
            intermediatePointEnd.x = endPoint.x;
            intermediatePointEnd.y = intermediatePointStart.y;
        }
        else
        {
            intermediatePointEnd.x = intermediatePointStart.x;
            intermediatePointEnd.y = endPoint.y;
        }

        // Display the line
        m_WagonLinesIdx[(int)scrPos] = (short)(LineRendererGL.CreateLines(new Vector3[] { startPoint, intermediatePointStart, intermediatePointEnd, endPoint }));
    }

    /// <summary>Unselect the equipment internally</summary>
    private void UnselectEquipmentInternal()
    {
        if(m_SelectedItem is FieldItem)
        {
            SlotEquipment<FieldItem> slotFI = GetFieldItemSlot(m_SelectedItem);
            slotFI.OnDeselected();
        }
        else if(m_SelectedItem is Weapon)
        {
            SlotEquipment<Weapon> slotW = GetWeaponSlot(m_SelectedItem);
            slotW.OnDeselected();

            // Deactivate timer frame
            if(m_TimerFrame.gameObject.activeSelf)
            {
                m_TimerFrame.gameObject.SetActive(false);
            }
        }

        m_SelectedItem = null;
    }
#endregion

#region TouchableInterface
    public Vector3 TouchableCenter { get { return c_ScreenTouchPos; } }
    public Vector3 TouchPos { get; set; }
    public Vector3 Velocity { get; set; }
    public string TouchableName { get { return "Inventory"; } }
    public float TouchedThreshold { get { return c_MaxTouchedThreshold; } }
    public bool IsTouched { get; set; }
    public bool HasTouchMoved { get; set; }
    public int FingerId { get; set; }
    public int Priority { get; set; }
    public bool IsTouchable { get; set; }
    public bool IsSleeping { get; set; }
    public bool BeganTouchOutsideEnabled { get { return true; } }

    public void OnBeganTouch()
    {
    }

    public void OnReleaseTouch()
    {
    }

    public void OnTapped()
    {
        if(m_SelectedItem != null)
        {
            if(m_SelectedItem.InputType == Equipment.EInputType.Tap)
            {
                UseSelectedEquipment();
                if(m_TimerFrame.gameObject.activeSelf)
                {
                    m_TimerFrame.UpdateCounter(m_SelectedItem.CurrentTimerFrame);
                }
            }
            else
            {
                XKLog.Log("Info", "Inventory :: OnTouched -> The selected equipment in inventory cannot be used by simple tap");
            }
        }
        else
        {
            XKLog.Log("Warning", "Inventory :: OnTouched -> The inventory should not be registered as Touchable if the selected equipment is null");
        }
    }

    public bool IsMine(ITouchable touchable) { return touchable as Inventory == this; }
#endregion TouchableInterface

#region COROUTINES
    /// <summary>Displays the equipments slots.</summary>
    /// <remarks> It process animation by imported index to have a progressive opening/closing.</remarks>
    /// <param name="slots">Slots.</param>
    /// <param name="beginByEnd">If true, begin the coroutine at index slots.Length - 1.</param>
    private IEnumerator DisplayItems<T>(SlotEquipment<T>[] slots, bool beginByEnd, bool b) where T : Item
    {
        int slotsCount = slots.Length;
        int curId = beginByEnd ? slotsCount - 1 : 0;
        float waitDuration = c_OpenCloseSlotDuration / (slotsCount - 1);
        float timer = waitDuration;
        while((curId < slotsCount && !beginByEnd) || (curId >= 0 && beginByEnd))
        {
            timer -= Time.deltaTime;
            if(timer < 0)
            {
                timer = waitDuration;
                Slot<T> slot = slots[curId];
                if(slot.Equip != m_SelectedItem)
                {
                    slot.StartDisplayCoroutine(b);
                }
                if(beginByEnd)
                {
                    curId--;
                }
                else
                {
                    curId++;
                }
            }
            yield return null;
        }
    }

    /// <summary>Displays the lasers progressively.</summary>
    /// <remarks>The selected laser will display first, then the coroutine will display lasers around progressively.</remarks>
    /// <param name="b">If false, the lasers will be hiden and not displayed, else they will progressively appears.</param>
    private IEnumerator DisplayLasers(bool b)
    {
        // Init animatedLaser: 4 lasers can be animated at the same time when opening or closing
        int lastAnimatedSlotIdx = -1;
        int selectedIdxBottom = GetSelectedLaserSlotId(Rail.EScreenPos.Bottom);
        int selectedIdxRight = GetSelectedLaserSlotId(Rail.EScreenPos.Right);
        if(selectedIdxBottom < 0 || selectedIdxRight < 0)
        {
            XKLog.Log("Error", "Inventory :: DisplayLasers -> Cannot find any selected SlotLaser at bottom or right");
        }

        // decalFromSelected
        int decalFromSelected = b ? 0 : 6;

        // Init animatedLaser
        int[] animatedSlots = new int[4];

        // Init animatedLaser to selected laser
        if(b)
        {
            animatedSlots[++lastAnimatedSlotIdx] = selectedIdxBottom;
            animatedSlots[++lastAnimatedSlotIdx] = selectedIdxRight;
            animatedSlots[2] = -1;
            animatedSlots[3] = -1;
        }
        else
        {
            // init animatedLaser from first decalFromSelected where a laser was found. Try to found immediately the one on the same frame.
            while(lastAnimatedSlotIdx < 0)
            {
                int decaledIdx = GetLaserSlotFromIdx(selectedIdxBottom, decalFromSelected);
                if(decaledIdx > -1)
                {
                    animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                }

                decaledIdx = GetLaserSlotFromIdx(selectedIdxBottom, -decalFromSelected);
                if(decaledIdx > -1)
                {
                    animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                }

                decaledIdx = GetLaserSlotFromIdx(selectedIdxRight, decalFromSelected);
                if(decaledIdx > -1)
                {
                    animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                }

                decaledIdx = GetLaserSlotFromIdx(selectedIdxRight, -decalFromSelected);
                if(decaledIdx > -1)
                {
                    animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                }

                if(lastAnimatedSlotIdx < 0)
                {
                    decalFromSelected--;
                }
            }
        }

        // Start loop
        float timer = 1.0f / 60.0f;
        while(lastAnimatedSlotIdx >= 0)
        {
            timer -= Time.deltaTime;
            if(timer < 0)
            {
                // new tick, reset timer
                timer = 1.0f / 60.0f;

                // Animate the current laser group
                s_GameManager.StartCoroutine(DisplayLaserGroup(animatedSlots, lastAnimatedSlotIdx, b));

                // reset to -1
                lastAnimatedSlotIdx = -1;

                // increment the decalFromSelected 
                decalFromSelected += (b ? 1 : -1);

                // Fill animatedLaser according to decalFromSelected
                if(decalFromSelected >= 0)
                {
                    int decaledIdx = GetLaserSlotFromIdx(selectedIdxBottom, decalFromSelected);
                    if(decaledIdx > -1)
                    {
                        animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                    }

                    // Avoid to test same index twice
                    if(decalFromSelected > 0)
                    {
                        decaledIdx = GetLaserSlotFromIdx(selectedIdxBottom, -decalFromSelected);
                        if(decaledIdx > -1)
                        {
                            animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                        }
                    }

                    decaledIdx = GetLaserSlotFromIdx(selectedIdxRight, decalFromSelected);
                    if(decaledIdx > -1)
                    {
                        animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                    }

                    // Avoid to test same index twice
                    if(decalFromSelected > 0)
                    {
                        decaledIdx = GetLaserSlotFromIdx(selectedIdxRight, -decalFromSelected);
                        if(decaledIdx > -1)
                        {
                            animatedSlots[++lastAnimatedSlotIdx] = decaledIdx;
                        }
                    }
                }


                // clean array by -1 (because some previous index may have been filled)
                if(lastAnimatedSlotIdx + 1 < 4)
                {
                    for(int i = lastAnimatedSlotIdx + 1; i < 4; ++i)
                    {
                        animatedSlots[i] = -1;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>Displays a group of lasers at the same time.</summary>
    /// <param name="animatedSlots">The indexes of the laser slots to animate.</param>
    /// <param name="lastAnimatedSlotIdx">The last valid index in animatedSlots.</param>
    /// <param name="b">If false, the lasers will be hiden and not displayed, else they will appear.</param>
    private IEnumerator DisplayLaserGroup(IList<int> animatedSlots, int lastAnimatedSlotIdx, bool b)
    {
        for(int i = 0; i < lastAnimatedSlotIdx + 1; ++i)
        {
            m_Lasers[animatedSlots[i]].StartDisplayCoroutine(b);
        }

        yield return null;
    }

#endregion COROUTINES
}
