using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponNuclearMissile : Weapon
{
    /// <summary>
    /// Const delimiter prefab path.
    /// </summary>
    private const string c_PathToGridPrefab = "Prefabs/Interface/InGame/NuclearMissileGrid";
    /// <summary>
    /// Nuclear missile factory.
    /// </summary>
    private static FactoryBase<NuclearMissile> s_Factory = null;

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
	public WeaponNuclearMissile() : base(Equipment.EInputType.Tap, Weapon.EWeaponType.NuclearMissile)
    {
        if(s_Factory == null)
        { s_Factory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<NuclearMissile>(); }
    }

    #endregion

    #region usage

    /// <summary>
    /// Use equipment.
    /// </summary>
    /// <param name="target">Target position if for one button use only.</param>
    public override bool UseEquipment(Vector3 target)
    {
        base.UseEquipment(target);
        NuclearMissile missile = s_Factory.GetElement();
        if (missile == null)
        { return false; }

        missile.Spawn(target);
        return true;
    }

    /// <summary>
    /// Path for grid prefab resource.
    /// </summary>
    protected override string PathToGridPrefab
    {
        get { return c_PathToGridPrefab; }
    }


    #endregion

    #region display

    #region visual / display stuff

    #region sound

    #endregion

    #endregion

    #endregion

    #region time events

    #endregion

    #region EventHandle

    #endregion

    #endregion
}
