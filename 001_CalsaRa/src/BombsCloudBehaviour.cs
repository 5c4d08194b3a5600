/*
 * Builds a chain of bomb points from touch input. The target is the first point, and each touch
 * adds a point more than 10 units from the previous one, at most one every 0.1 s. While striking,
 * a strike flies from each point to the next every 0.1 s, carrying the earlier point's marker.
 * After the last point, the behaviour releases itself through OnReachTarget. Only the first
 * c_MaxBombs points get a marker, and the list stops growing at its capacity of 16.
 */
using UnityEngine;
using JalbeVio;

public sealed class BombsCloudBehaviour : AirBaseBehaviour
{
	private const float c_StrikeDelay = 0.1f;
	private static FactoryBase<BombsCloudBehaviour> s_BombsCloudFactory = null;
	private float m_NextBombTime;
	/// <summary>
	/// A separate static marker factory, filled from the same GameManager call as the base's
	/// private one.
	/// </summary>
	private static FactoryBase<Transform> s_TargetFactory = null;
	private const float c_MinDistanceBetweenBombs = 10f;
	private const float c_MinSqrDistanceBetweenBombs = c_MinDistanceBetweenBombs * c_MinDistanceBetweenBombs;

	protected override void Start()
	{
		base.Start();
		if (s_BombsCloudFactory == null)
		{
			s_BombsCloudFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<BombsCloudBehaviour>();
		}
		if (s_TargetFactory == null)
		{
			s_TargetFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<Transform>();
		}
	}

	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		m_StrikesPos.Clear();
		RegisterStrikePos(m_TargetPosition);
		m_NextBombTime = 0f;
		IsStriking = false;
		m_NextStrikeId = 0;
	}

	protected override void Update()
	{
		if (!IsStriking)
			return;

		m_NextBombTime -= Time.deltaTime;
		if (m_NextBombTime <= 0f)
		{
			Strike();
			// Strike always advances the index, so once it equals Count every pair has been used
			// and the cloud ends.
			if (m_NextStrikeId == m_StrikesPos.Count)
			{
				OnReachTarget();
			}
			else
			{
				m_NextBombTime = c_StrikeDelay;
			}
		}
	}

	public override void OnTouch(Vector3 pos)
	{
		base.OnTouch(pos);
		if (m_StrikesPos.Count == m_StrikesPos.Capacity)
			return;

		// Touch input shares m_NextBombTime with Update, which throttles new points to one per
		// c_StrikeDecay interval.
		m_NextBombTime -= Time.deltaTime;
		if (m_NextBombTime <= 0f)
		{
			if (RegisterStrikePos(pos))
			{
				m_NextBombTime = c_StrikeDelay;
			}
		}
	}

	public override bool IsStriking
	{
		get
		{
			return base.IsStriking;
		}
		set
		{
			base.IsStriking = value;
			if (value)
			{
				// Striking starts at index 1 because each strike uses the pair (id - 1, id),
				// flying from the earlier point to the later one.
				m_NextStrikeId = 1;
				m_NextBombTime = c_StrikeDelay;
			}
		}
	}
	protected override void Strike()
	{
		base.Strike();
		// The earlier point's marker goes to the strike, or back to the pool when no strike is
		// available.
		Transform targetTr = m_StrikesPos[m_NextStrikeId - 1].TargetTr;
		AirStrike strike = s_AirStrikeFactory.GetElement();
		if (strike != null)
		{
			Vector3 target = m_StrikesPos[m_NextStrikeId].TargetPosition;
			Vector3 shootPos = m_StrikesPos[m_NextStrikeId - 1].TargetPosition;
			strike.Spawn(target, shootPos, targetTr);
		}
		else
		{
			if (targetTr != null)
				s_TargetFactory.ReleaseElement(targetTr);
			XKLog.Log("Error", "BombsCloudBehaviour :: Strike -> Cannot spawn an air strike (no more in factory?)");
		}
		++m_NextStrikeId;
	}

	protected override void OnReachTarget()
	{
		base.OnReachTarget();
		s_BombsCloudFactory.ReleaseElement(this);
	}

	private bool RegisterStrikePos(Vector3 pos)
	{
		if (m_StrikesPos.Count > 0)
		{
			Vector3 lastPos = m_StrikesPos[m_StrikesPos.Count - 1].TargetPosition;
			// With last point (0,0), a touch at (6,8) gives a squared distance of 100, which is
			// not above 100, so it is rejected.
			if (Matht.SquareDistXY(lastPos, pos) <= c_MinSqrDistanceBetweenBombs)
			{
				return false;
			}
		}
		// A marker is created only while fewer than 15 points exist.
		OnDeterminedAirBombPos(pos, m_StrikesPos.Count < c_MaxBombs);
		return true;
	}
}
