/*
 * Builds two sprite pools for inventory slots, each under its own root from CreateRootFor, and
 * exposes them as read-only properties.
 */
using UnityEngine;
using JalbeVio;

public sealed class SlotFactory : MultiFactoryBase
{
    // Path
    const string            c_PathToPrefabs     = "Prefabs/Gameplay/Inventory/";

    // Factory counts
    private const   int     c_SlotEquipCount        = (int)Equipment.EEquipmentType.EquipmentsCount * 4;                  // 4 maximum availables equipments.

    // Members
    private readonly        FactoryBase<tk2dSprite> m_SlotEquipFactory;
    private readonly        FactoryBase<tk2dSprite> m_SlotLaserFactory;

	// Constructor
	public SlotFactory(Transform root, bool deviceIsSimulated) : base(root, deviceIsSimulated)
	{
        // 3 equipment kinds × 4 gives 12 slots.
        m_SlotEquipFactory      = new FactoryBase<tk2dSprite>(CreateRootFor("SlotsEquip"),      c_SlotEquipCount,   c_PathToPrefabs + "SlotEquip");
        // 7 × 2 gives 14 laser slots, one for each laser wagon that EquipmentManager creates.
        m_SlotLaserFactory      = new FactoryBase<tk2dSprite>(CreateRootFor("SlotsLaser"),      7 * 2,              c_PathToPrefabs + "SlotLaser");
    }

    // Accessors
    public  FactoryBase<tk2dSprite>     SlotEquipFactory    { get { return m_SlotEquipFactory;      } }
    public  FactoryBase<tk2dSprite>     SlotLaserFactory    { get { return m_SlotLaserFactory;      } }
}
