/*
 * Base for field items, which are equipment placed on the playfield as an ally group taken from a
 * pool. UseEquipment fetches a group once and moves it to each new target, and OnUseEquipment
 * spends the unit and starts the group; deselecting or releasing shuts down a group that was not
 * placed. Item values such as life, radius, price, production count and max count come from the
 * upgrade data. They also overwrite the energy fields of the equipment data, so production runs
 * with the item's own costs.
 */
using UnityEngine;
using JalbeVio;

public abstract class FieldItem : Item
{
    public enum EFieldItemBools : short
    {
        None        = 0,

        ParentCount = 0x10,

        Count       = ParentCount + 1
    }

    public enum EFieldItemType : byte
    {
        Drone,
        Turret,
        Lure,
        NuclearStation,
        Mirror,
        Prism,

        Count
    }

    public struct SFieldItemDatas
    {
        public float EnergyCostPerSeconds;
        public short EnergyNeeds;

        public short Life;
        public short Radius;

        public byte SpecialEffect;
        public byte ProductionCount;
        public byte MaxCount;
        public byte BonusPrice;
    }

    private     SFieldItemDatas                 m_ItemDatas;
    /// <summary>
    /// Group being placed; non-null only between a UseEquipment and the next use, deselect or
    /// release.
    /// </summary>
    protected   IAllyGroup                      m_CurrentAllyGroup;

    // Helpers
    protected                 FieldItem(Equipment.EInputType inputType, EFieldItemType fiType) : base(inputType, Equipment.EEquipmentType.FieldItem, (byte)fiType)
    {
    }

    /// <summary>
    /// Unhandled values, including Count, log an error and return null.
    /// </summary>
    public static FieldItem     CreateFieldItemOfType(EFieldItemType fiType)
    {
        switch( fiType )
        {
            case EFieldItemType.Drone:                  { return new FieldItemDrone();              }
            case EFieldItemType.Turret:                 { return new FieldItemTurret();             }
            case EFieldItemType.Lure:                   { return new FieldItemLure();               }
            case EFieldItemType.Mirror:                 { return new FieldItemMirror();             }
            case EFieldItemType.Prism:                  { return new FieldItemPrism();              }
            case EFieldItemType.NuclearStation:         { return new FieldItemNuclearStation();     }
        }

        XKLog.Log("Error", string.Format("FieldItem :: CreateFieldItemOfType({0}) -> unmanaged yet!", fiType.ToString()));
        return null;
    }

    // Accessors
    public      SFieldItemDatas   ItemDatas           { get { return m_ItemDatas; } }
    /// <summary>
    /// Recovers the type from the index passed to the base constructor.
    /// </summary>
    public      EFieldItemType    FieldItemType       { get { return (EFieldItemType)(byte)EquipmentIdxForType; } }

    public override byte    Price                       { get { return m_ItemDatas.BonusPrice; } }
    /// <summary>
    /// Used by OnStopProduction, so one finished run adds this many units, still capped at four.
    /// </summary>
    public override int     ProductionCount             { get { return m_ItemDatas.ProductionCount; } }

    protected abstract IAllyGroup       GetGroupFactoryElement();

    protected abstract bool             CanAddNewInstance();

    // Override UniqueFactoryElement
    public override void    Initialize()
    {
        base.Initialize();

        ReloadItemDatas();
    }

    // Override Equipment
    public override void    ReloadEquipmentDatas()
    {
        base.ReloadEquipmentDatas();

        ReloadItemDatas();
    }

    public override       void    ActivateEquipment()
    {
        base.ActivateEquipment();
    }

    /// <summary>
    /// The base result is ignored. The group is fetched and initialized only on the first call
    /// after a use, and later calls just move it with SpawnAt; a null from the pool makes this
    /// return false.
    /// </summary>
    public override bool    UseEquipment(Vector3 target)
    {
        base.UseEquipment(target);

        if( m_CurrentAllyGroup == null )
        {
            m_CurrentAllyGroup = GetGroupFactoryElement();
            if( m_CurrentAllyGroup == null ) return false;

            m_CurrentAllyGroup.Initialize(this);
        }

		return m_CurrentAllyGroup.SpawnAt(target);
    }

    public override void    OnUseEquipment()
    {
        // Needs a group from an earlier UseEquipment; the group is started and then dropped, so
        // the next use fetches a new one.
        base.OnUseEquipment();

        m_CurrentAllyGroup.StartItems();
        m_CurrentAllyGroup = null;
    }

    public override void    OnDeselectEquipment()
    {
        base.OnDeselectEquipment();

        ShutdownGroup();
    }

    public override void    Release()
    {
        // Call before because we need energy system
        base.Release();

        ShutdownGroup();
    }

    // Helpers
    private                 void            ReloadItemDatas()
    {
        // At level 0 the item data is left as it was, all zero if it was never loaded.
        if ( m_EquipmentData.CurrentLevel > 0 )
        {
            m_ItemDatas = MonoBehaviourPersistantSingleton<GameManager>.Instance.Upgrades.GetFieldItemData(EquipmentIdxForType);

            // Overwrites what the base ReloadEquipmentDatas just copied, so these two fields
            // follow the field item data.
            m_EquipmentData.EnergyNeeds             = m_ItemDatas.EnergyNeeds;
            m_EquipmentData.EnergyCostPerSeconds    = m_ItemDatas.EnergyCostPerSeconds;
        }
    }

    private                 void            ShutdownGroup()
    {
        if( m_CurrentAllyGroup != null )
        {
            m_CurrentAllyGroup.ShutdownItems();
            m_CurrentAllyGroup = null;
        }
    }
}
