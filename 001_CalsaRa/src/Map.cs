using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

/// <summary>
/// The city under the play area, as a grid of squares (c_SquaresCountX x c_SquaresCountY squares
/// covering [c_MapMinX, c_MapMaxX] x [c_MapMinY, c_MapMaxY] in tk2d units). Each square has
/// flags (EGridSquareState) and a health: enemies eat squares (Eat) until they are destroyed,
/// drones and cheats repair them (Repair, RepairAll). The share of destroyed squares is
/// EatenSquaresPercent; past the level's limit the map is destroyed (IsDestroyed). The squares of
/// an interest zone have the zone's health and report their damages and repairs to it.
/// Squares destroyed or repaired make the map Dirty until the next Clean, which updates the
/// eaten-ground tiles (the border drawn from each square's eaten neighbours).
/// </summary>
public class Map
{
	#region Enums
	/// <summary>
	/// Flags of a square, and masks of flags (the wanted and unwanted flags of the searches).
	/// </summary>
	[System.Flags]
	public enum EGridSquareState : ushort
	{
		Empty				= 0,
		/// <summary>Reserved as target by an eater.</summary>
		Occupied			= 1 << 0,
		/// <summary>Inside a repulsive zone.</summary>
		Attracted			= 1 << 1,
		/// <summary>Eaten up.</summary>
		Destroyed			= 1 << 2,
		Teleported			= 1 << 3,
		Wall				= 1 << 4,
		Water				= 1 << 5,
		/// <summary>Reserved as target by a repair drone.</summary>
		HasSpark			= 1 << 6,

		/// <summary>Wanted by a repair drone: a destroyed square.</summary>
		HasSpark01			= Destroyed,
		/// <summary>Wanted by an eater: nothing in particular.</summary>
		TargetEat_Others	= Empty,
		/// <summary>Unwanted by an eater: reserved, repulsive or uneatable squares.</summary>
		HasBed_Not2Chap		= Occupied | Attracted | Destroyed | Teleported | Wall | Water,
		/// <summary>Wanted by an eater going straight ahead: nothing in particular.</summary>
		GIE					= Empty,
		/// <summary>Unwanted by an eater going straight ahead: reserved or uneatable squares.</summary>
		GIESG				= Occupied | Destroyed | Teleported | Wall | Water,
	}
	#endregion



	#region Constants
	public const int		c_SquaresCountX		= 38;
	public const int		c_SquaresCountY		= 28;
	public const float		c_MapMinX			= 40f;
	public const float		c_MapMinY			= 40f;
	public const float		c_MapMaxX			= Constants.SCREEN_WIDTH_REF - c_MapMinX;
	public const float		c_MapMaxY			= Constants.SCREEN_HEIGHT_REF - c_MapMinY;
	public const float		c_SquareWidth		= (c_MapMaxX - c_MapMinX) / c_SquaresCountX;
	public const float		c_SquareHeight		= (c_MapMaxY - c_MapMinY) / c_SquaresCountY;

	private const int		c_SquaresCount		= c_SquaresCountX * c_SquaresCountY;
	private const float		c_DefaultSquareHealth = 100f;
	/// <summary>
	/// Squares that cannot be eaten.
	/// </summary>
	private const EGridSquareState	c_Uneatable	= EGridSquareState.Destroyed | EGridSquareState.Teleported | EGridSquareState.Wall | EGridSquareState.Water;
	/// <summary>
	/// Squares that do not count in the eaten share.
	/// </summary>
	private const EGridSquareState	c_NotCity	= EGridSquareState.Teleported | EGridSquareState.Wall | EGridSquareState.Water;

	private const float		c_CityPosZ			= 30f;
	private const string	c_CityShaderName	= "tk2d/BlendVertexColor";
	#endregion



	#region Fields
	/// <summary>
	/// Collection made from the downloaded city texture (null until a city is built).
	/// </summary>
	protected tk2dSpriteCollectionData	m_CityCollection	= null;
	/// <summary>
	/// Health of a square out of any interest zone.
	/// </summary>
	protected float						m_SquareHealth		= c_DefaultSquareHealth;

	private readonly Transform			m_Root;
	private tk2dSprite					m_CitySprite		= null;

