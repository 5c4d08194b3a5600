/*
 * Builds one pooled factory per AI type at construction. Each factory loads its prefab from
 * Prefabs/Gameplay/AIs/ plus the type name and is registered under a group name. The enemy types
 * pass 0 as their count, while Drone and the allied types pass the cap constants declared below.
 */
using UnityEngine;
using ITowerOfBabel.IG;
using ITowerOfBabel.IG.AI;

public sealed class AIFactory : MultiUniqueFactoryBase
{
	#region Fields

	public const string c_PathToPrefabs		= "Prefabs/Gameplay/AIs/";

	/// <summary>
	/// Counts passed to CreateFactory for the matching types.
	/// </summary>
	public const int	c_MaxHornetEggsCount				= 15;
	public const int	c_MaxHornetMotherChrysalisCount		= 10;
	public const int	c_MaxDronesCount					= 3;
	public const int	c_MaxTurretsCount					= 5;
	public const int	c_MaxLuresCount						= 3;
	public const int	c_MaxPrismsCount					= 4;
	public const int	c_MaxMirrorsCount					= 8;
	public const int	c_MaxNuclearStationsCount			= 4;

	/// <summary>
	/// Sum of the allied caps including drones: 5 + 3 + 4 + 8 + 4 + 3 = 27, the same 27 that
	/// divides Ally.c_ZOrderInterval.
	/// </summary>
	public const int	c_TotalAllies						= c_MaxTurretsCount + c_MaxLuresCount + c_MaxPrismsCount + 
															  c_MaxMirrorsCount + c_MaxNuclearStationsCount + c_MaxDronesCount;

	#endregion //Fields

	#region Methods

	public AIFactory(Transform root, bool deviceIsSimulated) : base(root, deviceIsSimulated)
	{
		CreateFactory<Hornet>					("Hornets",					    0,				 	c_PathToPrefabs + "Hornet");
		CreateFactory<SimpleHornet>				("SimpleHornets",			    0,				 	c_PathToPrefabs + "SimpleHornet");
		CreateFactory<Rot>						("Rots",					    0,					c_PathToPrefabs + "Rot");
		CreateFactory<FishStick>				("FishSticks",				    0,				 	c_PathToPrefabs + "FishStick");
		CreateFactory<Cricket>					("Crickets",				    0,				 	c_PathToPrefabs + "Cricket");
		CreateFactory<HornetMother>				("HornetMothers",			    0,				 	c_PathToPrefabs + "HornetMother");
		CreateFactory<HornetEgg>				("HornetEggs",				    0,		 			c_PathToPrefabs + "HornetEgg");
		CreateFactory<HornetMotherChrysalis>	("HornetMotherChrysalis",	    0,	 				c_PathToPrefabs + "HornetMotherChrysalis");
		// Drone takes a cap like the allied types and is included in c_TotalAllies.
		CreateFactory<Drone>					("Drones",					    c_MaxDronesCount,				c_PathToPrefabs + "Drone");

		CreateFactory<Turret>					("Turrets",					    c_MaxTurretsCount,				c_PathToPrefabs + "Turret");
		CreateFactory<Lure>						("Lures",					    c_MaxLuresCount,				c_PathToPrefabs + "Lure");
		CreateFactory<Prism>					("Prisms",					    c_MaxPrismsCount,				c_PathToPrefabs + "Prism");
		CreateFactory<Mirror>					("Mirrors",					    c_MaxMirrorsCount,				c_PathToPrefabs + "Mirror");
		CreateFactory<NuclearStation>			("NuclearStations",			    c_MaxNuclearStationsCount,		c_PathToPrefabs + "NuclearStation");	
	}

	#endregion //Methods
}
