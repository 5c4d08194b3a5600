/*
 * Links between assets and the equipment kinds. The values of EType are those of
 * Equipment.EEquipmentType, as the save entries keyed by kind (e.g. "EquipAlreadyUsed_{0}") use them.
 */
public class XKAssetLink
{
    public enum EType : byte
    {
        Laser = 0,
        Weapon = 1,
        Potion = 2,    // field items
    }
}
