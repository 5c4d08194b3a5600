/*
 * Keeps the upgrade level of each laser, weapon and field item, plus two energy levels, and maps
 * each level to stats read at construction from four XML config resources. Per-level stats sit in
 * flat arrays indexed by (level - 1) times the type count plus the type index, so a lookup first
 * reads the item's current level and then picks the matching row. Level changes go through
 * UpdateEquipmentDatas, which writes the level, stores it with SaveManager under a
 * "{Type}_{index}" key and asks the live game object to reload. LoadSaves reads those keys back,
 * and the energy pair is turned into a stock and a production value through two lookup tables.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using static Equipment;
using static Laser;
using static Weapon;
using static FieldItem;
using static EnergySystem;

using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public sealed class UpgradeSystem : XKObject
{
    #region constantes
    /// <summary>
    /// Sizes both energy tables, so energy config ids and energy levels run from 1 to 10; a level
    /// above that indexes past the array in GetEnergyStock or GetDefaultEnergyProduced.
    /// </summary>
    public const int c_EnergyLevelMax = 10;
    /// <summary>
    /// Top level set by CheatUpgradeMax; InitializeEquipmentDatas writes the same value 3 as a
    /// literal into each LevelMax, and the per-level tables hold three rows per type.
    /// </summary>
    public const int c_EquipmentsLevelMax = 3;
    /// <summary>
    /// Resource paths given to AssetManager.LoadResource; each file must parse as XML with a root
    /// Level element holding child Level elements.
    /// </summary>
    private const string c_PathToFieldItemUpgrade = "Config/FieldItemUpgrade";
    private const string c_PathToWeaponUpgrade = "Config/WeaponUpgrade";
    private const string c_PathToLaserUpgrade = "Config/SpecialLaserUpgrade";
    private const string c_PathToEnergyUpgrade = "Config/EnergyUpgrade";
    #endregion
    #region attributs
    /// <summary>
    /// First index is the EEquipmentType cast to int, second the item's index; the constructor
    /// sizes row 0 for 7 items and rows 1 and 2 for 6, matching its own comments.
    /// </summary>
    private readonly SEquipmentData[][] m_EquipmentsDatas;

    /// <summary>
    /// Level-major flat tables: every type of level 1 first, then level 2, then level 3, as laid
    /// out by the Get...Idx helpers.
    /// </summary>
    private readonly SLaserDatas[] m_LaserDatasPerLevel;
    private readonly SWeaponDatas[] m_WeaponDatasPerLevel;
    private readonly SFieldItemDatas[] m_FieldItemsDatasPerLevel;
    /// <summary>
    /// Holds the two energy levels (slot 0 drives EnergyStock, slot 1 drives EnergyProduced) plus
    /// the values derived from them.
    /// </summary>
    private SEnergyDatas m_EnergyDatas;

    /// <summary>
    /// Row level - 1 holds the MaxLimit and EnergyRefill read from the energy config for that
    /// level.
    /// </summary>
    private readonly short[] m_EnergyStockPerLevel;
    private readonly float[] m_DefaultEnergyProducedPerLevel;
    #endregion
    #region GachaData tmp
    static Dictionary<string, int> s_LaserGachaRates;
    static Dictionary<string, int> s_WeaponGachaRates;
    static Dictionary<string, int> s_FieldItemGachaRates;
    #endregion
    #region Initialization, update, delete
    public UpgradeSystem()
    {
        // Every array must exist before InitializeEquipmentDatas runs, because it writes into them
        // directly; table sizes are levels times types and must grow together if a type or level
        // is added.
        m_EquipmentsDatas = new SEquipmentData[3][];
        m_EquipmentsDatas[0] = new SEquipmentData[7];   // 7 lasers
        m_EquipmentsDatas[1] = new SEquipmentData[6];   // 6 weapons
        m_EquipmentsDatas[2] = new SEquipmentData[6];   // 6 fieldItems

        m_WeaponDatasPerLevel = new SWeaponDatas[18];   // 3 x 6
        m_FieldItemsDatasPerLevel = new SFieldItemDatas[18];    // 3 x 6
        m_LaserDatasPerLevel = new SLaserDatas[21]; // 3 x 7
        m_EnergyStockPerLevel = new short[c_EnergyLevelMax];
        m_DefaultEnergyProducedPerLevel = new float[c_EnergyLevelMax];

        // Parses the four config files once per instance; current levels are set afterwards by
        // LoadSaves or an update call.
        InitializeEquipmentDatas();
    }
    #endregion

    #region Read Datas
    /// <summary>
    /// Energy and any enum value after it go to the energy pair, where equipIdx 0 is the stock
    /// level and 1 the production level; earlier types read CurrentLevel from the equipment table.
    /// </summary>
    public byte GetLevelOfEquipment(EEquipmentType equipType, int equipIdx)
    {
        if (equipType < EEquipmentType.Energy)
            return GetEquipmentDataOf(equipType, equipIdx).CurrentLevel;
        return GetLevelOfEnergy(equipIdx);
    }
    public byte GetLevelOfEnergy(int idx)
    {
        // EnergyLevels has two slots, so only 0 and 1 are valid here.
        return m_EnergyDatas.EnergyLevels[idx];
    }
    public SEquipmentData GetEquipmentDataOf(EEquipmentType equipType, int equipIdx)
    {
        return m_EquipmentsDatas[(int)equipType][equipIdx];
    }
    /// <summary>
    /// Picks the row for the laser's current level; a level of 0 gives a negative index and the
    /// array access throws, so a laser must be at level 1 or more before its stats are read.
    /// </summary>
    public SLaserDatas GetSpecialLaserData(ELaserType lType)
    {
        int lIdx = (int)lType;
        int lLevel = m_EquipmentsDatas[(int)EEquipmentType.Laser][lIdx].CurrentLevel;

        return m_LaserDatasPerLevel[GetSpecialLaserIdx((int)lType, lLevel)];
    }
    /// <summary>
    /// Same level-to-row lookup as GetSpecialLaserData; the int argument is used both as the
    /// equipment index and the type index inside the row.
    /// </summary>
    public SWeaponDatas GetWeaponData(int wType)
    {
        int wLevel = m_EquipmentsDatas[(int)EEquipmentType.Weapon][wType].CurrentLevel;

        return m_WeaponDatasPerLevel[GetWeaponIdx(wType, wLevel)];
    }
    /// <summary>
    /// Reads the row for an explicit level instead of the current one, so stats of another level
    /// can be queried; level must be 1 to 3.
    /// </summary>
    public SWeaponDatas GetWeaponData(EWeaponType wType, int level)
    {
        return m_WeaponDatasPerLevel[GetWeaponIdx(wType, level)];
    }
    public SFieldItemDatas GetFieldItemData(int fiType)
    {
        int fiLevel = m_EquipmentsDatas[(int)EEquipmentType.FieldItem][fiType].CurrentLevel;

        return m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, fiLevel)];
    }
    public SEnergyDatas GetEnergyDatas()
    {
        return m_EnergyDatas;
    }
    private static int GetSpecialLaserIdx(ELaserType lType, int level)
    {
        return GetSpecialLaserIdx((int)lType, level);
    }
    /// <summary>
    /// If WagonsLasersCount is 7, laser 3 at level 2 maps to (2 - 1) * 7 + 3 = 10; level 1 then
    /// covers indices 0 to 6 and level 3 covers 14 to 20, filling the 21 entries.
    /// </summary>
    private static int GetSpecialLaserIdx(int lIdx, int level)
    {
        return ((level-1) * (int)ELaserType.WagonsLasersCount) + lIdx;
    }
    private static int GetWeaponIdx(EWeaponType wType, int level)
    {
        return GetWeaponIdx((int)wType, level);
    }
    /// <summary>
    /// Same layout with EWeaponType.Count as the stride; if it is 6, weapon 5 at level 3 lands on
    /// (3 - 1) * 6 + 5 = 17, the last of 18 entries.
    /// </summary>
    private static int GetWeaponIdx(int wIdx, int level)
    {
        return ((level - 1) * (int)EWeaponType.Count) + wIdx;
    }
    private static int GetFieldItemIdx(EFieldItemType fiType, int level)
    {
        return GetFieldItemIdx((int)fiType, level);
    }
    /// <summary>
    /// Same layout with EFieldItemType.Count as the stride.
    /// </summary>
    private static int GetFieldItemIdx(int fiIdx, int level)
    {
        return ((level - 1) * (int)EFieldItemType.Count) + fiIdx;
    }
    /// <summary>
    /// Energy levels are 1-based: level 1 reads row 0 and level 10 reads row 9.
    /// </summary>
    private short GetEnergyStock(int level)
    {
        return m_EnergyStockPerLevel[level - 1];
    }
    private float GetDefaultEnergyProduced(int level)
    {
        return m_DefaultEnergyProducedPerLevel[level - 1];
    }
    #endregion
    #region Update
    /// <summary>
    /// The level is written before the reload switch so that a reload reading it back sees the new
    /// value; for the Energy type the save key is also written here, so energy changes made through
    /// this method persist.
    /// </summary>
    public void UpdateEquipmentDatas(EEquipmentType equipType, int equipIdx, byte level)
    {
        // Check validity and serialize
        if (equipType < EEquipmentType.Energy) // All equipments except energy, which are here to be updated as equipments, despite not being
        {
            int iEquipType = (int)equipType;
            // Only the equipment table is written here; energy levels are written later by
            // UpdateEnergyDatasInternal in the switch.
            m_EquipmentsDatas[iEquipType][equipIdx].CurrentLevel = level;
        }
        string stringEquip = equipType.ToString();
        // Key is the enum name and index, such as "Weapon_2"; LoadSaves builds the same format, so
        // renaming an enum value leaves existing saved keys unread.
        Singleton<SaveManager>.Instance.SetValue(string.Format("{0}_{1}", stringEquip, equipIdx.ToString()), level);

        // Reload (because we changed the level, as there could be a change in datas)
        EquipmentManager equipmentManager = GameManager.Instance.Equipments;
        switch (equipType)
        {
            case EEquipmentType.Laser:
                // Each laser index is reloaded on two wagons, positions 0 and 1.
                for (int i=0; i<2; i++)
                    equipmentManager.GetLaserWagon(equipIdx, i).ReloadEquipmentDatas();
                break;
            case EEquipmentType.Weapon:
                equipmentManager.GetWeapon(equipIdx).ReloadEquipmentDatas();
                break;
            case EEquipmentType.FieldItem:
                equipmentManager.GetFieldItem(equipIdx).ReloadEquipmentDatas();
                break;
            case EEquipmentType.Energy:
                // Recomputes stock or production from the new level, the same path
                // UpdateEnergyDatas takes.
                UpdateEnergyDatasInternal(equipIdx, level);
                break;
            default:
                // The save key has already been written when this branch is reached.
                XKLog.Log("Error", string.Format("Trying to update an equipment of an unknown or unmanaged type: {0}", stringEquip));
                break;
        }
    }
    /// <summary>
    /// Sets both energy levels in memory and recomputes the derived values; unlike
    /// UpdateEquipmentDatas with the Energy type, it writes no save key.
    /// </summary>
    public void UpdateEnergyDatas(byte energyStockLevel, byte defaultEnergyProducedLevel)
    {
        UpdateEnergyDatasInternal(0, energyStockLevel);
        UpdateEnergyDatasInternal(1, defaultEnergyProducedLevel);
    }

    #endregion
    #region LoadAndSave
    /// <summary>
    /// Restores every saved level: equipment levels are written straight into the table with no
    /// reload call, while the energy pair goes through UpdateEnergyDatas so stock and production
    /// are recomputed.
    /// </summary>
    public void LoadSaves()
    {
        // Load equipments saves
        SaveManager saveManager = Singleton<SaveManager>.Instance;

        // Uses each enum value below EquipmentsCount as the first index of m_EquipmentsDatas, so
        // those values must line up with the three rows built in the constructor.
        for (int equipIdx = 0; equipIdx < (int)EEquipmentType.EquipmentsCount; ++equipIdx)
        {
            string stringEquipType = ((EEquipmentType)equipIdx).ToString();
            for (int indivEquipIdx = 0; indivEquipIdx < m_EquipmentsDatas[equipIdx].Length; ++indivEquipIdx)
            {
                m_EquipmentsDatas[equipIdx][indivEquipIdx].CurrentLevel = (byte)saveManager.GetValue(string.Format("{0}_{1}", stringEquipType, indivEquipIdx.ToString())); // serialize without loading, as loading would overload the datas
            }
        }

        string stringEnergyType = EEquipmentType.Energy.ToString();
        string stringBarIdx = 0.ToString();
        string stringStockIdx = 1.ToString();

        // Energy_0 feeds the stock level and Energy_1 the production level, matching the slots
        // UpdateEquipmentDatas uses for the Energy type; a saved value of 0 logs an error and
        // leaves the derived value unchanged.
        UpdateEnergyDatas( (byte)saveManager.GetValue(string.Format("{0}_{1}", stringEnergyType, stringBarIdx)),
                           (byte)saveManager.GetValue(string.Format("{0}_{1}", stringEnergyType, stringStockIdx)));
    }
    #endregion
    #region cheatcodes
    /// <summary>
    /// Resets through UpdateEquipmentDatas, so each reset level is also saved and the live objects
    /// reload; items left at level 0 cannot have their stats read until raised, while the energy
    /// reset goes through UpdateEnergyDatas and changes memory only.
    /// </summary>
    public void OnSaveDeleted()
    {
        UpdateEquipmentDatas(EEquipmentType.Laser, 0, 1); // Special laser must be level 1 at least
        // Loop bounds are literals matching the 7 and 6 sizes set in the constructor and must
        // change with them.
        for (int i=1; i<7;++i) // Reinitialize each laser, should they have been changed by a CheatUpgradeMax()
            UpdateEquipmentDatas(EEquipmentType.Laser, i, 0);

        for (int i=0; i<6;++i) // Reinitialize each weapon, should they have been changed by a CheatUpgradeMax()
            UpdateEquipmentDatas(EEquipmentType.Weapon, i, 0);

        for (int i=0; i<6;++i) // Reinitialize each FieldItem, should they have been changed by a CheatUpgradeMax()
            UpdateEquipmentDatas(EEquipmentType.FieldItem, i, 0);

        UpdateEnergyDatas(1, 1); // Reinitialize energy, level 1 minimum
    }
    /// <summary>
    /// Each equipment call saves and reloads the item, while the energy change through
    /// UpdateEnergyDatas stays in memory only.
    /// </summary>
    public void CheatUpgradeMax()
    {
        for (int i=0; i<7;++i)
            UpdateEquipmentDatas(EEquipmentType.Laser, i, c_EquipmentsLevelMax);

        for (int i=0; i<6;++i)
            UpdateEquipmentDatas(EEquipmentType.Weapon, i, c_EquipmentsLevelMax);

        for (int i=0; i<6;++i)
            UpdateEquipmentDatas(EEquipmentType.FieldItem, i, c_EquipmentsLevelMax);

        UpdateEnergyDatas(UpgradeSystem.c_EnergyLevelMax, UpgradeSystem.c_EnergyLevelMax);
    }
    #endregion
    #region Internal
    /// <summary>
    /// Each of the four blocks follows one pattern: load the resource, parse it, read each child
    /// Level with its id, then read one child element per property carrying one attribute per type
    /// name.
    /// </summary>
    private void InitializeEquipmentDatas()
    {
        // initialize first the maxLevel - in order for it to be readable by the methods after being initialized
        for (int i=0; i<3; ++i)
            for (int j=0; j<m_EquipmentsDatas[i].Length; ++j)
            { m_EquipmentsDatas[i][j] = new SEquipmentData();   m_EquipmentsDatas[i][j].LevelMax = 3; }

        #region Laser
        TextAsset laserConfigFile = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToLaserUpgrade);
        // An invalid asset skips parsing and leaves that table at its default values; UnloadAsset
        // still runs after the block.
        if (UnityEngineExtensions.IsValid(laserConfigFile, c_PathToLaserUpgrade))
        {
            string stringToParse = laserConfigFile.text;

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps XmlDocument from resolving external references such as DTDs
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(stringToParse);
            XmlNode mainNode = xmlDoc.DocumentElement;

            // Absolute path: selects Level elements directly under a root element also named
            // Level; any other root name yields no rows.
            XmlNodeList levels = mainNode.SelectNodes("/Level/Level");

            for (int i = 0; i < levels.Count; ++i)
            {
                XmlNode level = levels[i];
                // The id is the level number, 1 to 3, passed directly to GetSpecialLaserIdx; a
                // missing id attribute throws, and an id outside that range indexes past the
                // table.
                int identifier = int.Parse(level.Attributes["id"].Value);

                // ChildNodes also returns XML comment nodes; these reach the default branch and
                // only log a warning.
                XmlNodeList datas = level.ChildNodes;
                for (int j = 0; j < datas.Count; ++j)
                {
                    XmlNode node = datas[j];
                    switch (node.Name)
                    {
                        case "Damage":
                            // Every property element needs one attribute per laser type, named
                            // exactly as the enum value; a missing attribute gives null and the
                            // Value access throws. Stepping by byte cast needs contiguous enum
                            // values from LaserBase.
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                // short.Parse here uses the current culture, while the float
                                // fields below parse with InvariantCulture.
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].Damages = short.Parse(node.Attributes[lType.ToString()].Value);                                
                            } 
                            break;
                        case "SpecialEffect":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].SpecialEffectStrength = float.Parse(node.Attributes[lType.ToString()].Value, CultureInfo.InvariantCulture);

                            }
                            break;
                        case "WidthMultiplicator":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].Width = float.Parse(node.Attributes[lType.ToString()].Value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "EnergyEater":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].EnergyEater = float.Parse(node.Attributes[lType.ToString()].Value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "Spam":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                // bool.Parse accepts "true" or "false" in any letter case; any
                                // other text throws.
                                bool spam = bool.Parse(node.Attributes[lType.ToString()].Value);
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].Set(ELaserDataBools.Spam, spam);
                            }
                            break;
                        case "Boost":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                bool boost = bool.Parse(node.Attributes[lType.ToString()].Value);
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].Set(ELaserDataBools.Boost, boost);
                            }
                            break;
                        case "Price":
                            for (ELaserType lType = ELaserType.LaserBase; lType < ELaserType.WagonsLasersCount; lType = (ELaserType)((byte)lType + 1))
                            {
                                m_LaserDatasPerLevel[GetSpecialLaserIdx(lType, identifier)].Price = float.Parse(node.Attributes[lType.ToString()].Value, CultureInfo.InvariantCulture);
                            }
                            break;
                        default:
                            XKLog.Log("Warning", string.Format("Unknown property ({0}) for Laser Datas!", node.Name));
                            break;
                    }
                }
            }
        }
        Resources.UnloadAsset(laserConfigFile);
        #endregion

        #region Weapon
        TextAsset weaponsConfigFile = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToWeaponUpgrade);
        if (UnityEngineExtensions.IsValid(weaponsConfigFile, c_PathToWeaponUpgrade))
        {
            string stringToParse = weaponsConfigFile.text;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(stringToParse);
            XmlNode mainNode = xmlDoc.DocumentElement;
            XmlNodeList levels = mainNode.SelectNodes("/Level/Level");

            for (int i = 0; i < levels.Count; ++i)
            {
                XmlNode level = levels[i];
                int identifier = int.Parse(level.Attributes["id"].Value);

                XmlNodeList datas = level.ChildNodes;
                for (int j = 0; j < datas.Count; ++j)
                {
                    XmlNode node = datas[j];
                    switch (node.Name)
                    {
                        case "EnergyRequired":
                            // The loop starts at NuclearMissile and stops before Count, so
                            // NuclearMissile must be the first weapon value for every weapon to be
                            // filled.
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].EnergyNeeds = short.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        case "EnergyDuration":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                // Stores the reciprocal of the duration for now; the loop after
                                // the property switch multiplies it by EnergyNeeds.
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].EnergyCostPerSeconds = 1 / float.Parse(node.Attributes[wType.ToString()].Value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "Damages":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].Damages = short.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        case "Radius":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].Radius = short.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        case "SpecialEffect":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                // byte.Parse throws OverflowException on values above 255 or below
                                // 0.
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].SpecialEffect = byte.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        case "ProductionCount":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].ProductionCount = byte.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        case "BonusPrice":
                            for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                            {
                                m_WeaponDatasPerLevel[GetWeaponIdx(wType, identifier)].BonusPrice = byte.Parse(node.Attributes[wType.ToString()].Value);
                            }
                            break;
                        default:
                            XKLog.Log("Warning", string.Format("Unknown or unmanaged child node in weapons datas: {0}", node.Name));
                            break;
                    }
                }
                
                // Cost per seconds - because EnergyDuration was actually used to compute cost/second
                for (EWeaponType wType = EWeaponType.NuclearMissile; wType < EWeaponType.Count; wType = (EWeaponType)((byte)wType + 1))
                {
                    // Runs after all properties of this level are read, so EnergyRequired and
                    // EnergyDuration may appear in either order; EnergyRequired 30 and
                    // EnergyDuration 5 give 1 / 5 = 0.2, then 0.2 * 30 = 6 energy per second, and
                    // a duration of 0 gives an infinite rate.
                    int currentWeaponIdx = GetWeaponIdx(wType, identifier);
                    m_WeaponDatasPerLevel[currentWeaponIdx].EnergyCostPerSeconds *= m_WeaponDatasPerLevel[currentWeaponIdx].EnergyNeeds;
                }
            }

        }
        Resources.UnloadAsset(weaponsConfigFile);
#endregion

        #region FieldItem
        TextAsset fieldItemConfigFile = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToFieldItemUpgrade);
        if (UnityEngineExtensions.IsValid(fieldItemConfigFile, c_PathToFieldItemUpgrade))
        {
            string stringToParse = fieldItemConfigFile.text;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(stringToParse);
            XmlNode mainNode = xmlDoc.DocumentElement;
            XmlNodeList levels = mainNode.SelectNodes("/Level/Level");

            for (int i = 0; i < levels.Count; ++i)
            {
                XmlNode level = levels[i];
                int identifier = int.Parse(level.Attributes["id"].Value);

                XmlNodeList datas = level.ChildNodes;
                for (int j = 0; j < datas.Count; ++j)
                {
                    XmlNode node = datas[j];
                    switch (node.Name)
                    {
                        case "MaxNumberItems":
                            // The loop starts at Drone and stops before Count, so Drone must be
                            // the first field item value for every item to be filled.
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].MaxCount = byte.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "EnergyRequired":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].EnergyNeeds = short.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "EnergyDuration":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                // Reciprocal of the duration, turned into a per-second cost by the
                                // loop after the switch.
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].EnergyCostPerSeconds = 1 / float.Parse(node.Attributes[fiType.ToString()].Value, CultureInfo.InvariantCulture);
                            }
                            break;
                        case "Life":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].Life = short.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "Radius":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].Radius = short.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "SpecialEffect":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].SpecialEffect = byte.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "ProductionCount":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].ProductionCount = byte.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        case "BonusPrice":
                            for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                            {
                                m_FieldItemsDatasPerLevel[GetFieldItemIdx(fiType, identifier)].BonusPrice = byte.Parse(node.Attributes[fiType.ToString()].Value);
                            }
                            break;
                        default:
                            XKLog.Log("Warning", string.Format("Unknown or unmanaged child node in field items datas: {0}", node.Name));
                            break;
                    }
                }

                // Cost per seconds - because EnergyDuration was actually used to compute cost/second
                for (EFieldItemType fiType = EFieldItemType.Drone; fiType < EFieldItemType.Count; fiType = (EFieldItemType)((byte)fiType + 1))
                {
                    int currentFieldItemIdx = GetFieldItemIdx(fiType, identifier);
                    // Same cost derivation as for weapons: EnergyNeeds divided by the duration
                    // read from EnergyDuration.
                    m_FieldItemsDatasPerLevel[currentFieldItemIdx].EnergyCostPerSeconds *= m_FieldItemsDatasPerLevel[currentFieldItemIdx].EnergyNeeds;
                }
            }
        }
        Resources.UnloadAsset(fieldItemConfigFile);
        #endregion

        #region EnergyBar and stock
        TextAsset energyConfigFile = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToEnergyUpgrade);
        if (UnityEngineExtensions.IsValid(energyConfigFile, c_PathToEnergyUpgrade))
        {
            string stringToParse = energyConfigFile.text;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(stringToParse);
            XmlNode mainNode = xmlDoc.DocumentElement;
            XmlNodeList levels = mainNode.SelectNodes("/Level/Level");

            for (int i = 0; i < levels.Count; ++i)
            {
                XmlNode level = levels[i];
                // Shifts the 1-based file id so id 1 fills row 0; an id above c_EnergyLevelMax or
                // below 1 indexes outside the tables and throws.
                int identifier = int.Parse(level.Attributes["id"].Value) - 1;  // identifier start at 1

                // Both values are attributes of the Level element itself, not child elements as in
                // the other three files.
                m_EnergyStockPerLevel[identifier] = short.Parse(level.Attributes["MaxLimit"].Value);
                m_DefaultEnergyProducedPerLevel[identifier] = float.Parse(level.Attributes["EnergyRefill"].Value, CultureInfo.InvariantCulture);
            }
        }
        // Created after the parse whether or not the file loaded, so the energy levels exist even
        // when the tables stay at zero.
        m_EnergyDatas = new SEnergyDatas();
        // Slot 0 holds the stock level, slot 1 the production level.
        m_EnergyDatas.EnergyLevels = new byte[2];
        Resources.UnloadAsset(energyConfigFile);
        #endregion
    }

    /// <summary>
    /// The level is stored before the zero check, so a level of 0 is recorded and returned by
    /// GetLevelOfEnergy while EnergyStock or EnergyProduced keep their previous values.
    /// </summary>
    private void UpdateEnergyDatasInternal(int eIdx, byte level)
    {
        m_EnergyDatas.EnergyLevels[eIdx] = level;
        if (level == 0)
        {
            XKLog.Log("Error", "UpgradeSystem :: UpdateEnergyDatasInternal - cannot have a level of 0");
            return;
        }
        // Slot 0 updates the stock and any other slot updates production; a level above
        // c_EnergyLevelMax indexes past the table and throws.
        if (eIdx == 0)
            m_EnergyDatas.EnergyStock = GetEnergyStock(level);
        else
            m_EnergyDatas.EnergyProduced = GetDefaultEnergyProduced(level);
    }
    #endregion
}