	private readonly EGridSquareState[]	m_States			= new EGridSquareState[c_SquaresCount];
	private readonly float[]			m_Health			= new float[c_SquaresCount];
	/// <summary>
	/// Index in m_InterestZones of the zone each square belongs to, -1 for none.
	/// </summary>
	private readonly short[]			m_ZoneIdx			= new short[c_SquaresCount];
	/// <summary>
	/// Eaten-ground tile of each square: tile id and its transformation.
	/// </summary>
	private readonly int[]				m_TileIds			= new int[c_SquaresCount];
	private readonly tk2dExtension.ETransformation[]	m_TileTransformations	= new tk2dExtension.ETransformation[c_SquaresCount];

	private readonly List<InterestZone>	m_InterestZones		= new List<InterestZone>();
	private readonly List<int>			m_ChangedSquares	= new List<int>();

	private int							m_CitySquaresCount;
	private int							m_DestroyedCount;
	private bool						m_PercentDirty;
	private bool						m_Dirty;
	private float						m_EatenSquaresPercent;
	#endregion



	#region Constructors
	public Map(Transform root)
	{
		m_Root = root;
		ResetSquares();
	}
	#endregion



	#region Properties
	/// <summary>
	/// Share (0 to 1) of the city's squares that are destroyed; updated by Update.
	/// </summary>
	public virtual float EatenSquaresPercent
	{
		get { return m_EatenSquaresPercent; }
		protected set { m_EatenSquaresPercent = value; }
	}

	/// <summary>
	/// Were squares destroyed or repaired since the last Clean?
	/// </summary>
	public bool Dirty
	{
		get { return m_Dirty; }
	}
	#endregion



	#region Static
	/// <summary>
	/// Is the position over the map's squares?
	/// </summary>
	public static bool Contains(Vector3 pos)
	{
		return pos.x >= c_MapMinX && pos.x < c_MapMaxX && pos.y >= c_MapMinY && pos.y < c_MapMaxY;
	}

	/// <summary>
	/// Where the segment from inside to far crosses the border of the screen (widened by margin):
	/// its exit when inside is on the screen, else its entry. False, and border = inside, when it
	/// does not cross it.
	/// </summary>
	public static bool ComputeBorderScreenPos(Vector3 far, Vector3 inside, out Vector3 border)
	{
		return ComputeBorderScreenPos(far, inside, 0f, out border);
	}

	public static bool ComputeBorderScreenPos(Vector3 far, Vector3 inside, float margin, out Vector3 border)
	{
		border = inside;

		float minX = -margin, maxX = Constants.SCREEN_WIDTH_REF + margin;
		float minY = -margin, maxY = Constants.SCREEN_HEIGHT_REF + margin;
		Vector3 d = far - inside;

		// Liang-Barsky: the part [tEnter, tExit] of the segment inside the rectangle.
		float tEnter = 0f, tExit = 1f;
		if (!Clip(-d.x, inside.x - minX, ref tEnter, ref tExit) ||
			!Clip(d.x, maxX - inside.x, ref tEnter, ref tExit) ||
			!Clip(-d.y, inside.y - minY, ref tEnter, ref tExit) ||
			!Clip(d.y, maxY - inside.y, ref tEnter, ref tExit))
			return false;

		bool insideIn = inside.x >= minX && inside.x <= maxX && inside.y >= minY && inside.y <= maxY;
		if (insideIn)
		{
			if (tExit >= 1f)
				return false;	// far is on the screen too
			border = inside + d * tExit;
			return true;
		}
		border = inside + d * tEnter;
		return true;
	}

	private static bool Clip(float p, float q, ref float tEnter, ref float tExit)
	{
		if (Mathf.Approximately(p, 0f))
			return q >= 0f;
		float t = q / p;
		if (p < 0f)
		{
			if (t > tExit)
				return false;
			if (t > tEnter)
				tEnter = t;
		}
		else
		{
			if (t < tEnter)
				return false;
			if (t < tExit)
				tExit = t;
		}
		return true;
	}
	#endregion



