using UnityEngine;

using JalbeVio;
using JalbeVio.Asset;
using System.Collections;

/// <summary>
/// A zone the player has to protect
/// </summary>
public sealed class InterestZone : XKObject
{
	/// <summary>
	/// Datas from the level config file
	/// </summary>
	public class InterestZoneDatas
	{
		public float HealthPerSquare;
		public short MinX;
		public short MaxX;
		public short MinY;
		public short MaxY;
		public string SpriteName;
	}

	// Static constants
	private const string c_PathToInterestZonePrefab = "Prefabs/Decor/InterestZone";
	private const string c_PathToInterestZoneSpritePrefab = "Prefabs/Decor/Elements/";
	private const string c_DelimiterBaseName = "Delimiter_";
	private const string c_BGName = "BG";
	private const string c_HighlightName = "Highlight";
	private const float c_InterfacePosZ = 3.5f;
	private const float c_BuildingsPosZ = 26f;
	private const float c_HealthBarDecalX = -25f;
	private const float c_HealthBarDecalY = -10f;
	private const float c_DelimitersDecalX = -13.473684f;
	private const float c_DelimitersDecalY = -13.714286f;
	private const float c_BGAlpha = .4f;
	// Disappearance constants
	private const float c_DisappearanceDuration = 1.2f;
	private const float c_DisappearanceDurationReverse = 1f / c_DisappearanceDuration;
	private const float c_DisappearanceVelocity = 5f;
	// Static attributes
	private static readonly Color c_GoodHealthColor = Color.green;
	private static readonly Color c_LowHealthColor = Color.red;
	private static UnityEngine.MonoBehaviour s_CoroutineBehaviour = null;
	private static Map s_Map = null;
	// Attributes
	private readonly InterestZoneDatas m_Datas = null;
	private readonly tk2dBaseSprite m_Sprite = null;
	private readonly tk2dBaseSprite m_HealthBar = null;
	private readonly float m_HealthBarMaxScaleX = 0f;
	private readonly Vector3 m_ZoneCenter;
	private readonly tk2dBaseSprite[] m_DelimitersGlow = null;
	private readonly tk2dSlicedSprite m_BG = null;
	private float m_HealthMaxReverse = 1f;
	private float m_Health = 1f;
	// --------------------------------
	#region Properties
	/// <summary>
	/// Our coroutine behaviour
	/// </summary>
	private MonoBehaviour CoroutineBehaviour
	{
		get
		{
			if (null == s_CoroutineBehaviour)
			{
				s_CoroutineBehaviour = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>().CoroutineBehaviour;
			}
			return s_CoroutineBehaviour;
		}
	}
	/// <summary>
	/// Attached map in InGameState
	/// </summary>
	private Map AttachedMap
	{
		get
		{
			if (null == s_Map)
			{
				s_Map = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>().MapInGame;
			}
			return s_Map;
		}
	}
	/// <summary>
	/// Min X square index of our zone
	/// </summary>
	public short MinX { get { return m_Datas.MinX; } }
	/// <summary>
	/// Max X square index of our zone
	/// </summary>
	public short MaxX { get { return m_Datas.MaxX; } }
	/// <summary>
	/// Min Y square index of our zone
	/// </summary>
	public short MinY { get { return m_Datas.MinY; } }
	/// <summary>
	/// Max Y square index of our zone
	/// </summary>
	public short MaxY { get { return m_Datas.MaxY; } }
	/// <summary>
	/// Health per square getter
	/// </summary>
	public float HealthPerSquare { get { return m_Datas.HealthPerSquare; } }
	/// <summary>
	/// Health getter
	/// </summary>
	public float Health { get { return m_Health; } }
	#endregion
	public InterestZone(InterestZoneDatas datas, float healthMax, Vector3 downLeftWorld, Vector3 upRightWorld)
	{
		m_Datas = datas;
		SetHealthMax(healthMax);
		// Set our centered zone position
		m_ZoneCenter = (downLeftWorld + upRightWorld) * 0.5f;
		// Instantiate our health bar
		m_HealthBar = Singleton<AssetManager>.Instance.InstantiateResource<tk2dBaseSprite>(c_PathToInterestZonePrefab);
		if (m_HealthBar.IsValid(c_PathToInterestZonePrefab))
		{
			m_HealthBarMaxScaleX = m_HealthBar.scale.x;
			m_HealthBar.transform.position = new Vector3(downLeftWorld.x + c_HealthBarDecalX, downLeftWorld.y + c_HealthBarDecalY, c_InterfacePosZ);
			Transform bgTransform = Finder.FindInChildren(m_HealthBar.transform, c_BGName);
			if (bgTransform.IsValid(c_BGName))
			{
				m_BG = bgTransform.GetComponent<tk2dSlicedSprite>();
				m_BG.transform.position = new Vector3(m_ZoneCenter.x, m_ZoneCenter.y, c_InterfacePosZ);
				// Sliced sprite
				m_BG.dimensions = upRightWorld - downLeftWorld;
			}
			// Set delimiters and BG after computing
			m_DelimitersGlow = new tk2dBaseSprite[4];
			ComputeZoneDelimiters(downLeftWorld, upRightWorld);
		}
		// Optional sprite
		string spriteName = m_Datas.SpriteName;
		if (!string.IsNullOrEmpty(spriteName) && !spriteName.Equals("none"))
		{
			m_Sprite = Singleton<AssetManager>.Instance.InstantiateResource<tk2dBaseSprite>(c_PathToInterestZoneSpritePrefab + spriteName);
			if (m_Sprite.IsValid(spriteName))
			{
				// As child
				m_Sprite.transform.parent = m_HealthBar.transform;
				// Position
				m_ZoneCenter.z = c_BuildingsPosZ;
				m_Sprite.transform.position = m_ZoneCenter;
				// Start at 1, the first one is the alternative sprite, not the destroyed one
				m_Sprite.SetSprite(spriteName + "_1");
			}
		}
	}

