/*
 * Drives an airplane pass that drops bombs evenly along the line from start toward target.
 * InitializeBehaviour may shift both ends by m_StrikeDecal, computes the bomb points, then pushes
 * start and end out to the screen border and spawns the AirPlane between them. Update waits until
 * the plane is within reach of the start, then drops each bomb whose point the plane has reached,
 * in list order. Finish returns the behaviour to its pool and drops any bombs still pending.
 */
using UnityEngine;
using JalbeVio;

public sealed class AirPlaneBehaviour : AirBaseBehaviour
{
	private const float c_AirStrikeDist = 50f;
	private const float c_StrikePosZ = 5f;
	private static FactoryBase<AirPlaneBehaviour> s_AirPlaneFactory = null;
	private AirPlane m_AirPlane;
	private Weapon m_Weapon;
	private Vector3 m_StrikeDecal;
	private void ComputeStartPos(Vector3 dir)
	{
		float length = 5120f;
		// Normally the reference point is 5120 units behind the start along dir; when the start is
		// off screen, dir becomes -0.001 dir, so the reference point lands 5.12 units ahead of the
		// start instead.
		if (!m_StartPosition.IsInsideTk2dScreen())
		{
			dir = -dir * 0.001f;
		}
		Vector3 refPos = m_StartPosition + -dir * length;
		Map.ComputeBorderScreenPos(refPos, m_StartPosition, out m_StartPosition);
		m_StartPosition.z = c_StrikePosZ;
	}

	private void ComputeEndPos(Vector3 dir)
	{
		float length = 5120f;
		if (!m_TargetPosition.IsInsideTk2dScreen())
		{
			dir = -dir * 0.001f;
		}
		// Mirrors ComputeStartPos: the reference point is 5120 units past the target, or 5.12
		// units back toward the start when the target is off screen.
		Vector3 refPos = m_TargetPosition + dir * length;
		Map.ComputeBorderScreenPos(refPos, m_TargetPosition, out m_TargetPosition);
	}
	private const float c_BombardmentLenght = 500f;

	private void ComputeStrikesPos(Vector3 dir)
	{
		m_StrikesPos.Clear();
		int max = m_Weapon.ItemDatas.SpecialEffect;
		// With SpecialEffect 5, step is 100 and bombs fall at 0, 100, 200, 300 and 400 units from
		// the start; points outside the map are skipped, so the list can be shorter than max.
		float step = c_BombardmentLenght * (1f / max);
		for (int i = 0; i < max; ++i)
		{
			Vector3 pos = m_StartPosition + dir * (i * step);
			pos.z = c_StrikePosZ;
			if (!Map.Contains(pos))
				continue;

			OnDeterminedAirBombPos(pos, true);
		}
	}

	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		if (m_Weapon == null)
		{
			m_Weapon = MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.GetWeapon(Weapon.EWeaponType.AirStrike);
		}
		IsStriking = false;
		m_NextStrikeId = 0;
		Vector3 dir = m_TargetPosition - m_StartPosition;
		dir.Normalize();
		// Both ends move by m_StrikeDecal only if at least one shifted end stays on screen;
		// otherwise the offset is zeroed, so Strike adds nothing to the spawn position.
		Vector3 decalTarget = m_TargetPosition - m_StrikeDecal;
		Vector3 decalOrigin = m_StartPosition - m_StrikeDecal;
		if (decalTarget.IsInsideTk2dScreen() || decalOrigin.IsInsideTk2dScreen())
		{
			m_TargetPosition = decalTarget;
			m_StartPosition = decalOrigin;
		}
		else
		{
			m_StrikeDecal = Vector3.zero;
		}
		// Bomb points are measured from the start before ComputeStartPos moves it out to the
		// screen border.
		ComputeStrikesPos(dir);
		ComputeStartPos(dir);
		ComputeEndPos(dir);
		m_AirPlane.Spawn(m_StartPosition, m_TargetPosition, this);
	}

	protected override void Awake()
	{
		base.Awake();
		m_AirPlane = GetComponent<AirPlane>();
		m_AirPlane.IsValid();
	}

	protected override void Start()
	{
		base.Start();
		if (s_AirPlaneFactory == null)
		{
			s_AirPlaneFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<AirPlaneBehaviour>();
		}
		if (s_AirStrikeFactory == null)
		{
			s_AirStrikeFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<AirStrike>();
		}
	}

	protected override void Update()
	{
		if (IsStriking)
		{
			// Looping lets several bombs drop in one frame when the plane passes more than one
			// point.
			while (ShouldStrike())
			{
				Strike();
			}
		}
		else if (Matht.SquareDistXY(m_AirPlane.Position, m_StartPosition) <= c_MaxSqrDistBeforeReach)
		{
			IsStriking = true;
			if (ShouldStrike())
			{
				Strike();
			}
		}
	}

	protected override void Strike()
	{
		base.Strike();
		AirStrike strike = s_AirStrikeFactory.GetElement();
		if (strike != null)
		{
			byte id;
			// id takes the current index while the field advances by one; as a byte it wraps after
			// 255.
			m_NextStrikeId = (byte)((id = m_NextStrikeId)+1);
			AirBomb targetBomb = m_StrikesPos[id];
			Vector3 target = targetBomb.TargetPosition;
			Transform targetTr = targetBomb.TargetTr;
			// The strike is spawned at the target offset by m_StrikeDecal, keeping the target's z.
			Vector3 strikePos = target + m_StrikeDecal;
			strikePos.z = target.z;
			strike.Spawn(target, strikePos, targetTr);
		}
	}

	private bool ShouldStrike()
	{
		return m_NextStrikeId < m_StrikesPos.Count && Matht.SquareDistXY(m_AirPlane.Position, m_StrikesPos[m_NextStrikeId].TargetPosition) <= c_MaxSqrDistBeforeReach;
	}

	public void Finish()
	{
		// The behaviour goes back to its pool before the remaining bombs are dropped.
		s_AirPlaneFactory.ReleaseElement(this);
		while (m_NextStrikeId < m_StrikesPos.Count)
		{
			Strike();
		}
	}
}
