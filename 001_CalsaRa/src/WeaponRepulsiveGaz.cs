using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponRepulsiveGaz : Weapon
{
    #region fields

    /// <summary>
    /// Repulsive gaz missile factory.
    /// </summary>
    private static FactoryBase<RepulsiveGazMissile> s_Factory = null;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
	public WeaponRepulsiveGaz() : base(Equipment.EInputType.Tap, Weapon.EWeaponType.RepulsiveGaz)
    {
        if (s_Factory == null)
        {
            s_Factory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<RepulsiveGazMissile>();
        }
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
        RepulsiveGazMissile missile = s_Factory.GetElement();
        if (missile == null)
        { return false; }

        missile.Spawn(target);
        return true;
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