	#region Public Methods
	/// <summary>
	/// Centre of the square under pos (with pos's z); false, and center = pos, out of the map.
	/// </summary>
	public bool Convert(Vector3 pos, out Vector3 center)
	{
		int idx;
		if (!TryGetIndex(pos, out idx))
		{
			center = pos;
			return false;
		}
		center = SquareCenter(idx, pos.z);
		return true;
	}

	/// <summary>
	/// Has the square under pos one of the flags of state1 or state2?
	/// </summary>
	public bool Is(Vector3 pos, EGridSquareState state1, EGridSquareState state2)
	{
		int idx;
		if (!TryGetIndex(pos, out idx))
			return false;
		return (m_States[idx] & (state1 | state2)) != 0;
	}

	/// <summary>
	/// Is the eaten share at least percentDefeat?
	/// </summary>
	public bool IsDestroyed(float percentDefeat)
	{
		return m_DestroyedCount > 0 && EatenSquaresPercent >= percentDefeat;
	}

	/// <summary>
	/// Sets or clears the flags of state on the square under pos.
	/// </summary>
	public void SetState(Vector3 pos, EGridSquareState state, bool value)
	{
		int idx;
		if (TryGetIndex(pos, out idx))
			SetFlags(idx, state, value);
	}

	/// <summary>
	/// Sets or clears the flags of state on every square whose centre lies within sqrt(sqrRadius)
	/// of pos.
	/// </summary>
	public void SetState(Vector3 pos, float sqrRadius, EGridSquareState state, bool value)
	{
		float radius = Mathf.Sqrt(Mathf.Max(sqrRadius, 0f));
		int minX = Mathf.Max(0, Mathf.FloorToInt((pos.x - radius - c_MapMinX) / c_SquareWidth));
		int maxX = Mathf.Min(c_SquaresCountX - 1, Mathf.FloorToInt((pos.x + radius - c_MapMinX) / c_SquareWidth));
		int minY = Mathf.Max(0, Mathf.FloorToInt((pos.y - radius - c_MapMinY) / c_SquareHeight));
		int maxY = Mathf.Min(c_SquaresCountY - 1, Mathf.FloorToInt((pos.y + radius - c_MapMinY) / c_SquareHeight));
		for (int y = minY; y <= maxY; ++y)
		{
			for (int x = minX; x <= maxX; ++x)
			{
				int idx = y * c_SquaresCountX + x;
				Vector3 center = SquareCenter(idx, pos.z);
				if (Matht.SquareDistXY(center, pos) <= sqrRadius)
					SetFlags(idx, state, value);
			}
		}
	}

	/// <summary>
	/// Eats the whole square under pos.
	/// </summary>
	public bool Eat(Vector3 pos)
	{
		return Eat(pos, float.MaxValue);
	}

	/// <summary>
	/// Takes damages from the health of the square under pos (and from its interest zone). True
	/// when there is nothing left to eat there: the square is (now) destroyed, uneatable or off
	/// the map.
	/// </summary>
	public bool Eat(Vector3 pos, float damages)
	{
		int idx;
		if (!TryGetIndex(pos, out idx))
			return true;
		if ((m_States[idx] & c_Uneatable) != 0)
			return true;

		float health = m_Health[idx];
		float eaten = Mathf.Clamp(damages, 0f, health);
		m_Health[idx] = health - eaten;

		InterestZone zone = ZoneOf(idx);
		if (zone != null && eaten > 0f)
			zone.OnZoneSquareHit(eaten);

		if (m_Health[idx] > 0.0001f)
			return false;

		m_Health[idx] = 0f;
		SetFlags(idx, EGridSquareState.Destroyed, true);
		CreateSmoke(idx);
		return true;
	}

	/// <summary>
	/// Gives the square under pos its full health back (and rebuilds it when destroyed).
	/// </summary>
	public void Repair(Vector3 pos)
	{
		int idx;
		if (TryGetIndex(pos, out idx))
			RepairSquare(idx);
	}

	public void RepairAll()
	{
		for (int i = 0; i < c_SquaresCount; ++i)
			RepairSquare(i);
	}

