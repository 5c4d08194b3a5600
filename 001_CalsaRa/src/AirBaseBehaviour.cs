/*
 * Shared base for air-strike equipment that flies straight to a target. It keeps an ordered list
 * of bomb drop points, each optionally paired with a pooled marker Transform, plus a striking flag
 * and the index of the next bomb to drop. Subclasses fill the list through OnDeterminedAirBombPos
 * and consume it in their Strike overrides. Reaching the target releases the markers from just
 * before the next index onward. The marker and strike factories come from GameManager once and
 * live in static fields shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

public class AirBaseBehaviour : DirectToTargetBehaviour
{
	protected const int c_MaxBombs = 15;
	protected static FactoryBase<AirStrike> s_AirStrikeFactory = null;
	private static FactoryBase<Transform> s_TargetFactory = null;
	private const float c_TargetPosZ = 4f;

	public class AirBomb
	{
		public Vector3 TargetPosition;
		public Transform TargetTr;
	}
	/// <summary>
	/// Capacity is c_MaxBombs + 1 (16); BombsCloudBehaviour treats Count == Capacity as a full list
	/// and stops accepting points.
	/// </summary>
	protected readonly List<AirBomb> m_StrikesPos = new List<AirBomb>((int)(c_MaxBombs + 1));
	private byte m_IsStriking = 0;
	protected byte m_NextStrikeId = 0;
	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		if (s_TargetFactory == null)
		{
			s_TargetFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<Transform>();
		}
	}

	protected override void Start()
	{
		base.Start();
		if (s_AirStrikeFactory == null)
		{
			s_AirStrikeFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<AirStrike>();
		}
	}

	protected override void OnReachTarget()
	{
		base.OnReachTarget();
		ClearTargets();
	}

	public virtual void OnTouch(Vector3 pos)
	{

	}
	public virtual bool IsStriking
	{
		get { return m_IsStriking == 1; }
		set { m_IsStriking = value ? (byte)1 : (byte)0; }
	}
	protected virtual void Strike()
	{

	}

	public void ClearTargets()
	{
		// Only markers from index m_NextStrikeId - 1 (clamped at 0) to the end are released; with
		// m_NextStrikeId 3 and 5 bombs, indices 2, 3 and 4 are released.
		for (int i = Mathf.Max(0, m_NextStrikeId - 1), imax = m_StrikesPos.Count; i < imax; ++i)
		{
			Transform tr = m_StrikesPos[i].TargetTr;
			if (tr != null)
			{
				s_TargetFactory.ReleaseElement(tr);
			}
		}
	}

	protected void OnDeterminedAirBombPos(Vector3 pos, bool enableTarget)
	{
		Transform targetTr = null;
		AirBomb bomb = new AirBomb();
		bomb.TargetPosition = pos;
		// Without a marker the bomb keeps a null TargetTr, which ClearTargets and the strikes skip
		// or pass along as null.
		if (enableTarget)
		{
			targetTr = s_TargetFactory.GetElement();
			// Only the marker gets z = c_TargetPosZ (4); TargetPosition was already stored with
			// the caller's z, since pos is a struct copy.
			pos.z = c_TargetPosZ;
			targetTr.transform.position = pos;
		}
		bomb.TargetTr = targetTr;
		m_StrikesPos.Add(bomb);
	}
}
