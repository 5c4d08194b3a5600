/*
 * Holds the player's energy stock and drives the HUD panel that shows it. Producers and consumers
 * register in lists. Each Update sums their per-second rates, adds production, lets consumers draw
 * a share, clamps the stock to its maximum and refreshes the bar, counter, balance bars and
 * colour. LoadEnergyDatas must run before gameplay updates, because it sets the cap, the default
 * producer's rate and the reciprocal used to scale the bar. Warning and empty states are latched
 * in a bit mask so their callbacks fire once on entry and once on recovery, and the nuclear
 * battery refills the stock to the cap.
 */
using System.Collections.Generic;


using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;

using UnityEngine;

public sealed class EnergySystem : XKObject
{
//= Definitions ===================================================================================

	public enum EEnergyValueType : byte
	{
		Stock                  = 0,
		ProductionPerSecond    = 1,
		/// <summary>
		/// Count follows the last value, so it equals the number of kinds (2).
		/// </summary>
		Count
	}

	/// <summary>
	/// EnergyProduced becomes the default producer's rate and EnergyStock is the cap that the
	/// current energy is clamped to.
	/// </summary>
	public struct SEnergyDatas
	{
		public float EnergyProduced;
		public short EnergyStock;
		public byte[] EnergyLevels;
	}

	/// <summary>
	/// Flags can be combined, so SetBool can set or clear both states in one call.
	/// </summary>
	[System.Flags]
	public enum EBools : byte
	{
		None                = 0,
		EnergyWarning       = 1 << 0,
		EnergyEmpty         = 1 << 1
	}

//= Constants =====================================================================================

// UI
	private const float c_EnergyInfosDecalLeft = 131.0f;
	private const float c_EnergyInfosDecalTop  = 10.0f;

	private static readonly Color c_EnergyProducedColor        = new Color(0.1f, 0.85f, 0.1f, 0.75f);
	private static readonly Color c_EnergyLowProducedColor     = new Color(0.1f, 0.55f, 0.1f, 0.75f);
	private static readonly Color c_EnergyConsumedColor        = new Color(1.0f, 0.0f,  0.0f, 0.75f);
	private static readonly Color c_EnergyLowConsumedColor     = new Color(0.5f, 0.0f,  0.0f, 0.75f);
	private static readonly Color c_EnergyConsumedWarningColor = new Color(0.6f, 0.0f,  0.0f, 1.0f);

	/// <summary>
	/// Fractions of the cap: at or below 0.2 the warning starts and at or below 0.05 the empty
	/// state starts; e.g. with a stock of 500, warning begins at 100 and empty at 25.
	/// </summary>
	private const float c_EnergyThresholdWarning = 0.2f;
	private const float c_EnergyThresholdEmpty   = 0.05f;

	private const float c_ProductionBarsAlpha    = 0.8f;

	/// <summary>
	/// Full horizontal scale of the production and consumption bars; InitializeEnergyBar starts
	/// them at 6, which is half of it.
	/// </summary>
	private const float c_MaxEnergyBarScaleX     = 12.0f;
	/// <summary>
	/// A bar factor from 0.75 up to just under 0.999 reports a consumption warning.
	/// </summary>
	private const float c_WarningFactorThreshold = 0.75f;

	/// <summary>
	/// The net rate is clamped to 40 and multiplied by 1/40 (0.025) to get a colour lerp amount in
	/// 0..1.
	/// </summary>
	private const float c_MaxBalance      = 40.0f;
	private const float c_MaxBalanceReverse = 0.025f;

	/// <summary>
	/// Per-second easing rate used by UpdateEnergyBar to move a bar toward its target scale.
	/// </summary>
	private const float c_ProgressBarsSpeed = 8.0f;

// Paths
	private const string c_PathToEnergyInfosPrefab = "Prefabs/Gameplay/Inventory/EnergyInfos";

// Sprite Names
	private const string c_EnergyBarSpriteName       = "EnergyBar";
	private const string c_ProgressBarSpriteName     = "ProgressBar";
	private const string c_ConsumptionBarSpriteName  = "ConsumptionBar";
	private const string c_ProductionBarSpriteName   = "ProductionBar";
	private const string c_EnergyCounterSpriteName   = "EnergyCounter";
	private const string c_NuclearBatterySpriteName  = "NuclearBattery";

