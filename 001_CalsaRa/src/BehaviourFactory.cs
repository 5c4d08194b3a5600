/*
 * At construction, creates one named pool per equipment behaviour: targets, air planes, air
 * strikes, bomb clouds, finger gods, nuclear, repulsive gas and guided missiles, and turret
 * bullets, each loaded from a prefab under the behaviours folder. The pool sizes are the counts
 * below, some of them public.
 */
using UnityEngine;
using JalbeVio;

public sealed class BehaviourFactory : MultiUniqueFactoryBase
{
    // Path
    const string        c_PathToPrefabs     = "Prefabs/Gameplay/Equipments/Behaviours/";

    // Factory counts
	private const   int     c_AirPlaneCount             = 2;              
    /// <summary>
    /// 5 × 3 gives 15 air strikes.
    /// </summary>
    public const    int     c_AirStrikeCount            = 5 * 3;              
    /// <summary>
    /// One target per air strike, so 15 targets.
    /// </summary>
    private const   int     c_TargetAirPlaneCount       = c_AirStrikeCount;   
    private const   int     c_BombsCloudCount           = 1;   
    private const   int     c_FingerGodCount            = 1;   
    public const    int     c_NuclearMissileCount       = 2;
    private const   int     c_RepulsiveGazMissileCount  = 2;
    private const   int     c_GuidedMissilesCount       = 2;
    /// <summary>
    /// 5 × 3 gives 15 bullets.
    /// </summary>
    public const    int     c_TurretBulletCount         = 5 * 3;  

	// Constructor
	public BehaviourFactory(Transform root, bool deviceIsSimulated) : base(root, deviceIsSimulated)
	{
        // Target
        CreateFactory<Transform>        ("Target",              c_TargetAirPlaneCount,          c_PathToPrefabs + "Target");

		// Missiles
		CreateFactory<AirPlaneBehaviour>        ("AirPlanes",               c_AirPlaneCount,                c_PathToPrefabs + "AirPlaneB");

        // WeaponBehaviours
        CreateFactory<AirStrike>        ("AirStrikes",            		c_AirStrikeCount,               c_PathToPrefabs + "AirStrike");
        CreateFactory<BombsCloudBehaviour>("BombsClouds",           c_BombsCloudCount,              c_PathToPrefabs + "BombsCloud");
        CreateFactory<FingerGodBehaviour>("FingerGods",             c_FingerGodCount,               c_PathToPrefabs + "FingerGod");
        CreateFactory<NuclearMissile>   ("NuclearMissiles",         c_NuclearMissileCount,          c_PathToPrefabs + "NuclearMissile");
        CreateFactory<RepulsiveGazMissile>("RepulsiveGazMissiles",  c_RepulsiveGazMissileCount,     c_PathToPrefabs + "RepulsiveGazMissile");
        CreateFactory<TurretBullet>     ("TurretBullets",           c_TurretBulletCount,            c_PathToPrefabs + "TurretBullet");
        // FieldItemBehaviours
        CreateFactory<GuidedMissile>    ("GuidedMissiles",          c_GuidedMissilesCount,          c_PathToPrefabs + "Guided");
	}
}