	/// <summary>
	/// Does this zone has a sprite ?
	/// </summary>
	public bool HasSprite()
	{
		return null != m_Sprite;
	}

	/// <summary>
	/// Setter for our health max
	/// </summary>
	/// <param name="health">Health max</param>
	public void SetHealthMax(float health)
	{
		m_Health = health;
		m_HealthMaxReverse = 1f / health;
	}

	/// <summary>
	/// Inform our zone a piece is hit
	/// </summary>
	public void OnZoneSquareHit(float damages)
	{
		m_Health -= damages;
		UpdateHealthBar(m_Health * m_HealthMaxReverse);
	}

	/// <summary>
	/// Inform our zone a piece is repaired
	/// </summary>
	public void OnZoneSquareRepaired()
	{
		m_Health += m_Datas.HealthPerSquare;
		UpdateHealthBar(m_Health * m_HealthMaxReverse);
	}

	//
	// Shutdown: destroy our health bar and its children
	//
	public override void Shutdown()
	{
		base.Shutdown();
		Object.Destroy(m_HealthBar.gameObject);
	}

	//
	// Update our health bar (width and color) and notify our state of zone destruction
	//
	private void UpdateHealthBar(float coef)
	{
		if (m_HealthBar.GetComponent<Renderer>().enabled)
		{
			// Width
			Vector3 scale = m_HealthBar.scale;
			scale.x = m_HealthBarMaxScaleX * coef;
			m_HealthBar.scale = scale;
		}
		// Color
		ApplyHealthColor(coef);
		// Destroyed
		if (coef <= 0.001f)
		{
			AttachedMap.OnInterestZoneDestroyed(this);
			CoroutineBehaviour.StartCoroutine(DestroyInterestZone());
		}
	}