	private const string c_HighlightSpriteName       = "Highlight";
	/// <summary>
	/// These paths are searched from the panel root, not from the energy bar.
	/// </summary>
	private const string c_EnergyIconHSpriteName     = "EnergyBar/EnergyIcon/Highlight";
	private const string c_ProductionIconHSpriteName = "ProductionBar/ProductionBarIcon/Highlight";
	private const string c_ConsumptionIconHSpriteName= "ConsumptionBar/ConsumptionBarIcon/Highlight";

//= Statics =======================================================================================

	private static GameManager s_GameManager = null;

//= Members =======================================================================================

// Caches & references
	private static InGameState s_InGameState        = null;
	
// Datas
	private readonly List<IEnergyProducer> m_Producers;
	private readonly List<IEnergyConsumer> m_Consumers;
	private readonly DefaultEnergyProducer m_DefaultProducer;

	private SEnergyDatas m_EnergyDatas;
	/// <summary>
	/// Set once in LoadEnergyDatas while the stock is full, so it equals 1/EnergyStock and current
	/// times this gives the fill fraction.
	/// </summary>
	private float        m_MaxEnergyReverse; // = 1/m_CurrentEnergy
	/// <summary>
	/// Stored as a float so fractional per-frame production and consumption accumulate; Update
	/// keeps it within 0..EnergyStock.
	/// </summary>
	private float        m_CurrentEnergy;

	private EnergySystem.EBools m_BoolsMask = EBools.None;

// UI
	private readonly tk2dSlicedSprite mEnergyBar;
	private readonly tk2dBaseSprite m_EnergyBarFrame;
	private readonly tk2dBaseSprite m_EnergyBarFrameHighlight;
	private readonly tk2dBaseSprite m_EnergyIconHighlight;
	private readonly tk2dTextMesh m_EnergyCounterText;
	/// <summary>
	/// Left border fraction of the sliced sprite, restored whenever the bar is wide enough.
	/// </summary>
	private readonly float m_DefaultBorder;
	/// <summary>
	/// The same border in world width: the fraction times the bar's bounds width.
	/// </summary>
	private readonly float m_DefaultPixelBorder;
	/// <summary>
	/// Width below which both borders no longer fit, so UpdateProgressBar shrinks them.
	/// </summary>
	private readonly float m_DefaultTotalBorder;
	/// <summary>
	/// Bar width at full stock, in sprite dimension units.
	/// </summary>
	private readonly float m_MaxDimensionsX;
	/// <summary>
	/// Multiplying a width by this turns it back into a border fraction.
	/// </summary>
	private readonly float m_EnergyBarSizeXReverse;
	private readonly tk2dBaseSprite m_ProductionBar;
	private readonly tk2dBaseSprite m_ProductionIconHighlight;
	private readonly tk2dBaseSprite m_ConsumptionBar;
	private readonly tk2dBaseSprite m_ConsumptionIconHighlight;

	/// <summary>
	/// Created with a back reference to this system so that tapping it can call UseNuclearBattery.
	/// </summary>
	private readonly NuclearBattery m_NuclearBattery;

//= Instance ======================================================================================

