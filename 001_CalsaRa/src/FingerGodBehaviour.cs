/*
 * Tap weapon whose number of charges equals the weapon's SpecialEffect. Each CrushAt hits the
 * nearest enemy within Radius for Damages and plays the god-finger animation there; if nothing is
 * hit, it plays the fail variant at the tap point. When the last charge is used, CrushAt returns
 * true, and the next animation completion releases the behaviour to its pool and resets the tap
 * count.
 */
using UnityEngine;
using JalbeVio;

public sealed class FingerGodBehaviour : EquipmentBehaviour
{
	private const float c_SizeDownSpeed = 2f;
	private static FactoryBase<FingerGodBehaviour> s_FingerGodFactory = null;
	private Weapon m_Weapon;
	private byte m_CurrentTapsCount;

	private const string c_SpriteName = "GodFinger";

	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		// Both renderers stay hidden until the first tap.
		m_Sprite.GetComponent<Renderer>().enabled = false;
		m_SpriteAnimator.GetComponent<Renderer>().enabled = false;
		m_HasNoMoreCharges = 0;
	}

	protected override void Start()
	{
		base.Start();
		if (s_FingerGodFactory == null)
		{
			s_FingerGodFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<FingerGodBehaviour>();
		}
		m_Weapon = MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.GetWeapon(Weapon.EWeaponType.FingerGod);
	}

	protected override void OnReachTarget()
	{
		base.OnReachTarget();
		OnEquipmentReleased();
	}

	protected override void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		base.OnAnimationCompleted(animator, clip);
		// After each animation both renderers are hidden again.
		if (m_Sprite.GetComponent<Renderer>().enabled)
		{
			m_SpriteAnimator.GetComponent<Renderer>().enabled = false;
			m_Sprite.GetComponent<Renderer>().enabled = false;
		}
		if (m_HasNoMoreCharges == 1)
		{
			OnReachTarget();
		}
	}

	public int CurrentTimerFrame
	{
		get
		{
			// Remaining charges; with SpecialEffect 3, one tap leaves 2.
			return m_Weapon.ItemDatas.SpecialEffect - m_CurrentTapsCount;
		}
	}

	private byte m_HasNoMoreCharges;

	public bool CrushAt(Vector3 pos)
	{
		m_SpriteAnimator.Play(c_SpriteName);
		m_SpriteAnimator.GetComponent<Renderer>().enabled = true;
		m_Sprite.GetComponent<Renderer>().enabled = true;
		string anim = c_SpriteName;
		Vector3 god;
		if (!InGame.HitNearestEnemy(pos, m_Weapon.ItemDatas.Radius, m_Weapon.ItemDatas.Damages, out god))
		{
			anim += "_Fail";
			god = pos;
		}
		// The normal clip already started above, so a new clip plays only when the hit missed and
		// the fail clip is needed.
		if (m_SpriteAnimator.CurrentClip.name != anim)
		{
			m_SpriteAnimator.Play(anim);
		}
		m_SpriteAnimator.transform.position = god;
		m_SpriteAnimator.GetComponent<Renderer>().enabled = true;
		m_Sprite.GetComponent<Renderer>().enabled = true;
		// The count is checked for equality, so the call that uses the last charge returns true
		// exactly once.
		if (++m_CurrentTapsCount == m_Weapon.ItemDatas.SpecialEffect)
		{
			m_HasNoMoreCharges = 1;
			return true;
		}
		return false;
	}

	public void OnEquipmentReleased()
	{
		// The sprite renderer is re-enabled before pooling, and the tap count is reset so the next
		// use starts with full charges.
		m_Sprite.GetComponent<Renderer>().enabled = true;
		s_FingerGodFactory.ReleaseElement(this);
		m_CurrentTapsCount = 0;
	}
}