	/// <summary>
	/// Nearest square to pos that has every flag of wanted and none of unwanted. False, and
	/// nearest = pos, when there is none.
	/// </summary>
	public bool FindNearest(Vector3 pos, EGridSquareState wanted, EGridSquareState unwanted, out Vector3 nearest)
	{
		int best = -1;
		float bestSqrDist = float.MaxValue;
		for (int i = 0; i < c_SquaresCount; ++i)
		{
			if (!Matches(i, wanted, unwanted))
				continue;
			float sqrDist = Matht.SquareDistXY(SquareCenter(i, pos.z), pos);
			if (sqrDist < bestSqrDist)
			{
				bestSqrDist = sqrDist;
				best = i;
			}
		}

		if (best < 0)
		{
			nearest = pos;
			return false;
		}
		nearest = SquareCenter(best, pos.z);
		return true;
	}

	/// <summary>
	/// As FindNearest, among the squares ahead of pos along direction: first those within 60
	/// degrees of it, then those in front; any square when none is ahead.
	/// </summary>
	public bool FindNearestWithDirection(Vector3 pos, Vector3 direction, EGridSquareState wanted, EGridSquareState unwanted, out Vector3 nearest)
	{
		Vector2 dir = new Vector2(direction.x, direction.y);
		if (dir.sqrMagnitude < 0.000001f)
			return FindNearest(pos, wanted, unwanted, out nearest);
		dir.Normalize();

		int bestCone = -1, bestFront = -1;
		float bestConeSqrDist = float.MaxValue, bestFrontSqrDist = float.MaxValue;
		for (int i = 0; i < c_SquaresCount; ++i)
		{
			if (!Matches(i, wanted, unwanted))
				continue;
			Vector3 center = SquareCenter(i, pos.z);
			Vector2 to = new Vector2(center.x - pos.x, center.y - pos.y);
			float sqrDist = to.sqrMagnitude;
			float along = Vector2.Dot(to, dir);
			if (along <= 0f)
				continue;
			if (along * along >= 0.25f * sqrDist)
			{
				if (sqrDist < bestConeSqrDist)
				{
					bestConeSqrDist = sqrDist;
					bestCone = i;
				}
			}
			else if (sqrDist < bestFrontSqrDist)
			{
				bestFrontSqrDist = sqrDist;
				bestFront = i;
			}
		}

		int best = bestCone >= 0 ? bestCone : bestFront;
		if (best < 0)
			return FindNearest(pos, wanted, unwanted, out nearest);
		nearest = SquareCenter(best, pos.z);
		return true;
	}

	/// <summary>
	/// Updates the eaten share when squares were destroyed or repaired.
	/// </summary>
	public void Update()
	{
		if (!m_PercentDirty)
			return;
		m_PercentDirty = false;
		EatenSquaresPercent = m_CitySquaresCount > 0 ? (float)m_DestroyedCount / m_CitySquaresCount : 0f;
	}

	public void Clean()
	{
		Clean(false);
	}

	/// <summary>
	/// Ends the changes: updates the eaten-ground tiles of the changed squares and of their
	/// neighbours (of every square when all), and the map is no longer dirty.
	/// </summary>
	public void Clean(bool all)
	{
		if (all)
		{
			for (int i = 0; i < c_SquaresCount; ++i)
				UpdateTile(i);
		}
		else
		{
			for (int c = 0; c < m_ChangedSquares.Count; ++c)
			{
				int idx = m_ChangedSquares[c];
				int x = idx % c_SquaresCountX, y = idx / c_SquaresCountX;
				for (int dy = -1; dy <= 1; ++dy)
				{
					for (int dx = -1; dx <= 1; ++dx)
					{
						int nx = x + dx, ny = y + dy;
						if (nx >= 0 && nx < c_SquaresCountX && ny >= 0 && ny < c_SquaresCountY)
							UpdateTile(ny * c_SquaresCountX + nx);
					}
				}
			}
		}
		m_ChangedSquares.Clear();
		m_Dirty = false;
	}

	/// <summary>
	/// Gives every square its full health and no flag but the city's own (walls, water...), with
	/// no interest zone; nothing is eaten.
	/// </summary>
	public void PrepareSquares()
	{
		ShutdownInterestZones();
		ResetSquares();
		EatenSquaresPercent = 0f;
	}

