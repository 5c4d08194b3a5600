using UnityEngine;
using JalbeVio.Asset;
using JalbeVio;

/// <summary>
/// base of equipment behaviours.
/// </summary>
public abstract class Weapon : Item
{
    #region enums

    #region bools mask

    /// <summary>
    /// Weapon state dependant booleans.
    /// </summary>
    [System.Flags]
    public enum EWeaponBools : short
    {
        /// <summary>
        /// None bool.
        /// </summary>
        None = 0,
        /// <summary>
        /// Parent count for datas -> loaded is count complete?
        /// </summary>
        ParentCount = 1 << 4,
        /// <summary>
        /// Grid root set?
        /// </summary>
        IsGridRootSet = ParentCount << 1,

        Count = 33,
    }

    #endregion

    /// <summary>
    /// Weapons types.
    /// </summary>
    public enum EWeaponType : byte
    {
        /// <summary>
        /// Nuclear missile.
        /// </summary>
        NuclearMissile,
        /// <summary>
        /// Air strike.
        /// </summary>
        AirStrike,
        /// <summary>
        /// Guided missile.
        /// </summary>
        GuidedMissile,
        /// <summary>
        /// Repulsive gaz.
        /// </summary>
        RepulsiveGaz,
        /// <summary>
        /// Electric bow.
        /// </summary>
        Electric,
        /// <summary>
        /// Finger god.
        /// </summary>
        FingerGod,

        Count,
    }

    #endregion

    #region structs

    /// <summary>
    /// Weapon current datas.
    /// </summary>
    public struct SWeaponDatas
    {
        /// <summary>
        /// Energy cost per second.
        /// </summary>
        public float EnergyCostPerSeconds;
        /// <summary>
        /// Energy needs for using.
        /// </summary>
        public short EnergyNeeds;
        /// <summary>
        /// Damages.
        /// </summary>
        public short Damages;
        /// <summary>
        /// Radius.
        /// </summary>
        public short Radius;
        /// <summary>
        /// Special effect value.
        /// </summary>
        public byte SpecialEffect;

        public byte ProductionCount;

        public byte BonusPrice;
    }

    #endregion

    #region fields

    /// <summary>
    /// Const grid delimiter position Z.
    /// </summary>
    private const float c_GridPosZ = 5f;
    /// <summary>
    /// Weapon datas at current level.
    /// </summary>
    private SWeaponDatas m_ItemDatas;
    /// <summary>
    /// Grid delimiter.
    /// </summary>
    private readonly GameObject m_Grid;

    #endregion

    #region methods

    #region static

    /// <summary>
    /// Create an item of the given type.
    /// </summary>
    /// <param name="wType">Weapon type to create.</param>
    public static Weapon CreateWeaponOfType(EWeaponType wType)
    {
        switch (wType)
        {
            case Weapon.EWeaponType.NuclearMissile: return new WeaponNuclearMissile();
            case Weapon.EWeaponType.AirStrike: return new WeaponAirStrike();
            case Weapon.EWeaponType.GuidedMissile: return new WeaponGuidedMissile();
            case Weapon.EWeaponType.RepulsiveGaz: return new WeaponRepulsiveGaz();
            case Weapon.EWeaponType.Electric: return new WeaponElectricBow();
            case Weapon.EWeaponType.FingerGod: return new WeaponFingerGod();
            default:
                XKLog.Log("Error", "Weapon :: CreateWeaponOfType(" + wType.ToString() + ") -> unmanaged yet!"); return null;
        }
    }

    #region resources path

    /// <summary>
    /// Gets current weapon datas.
    /// </summary>
    public Weapon.SWeaponDatas ItemDatas
    {
        get { return m_ItemDatas; }
    }

    /// <summary>
    /// Weapon type.
    /// </summary>
    public EWeaponType WeaponType
    {
        get { return (EWeaponType)EquipmentIdxForType; }
    }

