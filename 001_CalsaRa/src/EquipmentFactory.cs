/*
 * At construction, creates the pools for laser visuals and for each ally group a field item
 * places, loading each from a prefab under the equipments folder.
 */
using UnityEngine;
using JalbeVio;

public sealed class EquipmentFactory : MultiUniqueFactoryBase
{
    // Path
    const string    c_PathToPrefabs         = "Prefabs/Gameplay/Equipments/";

    // Factory counts
    public const    int c_LaserCount                = 130;
    /// <summary>
    /// 3 × 130 gives 390 visual instances.
    /// </summary>
    private const   int c_LaserVisualCount          = 3 * c_LaserCount;     // [before, now, after] for each laser
    private const   int c_DroneCount                = 3;    
    private const   int c_LureCount                 = 3;    
    private const   int c_MirrorCount               = 2;    
    private const   int c_PrismCount                = 4;    
    private const   int c_TurretCount               = 5;    
    private const   int c_NuclearStationCount       = 4;    

	// Constructor
	public EquipmentFactory(Transform root, bool deviceIsSimulated) : base(root, deviceIsSimulated)
    {
        // Sized by the visual count, not by c_LaserCount.
        CreateFactory<LaserBehaviour>           ("Lasers",              c_LaserVisualCount,     c_PathToPrefabs + "Laser");
        
        // Ally group pools: field items take groups from these and compare the used element count
        // against their MaxCount.
        CreateFactory<AllyGroupDrone>           ("GroupDrone",          c_DroneCount,           c_PathToPrefabs + "GroupDrone");
        CreateFactory<AllyGroupLure>            ("GroupLure",           c_LureCount,            c_PathToPrefabs + "GroupLure");
        CreateFactory<AllyGroupMirror>          ("GroupMirror",         c_MirrorCount,          c_PathToPrefabs + "GroupMirror");
        CreateFactory<AllyGroupPrism>           ("GroupPrism",          c_PrismCount,           c_PathToPrefabs + "GroupPrism");
        CreateFactory<AllyGroupTurret>          ("GroupTurret",         c_TurretCount,          c_PathToPrefabs + "GroupTurret");
        CreateFactory<AllyGroupNuclearStation>  ("GroupNuclearStation", c_NuclearStationCount,  c_PathToPrefabs + "GroupNuclearStation");
    }
}