	/// <summary>
	/// Creates the level's interest zones over their squares (indices from the level's datas):
	/// each square of a zone takes the zone's health per square.
	/// </summary>
	public void ComputeInterestZone(Level lvl)
	{
		ShutdownInterestZones();
		InterestZone.InterestZoneDatas[] datas = lvl.GetInterestZoneDatas();
		if (datas == null)
			return;

		for (int z = 0; z < datas.Length; ++z)
		{
			InterestZone.InterestZoneDatas data = datas[z];
			if (data == null)
				continue;
			int minX = Mathf.Clamp(Mathf.Min(data.MinX, data.MaxX), 0, c_SquaresCountX - 1);
			int maxX = Mathf.Clamp(Mathf.Max(data.MinX, data.MaxX), 0, c_SquaresCountX - 1);
			int minY = Mathf.Clamp(Mathf.Min(data.MinY, data.MaxY), 0, c_SquaresCountY - 1);
			int maxY = Mathf.Clamp(Mathf.Max(data.MinY, data.MaxY), 0, c_SquaresCountY - 1);

			int count = 0;
			for (int y = minY; y <= maxY; ++y)
				for (int x = minX; x <= maxX; ++x)
					if ((m_States[y * c_SquaresCountX + x] & c_Uneatable) == 0)
						++count;
			if (count == 0)
				continue;

			Vector3 downLeft = new Vector3(c_MapMinX + minX * c_SquareWidth, c_MapMinY + minY * c_SquareHeight, 0f);
			Vector3 upRight = new Vector3(c_MapMinX + (maxX + 1) * c_SquareWidth, c_MapMinY + (maxY + 1) * c_SquareHeight, 0f);
			InterestZone zone = new InterestZone(data, count * data.HealthPerSquare, downLeft, upRight);
			short zoneIdx = (short)m_InterestZones.Count;
			m_InterestZones.Add(zone);

			for (int y = minY; y <= maxY; ++y)
			{
				for (int x = minX; x <= maxX; ++x)
				{
					int idx = y * c_SquaresCountX + x;
					if ((m_States[idx] & c_Uneatable) != 0)
						continue;
					m_ZoneIdx[idx] = zoneIdx;
					m_Health[idx] = data.HealthPerSquare;
				}
			}
		}
	}

	/// <summary>
	/// A zone lost all its health: its squares no longer report to it.
	/// </summary>
	public void OnInterestZoneDestroyed(InterestZone zone)
	{
		int zoneIdx = m_InterestZones.IndexOf(zone);
		if (zoneIdx < 0)
			return;
		for (int i = 0; i < c_SquaresCount; ++i)
		{
			if (m_ZoneIdx[i] == zoneIdx)
				m_ZoneIdx[i] = -1;
		}
	}

	/// <summary>
	/// Leaving the level: the interest zones are removed and pending changes dropped.
	/// </summary>
	public virtual void Shutdown()
	{
		ShutdownInterestZones();
		m_ChangedSquares.Clear();
		m_Dirty = false;
	}

	/// <summary>
	/// Frees the city built from the downloaded texture; the next level builds it again.
	/// </summary>
	public void FreeCollections()
	{
		if (m_CitySprite != null)
		{
			Object.Destroy(m_CitySprite.gameObject);
			m_CitySprite = null;
		}
		if (m_CityCollection != null)
		{
			m_CityCollection.UnloadTextures();
			Object.Destroy(m_CityCollection.gameObject);
			m_CityCollection = null;
		}
	}

	public void DrawGizmos()
	{
		Vector3 halfDiagonal = new Vector3(c_SquareWidth * 0.5f, c_SquareHeight * 0.5f, 0f);
		Vector3 otherHalfDiagonal = new Vector3(c_SquareWidth * 0.5f, -c_SquareHeight * 0.5f, 0f);
		for (int i = 0; i < c_SquaresCount; ++i)
		{
			EGridSquareState state = m_States[i];
			if (state == EGridSquareState.Empty)
				continue;
			if ((state & EGridSquareState.Destroyed) != 0)
				Gizmos.color = Color.red;
			else if ((state & EGridSquareState.Occupied) != 0)
				Gizmos.color = Color.yellow;
			else
				Gizmos.color = Color.cyan;
			Vector3 center = SquareCenter(i, 0f);
			Gizmos.DrawLine(center - halfDiagonal, center + halfDiagonal);
			Gizmos.DrawLine(center - otherHalfDiagonal, center + otherHalfDiagonal);
		}
	}
	#endregion



