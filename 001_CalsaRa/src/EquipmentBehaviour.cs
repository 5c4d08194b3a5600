/*
 * Base for pooled equipment effects. Awake caches the sprite components and hooks animation
 * completion. InitializeBehaviour reparents the object under the root given to SetRoot, parks it
 * at the screen's bottom-right corner at z 6 and registers it with InGameState as a releasable.
 * The overloads store the target and start before initialization runs, so overrides see them.
 * Release runs OnReachTarget and then unregisters the object.
 */
using UnityEngine;
using JalbeVio;

public abstract class EquipmentBehaviour : XKBehaviour, IReleasable
{
	protected tk2dSprite m_Sprite;
	protected tk2dSpriteAnimator m_SpriteAnimator;
	protected Vector3 m_TargetPosition;
	protected Vector3 m_StartPosition;
	private const float c_PosZ = 6f;
	private static InGameState s_InGameState = null;
	private static Transform s_Root = null;

	public static void SetRoot(Transform root)
	{
		s_Root = root;
	}
	
	protected override void Awake()
	{
		base.Awake();
		m_Sprite = GetComponent<tk2dSprite>();
		m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
		if (m_SpriteAnimator != null)
		{
			m_SpriteAnimator.AnimationCompleted = OnAnimationCompleted;
		}
	}

	public virtual void InitializeBehaviour()
	{
		transform.parent = s_Root;
		Vector3 bombPos = Constants.SCREEN_BOTTOM_RIGHT;
		bombPos.z = c_PosZ;
		transform.position = bombPos;
		InGame.OnReleasablePrepared(this);
	}

	public void InitializeBehaviour(Vector3 target)
	{
		m_TargetPosition = target;
		// A target outside 0..1024 by 0..768 is only logged; it is still used.
		if (m_TargetPosition.x < 0f || m_TargetPosition.x > 1024f || m_TargetPosition.y < 0f || m_TargetPosition.y > 768f)
		{
			XKLog.Log("Info", string.Format("{0} :: InitializeBehaviour -> Target Position out of Game zone: {1}", GetType(), m_TargetPosition.ToString()));
		}
		InitializeBehaviour();
	}

	public void InitializeBehaviour(Vector3 target, Vector3 start)
	{
		// The start is stored before the target overload runs, so InitializeBehaviour sees both
		// positions.
		m_StartPosition = start;
		InitializeBehaviour(target);
	}

	protected virtual void OnReachTarget()
	{
	}

	protected virtual void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
	}

	protected InGameState InGame
	{
		get
		{
			// Fetched on first use and cached in a static shared by all equipment.
			if (s_InGameState == null)
			{
				s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
			}
			return s_InGameState;
		}
	}

	public void Release()
	{
		OnReachTarget();
		InGame.OnReleasableReleased(this);
	}
}
