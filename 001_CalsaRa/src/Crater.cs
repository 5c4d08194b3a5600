using UnityEngine;
using JalbeVio;

/// <summary>
/// Crater on the ground
/// </summary>
public sealed class Crater : XKBehaviour, IReleasable
{
	// Constants
	private const float c_DisplayTime = 5f;
	private const float c_FadeTime = 3f;
	private const float c_FadeTimeReverse = 1f / c_FadeTime;
	private const float c_MinSize = 0.4f;
	private const float c_PosZ = 28f;
	// Static attributes
	private static UnityEngine.Transform s_CratersRoot = null;
	private static FactoryBase<Crater> s_Fact = null;
	private static InGameState s_InGameState = null;

	/// <summary>
	/// Setter for crater's father root transform
	/// </summary>
	/// <param name="root"></param>
	public static void SetRoot(UnityEngine.Transform root)
	{
		s_CratersRoot = root;
	}

	/// <summary>
	/// A crater instance is available
	/// </summary>
	/// <returns>Available crater instance</returns>
	public static Crater RetrieveInstance()
	{
		if (null == s_Fact)
		{
			s_Fact = MonoBehaviourPersistantSingleton<GameManager>.Instance.DecorFact.GetFactoryOfType<Crater>();
		}
		if (null == s_InGameState)
		{
			s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
		}

		return s_Fact.GetElement();
	}

	// Attributes
	private tk2dSprite m_Sprite = null;
	private float m_DisplayTimer;
	private float m_FadeOutTimer;
	private float m_CurrentAlpha;

	/// <summary>
	/// Alpha composant getter and setter
	/// </summary>
	private float CurrentAlpha
	{
		get
		{
			return m_CurrentAlpha;
		}
		set
		{
			m_CurrentAlpha = value;
			m_Sprite.color = new Color(m_Sprite.color.r, m_Sprite.color.g, m_Sprite.color.b, m_CurrentAlpha);
		}
	}

	//
	// Unity's Awake
	//
	protected override void Awake()
	{
		base.Awake();
		m_Sprite = GetComponent<tk2dSprite>();
		m_DisplayTimer = m_FadeOutTimer = -1f;
	}

	//
	// Unity's Update
	//
	protected override void Update()
	{
		base.Update();
		if (m_DisplayTimer > 0f)
		{
			m_DisplayTimer -= Time.deltaTime;
			if (m_DisplayTimer <= 0f)
			{
				m_FadeOutTimer = c_FadeTime;
			}
		}
		else if (m_FadeOutTimer > 0f)
		{
			m_FadeOutTimer -= Time.deltaTime;
			if (m_FadeOutTimer > 0f)
			{
				CurrentAlpha = m_FadeOutTimer * c_FadeTimeReverse;
			}
			else
			{
				Release();
			}
		}
	}

	/// <summary>
	/// Release this instance to the factory
	/// </summary>
	public void Release()
	{
		// Release
		s_Fact.ReleaseElement(this);
		// Inform state
		s_InGameState.OnReleasableReleased(this);
	}

	/// <summary>
	/// Crater initialization
	/// </summary>
	/// <param name="pos">Position on the level (usually, computed from a garbage)</param>
	public void InitializeCrater(Vector3 pos, float scale)
	{
		// Set position
		transform.position = new Vector3(pos.x, pos.y, c_PosZ);
		// Set as root's child
		transform.parent = s_CratersRoot;
		float finalScale = Mathf.Max(scale, c_MinSize);
		m_Sprite.scale = new Vector3(finalScale, finalScale, finalScale);
		// Set alpha
		CurrentAlpha = 1f;
		m_DisplayTimer = c_DisplayTime;
		// Inform state
		s_InGameState.OnReleasablePrepared(this);
	}
}
