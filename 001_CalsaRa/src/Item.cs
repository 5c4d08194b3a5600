/*
 * Tracks a consumable item's stock and persists it in SaveManager under the key "ItemStock_"
 * followed by the item's equipment name. The count is loaded from the save when the item is
 * constructed, and loaded again on Release, which drops any change that was never saved.
 * OnUseEquipment writes the current count back only when it has fallen below the saved value.
 * GetEConsumableValidity decides whether the item can be bought. OnConsumableItemBought adds stock
 * in packs of four.
 */
using JalbeVio;

public abstract class Item : Equipment
{
    #region Enum
    public enum EConsumableValidity : byte {
        LevelRequired = 0
        , FullStock
        , CoinsRequired
        , Valid
    }

    /// <summary>
    /// ParentCount is 16 and Count is 17; the value sequence continues past the range the parent
    /// type reserves.
    /// </summary>
    public enum EItemBools : short {
        None = 0
        , ParentCount = 16
        , Count = ParentCount + 1
    }
    #endregion

    public abstract byte Price { get; }

    protected Item(Equipment.EInputType inputType, Equipment.EEquipmentType equipmentType, byte equipIdx)
        : base(inputType, equipmentType, equipIdx)
    {
        // Without this load a new item would start with the base class's count instead of the
        // persisted stock.
        GetSavedAvailablesCount();
    }

    public override void ActivateEquipment()
    {
        base.ActivateEquipment();

        Equipment.InGame.Layout.Inventory.SelectItem(this);
    }

    public override void OnUseEquipment()
    {
        base.OnUseEquipment();
        SaveManager saveMgr = Singleton<SaveManager>.Instance;
        // This key must match the one built in GetSavedAvailablesCount, or the save and the load
        // would use different entries.
        string saveKey = string.Format("ItemStock_{0}", Equipment.GetEquipmentName(EquipmentType, EquipmentIdxForType));
        byte savedAvailablesCount = (byte)saveMgr.GetValue(saveKey);
        // Only a decrease is saved. For example, saved 5 and now 4 writes 4. Saved 5 and now 6
        // writes nothing.
        if (AvailablesCount < savedAvailablesCount)
        {
            saveMgr.SetValue(saveKey, AvailablesCount);
        }
    }

    public override void Release()
    {
        base.Release();
        // This resets AvailablesCount to the last saved value.
        GetSavedAvailablesCount();
    }

    /// <summary>
    /// Checks run in order and the first failure wins. A level-0 item with too few coins reports
    /// LevelRequired, not CoinsRequired.
    /// </summary>
    public EConsumableValidity GetEConsumableValidity()
    {
        if(m_EquipmentData.CurrentLevel == 0)
        {
            return EConsumableValidity.LevelRequired;
        }

        if (IsFullStock)
        {
            return EConsumableValidity.FullStock;
        }

        var gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;

        // In debug mode the coin check is skipped, so any unlocked item that is not full reports
        // Valid.
        if ((!gm.IsDebug) && (gm.PlayerCoins < Price))
        {
            return EConsumableValidity.CoinsRequired;
        }

        return EConsumableValidity.Valid;
    }

    public void OnConsumableItemBought()
    {
        IncreaseAvailablesCount(4);
    }

    public virtual void OnInvalidInput()
    {
        XKLog.Log("Error", string.Format("{0} :: OnInvalidInput", GetType().ToString()));
    }

    public virtual string ToolTipAnimationName { get { return "FingerItemTap"; } }

    private void GetSavedAvailablesCount()
    {
        AvailablesCount = (byte)Singleton<SaveManager>.Instance.GetValue(string.Format("ItemStock_{0}", Equipment.GetEquipmentName(EquipmentType, EquipmentIdxForType)));
    }
}