	public EnergySystem(Transform root)
	{
		// static caches init
			if(null == s_GameManager)
			{
				// Cached in a static field and shared by every instance.
				s_GameManager = MonoBehaviourPersistantSingleton<GameManager>.Instance;
			}

		// Datas
			m_Producers = new List<IEnergyProducer>();
			m_Consumers = new List<IEnergyConsumer>();

			m_DefaultProducer = new DefaultEnergyProducer();
			// The default producer is always registered first, so the producer list is never
			// empty; its rate stays zero until LoadEnergyDatas.
			RegisterProducer(m_DefaultProducer);

		// UI
			Transform tempTr;
			GameObject energyInfosGo = AssetManager.Instance.InstantiateResource<GameObject>(c_PathToEnergyInfosPrefab);
			if(energyInfosGo.IsValid(c_PathToEnergyInfosPrefab))
			{
				Transform energyInfosTr         = energyInfosGo.transform;
				// Placed using the left offset and the top offset measured down from y = 768.
				energyInfosTr.position          = new Vector3(c_EnergyInfosDecalLeft, 768.0f - c_EnergyInfosDecalTop, 3.0f);
				
				tempTr     = Finder.FindInChildren(energyInfosTr, c_EnergyBarSpriteName);
				if(tempTr.IsValid(c_EnergyBarSpriteName))
				{
					m_EnergyBarFrame = tempTr.GetComponent<tk2dBaseSprite>();
					m_EnergyBarFrame.IsValid(c_EnergyBarSpriteName);	
					
					mEnergyBar        = Finder.FindComponent<tk2dSlicedSprite>(tempTr, c_ProgressBarSpriteName);						
					if(mEnergyBar.IsValid(c_ProgressBarSpriteName))
					{
						m_DefaultBorder        = mEnergyBar.borderLeft;
						// The border fraction times the bounds width gives the border in world
						// width, for comparison with bar widths.
						m_DefaultPixelBorder   = m_DefaultBorder * mEnergyBar.GetBounds().size.x;
						m_DefaultTotalBorder   = m_DefaultPixelBorder * 2.0f;
						m_MaxDimensionsX       = mEnergyBar.dimensions.x;

						m_EnergyBarSizeXReverse = 1.0f / mEnergyBar.GetBounds().size.x;

						mEnergyBar.color = c_EnergyProducedColor;
					}
					m_EnergyBarFrameHighlight = Finder.FindComponent<tk2dBaseSprite>(tempTr, c_HighlightSpriteName);
					if(m_EnergyBarFrameHighlight.IsValid(c_HighlightSpriteName))
					{
						m_EnergyBarFrameHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
						// Highlights start hidden; OnInventoryOpened shows them.
						EnergyBarFrameHighlightAlpha    = 0.0f;
					}

					m_EnergyCounterText = Finder.FindComponent<tk2dTextMesh>(tempTr, c_EnergyCounterSpriteName);
					if(m_EnergyCounterText.IsValid(c_EnergyCounterSpriteName))
					{
						// The counter shows 0000 until LoadEnergyDatas writes the real stock.
						UpdateEnergyText(m_EnergyCounterText, 0.0f);
					}

					m_EnergyIconHighlight = Finder.FindComponent<tk2dBaseSprite>(energyInfosTr, c_EnergyIconHSpriteName);
					if(m_EnergyIconHighlight.IsValid(c_EnergyIconHSpriteName))
					{
						m_EnergyIconHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
						EnergyIconHighlightAlpha = 0.0f;
					}
				}

				m_ConsumptionBar = Finder.FindComponent<tk2dBaseSprite>(energyInfosTr, c_ConsumptionBarSpriteName);
				if(m_ConsumptionBar.IsValid(c_ConsumptionBarSpriteName))
				{
					// Uses the RGB of the consumed colour with the shared bar alpha of 0.8.
					m_ConsumptionBar.color = new Color(c_EnergyConsumedColor.r, c_EnergyConsumedColor.g, c_EnergyConsumedColor.b, c_ProductionBarsAlpha);
				}

				m_ConsumptionIconHighlight = Finder.FindComponent<tk2dBaseSprite>(energyInfosTr, c_ConsumptionIconHSpriteName);
				if(m_ConsumptionIconHighlight.IsValid(c_ConsumptionIconHSpriteName))
				{
					m_ConsumptionIconHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
					ConsumptionIconHighlightAlpha = 0.0f;
				}

				m_ProductionBar = Finder.FindComponent<tk2dBaseSprite>(energyInfosTr, c_ProductionBarSpriteName);
				if(m_ProductionBar.IsValid(c_ProductionBarSpriteName))
				{
					m_ProductionBar.color = new Color(c_EnergyProducedColor.r, c_EnergyProducedColor.g, c_EnergyProducedColor.b, c_ProductionBarsAlpha);
				}

				m_ProductionIconHighlight = Finder.FindComponent<tk2dBaseSprite>(energyInfosTr, c_ProductionIconHSpriteName);
				if(m_ProductionIconHighlight.IsValid(c_ProductionIconHSpriteName))
				{
					m_ProductionIconHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
					ProductionIconHighlightAlpha = 0.0f;
				}

				tempTr = Finder.FindInChildren(energyInfosTr, c_NuclearBatterySpriteName);
				if(energyInfosTr.IsValid(c_NuclearBatterySpriteName))
				{
					m_NuclearBattery = new NuclearBattery(this, tempTr);
				}

				energyInfosTr.parent = root;
			}
	}
//= Internals Mechanism ===========================================================================

