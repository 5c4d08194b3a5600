/*
 * Animates one pooled smoke puff that lives seven seconds. It drifts and spins at random speeds,
 * grows from zero to full scale, and fades in and then out. RetrieveInstance fills the shared
 * factory and InGameState fields, so call it before Initialize or Release. Initialize resets a
 * puff and registers it with the InGameState, and Release returns it to the factory and notifies
 * the state.
 */
#define CITY_SIEGE_MAP_SMOKE
using UnityEngine;
using JalbeVio;

public sealed class MapSmoke : XKBehaviour, IReleasable
{
	#region Constants
	private const float		c_Duration				= 7f;
	private const float		c_FadeInPercent			= 0.4f;
	private const float		c_FadeOutPercent		= 0.6f;		// 1 - fadeInPercent

	private const float		c_MaxSpeedTrans			= 10f;
	private const float		c_MinSpeedTrans			= 0f;

	private const float		c_MaxSpeedRot			= 5f;		// Degrees per second
	private const float		c_MinSpeedRot			= 0f;

	private const float		c_MaxAlpha				= 0.5882353f;

	private const float		c_DurationReverse		= 1f / c_Duration;
	private const float		c_FadeInDuration		= c_Duration * c_FadeInPercent;
	private const float		c_FadeInDurationReverse	= 1f / c_FadeInDuration;
	private const float		c_FadeOutDuration		= c_Duration * c_FadeOutPercent;
	private const float		c_FadeOutDurationReverse= 1f / c_FadeOutDuration;
	/// <summary>
	/// Equals 7 − 2.8 = 4.2, the same as c_FadeOutDuration. Alpha therefore rises for the first 2.8
	/// s, peaks at 4.2 s left and falls at once, with no flat stretch.
	/// </summary>
	private const float		c_EndFadeIn				= c_Duration - c_FadeInDuration;
	#endregion





	private static FactoryBase<MapSmoke>	s_Fact		= null;
	private static InGameState				s_InGameState = null;


	#region Private Fields
	/// <summary>
	/// Sprite of gameobject
	/// </summary>
	private tk2dSprite						m_Sprite	= null;

	/// <summary>
	/// How long will it last
	/// </summary>
	private float							m_Timer		= 0f;

	/// <summary>
	/// Direction in which it moves
	/// </summary>
	private Vector3							m_Direction;

	/// <summary>
	/// Angle in which it rotates
	/// </summary>
	private float							m_Angle;
	#endregion





	public static MapSmoke			RetrieveInstance()
	{
		if (s_Fact == null)
			s_Fact = GameManager.Instance.DecorFact.GetFactoryOfType<MapSmoke>();
		if (s_InGameState == null)
			s_InGameState = GameManager.Instance.GetState<InGameState>();
		return (s_Fact.GetElement());
	}





	#region MonoBehaviour
	protected override void Awake()
	{
		base.Awake();
		m_Sprite	= GetComponent<tk2dSprite>();
		m_Sprite.IsValid();
	}
	protected override void Update()
	{
		base.Update();
		float dt	= Time.deltaTime;

		m_Timer		-= dt;
		// The timer counts down from c_Duration; once it drops below zero the puff is returned to
		// the pool and the frame stops.
		if (m_Timer < 0f)
		{
			Release();
			return;
		}

		if (m_Timer < c_FadeOutDuration)
			m_Sprite.SetAlpha(m_Timer * c_FadeOutDurationReverse * c_MaxAlpha);
		else if (m_Timer > c_EndFadeIn)
		{
			// Counts up from 0 to 1 over the fade-in; with 5.6 s left, 1 − (5.6 − 4.2) / 2.8 gives
			// 0.5.
			float ratio	= 1f - (m_Timer - c_EndFadeIn) * c_FadeInDurationReverse;
			m_Sprite.SetAlpha(ratio * c_MaxAlpha);
		}

		Transform tr	= m_Sprite.transform;
		tr.Translate(m_Direction * dt);
		tr.Rotate(Vector3.forward, m_Angle * dt);

		// Scale grows linearly with elapsed time; with 3.5 s left it is 1 − 3.5 / 7 = 0.5.
		float scaleRatio = 1f - m_Timer * c_DurationReverse;
		m_Sprite.scale	 = new Vector3(scaleRatio, scaleRatio, 1f);
	}
	#endregion



	public void Release()
	{
		s_Fact.ReleaseElement(this);
		s_InGameState.OnReleasableReleased(this);
	}



	#region Set
	public void Initialize(Vector3 pos)
	{
		m_Timer			= c_Duration;
		// Picks a random heading around z and a speed from 0 to 10 units per second, then rotates
		// the speed vector onto that heading.
		m_Direction		= Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * new Vector3(0f, UnityEngine.Random.Range(c_MinSpeedTrans, c_MaxSpeedTrans), 0f);
		m_Angle			= UnityEngine.Random.Range(c_MinSpeedRot, c_MaxSpeedRot);

		// Depth is 25 plus a tiny share of x, so puffs at different x get distinct depths; x =
		// 1000 gives 25.1.
		pos.z			= 25f + 0.0001f * pos.x;
		Transform tr	= m_Sprite.transform;
		tr.position		= pos;
		tr.rotation		= Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
		m_Sprite.scale	= new Vector3(0f, 0f, 1f);
		m_Sprite.SetAlpha(0f);
		// Reset scale and alpha first, so the puff starts invisible before its first Update.
		s_InGameState.OnReleasablePrepared(this);
	}
	#endregion
}
