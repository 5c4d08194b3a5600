/*
 * Loads per-type enemy statistics and effect sprite settings at construction, then serves them by
 * sprite type to Enemy's static accessors. The constructor registers itself through
 * Enemy.EnemyStats before loading, so enemies must not wake before it exists. Stats come from an
 * XML resource of Enemy elements, and effect settings from a text resource split into '#' blocks.
 * Both tables are arrays indexed by the type's byte value, sized to EnemiesCount. A type missing
 * from the XML keeps all-zero stats.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class EnemyStatsManager : XKObject
{

	#region structs

	/// <summary>
	/// Most values are stored as short and handed back as float by the getters.
	/// </summary>
	private struct SEnemyStats
	{
		public float DurationHungry;
		public float InternalMass;
		public float Weight;
		
		public short HealthMax;
		public short PathScale;
		public short BaseMaxSpeed;
		public short HitableRadius;
		public short Damages;
		public short Armor;
		public short FieldOfView;
		public short PowerFactor;
	}
	
	private struct SFxSpriteConfig
	{
		public Vector3 BurnLocalPos;
		public Vector3 BurnScale;
		public Vector3 GrapnelScale;
	}
	
	#endregion
	
	//*****************************************************************************
	private const string c_PathToEnemyInfosFile = "Config/EnemyStats";
	private const string c_PathToFxConfigFile = "Config/FxConfig";

	/// <summary>
	/// Largest PowerFactor among the loaded types. ExplosionScaleFactor divides by it.
	/// </summary>
	private short m_PowerFactorMax;
	private readonly SEnemyStats[] m_EnemiesStats = new SEnemyStats[(byte)AI.ESpriteType.EnemiesCount];
	//FX sprites config
	private readonly SFxSpriteConfig[] m_FxSpriteConfigs = new SFxSpriteConfig[(byte)AI.ESpriteType.EnemiesCount];

	//*****************************************************************************
	public EnemyStatsManager()
	{
		// Registers before loading, so the static field is set even if loading throws.
		Enemy.EnemyStats = this;
		LoadEnemyInfos();
		LoadFxConfig();
	}

	public int PowerFactorMax { get { return m_PowerFactorMax; } }
	public short GetPowerFactorOf(AI.ESpriteType enemyType) { return m_EnemiesStats[(byte)enemyType].PowerFactor; }
	//*****************************************************************************
	public short GetHealthMaxOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].HealthMax;
	}

	//*****************************************************************************
	public float GetPathScaleOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].PathScale;
	}

	//*****************************************************************************
	public float GetBaseMaxSpeedOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].BaseMaxSpeed;
	}

	//*****************************************************************************
	public float GetHitableRadiusOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].HitableRadius;
	}

	//*****************************************************************************
	public float GetDamagesOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].Damages;
	}

	//*****************************************************************************
	public float GetDurationHungryOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].DurationHungry;
	}

	//*****************************************************************************
	public float GetInternalMassOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].InternalMass;
	}

	//*****************************************************************************
	public float GetArmorOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].Armor;
	}

	//*****************************************************************************
	public float GetFieldOfViewOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].FieldOfView;
	}

	//*****************************************************************************
	public float GetWeightOf(AI.ESpriteType enemyType)
	{
		return m_EnemiesStats[(byte)enemyType].Weight;
	}

	//*****************************************************************************
	public Vector3 GetBurnLocalPos(AI.ESpriteType enemyType)
	{
		return m_FxSpriteConfigs[(byte)enemyType].BurnLocalPos;
	}

	//*****************************************************************************
	public Vector3 GetBurnScale(AI.ESpriteType enemyType)
	{
		return m_FxSpriteConfigs[(byte)enemyType].BurnScale;
	}

	public Vector3 GetGrapnelScale(AI.ESpriteType enemyType)
	{
		return m_FxSpriteConfigs[(byte)enemyType].GrapnelScale;
	}

	//*****************************************************************************
	#region Initializations

	//*****************************************************************************
	private void LoadEnemyInfos()
	{
		TextAsset textAsset = AssetManager.Instance.LoadResource<TextAsset>(c_PathToEnemyInfosFile);
		if (textAsset.IsValid(c_PathToEnemyInfosFile))
		{
			string strTextAsset = textAsset.text;

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(strTextAsset);
			
			XmlNode root = xmlDocument.DocumentElement;

            // Only Enemy elements directly under an Enemies root are read.
            XmlNodeList xmlEnemiesList = root.SelectNodes("/Enemies/Enemy");
            m_PowerFactorMax = 0;
            for ( int i = 0 ; i < xmlEnemiesList.Count ; ++i )
			{
				XmlNode xmlEnemyInfos = xmlEnemiesList[i];
				// Names that do not parse to a sprite type map to EnemiesCount and are skipped
				// with a warning.
				AI.ESpriteType enemyType = Misc.ParseEnum(((XmlAttribute)xmlEnemyInfos.Attributes["Name"]).Value, AI.ESpriteType.EnemiesCount);
				if (enemyType == AI.ESpriteType.EnemiesCount)
				{
				    XKLog.Log("Warning", string.Format("{0} is not implemented yet", ((XmlAttribute)xmlEnemyInfos.Attributes["Name"]).Value));
				    continue;
				}

				SEnemyStats enemyStats = new SEnemyStats();
                // A missing attribute makes the indexer return null, so the cast value throws. A
                // malformed number throws from Parse.
                enemyStats.PowerFactor = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["PowerFactor"]).Value);
				enemyStats.HealthMax = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["HP"]).Value);
				enemyStats.PathScale = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["PathScale"]).Value);
                enemyStats.BaseMaxSpeed = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["BaseMaxSpeed"]).Value);
                enemyStats.HitableRadius = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["HitableRadius"]).Value);
                enemyStats.Damages = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["Damages"]).Value);
                // Float attributes are parsed with the invariant culture, so they need '.' as the
                // decimal mark.
                enemyStats.DurationHungry = float.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["DurationHungry"]).Value, CultureInfo.InvariantCulture);
                enemyStats.InternalMass = float.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["InternalMass"]).Value, CultureInfo.InvariantCulture);
				enemyStats.Armor = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["Armor"]).Value);
				enemyStats.FieldOfView = short.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["FieldOfView"]).Value);
				enemyStats.Weight = float.Parse(((XmlAttribute)xmlEnemyInfos.Attributes["Weight"]).Value, CultureInfo.InvariantCulture);
				if (enemyStats.PowerFactor > m_PowerFactorMax) { m_PowerFactorMax = enemyStats.PowerFactor; }
				// When a type appears more than once, the later element overwrites the earlier
				// one, although its PowerFactor has already counted toward the maximum.
				m_EnemiesStats[(byte)enemyType] = enemyStats;
			}
		}

		Resources.UnloadAsset(textAsset);
	}

	//*****************************************************************************
	private void LoadFxConfig()
	{
		TextAsset textAsset = AssetManager.Instance.LoadResource<TextAsset>(c_PathToFxConfigFile);
		if (textAsset.IsValid("FxConfig"))
		{
			//Parsing
			string[] wholeText = textAsset.text.Split('#');
			
			if (wholeText.Length == 0)
			{
				XKLog.Log("Error", string.Format("EnemyStatsManager :: LoadFxConfig -> {0} seems to be empty", "FxConfig"));
				return;
			}

			List<string> myList = new List<string>();
			myList.AddRange(wholeText);

			for (int typeId = 0; typeId < m_FxSpriteConfigs.Length; ++typeId)
			{
				AI.ESpriteType enemyType = (AI.ESpriteType)typeId;
				
				string enemyStr = null;
				for (int stringId = 0; stringId < myList.Count; ++stringId)
				{
					string str = myList[stringId];
					// Matching is by substring, taking the first block in file order. A block
					// naming SimpleHornet also contains "Hornet", so block order decides which
					// settings Hornet gets.
					if (str.Contains(enemyType.ToString()))
					{
						enemyStr = str;
						break;
					}
				}

				if (!string.IsNullOrEmpty(enemyStr))
				{
					//BurnLocalPos; BurnScale; GrapnelScale;
					string[] info = enemyStr.Split(';');
					if (info.Length == 4)
					{
						m_FxSpriteConfigs[typeId].BurnLocalPos = JalbeVio.Data.Str.FromString(info[1], Vector3.zero);
						m_FxSpriteConfigs[typeId].BurnScale = JalbeVio.Data.Str.FromString(info[2], Vector3.one);
						m_FxSpriteConfigs[typeId].GrapnelScale = JalbeVio.Data.Str.FromString(info[3], Vector3.one);
					}
					else
					{
						// A block with the wrong field count leaves that entry at its struct
						// default, which is zero, so both scales are zero.
						XKLog.Log("Error", string.Format("EnemyStatsManager :: LoadFxConfig -> Invalid line in Fx Config file: {0}", enemyStr));
					}
				}
				else
				{
					// Types with no block get a zero burn offset and unit scales.
					m_FxSpriteConfigs[typeId].BurnLocalPos = Vector3.zero;
					m_FxSpriteConfigs[typeId].BurnScale = Vector3.one;
					m_FxSpriteConfigs[typeId].GrapnelScale = Vector3.one;
				}
			}
		}
		
		Resources.UnloadAsset(textAsset);
	}

	//*****************************************************************************
	#endregion
}