	private static void InitializeEnergyBar(tk2dBaseSprite sprite)
	{
		// Sets the horizontal scale to 6, half of the 12 maximum, so both balance bars start level
		// and then ease from there.
		Vector3 scale = sprite.scale;
		scale.x       = 6.0f;
		sprite.scale  = scale;
	}

	// Returns true if the related energy consumers are entering in energy warning
	private static bool UpdateEnergyBar(tk2dBaseSprite sprite, float energyfactor)
	{
		bool enteringEnergyWarning = false;

		Vector3 sprScale = sprite.scale;
		// Near-empty and near-full factors snap to exactly 0 and 1; because a snapped 1 skips the
		// warning branch, only factors between 0.75 and 0.999 report a warning.
		if(energyfactor <= 0.001f)
		{
			energyfactor = 0.0f;
		}
		else if(energyfactor >= 0.999f)
		{
			energyfactor = 1.0f;
		}
		else if(energyfactor >= c_WarningFactorThreshold)
		{
			enteringEnergyWarning = true;
		}
		float desiredScaleX   = energyfactor * c_MaxEnergyBarScaleX;
		// Each frame the scale covers deltaTime*8 of the remaining gap; e.g. going from 6 toward
		// 12 at dt 1/60 gives 6 + 6*0.133 = 6.8. The clamp keeps any overshoot from a large dt
		// within 0..12.
		desiredScaleX         = sprScale.x - (sprScale.x-desiredScaleX) * Time.deltaTime * c_ProgressBarsSpeed;
		sprScale.x = Mathf.Clamp(desiredScaleX, 0.0f, c_MaxEnergyBarScaleX);
		sprite.scale = sprScale;

		return enteringEnergyWarning;
	}

	private static void UpdateEnergyText(tk2dTextMesh textMesh, float energyAmount)
	{
		// Truncates toward zero and pads to four digits; e.g. 37.9 shows as 0037.
		string text = ((int)energyAmount).ToString("D4");
		textMesh.SetupTk2dTextMesh(text);
	}

//= Accessors =====================================================================================

	public float EnergyInStock
	{
		get { return m_CurrentEnergy; }
	}

	public bool HasEnoughEnergyInStock(float needs)
	{
		// Only compares with the current stock; nothing is reserved or subtracted.
		return ( m_CurrentEnergy >= needs );
	}

	public bool IsEnergyWarning
	{
		get { return ( IsBool(EBools.EnergyWarning) ); }
	}

//= Primary Interface =============================================================================

	public void RegisterProducer(IEnergyProducer producer)
	{
	    // Duplicates are logged and ignored, so each producer is counted once per frame.
	    if (IsProducerRegistered(producer))
		{
			XKLog.Log("Error", "EnergySystem :: RegisterProducer -> Attempt to register an energy's producer that is already registered!");
			return;
		}

		m_Producers.Add(producer);
	}

	public void UnregisterProducer(IEnergyProducer producer)
	{
		// List.Remove returns false only when the producer is absent, and that is the only case
		// logged.
		if (!m_Producers.Remove(producer))
		{
			XKLog.Log("Error", "EnergySystem :: UnregisterProducer -> Attempt to unregister an unknown energy's producer!");
		}
	}

	public bool IsProducerRegistered(IEnergyProducer producer)
	{
	    return m_Producers.Contains(producer);
	}

	public void RegisterConsumer(IEnergyConsumer consumer)
	{
	    if (IsConsumerRegistered(consumer))
		{
            XKLog.Log("Error", "EnergySystem :: RegisterConsumer -> Attempt to register an energy's consumer that is already registered!");
			return;
		}

		m_Consumers.Add(consumer);
	}

	public void UnregisterConsumer(IEnergyConsumer consumer)
	{
		if (!m_Consumers.Remove(consumer))
		{
			XKLog.Log("Error", "EnergySystem :: UnregisterConsumer -> Attempt to unregister an unknown energy's consumer!");
		}
	}

	public bool IsConsumerRegistered(IEnergyConsumer consumer)
	{
	    return m_Consumers.Contains(consumer);
	}

	private float GetEnergyProduced()
	{
		if(m_Producers.Count == 0)
		{
			return 0.0f;
		}

		float energyProduced = 0.0f;

		for(int i=0; i < m_Producers.Count; i++)
		{
			// Rates are per second; Update scales them by deltaTime.
			energyProduced += m_Producers[i].EnergyPerSecond;
		}

		return energyProduced;
	}

