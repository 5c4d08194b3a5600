/*
 * Builds and owns every equipment instance in the game: 14 laser wagons, one weapon per
 * Weapon.EWeaponType and one field item per FieldItem.EFieldItemType, each loaded with its upgrade
 * data right after creation. Lookups by enum or index return the stored instance, or log an error
 * and return null when the index is past the end of its array.
 */
using JalbeVio;

public class EquipmentManager : JalbeVio.XKObject
{
    // Members
    private  readonly   LaserWagon[]        m_LasersWagon;
    private  readonly   Weapon[]            m_Weapons;
    private  readonly   FieldItem[]         m_FieldItems;

	// Constructor / Destructor
	public                      EquipmentManager()
	{
        // 7 laser types times 2 screen positions, the same 14 for which SlotFactory pools laser
        // slots.
        m_LasersWagon = new LaserWagon[7 * 2];
        m_Weapons = new Weapon[(int)Weapon.EWeaponType.Count];
        m_FieldItems = new FieldItem[(int)FieldItem.EFieldItemType.Count];

		for (int i = 0; i < m_LasersWagon.Length; i++)
        {
            // The first seven entries are screen position 0 and the next seven position 1, so
            // entry 9 holds laser type 2 at position 1.
            int idx = i % 7;
            m_LasersWagon[i] = LaserWagon.CreateLaserOfType((Laser.ELaserType)(byte)idx);
            m_LasersWagon[i].ReloadEquipmentDatas();
        }

        for (int i = 0; i < m_Weapons.Length; i++)
        {
            m_Weapons    [i] = Weapon.CreateWeaponOfType((Weapon.EWeaponType)(byte)i);
            m_Weapons    [i].ReloadEquipmentDatas();
        }

        for (int i = 0; i < m_FieldItems.Length; i++)
        {
            m_FieldItems [i] = FieldItem.CreateFieldItemOfType((FieldItem.EFieldItemType)(byte)i);
            m_FieldItems [i].ReloadEquipmentDatas();
        }
    }

    // Accessors
    public              LaserWagon          GetLaserWagon           (Laser.ELaserType lType, Rail.EScreenPos scrPos)        { return GetLaserWagon((int)lType, (int)scrPos); }
    public              Weapon              GetWeapon               (Weapon.EWeaponType wType)                              { return GetWeapon((int)wType); }
	public              FieldItem           GetFieldItem            (FieldItem.EFieldItemType fiType)                       { return GetFieldItem((int)fiType); }
    /// <summary>
    /// Only weapons and field items are handled; Laser or Energy logs an error and returns null.
    /// </summary>
    public              Item                GetItem                 (Equipment.EEquipmentType equipType, int equipIdx)
    {
        switch( equipType )
        {
            case Equipment.EEquipmentType.Weapon:
                {
                    return GetWeapon(equipIdx);
                }
            case Equipment.EEquipmentType.FieldItem:
                {
                    return GetFieldItem(equipIdx);
                }
            default:
                {
                    XKLog.Log("Error", string.Format("EquipmentManager :: GetItem -> Cannot find an item of type {0}: not managed by this function", equipType.ToString()));
                    return null;
                }
        }
    }

    public              LaserWagon          GetLaserWagon           (int lIdx, int scrPos)                                  
    { 
        // Row-major by screen position: scrPos 1 with lIdx 3 gives index 10.
        int linearIdx = (scrPos * 7) + lIdx;
        // Only the upper bound is checked here.
        if( linearIdx < m_LasersWagon.Length)
            return m_LasersWagon[linearIdx];

        Laser.ELaserType laserType  = (Laser.ELaserType)(byte)lIdx;
        Rail.EScreenPos  screenPos  = (Rail.EScreenPos)(byte)scrPos;

        XKLog.Log("Error", string.Format("EquipmentManager :: GetLaserWagon -> Cannot find a laser of type {0} at {1}", laserType.ToString(), screenPos.ToString()));
        return null;
    }

    public              Weapon              GetWeapon               (int idx)
    {
        if (idx < m_Weapons.Length)
            return m_Weapons[idx];

        Weapon.EWeaponType weaponType = (Weapon.EWeaponType)(byte)idx;
        XKLog.Log("Error", string.Format("EquipmentManager :: GetWeapon -> Cannot find a weapon of type {0}", weaponType.ToString()));
        return null;
    }

	public              FieldItem           GetFieldItem            (int idx)
    {
        if (idx < m_FieldItems.Length)
            return m_FieldItems[idx];

        FieldItem.EFieldItemType fieldItemType = (FieldItem.EFieldItemType)(byte)idx;
        XKLog.Log("Error", string.Format("EquipmentManager :: GetFieldItem -> Cannot find a field item of type {0}", fieldItemType.ToString()));
        return null;
    }

    public LaserWagon[] LasersWagon { get { return m_LasersWagon; } }
    public Weapon[] Weapons { get { return m_Weapons; } }
    public FieldItem[] FieldItems { get { return m_FieldItems; } }

    /// <summary>
    /// Reloads upgrade data into the existing instances; the arrays and their objects are kept, so
    /// references handed out earlier stay valid.
    /// </summary>
    public override void Reset()
    {
        for( int i = 0; i < m_LasersWagon.Length; ++i )
        {
            m_LasersWagon[i].ReloadEquipmentDatas();
        }

        for( int i = 0; i < m_Weapons.Length; ++i )
        {
            m_Weapons[i].ReloadEquipmentDatas();
        }

        for( int i = 0; i < m_FieldItems.Length; ++i )
        {
            m_FieldItems[i].ReloadEquipmentDatas();
        }
    }
}