	/// <summary>
	/// Apply a color to our sprites
	/// </summary>
	/// <param name="coef">Coef between 0 and 1 : 1 equals to green, 0 to red</param>
	private void ApplyHealthColor(float coef)
	{
		Color colorToApply = Color.Lerp(c_LowHealthColor, c_GoodHealthColor, coef);
		#region Glowing delimiters
		for (int i = 0; i < m_DelimitersGlow.Length; ++i)
		{
			m_DelimitersGlow[i].color = colorToApply;
		}
		#endregion
		#region BG
		colorToApply.a = c_BGAlpha;
		m_BG.color = colorToApply;
		#endregion
	}

	/// <summary>
	/// Compute our zone delimiters
	/// </summary>
	private void ComputeZoneDelimiters(Vector3 downLeftWorldPos, Vector3 upRightWorldPos)
	{
		Transform healthBarTransform = m_HealthBar.transform;
		#region Down Left
		Transform zoneBorder = JalbeVio.Finder.FindInChildren(healthBarTransform, c_DelimiterBaseName + "DL");
		if (zoneBorder.IsValid())
		{
			zoneBorder.position = new Vector3(downLeftWorldPos.x - c_DelimitersDecalX, downLeftWorldPos.y - c_DelimitersDecalY, c_InterfacePosZ);
			m_DelimitersGlow[0] = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(zoneBorder, c_HighlightName);
		}
		#endregion
		#region Up Left
		zoneBorder = JalbeVio.Finder.FindInChildren(healthBarTransform, c_DelimiterBaseName + "UL");
		if (zoneBorder.IsValid())
		{
			zoneBorder.position = new Vector3(downLeftWorldPos.x - c_DelimitersDecalX, upRightWorldPos.y + c_DelimitersDecalY, c_InterfacePosZ);
			m_DelimitersGlow[1] = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(zoneBorder, c_HighlightName);
		}
		#endregion
		#region Up Right
		zoneBorder = JalbeVio.Finder.FindInChildren(healthBarTransform, c_DelimiterBaseName + "UR");
		if (zoneBorder.IsValid())
		{
			zoneBorder.position = new Vector3(upRightWorldPos.x + c_DelimitersDecalX, upRightWorldPos.y + c_DelimitersDecalY, c_InterfacePosZ);
			m_DelimitersGlow[2] = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(zoneBorder, c_HighlightName);
		}
		#endregion
		#region Down Right
		zoneBorder = JalbeVio.Finder.FindInChildren(healthBarTransform, c_DelimiterBaseName + "DR");
		if (zoneBorder.IsValid())
		{
			zoneBorder.position = new Vector3(upRightWorldPos.x + c_DelimitersDecalX, downLeftWorldPos.y - c_DelimitersDecalY, c_InterfacePosZ);
			m_DelimitersGlow[3] = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(zoneBorder, c_HighlightName);
		}
		#endregion
		ApplyHealthColor(1f);
	}

	/// <summary>
	/// Destroy coroutine of our interest zone
	/// </summary>
	private IEnumerator DestroyInterestZone()
	{
		// Get our borders and their direction from the center
		tk2dBaseSprite[] sprites = new tk2dBaseSprite[m_DelimitersGlow.Length];
		Vector3[] directions = new Vector3[m_DelimitersGlow.Length];
		float duration = c_DisappearanceDuration;
		for (int i = 0; i < m_DelimitersGlow.Length; ++i)
		{
			sprites[i] = m_DelimitersGlow[i].transform.parent.GetComponent<tk2dBaseSprite>();
			directions[i] = sprites[i].transform.position - m_ZoneCenter;
			directions[i].z = 0f;
			directions[i].Normalize();
		}
		yield return null;
		#region Move and alpha
		while (duration > 0f)
		{
			duration -= Time.deltaTime;
			float alpha = duration * c_DisappearanceDurationReverse;
			for (int i = 0; i < sprites.Length; ++i)
			{
				sprites[i].transform.position += directions[i] * c_DisappearanceVelocity * Time.deltaTime;
				// BG
				sprites[i].SetAlpha(alpha);
				m_DelimitersGlow[i].SetAlpha(alpha);
			}
			m_BG.SetAlpha(alpha);
			yield return null;
		}
		#endregion
	}
}