	private float GetEnergyNeeded()
	{
		if(m_Consumers.Count == 0)
		{
			return 0.0f;
		}

		float result = 0.0f;

		for( int i=0; i<m_Consumers.Count; i++ )
		{
			result += m_Consumers[i].EnergyRequirementPerSecond;
		}

		return result;
	}

//= Accessors =====================================================================================

	private static InGameState InGame
	{
		get
		{
			if(null == s_InGameState)
			{
				// Looked up from the game manager on first use and cached for all instances.
				s_InGameState = s_GameManager.GetState<InGameState>();
			}
			return (s_InGameState);
		}
	}

	private float EnergyBarFrameHighlightAlpha
	{
		set { m_EnergyBarFrameHighlight.SetAlpha(value); }
	}

	private float EnergyIconHighlightAlpha
	{
		set { m_EnergyIconHighlight.SetAlpha(value); }
	}

	private float ProductionIconHighlightAlpha
	{
		set { m_ProductionIconHighlight.SetAlpha(value); }
	}

	private float ConsumptionIconHighlightAlpha
	{
		set { m_ConsumptionIconHighlight.SetAlpha(value); }
	}

	private bool IsBool(EBools b)
	{
		// True only when every bit of b is set, so a combined mask asks for all of its bits.
		return (m_BoolsMask & b) == b;
	}

	private void SetBool(EBools b, bool value)
	{
		if(value)
		{
			m_BoolsMask = (m_BoolsMask | b);
		}
		else
		{
			// Clears only the given bits and leaves the rest.
			m_BoolsMask = (EBools)(m_BoolsMask & (~b));
		}
	}

//= Base Highlanders ==============================================================================

	public override void Update()
	{
		base.Update();

		float dt = Time.deltaTime;
		
		// Snapshot taken before production and consumption so a change in stock this frame can be
		// detected.
		float prevEnergyStock = m_CurrentEnergy;
		float energySupply    = GetEnergyProduced();
		float energyDemand    = GetEnergyNeeded();

		// Production is added before consumption, so the consumers' supply factor includes this
		// frame's production.
		UpdateProduction(dt, energySupply);
		UpdateConsumption(dt, energyDemand);

		UpdateProductionAndConsumptionBars(energySupply, energyDemand);
		
		// Clamped after both steps, so overshoot from production lands at EnergyStock and a
		// deficit from consumption lands at 0.
		m_CurrentEnergy = Mathf.Clamp(m_CurrentEnergy, 0.0f, (float)m_EnergyDatas.EnergyStock);

		// The bar, counter and warning states refresh only when the stock changed; a stock held at
		// 0 or at the cap skips this.
		if (prevEnergyStock != m_CurrentEnergy)
		{
			UpdateProgressBar();

			// OnEnergyMax fires on a rising frame that ends within 0.001 of the cap; once the
			// stock is clamped at the cap it stops changing, so it fires once per climb.
			if (m_CurrentEnergy > prevEnergyStock &&
				m_CurrentEnergy > (m_EnergyDatas.EnergyStock - 0.001f))
			{
				InGame.OnEnergyMax();
			}
		}

		// The colour follows the net rate every frame, whether or not the stock changed.
		UpdateProgressBarColor(energySupply - energyDemand);
	}

	public bool UseSingleEnergy(float amount)
	{
		// All or nothing: an amount above the stock leaves it untouched and returns false, while
		// an equal amount empties it. The bar is not redrawn here; the next Update sees the drop.
		if( amount > m_CurrentEnergy )
		{
			return false;
		}

		m_CurrentEnergy -= amount;
		return true;
	}

//= Energy Manager ================================================================================

	public void LoadEnergyDatas()
	{
		// Must run after construction and before gameplay updates: it sets the cap, fills the
		// stock and derives the reciprocal used by the progress bar.
		m_EnergyDatas = s_GameManager.Upgrades.GetEnergyDatas();
		m_NuclearBattery.UpdateBatteryState();

		m_CurrentEnergy     = m_EnergyDatas.EnergyStock;
		// Taken while the stock is full, so it equals 1/EnergyStock.
		m_MaxEnergyReverse  = 1.0f / m_CurrentEnergy;
		
		// Clears both latches so the next drop triggers the warning callbacks again.
		SetBool(EBools.EnergyWarning | EBools.EnergyEmpty, false);

		m_DefaultProducer.EnergyPerSecond = m_EnergyDatas.EnergyProduced;

		UpdateEnergyText(m_EnergyCounterText, m_CurrentEnergy);

		InitializeEnergyBar(m_ProductionBar);
		InitializeEnergyBar(m_ConsumptionBar);

		// Resets the frame in case the warning state had turned it red.
		m_EnergyBarFrame.color = Color.white;
		UpdateProgressBar();

		mEnergyBar.color = c_EnergyProducedColor;
		// Rebuilds the sliced sprite after the dimension and border changes made by
		// UpdateProgressBar.
		mEnergyBar.Build();
	}

