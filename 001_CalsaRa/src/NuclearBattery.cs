/*
 * The HUD nuclear battery item. It shows how many batteries the game manager holds and changes its
 * glow to match the warning and empty states that EnergySystem sets. When tapped through the touch
 * manager, it asks its owning EnergySystem to spend a battery and refill the stock. Pausing on its
 * registered layer marks it as sleeping, and resuming wakes it.
 */
using UnityEngine;

using JalbeVio;
using JalbeVio.Pause;

public sealed class NuclearBattery : XKObject, ITouchable, IPausable
{
	private const float c_TouchedThreshold = 40.0f;
	/// <summary>
	/// TouchedThreshold returns this squared radius (1600), so touch checks compare squared
	/// distances.
	/// </summary>
	private const float c_SqrTouchedThreshold = c_TouchedThreshold * c_TouchedThreshold;

	private const string c_GlowName    = "Highlight";
	private const string c_CounterName = "Counter";

	private static readonly Color c_EnergyWarningColor = new Color(1.0f, 0.5f, 0.0f, 0.8f);
	private static readonly Color c_EnergyEmptyColor = Color.red;

	private readonly EnergySystem m_EnergySystem;
	private readonly Transform m_IconTr;
	private readonly tk2dBaseSprite m_Glow;
	private readonly tk2dTextMesh m_Counter;
	/// <summary>
	/// The counter colour and scale read at construction are restored whenever batteries are
	/// available.
	/// </summary>
	private readonly Color m_CounterColorBase;
	private readonly float m_CounterScaleBase;

//= Instance ======================================================================================

	public NuclearBattery(EnergySystem energySystem, Transform nuclearBattery)
	{
		m_EnergySystem = energySystem;

		m_IconTr       = nuclearBattery;

		m_Glow         = Finder.FindComponent<tk2dBaseSprite>(m_IconTr, c_GlowName);
		m_Counter      = Finder.FindComponent<tk2dTextMesh>(m_IconTr, c_CounterName);
		m_CounterColorBase = m_Counter.color;
		m_CounterScaleBase = m_Counter.scale.x;

		// Shows the current count straight away.
		UpdateBatteryState();
	}
	
//= Primary Methods ===============================================================================

	public void SetEnergyWarningColor()
	{
		m_Glow.color = c_EnergyWarningColor;
	}

	public void SetEnergyEmptyColor()
	{
		m_Glow.color = c_EnergyEmptyColor;
	}

	public void UpdateBatteryState()
	{
		// The count is read from the game manager on every call, so it reflects the decrement made
		// by EnergySystem.
		int counter = MonoBehaviourPersistantSingleton<GameManager>.Instance.NuclearBatteriesCount;

		Color color;
		// With batteries the glow returns to the base interface colour; with none the glow is
		// hidden at alpha 0 and the count turns red; e.g. 0 shows as a red 00 and 3 as 03.
		if (counter > 0)
		{
			m_Glow.color = Constants.INTERFACE_GLOW_COLOR_BASE;
			color        = m_CounterColorBase;
		}
		else
		{
			GlowAlpha = 0.0f;
			color     = Color.red;
		}

		m_Counter.SetupTk2dTextMesh(counter.ToString("D2"), color, m_CounterScaleBase, TextAnchor.MiddleCenter);
	}

//= Accessors =====================================================================================

	public float GlowAlpha
	{
		set
		{
		  // Only alpha changes; the glow keeps its current RGB.
		  Color tempColor = m_Glow.color;
		  tempColor.a     = value;
		  m_Glow.color    = tempColor;
		}
	}

//= ITouchable Implementation =====================================================================

	#region ITouchable implementation
	public Vector3 TouchableCenter
	{
		get { return m_IconTr.position; }
	}
	public Vector3 TouchPos { get; set; }
	public Vector3 Velocity { get; set; }
	public string TouchableName
	{
		get { return (string.Format("{0}{1}", "Tuto_", "NuclearBattery")); }
	}
	public float TouchedThreshold
	{
		get { return (c_SqrTouchedThreshold); }
	}
	public bool IsTouched { get; set; }
	public bool HasTouchMoved { get; set; }
	public int FingerId { get; set; }
	public int Priority { get; set; }
	public bool IsTouchable { get; set; }
	public bool IsSleeping { get; set; }
	public bool BeganTouchOutsideEnabled
	{
		get { return (true); }
	}
	public void OnBeganTouch() {}
	public void OnReleaseTouch() {}
	public void OnTapped()
	{
		// The result is ignored; with no batteries the tap changes nothing.
		m_EnergySystem.UseNuclearBattery();
	}
	public bool IsMine(ITouchable touchable)
	{
		// Reference comparison after a cast, so any other type becomes null and gives false.
		return (touchable as NuclearBattery == this);
	}
	public void Register(object layer)
	{
		PauseManager.Instance.RegisterObject((IPausable)this, layer);
	}
	public void Unregister()
	{
		PauseManager.Instance.UnregisterObject(this);
	}
	public object[] Pause(object layer)
	{
		// Pause only marks the item as sleeping and returns no state; Resume ignores its
		// parameters and wakes it.
		IsSleeping = true;
		return (null);
	}
	public void Resume(object[] param, object layer)
	{
		IsSleeping = false;
	}
	#endregion
}