	#region Protected Methods
	/// <summary>
	/// A square was just destroyed: smoke rises from it.
	/// </summary>
	protected virtual void CreateSmoke(int idx)
	{
		MapSmoke smoke = MapSmoke.RetrieveInstance();
		if (smoke != null)
			smoke.Initialize(SquareCenter(idx, 0f));
	}

	/// <summary>
	/// End of the city texture download: on success the city is built from the texture, centred
	/// over the squares; otherwise the squares stand without texture.
	/// </summary>
	protected virtual void OnEndDownloadCityTexture(GoogleTool.EResponse response)
	{
		if (response != GoogleTool.EResponse.Success)
			return;
		Texture2D texture = GoogleTool.MapDownloaded;
		if (texture == null)
			return;

		FreeCollections();

		// The largest centred part of the texture with the map's aspect.
		float aspect = (c_MapMaxX - c_MapMinX) / (c_MapMaxY - c_MapMinY);
		float width = texture.width, height = texture.height;
		if (width <= 0f || height <= 0f)
			return;
		float regionWidth = width, regionHeight = width / aspect;
		if (regionHeight > height)
		{
			regionHeight = height;
			regionWidth = height * aspect;
		}
		Rect region = new Rect((width - regionWidth) * 0.5f, (height - regionHeight) * 0.5f, regionWidth, regionHeight);
		Vector2 anchor = new Vector2(regionWidth * 0.5f, regionHeight * 0.5f);

		GameObject go = tk2dExtension.CreateFromTexture<tk2dSprite>(texture, new tk2dSpriteCollectionSize(), region, anchor, c_CityShaderName);
		if (go == null)
			return;
		go.name = "City";
		m_CitySprite = go.GetComponent<tk2dSprite>();
		m_CityCollection = m_CitySprite.Collection;

		Transform t = go.transform;
		if (m_Root != null)
			t.parent = m_Root;
		t.position = new Vector3((c_MapMinX + c_MapMaxX) * 0.5f, (c_MapMinY + c_MapMaxY) * 0.5f, c_CityPosZ);
		float scale = (c_MapMaxX - c_MapMinX) / regionWidth;
		m_CitySprite.scale = new Vector3(scale, scale, 1f);
	}
	#endregion



	#region Private Methods
	private static bool TryGetIndex(Vector3 pos, out int idx)
	{
		idx = -1;
		if (!Contains(pos))
			return false;
		int x = Mathf.Min((int)((pos.x - c_MapMinX) / c_SquareWidth), c_SquaresCountX - 1);
		int y = Mathf.Min((int)((pos.y - c_MapMinY) / c_SquareHeight), c_SquaresCountY - 1);
		idx = y * c_SquaresCountX + x;
		return true;
	}

	private static Vector3 SquareCenter(int idx, float z)
	{
		int x = idx % c_SquaresCountX, y = idx / c_SquaresCountX;
		return new Vector3(c_MapMinX + (x + 0.5f) * c_SquareWidth, c_MapMinY + (y + 0.5f) * c_SquareHeight, z);
	}

	private bool Matches(int idx, EGridSquareState wanted, EGridSquareState unwanted)
	{
		EGridSquareState state = m_States[idx];
		return (state & wanted) == wanted && (state & unwanted) == 0;
	}

	private InterestZone ZoneOf(int idx)
	{
		int zoneIdx = m_ZoneIdx[idx];
		return zoneIdx >= 0 && zoneIdx < m_InterestZones.Count ? m_InterestZones[zoneIdx] : null;
	}

	private float FullHealth(int idx)
	{
		InterestZone zone = ZoneOf(idx);
		return zone != null ? zone.HealthPerSquare : m_SquareHealth;
	}