    /// <summary>
    /// Path for grid prefab resource.
    /// </summary>
    protected virtual string PathToGridPrefab
    {
        get { return null; }
    }

    #endregion

    #endregion

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
    protected Weapon(Equipment.EInputType inputType, EWeaponType wType) : base(inputType, Equipment.EEquipmentType.Weapon, (byte)wType)
    {
        if (!string.IsNullOrEmpty(PathToGridPrefab))
        {
            m_Grid = Singleton<AssetManager>.Instance.InstantiateResource<GameObject>(PathToGridPrefab);
            if (m_Grid.IsValid(PathToGridPrefab))
            {
                m_Grid.transform.position = new Vector3(0, 0, c_GridPosZ);
                m_Grid.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        ReloadItemDatas();

        if (m_Grid != null
           && !IsBool(EWeaponBools.IsGridRootSet))
        {
            m_Grid.transform.parent = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>().Root;
            SetBool(EWeaponBools.IsGridRootSet, true);
        }
    }

    #endregion

    #region usage

    /// <summary>
    /// Force reloading item datas.
    /// </summary>
    public override void ReloadEquipmentDatas()
    {
        base.ReloadEquipmentDatas();

        ReloadItemDatas();
    }

    /// <summary>
    /// Price bonus for this weapon.
    /// </summary>
    public override byte Price
    {
        get { return m_ItemDatas.BonusPrice; }
    }

    /// <summary>
    /// Production count.
    /// </summary>
    public override int ProductionCount
    {
        get { return m_ItemDatas.ProductionCount; }
    }

    #region state change

    /// <summary>
    /// Activate method.
    /// </summary>
    public override void ActivateEquipment()
    {
        base.ActivateEquipment();
        ActivateGrid(true);
    }

    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnUseEquipment()
    {
        base.OnUseEquipment();
        ActivateGrid(false);
    }


    /// <summary>
    /// End equipment behaviour.
    /// </summary>
    public override void OnDeselectEquipment()
    {
        base.OnDeselectEquipment();
        ActivateGrid(false);
    }

    /// <summary>
    /// Release item.
    /// </summary>
    public override void Release()
    {
        base.Release();
        ActivateGrid(false);
    }

    #endregion

    #region privates

    /// <summary>
    /// Force reloading item datas.
    /// </summary>
    private void ReloadItemDatas()
    {
        if (m_EquipmentData.CurrentLevel > 0)
        {
            m_ItemDatas = MonoBehaviourPersistantSingleton<GameManager>.Instance.Upgrades.GetWeaponData((int)EquipmentIdxForType);

            m_EquipmentData.EnergyNeeds = m_ItemDatas.EnergyNeeds;
            m_EquipmentData.EnergyCostPerSeconds = m_ItemDatas.EnergyCostPerSeconds;
        }
    }

    /// <summary>
    /// Activate grid.
    /// </summary>
    /// <param name="b">Is grid active?</param>
    private void ActivateGrid(bool b)
    {
        if (m_Grid != null)
        {
            m_Grid.SetActive(b);
        }
    }

    #endregion

    #region bools mask

    /// <summary>
    /// Gets a bool from bool mask
    /// </summary>
    /// <param name="value">Bool to read.</param>
    /// <returns>True if the bool is set.</returns>
    private bool IsBool(EWeaponBools value)
    {
        return (m_BoolsMask & (short)value) == (short)value;
    }

    /// <summary>
    /// Sets bool value in mask.
    /// </summary>
    /// <param name="refEnum">Bool to write.</param>
    /// <param name="value">Value to set.</param>
    private void SetBool(EWeaponBools refEnum, bool value)
    {
        if (value)
        { m_BoolsMask |= (short)refEnum; }
        else
        { m_BoolsMask &= (short)~(short)refEnum; }
    }

    #endregion

    #endregion

    #region display

    #endregion

    #endregion
}
