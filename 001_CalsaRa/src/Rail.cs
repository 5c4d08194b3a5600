/*
 * Builds a rail on the right or bottom edge of the screen that carries up to five wagons. The
 * constructor instantiates the prefab and parents it under the shared Rails root if
 * InitializeRails ran first. It then adds a background copy as a child, places and rotates the
 * rail by side, and picks that side's limits. Added wagons are reparented onto the rail.
 * ActivateRail shows or hides the rail and its wagons together, and Shutdown detaches every wagon
 * and returns it to the wagon factory.
 */
#define CITY_SIEGE_RAIL
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class Rail : XKObject
{
	#region Constants
	private const int							c_MaxWagonsCount					= 5;

	private const string						c_PathToPrefab						= "Prefabs/Decor/Rail";
	#endregion

	#region Private Constants
	private readonly Vector2					c_LimitsBottom						= new Vector2(20f, 959f);

	private readonly Vector2					c_LimitsRight						= new Vector2(70f, 760f);
	#endregion



	#region Public Enum
	public enum											EScreenPos : byte
	{
		Right											= 0,
		Bottom,

		Count
	}
	#endregion



	#region Static Fields
	private static UnityEngine.Transform				s_Root					= null;
	#endregion

	#region Private Fields
	private readonly List<Wagon>						m_Wagons				= new List<Wagon>(c_MaxWagonsCount);

	/// <summary>
	/// Fixed at construction, so the placement and limits chosen from it never change afterwards.
	/// </summary>
	private readonly EScreenPos							m_ScreenPos				= EScreenPos.Right;

	private readonly Vector2							m_Limits				= Vector2.zero;

	private readonly tk2dBaseSprite						m_Sprite				= null;

	private readonly GameObject							m_GameObject			= null;
	#endregion



	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="Rail" /> class.
	/// </summary>
	public Rail(EScreenPos pos)
	{
		m_ScreenPos				= pos;
		m_GameObject			= AssetManager.Instance.InstantiatePrefab(c_PathToPrefab);

		m_GameObject.name		= string.Format("Rail_{0}", m_ScreenPos.ToString());
		m_GameObject.transform.position = Vector3.zero;
		// s_Root stays null until InitializeRails runs; rails built before then stay at the scene
		// root.
		if (s_Root != null)
			m_GameObject.transform.parent = s_Root;
		m_Sprite				= m_GameObject.GetComponent<tk2dBaseSprite>();

		// Create BG
		GameObject bg	= XKScene.DuplicateGameObject(m_GameObject);
		bg.name			= "Rail_BG";
		bg.transform.parent = m_GameObject.transform;
		bg.transform.localPosition	= new Vector3(0f, 0f, .5f);
		bg.GetComponent<tk2dBaseSprite>().SetSprite("Rail_BG");

		PlaceGameObject();
		m_Limits		= ComputeLimits();
	}
	#endregion



	#region Static Methods
	public static void						InitializeRails(UnityEngine.Transform root)
	{
		var obj			= new GameObject("Rails");
		// Display
		s_Root			= obj.transform;
		s_Root.transform.position = Vector3.zero;
		s_Root.parent	= root;
	}
	#endregion

	#region Get
	public Vector2							Limits
	{
		get
		{
			return (m_Limits);
		}
	}
	public Vector3							Position
	{
		get
		{
			return (m_GameObject.transform.position);
		}
	}
	public EScreenPos						ScreenPos
	{
		get
		{
			return (m_ScreenPos);
		}
	}
	#endregion

	#region Set
	public bool								IsAtScreenPos(EScreenPos pos)
	{
		return (m_ScreenPos == pos);
	}
	public bool								IsVertical()
	{
		return (m_ScreenPos == EScreenPos.Right);
	}
	public bool								IsActive()
	{
		return (m_GameObject.activeSelf);
	}
	public bool								HasWagons()
	{
		return (m_Wagons.Count > 0);
	}
	/// <summary>
	/// An out-of-range id logs an error and returns null, so callers must check the result.
	/// </summary>
	public Wagon							GetWagon(int id)
	{
		if (id >= 0 && id < m_Wagons.Count)
			return (m_Wagons[id]);
		XKLog.Log("Error", string.Format("Rail :: GetWagon({0}) -> Not enough wagon", id.ToString()));
		return (null);
	}
	public Wagon[]							GetWagons()
	{
		// Returns a new array, so changes to it do not touch the rail's list.
		return (m_Wagons.ToArray());
	}
	public tk2dBaseSprite					Sprite
	{
		get
		{
			return (m_Sprite);
		}
	}
	#endregion





	#region Activate
	public void								ActivateRail(bool b)
	{
		m_GameObject.SetActive(b);

		int i = 0;
		int count = m_Wagons.Count;
		while (i < count)
		{
			m_Wagons[i].gameObject.SetActive(b);
			++i;
		}
	}
	#endregion

	#region Wagons
	public void								AddWagonToRail(Wagon w, bool forceIfTooManyWagons = false)
	{
		// Adding the same wagon again only logs a warning and leaves the list unchanged.
		if (m_Wagons.Contains(w) == true)
		{
			XKLog.Log("Warning", string.Format("Rail :: AddWagonToRail -> You have already added this wagon to the rail at {0}", m_ScreenPos.ToString()));
			return;
		}
		// A sixth wagon is refused unless forced; forcing lets the list grow past
		// c_MaxWagonsCount.
		if (m_Wagons.Count >= c_MaxWagonsCount &&
			forceIfTooManyWagons == false)
		{
			XKLog.Log("Error", string.Format("Rail :: AddWagontoRail -> You have to many wagons at {0} of the screen!", m_ScreenPos.ToString()));
			return;
		}
		m_Wagons.Add(w);
		w.transform.parent			= m_GameObject.transform;
		w.SetParentRail(this);
	}
	#endregion

	#region Shut Down
	public override void					Shutdown()
	{
		base.Shutdown();
		if (HasWagons() == false)
			return;

		GameManager gm = GameManager.Instance;
		// Detach each wagon from this rail before the factory takes it back, then clear the list
		// once at the end.
		for (int i = m_Wagons.Count - 1; i >= 0; --i)
		{
			Wagon w					= m_Wagons[i];
			w.SetParentRail(null);
			gm.WagonFact.ReleaseElement(w);
		}
		m_Wagons.Clear();
	}
	#endregion





	#region Private Compute
	private void PlaceGameObject()
	{
		switch (m_ScreenPos)
		{
			case EScreenPos.Right:
				m_GameObject.transform.position		= new Vector3(1024f, 384f, 9f);
				// The right rail is turned 90 degrees about z so it runs vertically; IsVertical
				// and ComputeLimits depend on the same side check.
				m_GameObject.transform.rotation		= Quaternion.Euler(0f, 0f, 90f);
				break;
			case EScreenPos.Bottom:
				m_GameObject.transform.position		= new Vector3(512f, 0f, 9f);
				break;
			// Count and any other value leave the rail at the origin with only an error logged.
			default:
				XKLog.Log("Error", string.Format("Rail :: PlaceGameObject -> Unknown screenPos: {0}", m_ScreenPos.ToString()));
				break;
		}
	}
	private Vector2							ComputeLimits()
	{
		if (IsVertical() == true)
			return (c_LimitsRight);
		return (c_LimitsBottom);
	}
	#endregion
}