	/// <summary>
	/// Sets or clears flags, keeping the destroyed count in step with the Destroyed flag.
	/// </summary>
	private void SetFlags(int idx, EGridSquareState flags, bool value)
	{
		EGridSquareState before = m_States[idx];
		EGridSquareState after = value ? (before | flags) : (before & ~flags);
		if (after == before)
			return;
		m_States[idx] = after;

		bool wasCity = (before & c_NotCity) == 0, isCity = (after & c_NotCity) == 0;
		bool wasDestroyed = wasCity && (before & EGridSquareState.Destroyed) != 0;
		bool isDestroyed = isCity && (after & EGridSquareState.Destroyed) != 0;
		if (wasCity != isCity)
		{
			m_CitySquaresCount += isCity ? 1 : -1;
			m_PercentDirty = true;
		}
		if (wasDestroyed != isDestroyed)
		{
			m_DestroyedCount += isDestroyed ? 1 : -1;
			m_PercentDirty = true;
			m_Dirty = true;
			m_ChangedSquares.Add(idx);
		}
	}

	private void RepairSquare(int idx)
	{
		EGridSquareState state = m_States[idx];
		if ((state & c_NotCity) != 0)
			return;

		float full = FullHealth(idx);
		InterestZone zone = ZoneOf(idx);
		if ((state & EGridSquareState.Destroyed) != 0)
		{
			SetFlags(idx, EGridSquareState.Destroyed | EGridSquareState.HasSpark, false);
			m_Health[idx] = full;
			if (zone != null)
				zone.OnZoneSquareRepaired();
		}
		else if (m_Health[idx] < full)
		{
			// A negative hit gives the zone back what the square had lost.
			if (zone != null)
				zone.OnZoneSquareHit(m_Health[idx] - full);
			m_Health[idx] = full;
		}
	}

	private void ResetSquares()
	{
		m_CitySquaresCount = 0;
		m_DestroyedCount = 0;
		for (int i = 0; i < c_SquaresCount; ++i)
		{
			m_States[i] &= c_NotCity;
			m_Health[i] = m_SquareHealth;
			m_ZoneIdx[i] = -1;
			m_TileIds[i] = 0;
			m_TileTransformations[i] = tk2dExtension.ETransformation.None;
			if ((m_States[i] & c_NotCity) == 0)
				++m_CitySquaresCount;
		}
		m_ChangedSquares.Clear();
		m_PercentDirty = false;
		m_Dirty = false;
		m_EatenSquaresPercent = 0f;
	}

	private void ShutdownInterestZones()
	{
		for (int i = 0; i < m_InterestZones.Count; ++i)
			m_InterestZones[i].Shutdown();
		m_InterestZones.Clear();
		for (int i = 0; i < c_SquaresCount; ++i)
			m_ZoneIdx[i] = -1;
	}

	/// <summary>
	/// Tile of a square from its eaten neighbours: bit 0 top left, then clockwise (top, top
	/// right, right, bottom right, bottom, bottom left, left); none for a square standing whole.
	/// </summary>
	private void UpdateTile(int idx)
	{
		int x = idx % c_SquaresCountX, y = idx / c_SquaresCountX;
		int mask = 0;
		if ((m_States[idx] & EGridSquareState.Destroyed) == 0)
		{
			mask |= NeighbourBit(x - 1, y + 1, 0);
			mask |= NeighbourBit(x, y + 1, 1);
			mask |= NeighbourBit(x + 1, y + 1, 2);
			mask |= NeighbourBit(x + 1, y, 3);
			mask |= NeighbourBit(x + 1, y - 1, 4);
			mask |= NeighbourBit(x, y - 1, 5);
			mask |= NeighbourBit(x - 1, y - 1, 6);
			mask |= NeighbourBit(x - 1, y, 7);
		}
		tk2dExtension.ETransformation trs;
		tk2dExtension.RemoveDuplicateNeighboor(ref mask, out trs);
		m_TileIds[idx] = mask;
		m_TileTransformations[idx] = trs;
	}

	private int NeighbourBit(int x, int y, int bit)
	{
		if (x < 0 || x >= c_SquaresCountX || y < 0 || y >= c_SquaresCountY)
			return 0;
		return (m_States[y * c_SquaresCountX + x] & EGridSquareState.Destroyed) != 0 ? 1 << bit : 0;
	}
	#endregion
}