	public bool UseNuclearBattery()
	{
		// With no batteries left nothing changes and false is returned.
		if(0 >= s_GameManager.NuclearBatteriesCount)
		{
			return (false);
		}

		UseNuclearBatteryInternal();
		InGame.OnUseNuclearBattery();
		return (true);
	}

	public void OnWagonsStarted()
	{
		// Registers with the touch manager only if not already touchable, then with the pause
		// manager on the menu layer so that pausing that layer puts it to sleep.
		if(!m_NuclearBattery.IsTouchable)
		{
			MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(m_NuclearBattery);
		}
		m_NuclearBattery.Register(PauseManager.ELayer.Menu);
	}

	public override void Shutdown()
	{
		base.Shutdown();

		// Mirror of OnWagonsStarted: leaves the touch manager only if registered, then leaves the
		// pause manager.
		if(m_NuclearBattery.IsTouchable)
		{
			MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(m_NuclearBattery);
		}
		m_NuclearBattery.Unregister();
	}
	
//= Callbacks =====================================================================================

	public void OnInventoryOpened(bool b)
	{
		// Opening the inventory shows all four highlights at full alpha; closing hides them.
		float alpha = b ? 1.0f : 0.0f;
		ConsumptionIconHighlightAlpha = alpha;
		ProductionIconHighlightAlpha  = alpha;
		EnergyIconHighlightAlpha      = alpha;
		EnergyBarFrameHighlightAlpha  = alpha;
	}

//= Private Methods ===============================================================================

	// This does NOT take in count Production/Consumption speeds, but calculates discrete
	// values Production*dt/Consomation*dt for each update.
	// This means the speed of Production & Consommation should be LOCKED at 60 per second, but
	// should efficiently run like this due to the fact that TBS is designed to work only on
	// recent, powerful devices.
	private void UpdateProduction(float dt, float energyProduced)
	{
		// Added without any cap; Update clamps afterwards.
		m_CurrentEnergy += energyProduced * dt;
	}

	private void UpdateConsumption(float dt, float needs)
	{
		// Near-zero demand returns early, which also avoids dividing by it below.
		if(needs <= 0.001f)
		{
			return;
		}
		
		// Supply factor given to every consumer: stock over this frame's draw, capped at 1; e.g.
		// 30 in stock against 60/s of demand gives 1, because one frame at 1/60 s draws only 1.
		float frameDraw = needs * dt;
		float consumptionFactor = (m_CurrentEnergy >= frameDraw) ? 1.0f : m_CurrentEnergy/frameDraw;
		if(consumptionFactor > 1.0f)
		{
			consumptionFactor = 1.0f;
		}

		// Walks backwards, so a consumer that unregisters itself inside ReceiveEnergy does not
		// make the loop skip the next one.
		for(int i=m_Consumers.Count-1; i>=0; i--)
		{
			m_Consumers[i].ReceiveEnergy(consumptionFactor);
		}

		// The full demand is subtracted whatever the factor, so the stock can go below zero here
		// until Update clamps it.
		m_CurrentEnergy -= needs * dt;
	}

	private void UpdateProductionAndConsumptionBars(float produced, float needs)
	{
		// Splits the display so the two bar factors always add up to 1; e.g. produced 30 and needs
		// 10 give 0.5*20/40 = 0.25, so production is 0.75 and consumption 0.25, and equal rates
		// give 0.5 each.
		float displayEqualization = 0.5f * (produced-needs)/(produced+needs);
		produced                  = 0.5f + displayEqualization;
		needs                     = 0.5f - displayEqualization;

		UpdateEnergyBar(m_ProductionBar, produced);
		// Only the consumption bar's warning result is used; it switches to a darker, opaque red
		// while consumption takes 0.75 to 0.999 of the display.
		if(UpdateEnergyBar(m_ConsumptionBar, needs))
		{
			m_ConsumptionBar.color = c_EnergyConsumedWarningColor;
		}
		else
		{
			m_ConsumptionBar.color = c_EnergyConsumedColor;
		}
	}

