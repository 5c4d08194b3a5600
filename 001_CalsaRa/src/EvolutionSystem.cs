/*
 * Loads an upgrade tree from an XML text asset into a flat array of equipment levels that can be
 * unlocked. It links each level to the levels it depends on, then answers whether a level can be
 * bought, what it costs and what it still needs. The game manager and upgrade system given to the
 * constructor are kept in static fields, so the nested element class can read player level, coins
 * and debug mode and push unlock changes back. Construction runs the whole load, and SyncInfos
 * later re-derives every unlocked flag from the stored equipment levels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class EvolutionSystem : XKObject
{
    /// <summary>
    /// One purchasable level of one piece of equipment, identified by type, per-type index and
    /// level; its key string is built once in the constructor from those three values, and lookups
    /// compare against that key.
    /// </summary>
    private sealed class CUnlockableElement : XKObject, IUnlockableElement
    {
        [Flags]
        public enum EBools : byte
        {
            None        = 0,
            IsUnlocked  = 1,
            Lockable    = 1 << 1,
            Count       = 3
        }

        /// <summary>
        /// Bit set holding the IsUnlocked and Lockable flags, read and written only through IsBool
        /// and SetBool.
        /// </summary>
        private byte    m_BoolsMask;

        private readonly Equipment.EEquipmentType    m_EquipmentType;
        private readonly byte   m_EquipmentIdxForType;
        private readonly byte   m_Level;
        private readonly byte   m_RequiredPlayerLevel;
        private readonly byte   m_Price;
        private readonly string m_KeyIdentifier;

        /// <summary>
        /// After loading, holds the flattened transitive prerequisites rather than only the direct
        /// ones; stays null for elements that have none.
        /// </summary>
        private CUnlockableElement[]    m_Prerequisites;

        
        public CUnlockableElement(Equipment.EEquipmentType equipmentType, byte equipIdx, byte level, byte requiredPlayerLevel, byte price, bool unlock, bool lockable)
        {
            m_EquipmentType         = equipmentType;
            m_EquipmentIdxForType   = equipIdx;
            m_Level                 = level;
            // BuildKey reads the type, index and level properties, so it must run after those
            // three fields are assigned, as it does here.
            m_KeyIdentifier         = BuildKey(this);
            m_RequiredPlayerLevel   = requiredPlayerLevel;
            m_Price                 = price;

            SetBool(EBools.IsUnlocked, unlock);
            SetBool(EBools.Lockable, lockable);
        }

        public Equipment.EEquipmentType EquipmentType
        {
            get { return m_EquipmentType; }
        }

        public byte EquipmentIdxForType
        {
            get { return m_EquipmentIdxForType; }
        }

        public byte Level
        {
            get { return m_Level; }
        }

        public bool IsUnlocked
        {
            get { return IsBool(EBools.IsUnlocked); }
            set { SetBool(EBools.IsUnlocked, value); }
        }

        /// <summary>
        /// Debug mode bypasses every check; otherwise player level, coins and each prerequisite's
        /// unlocked flag must all pass.
        /// </summary>
        public bool IsUnlockable()
        {
            if (s_GameManager.IsDebug)
            {
                return true;
            }
            else
            {
                return MeetsRequirements(this);
            }
        }

        /// <summary>
        /// Builds the text shown for a locked element: its own description, the required player
        /// level, the price, then one line per prerequisite not yet unlocked. Because prerequisites
        /// are flattened at load time, indirect requirements appear too, while ones already
        /// unlocked are left out.
        /// </summary>
        public string GetPrerequisitesStr()
        {
            StringBuilder retStr = new StringBuilder();
            retStr.Append(GetUnlockableInfos());
            retStr.Append("\n\n");
            retStr.Append(Localization.GetLocalizedText("Requires"));
            retStr.Append("\n\n");
            retStr.Append(string.Format(Localization.GetLocalizedText("RequiredMission"), m_RequiredPlayerLevel));
            retStr.Append("\n");
            retStr.Append(string.Format(Localization.GetLocalizedText("Price"), m_Price));

            int nb = (Prerequisites != null) ? Prerequisites.Length : 0;
            for (int cptr = 0; cptr < nb; ++cptr)
            {
                CUnlockableElement prerequisite = Prerequisites[cptr];
                if (!prerequisite.IsUnlocked)
                {
                    retStr.Append("\n");
                    retStr.Append(prerequisite.GetUnlockableInfos());
                }
            }

            return retStr.ToString();
        }

        public string GetPurchaseStr()
        {
            return string.Format(Localization.GetLocalizedText("BuyFor"), GetUnlockableInfos(), m_Price.ToString());
        }

        /// <summary>
        /// No requirement or coin check is made here; IsUnlockable is a separate call.
        /// </summary>
        public void Unlock()
        {
            UnlockElement(this);
        }

        /// <summary>
        /// Elements of the Energy equipment type are created non-lockable, so this call does
        /// nothing for them.
        /// </summary>
        public void DebugLock()
        {
            if (IsBool(EBools.Lockable))
            {
                DebugLockElement(this);
            }
        }

        public string KeyIdentifier
        {
            get { return m_KeyIdentifier; }
        }

        public int RequiredPlayerLevel
        {
            get { return m_RequiredPlayerLevel; }
        }

        public byte Price
        {
            get { return m_Price; }
        }

        public CUnlockableElement[] Prerequisites
        {
            get { return m_Prerequisites; }
            set { m_Prerequisites = value; }
        }
    
        private bool IsBool(EBools value)
        {
            // True only when every bit of the given flag is set, so passing None always reports
            // true.
            return ((m_BoolsMask & (byte)value) == (byte)value);
        }

        private void SetBool(EBools refEnum, bool value)
        {
            //  set bit to 1 if true, else 0
            if (value)  m_BoolsMask |= (byte)refEnum;
            else        m_BoolsMask &= (byte)~(byte)refEnum;
        }

        /// <summary>
        /// Formats as "type - equipment name - Level N", with each text part passed through
        /// localization.
        /// </summary>
        private string GetUnlockableInfos()
        {
            return string.Format("{0} - {1} - {2} {3}", Localization.GetLocalizedText(EquipmentType.ToString()),
                Localization.GetLocalizedText(Equipment.GetEquipmentName(EquipmentType, EquipmentIdxForType)),
                Localization.GetLocalizedText("Level"), this.Level.ToString());
        }
    }

    /// <summary>
    /// Resource path without extension, as passed to the asset manager's resource loader.
    /// </summary>
    private const string    c_PathToUpgradesTreeFile = "Config/UpgradesTree";

    /// <summary>
    /// Static so the nested element class can reach them; constructing a second EvolutionSystem
    /// replaces the references used by every existing element.
    /// </summary>
    private static GameManager  s_GameManager;
    private static UpgradeSystem    s_UpgradeSystem;

    /// <summary>
    /// Order follows the XML, so all levels of one equipment node are consecutive, which lets
    /// SyncInfos reuse one lookup per equipment.
    /// </summary>
    private CUnlockableElement[]    m_UnlockableElements;

    
    public EvolutionSystem(GameManager gameManager, UpgradeSystem upgradeSystem)
    {
        s_GameManager = gameManager;
        s_UpgradeSystem = upgradeSystem;
        ComputeUnlockableElements();
    }

    public int UnlockableElementsCount
    {
        get { return m_UnlockableElements.Length; }
    }

    public IUnlockableElement GetUnlockableElement(Equipment.EEquipmentType equipType, int equipIdx, int level)
    {
        return RetrieveUnlockableElement(equipType, equipIdx, level);
    }

    /// <summary>
    /// Refreshes each element's unlocked flag: a level counts as unlocked when the equipment's
    /// stored upgrade level is at or above it. The stored level is fetched once per run of
    /// consecutive elements with the same type and index. For example, levels 1 to 3 of one item
    /// need one lookup, and a stored level of 2 unlocks levels 1 and 2 and locks 3.
    /// </summary>
    public void SyncInfos()
    {
        byte upgradeLvlOfEquipment = (byte)1;
        Equipment.EEquipmentType currEquipType = Equipment.EEquipmentType.Count;
        byte currEquipIdx = 0;
        
        for (int cptr = 0; cptr < m_UnlockableElements.Length; ++cptr)
        {
            CUnlockableElement element = m_UnlockableElements[cptr];

            Equipment.EEquipmentType    equipType = element.EquipmentType;
            byte equipIdx = element.EquipmentIdxForType;
            // The first-iteration check is needed because currEquipType starts at Count, which is
            // also the fallback type ParseEnum returns for an unknown name; an element of that
            // type would otherwise keep the initial value 1.
            if (cptr == 0 || equipType != currEquipType || equipIdx != currEquipIdx)
            {
                upgradeLvlOfEquipment = s_UpgradeSystem.GetLevelOfEquipment(element.EquipmentType, element.EquipmentIdxForType);
            }
            element.IsUnlocked = (upgradeLvlOfEquipment >= element.Level);
            currEquipType = equipType;
            currEquipIdx = equipIdx;
        }
    }

    
    /// <summary>
    /// Two passes follow parsing. First, each element gets its direct prerequisites: the previous
    /// level of the same equipment plus the entries in its Prerequisites attribute. Then each list
    /// is replaced by the transitive set built by ComputeSubPrerequisities, which keeps only the
    /// highest level per equipment.
    /// </summary>
    private void ComputeUnlockableElements()
    {
        // The parsed tree must contain exactly this many levels; any other count leaves the array
        // empty and links no prerequisites.
        int expectedEquipLvlsCount = 77;

        List<CUnlockableElement>    unlockableElements = new List<CUnlockableElement>(expectedEquipLvlsCount);
        List<CUnlockableElement>    newPrerequisities = null;

        List<string>    prerequisitesKeys = new List<string>(expectedEquipLvlsCount);

        const string equipTypeSeparator = "_";

        Equipment.EEquipmentType equipType;
        byte equipIdx, equipLvl, reqPlayerLvl, price, upgradeLvlOfEquipment;
        string equipKey, prerequis;
        string[] keys;

        TextAsset xmlDoc = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToUpgradesTreeFile);
        if (!UnityEngineExtensions.IsValid(xmlDoc, c_PathToUpgradesTreeFile))
        {
            return;
        }
        string xmlStr = xmlDoc.text;
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(xmlStr);
        XmlNode root = xml.DocumentElement;
        XmlNodeList equipNodes = root.SelectNodes("/Upgrades/Equipment");

        for (int cptrUpgradeLvl = 0; cptrUpgradeLvl < equipNodes.Count; ++cptrUpgradeLvl)
        {
            XmlNode lvlsNode = equipNodes[cptrUpgradeLvl];

            // The key is split on underscores: the first part names the equipment type and the
            // second is resolved to the per-type index; any further parts are ignored.
            equipKey = lvlsNode.Attributes["key"].Value;
            keys = equipKey.Split(equipTypeSeparator.ToCharArray());
            if (keys.Length < 2)
            {
                XKLog.Log("Error", string.Format("Bad key found while loading the Upgrades tree: {0}", equipKey));
                continue;
            }
            equipType = JalbeVio.Misc.ParseEnum(keys[0], Equipment.EEquipmentType.Count);
            equipIdx = Equipment.GetEquipmentSpecificIdx(equipType, keys[1]);

            // The initial unlocked state comes from the level already stored for this equipment;
            // for example, stored level 2 unlocks ids 1 and 2 but not 3.
            upgradeLvlOfEquipment = s_UpgradeSystem.GetLevelOfEquipment(equipType, equipIdx);

            XmlNodeList levelNodes = lvlsNode.ChildNodes;
            for (int cptrLevel = 0; cptrLevel < levelNodes.Count; ++cptrLevel)
            {
                XmlNode levelNode = levelNodes[cptrLevel];

                // Each attribute must be present and parse as a byte (0 to 255); otherwise an
                // exception escapes and the load stops.
                equipLvl = byte.Parse(levelNode.Attributes["id"].Value);
                reqPlayerLvl = byte.Parse(levelNode.Attributes["RequiredPlayerLevel"].Value);
                price = byte.Parse(levelNode.Attributes["Price"].Value);
                bool unlock = (upgradeLvlOfEquipment >= equipLvl);

                unlockableElements.Add(new CUnlockableElement(equipType, equipIdx, equipLvl, reqPlayerLvl, price, unlock, (equipType != Equipment.EEquipmentType.Energy)));

                // prerequisitesKeys is filled in step with unlockableElements, so index cptr later
                // pairs each element with its own attribute text; an empty attribute is stored as
                // "none".
                prerequis = levelNode.Attributes["Prerequisites"].Value;
                if (string.IsNullOrEmpty(prerequis))
                {
                    prerequis = "none";
                }
                prerequisitesKeys.Add(prerequis);
            }
        }

        int elementsCount = unlockableElements.Count;
        if (elementsCount != expectedEquipLvlsCount)
        {
            XKLog.Log("Error", string.Format("There are {0} elements in the upgrades tree list, but we should have {1} elements! Check errors...", unlockableElements.Count.ToString(), expectedEquipLvlsCount.ToString()));
            m_UnlockableElements = new CUnlockableElement[0];
            Resources.UnloadAsset(xmlDoc);
            return;
        }

        // The array must be assigned before the prerequisite passes, because
        // RetrieveUnlockableElement searches m_UnlockableElements, not the local list.
        m_UnlockableElements = unlockableElements.ToArray();

        //  prerequisities first level : dependencies with other equipments lvl
        CUnlockableElement element;
        for (int cptr = 0; cptr < elementsCount; ++cptr)
        {
            element = unlockableElements[cptr];
            newPrerequisities = new List<CUnlockableElement>();

            //  always add same equip type & idx & lvl - 1 as prerequisite
            if (element.Level > (byte)1)
            {
                // A level-1 element has no lower level, so only its listed prerequisites apply.
                newPrerequisities.Add(RetrieveUnlockableElement(element.EquipmentType, element.EquipmentIdxForType, element.Level - 1));
            }
            
            prerequis = prerequisitesKeys[cptr];
            if (!prerequis.Equals("none"))
            {
                string currentPrerequis;
                string[] subKeys = prerequis.Split(",".ToCharArray());
                int prerequisCount = subKeys.Length;
                for (int cptrPrerequis = 0; cptrPrerequis < prerequisCount; ++cptrPrerequis)
                {
                    currentPrerequis = subKeys[cptrPrerequis];
                    // Each comma-separated entry must split into exactly three parts: type, a name
                    // resolved to an index, and a level, such as "Type_Name_2". Malformed entries
                    // are logged and skipped.
                    keys = currentPrerequis.Split(equipTypeSeparator.ToCharArray());
                    if (keys.Length != 3)
                    {
                        XKLog.Log("Error", string.Format("Inconsistent datas in prerequisite: {0}, need to look like EquipmentType_Idx_Level", currentPrerequis));
                        continue;
                    }
                    equipType = JalbeVio.Misc.ParseEnum(keys[0], Equipment.EEquipmentType.Count);
                    equipIdx = Equipment.GetEquipmentSpecificIdx(equipType, keys[1]);
                    equipLvl = byte.Parse(keys[2]);
                    newPrerequisities.Add(RetrieveUnlockableElement(equipType, equipIdx, equipLvl));
                }
            }

            if (newPrerequisities.Count > 0)
            {
                element.Prerequisites = newPrerequisities.ToArray();
            }
        }

        //  prerequisities second level : get all subprerequisites
        for (int cptr = 0; cptr < elementsCount; ++cptr)
        {
            element = unlockableElements[cptr];

            newPrerequisities = new List<CUnlockableElement>();

            // Elements handled earlier in this loop already hold flattened arrays, so the
            // recursion may walk those rather than the direct lists.
            ComputeSubPrerequisities(element, newPrerequisities);

            if (newPrerequisities.Count > 0)
            {
                element.Prerequisites = newPrerequisities.ToArray();
            }
        }

        Resources.UnloadAsset(xmlDoc);
    }

    /// <summary>
    /// Linear search by key that logs and returns null when nothing matches, for example when a
    /// prerequisite names a level absent from the XML.
    /// </summary>
    private CUnlockableElement RetrieveUnlockableElement(Equipment.EEquipmentType equipType, int equipIdx, int level)
    {
        string key = BuildKey(equipType, equipIdx, level);
        int count = m_UnlockableElements.Length;
        CUnlockableElement currentElement;
        for (int cptr = 0; cptr < count; ++cptr)
        {
            currentElement = m_UnlockableElements[cptr];
            if (currentElement.KeyIdentifier.Equals(key))
            {
                return currentElement;
            }
        }

        XKLog.Log("Error", string.Format("UnlockableElement not found {0}", key));
        return null;
    }

    /// <summary>
    /// Checks player level, then coins, then every prerequisite, and returns false at the first
    /// failing check.
    /// </summary>
    private static bool MeetsRequirements(CUnlockableElement element)
    {
        if (element.RequiredPlayerLevel > s_GameManager.PlayerLevel)
        {
            return false;
        }
        if (element.Price > s_GameManager.PlayerCoins)
        {
            return false;
        }
        if (element.Prerequisites != null && element.Prerequisites.Length > 0)
        {
            int count = element.Prerequisites.Length;
            for (int cptr = 0; cptr < count; ++cptr)
            {
                if (!element.Prerequisites[cptr].IsUnlocked)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Stores the element's level in the upgrade system as the equipment's new level; coins are
    /// deducted and analytics events sent only outside debug mode.
    /// </summary>
    private static void UnlockElement(CUnlockableElement element)
    {
        element.IsUnlocked = true;
        s_UpgradeSystem.UpdateEquipmentDatas(element.EquipmentType, element.EquipmentIdxForType, element.Level);

        if (!s_GameManager.IsDebug)
        {
            s_GameManager.PlayerCoins -= element.Price;

            //  analytics
            string equipmentName = Equipment.GetEquipmentName(element.EquipmentType, element.EquipmentIdxForType);
            
            Dictionary<string, object> analyticsBuffer = Singleton<AnalyticsManager>.Instance.DataBuffer;
            analyticsBuffer.Add("Name", equipmentName);
            analyticsBuffer.Add("Level", element.Level);
            Singleton<AnalyticsManager>.Instance.NewEvent("EquipUpgrade", analyticsBuffer);

            CalsaRa.Analytics.CalsaRaAnalytics.NewDesignEvent("EquipUpgrade:" + equipmentName);
        }
    }

    /// <summary>
    /// Relocks one level and stores one level below it as the equipment's level, raised only if an
    /// unlocked prerequisite of the same equipment is higher. For example, locking level 3 stores
    /// 2, and locking level 1 stores 0.
    /// </summary>
    private static void DebugLockElement(CUnlockableElement element)
    {
        element.IsUnlocked = false;
        byte highestUnlockedLvlOfSameEquip = (byte)(element.Level - 1);

        if (element.Prerequisites != null)
        {
            foreach (CUnlockableElement prerequisite in element.Prerequisites)
            {
                if ((prerequisite.EquipmentType == element.EquipmentType) && (prerequisite.EquipmentIdxForType == element.EquipmentIdxForType)
                    && prerequisite.IsUnlocked && prerequisite.Level > highestUnlockedLvlOfSameEquip)
                {
                    highestUnlockedLvlOfSameEquip = prerequisite.Level;
                }
            }
        }

        s_UpgradeSystem.UpdateEquipmentDatas(element.EquipmentType, element.EquipmentIdxForType, highestUnlockedLvlOfSameEquip);
    }
    
    private static string BuildKey(CUnlockableElement element)
    {
        return BuildKey(element.EquipmentType, element.EquipmentIdxForType, element.Level);
    }

    /// <summary>
    /// For example, a type named X with index 2 and level 3 gives "X_2_3". Keys from XML
    /// prerequisites are built the same way, so both must use the resolved index, not the name.
    /// </summary>
    private static string BuildKey(Equipment.EEquipmentType equipmentType, int equipIdx, int level)
    {
        return string.Format("{0}_{1}_{2}", equipmentType.ToString(), equipIdx.ToString(), level.ToString());
    }

    /// <summary>
    /// Depth-first walk that appends each prerequisite and then its own prerequisites into one
    /// shared list. Any entry that IsPrerequisiteValid rejects is skipped and not descended into.
    /// </summary>
    private static void ComputeSubPrerequisities(CUnlockableElement element, List<CUnlockableElement> allPrerequisities)
    {
        CUnlockableElement[] prerequisites = element.Prerequisites;

        if (prerequisites == null || prerequisites.Length == 0)
        {
            return;
        }

        int count = prerequisites.Length;

        for (int cptr = 0; cptr < count; ++cptr)
        {
            CUnlockableElement elem = prerequisites[cptr];

            if (!IsPrerequisiteValid(elem, allPrerequisities))
            {
                continue;
            }

            allPrerequisities.Add(elem);

            ComputeSubPrerequisities(elem, allPrerequisities);
        }
    }

    /// <summary>
    /// Scans from the end for an entry that is the same element or the same equipment. The same
    /// element, or the same equipment at an equal or higher level, rejects the candidate. The same
    /// equipment at a lower level is removed and the candidate accepted, so the list keeps one
    /// highest level per equipment. Example: C1 needs A1 and B1, and B1 needs A2; A1 is added, then
    /// B1, then A2 replaces A1, giving [B1, A2].
    /// </summary>
    private static bool IsPrerequisiteValid(CUnlockableElement element, List<CUnlockableElement> allPrerequisities)
    {
        CUnlockableElement currPre;
        for (int cptr = allPrerequisities.Count - 1; cptr >= 0; --cptr)
        {
            currPre = allPrerequisities[cptr];

            if (currPre == element)
            {
                return false;
            }

            if ((currPre.EquipmentType == element.EquipmentType) && (currPre.EquipmentIdxForType == element.EquipmentIdxForType))
            {
                if (currPre.Level >= element.Level)
                {
                    return false;
                }
                else
                {
                    allPrerequisities.RemoveAt(cptr);
                    return true;
                }
            }
        }

        return true;
    }
}
