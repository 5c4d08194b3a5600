using UnityEngine;
using JalbeVio.Asset;
using JalbeVio;

/// <summary>
/// Equipment item class.
/// </summary>
public sealed class WeaponGuidedMissile : Weapon
{
    #region fields
    
    /// <summary>
    /// Const radius at level 1 (Missile radius).
    /// </summary>
    private const float c_Radius = 100f;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by item children.
    /// </summary>
	public WeaponGuidedMissile() : base(Equipment.EInputType.Tap, Weapon.EWeaponType.GuidedMissile)
    {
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

        float raidus = c_Radius * m_EquipmentData.CurrentLevel;
        Enemy enemy = InGame.GetMostInteressantEnemy(target, raidus * raidus);
        if (enemy != null)
        {
            GuidedMissile missile = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<GuidedMissile>().GetElement();
            if (missile != null)
            {
                missile.Spawn(enemy);
                return true;
            }
        }
        return false;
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