	private void UpdateProgressBar()
	{
		// Fill fraction of the cap; e.g. 250 of 500 gives 0.5 and half of m_MaxDimensionsX.
		float factor = m_CurrentEnergy * m_MaxEnergyReverse;

		float newValue = factor * m_MaxDimensionsX;
		mEnergyBar.dimensions = new Vector2(newValue, mEnergyBar.dimensions.y);

		// When the bar is narrower than both borders, the borders shrink so the sliced sprite
		// still fits: above one border width the right border takes the remainder, and below it
		// the left border alone spans the width while the right border is zero.
		if(newValue <= m_DefaultTotalBorder)
		{
		    if(newValue >= m_DefaultPixelBorder)
			{
				mEnergyBar.borderRight = (newValue - m_DefaultPixelBorder) * m_EnergyBarSizeXReverse;
				mEnergyBar.borderLeft  = m_DefaultBorder;
			}
			else
			{
	            mEnergyBar.borderRight = 0.0f;
		        mEnergyBar.borderLeft  = newValue * m_EnergyBarSizeXReverse;
			}
		}
		else
		{
			mEnergyBar.borderLeft = mEnergyBar.borderRight = m_DefaultBorder;
		}

		// Warning and empty states latch: the frame turns red and the battery glows once on entry,
		// OnEnergyLow fires once on reaching empty, and both clear together only when the fraction
		// rises back above 0.2.
		if(factor <= c_EnergyThresholdWarning)
		{
			if(!IsBool(EBools.EnergyWarning))
			{
				m_EnergyBarFrame.color = Color.red;
				SetBool(EBools.EnergyWarning, true);

				m_NuclearBattery.SetEnergyWarningColor();
			}

			if(factor <= c_EnergyThresholdEmpty)
			{
				// Rebuilt on every changed frame while in the empty range.
				mEnergyBar.Build();
				if(!IsBool(EBools.EnergyEmpty))
				{
					m_NuclearBattery.SetEnergyEmptyColor();

					InGame.OnEnergyLow();
					SetBool(EBools.EnergyEmpty, true);
				}
			}
		}
		else if(IsBool(EBools.EnergyWarning))
		{
			m_EnergyBarFrame.color = Color.white;
			m_NuclearBattery.UpdateBatteryState();

			InGame.OnStopEnergyWarning();
			SetBool(EBools.EnergyWarning | EBools.EnergyEmpty, false);
		}

		UpdateEnergyText(m_EnergyCounterText, m_CurrentEnergy);
	}

	private void UpdateProgressBarColor(float balance)
	{
		// A non-negative net rate uses the green pair of colours and a negative one the red pair.
		bool lowConsomation = (balance >= 0.0f);

		balance = Mathf.Clamp(Mathf.Abs(balance), 0.0f, c_MaxBalance);
		// E.g. a net rate of +20 gives 20*0.025 = 0.5, halfway from dim to full green; a magnitude
		// of 40 or more gives the full colour.
		float lerpValue = balance * c_MaxBalanceReverse;

		Color startColor;
		Color endColor;
		if(lowConsomation)
		{
		    startColor = c_EnergyLowProducedColor;
			endColor   = c_EnergyProducedColor;
		}
		else
		{
		    startColor = c_EnergyLowConsumedColor;
			endColor   = c_EnergyConsumedColor;
		}

		mEnergyBar.color = Color.Lerp(startColor, endColor, lerpValue);
	}

	private void UseNuclearBatteryInternal()
	{
		// Decrements the shared count before refilling; UseNuclearBattery has already checked that
		// it is positive.
		s_GameManager.NuclearBatteriesCount--;

		// Refills straight to the cap. At the next Update the stock cannot rise above the cap, so
		// a battery refill never triggers OnEnergyMax.
		m_CurrentEnergy = m_EnergyDatas.EnergyStock;

		// The fraction is back to 1, so this also clears any warning and empty latches and
		// restores the counter.
		UpdateProgressBar();
		mEnergyBar.Build();

		m_NuclearBattery.UpdateBatteryState();
	}
}
