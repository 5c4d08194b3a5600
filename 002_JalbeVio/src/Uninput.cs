using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using JalbeVio;
using JalbeVio.Net;


namespace JalbeVio
{

	public class Uninput : ManagerBase<Uninput>
	{
		//	MEMBER EVENTS ---------------------------------------------------------------------
		private bool m_Overridden = false;
		public static Action OnInputEvent;

		//	CONSTANTS - check for input:
		public const string c_Tag			= "Input";
		public const int c_Version 			= 2;

		#region  members instance
		private UninputAvatar m_Avatar = null;
		private GameObject m_NetworkFeedback;
		private EQualityNetwork m_NetworkQuality = EQualityNetwork.Fast;
		private EFeatureType m_EnableFeatures = EFeatureType.All;
		#endregion

		#region Enums
		[Flags]
		public enum EFeatureType
		{
			None			= 0,
			KeyboardInput	= 1,
			Keyboard		= 2,
			Motion			= 4,
			Screen			= 8,
			Touch			= 16,
			Gesture			= 64,
			Device = Motion, ContinuousFinger = 32, MultiFingerGesture = 128, // the game's names
			All				= 255
		}

		public enum EQualityNetwork
		{
			Fast,
			Medium,
			Slow
		}
		#endregion

		#region Singleton
		private Uninput ()
		{
		}

		public static XKObject CreateInstance ()
		{
			if (SingletonConstructor.ContainsInstance (typeof(Uninput)))
				return SingletonConstructor.GetInstanceTable (typeof(Uninput));

			if (!SingletonConstructor.ContainsConstructor (typeof(Uninput)))
			{
				XKLog.Log ("Warning", "Uninput.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable (typeof(Uninput), new SingletonConstructor.Construct (CreateInstance));
			}
			return new Uninput ();
		}
		#endregion

		#region Manager
		public override void Initialize ()
		{
			base.Initialize ();
			StartMotion ();
			StartScreen ();
			StartTouch ();
			StartGesture ();

			NetworkController controller = Singleton<NetworkManager>.Instance.NetworkController;
			if (controller != null)
				controller.DedicatedServer = false;

			NetworkManager.CreatePlayer = new NetworkManager.CreatePlayerCB (CreateAvatar);

			m_NetworkFeedback = Finder.FindGameObject (null, "FeedbackPlane", false);
			if (m_NetworkFeedback != null)
			{
				Vector3 scale = m_NetworkFeedback.transform.localScale;
				scale.x = (float)Screen.width / (float)Screen.height * scale.z;
				m_NetworkFeedback.transform.localScale = scale;
				m_NetworkFeedback.SetActive (false);
			}
		}

		public override void Update ()
		{
			base.Update ();
			if (!m_Overridden)
			{
				if (IsEnabled (EFeatureType.KeyboardInput))
					UpdateKeyboardInput ();

				if (IsEnabled (EFeatureType.Keyboard))
					UpdateKeyboard ();

				if (IsEnabled (EFeatureType.Motion))
					UpdateMotion ();

				if (IsEnabled (EFeatureType.Screen))
					UpdateScreen ();

				if (IsEnabled (EFeatureType.Touch))
					UpdateTouch ();

				if (m_TouchCount > 0 || Roll != m_PreviousRoll)
					if (OnInputEvent != null)
						OnInputEvent ();
			}

			if (m_Avatar != null)
				m_Avatar.Update ();

			if (IsEnabled (EFeatureType.Gesture))
				UpdateGesture ();
		}

		public override void Shutdown ()
		{
			base.Shutdown ();
		}

		public override void Clear ()
		{
			base.Clear ();
		}
		#endregion

		#region Network
		public static INetworkable CreateAvatar (bool isLocal, bool isServer, PlayerData playerDatas)
		{
			UninputAvatar avatar = new UninputAvatar ();
			INetworkable networkable = avatar;
			avatar.PlayerDatas = playerDatas;
			networkable.SetLocalServer (isLocal, isServer);
			avatar.Initialize ();
			if (isLocal)
			{
				Avatar = avatar;
				SetNetworkConfigurations (avatar);
			}
			return avatar;
		}

		private static void SetNetworkConfigurations (UninputAvatar avatar)
		{
			NetworkBaseGUI<NetworkControllerUnity> connector = (NetworkBaseGUI<NetworkControllerUnity>)(object)Singleton<NetworkManager>.Instance.NetworkConnector;
			if (!UnityEngineExtensions.IsValid (connector, "NetworkManager.Instance.NetworkConnector"))
				return;

			Hashtable configurations = new Hashtable ();
			if (NetworkQuality == EQualityNetwork.Fast)
			{
				configurations.Add ("FeedbackTime", new List<string> { "0.1s", "0.2s", "0.5s", "1s", "2s", "5s", "10s" });
				avatar.FeedbackTimer = 0.1f;
				configurations.Add ("FeedbackQuality", new List<string> { "very low", "low", "good", "high" });
				avatar.FeedbackQuality = UninputAvatar.ETextureQuality.VeryLow;
			}
			else if (NetworkQuality == EQualityNetwork.Medium)
			{
				configurations.Add ("FeedbackTime", new List<string> { "0.5s", "1s", "2s", "5s", "10s", "0.1s", "0.2s" });
				avatar.FeedbackTimer = 0.5f;
				configurations.Add ("FeedbackQuality", new List<string> { "low", "good", "high", "very low" });
				avatar.FeedbackQuality = UninputAvatar.ETextureQuality.Low;
			}
			else
			{
				configurations.Add ("FeedbackTime", new List<string> { "1s", "2s", "5s", "10s", "0.1s", "0.2s", "0.5s" });
				avatar.FeedbackTimer = 1.0f;
				configurations.Add ("FeedbackQuality", new List<string> { "good", "high", "very low", "low" });
				avatar.FeedbackQuality = UninputAvatar.ETextureQuality.Good;
			}

			connector.ConnectionValidated = false;
			connector.InitializeConfigurations (configurations);
			connector.OnConfigurationChange = new NetworkBaseGUI<NetworkControllerUnity>.ConfigurationChangedDelegate (avatar.SendConfigurationChanges);
		}
		#endregion

		#region Properties
		public static bool Overridden { set { Singleton<Uninput>.Instance.m_Overridden = value; } }
		public static UninputAvatar Avatar { get { return Singleton<Uninput>.Instance.m_Avatar; } set { Singleton<Uninput>.Instance.m_Avatar = value; } }
		public static GameObject NetworkFeedback { get { return Singleton<Uninput>.Instance.m_NetworkFeedback; } }
		public static EQualityNetwork NetworkQuality { get { return Singleton<Uninput>.Instance.m_NetworkQuality; } }
		#endregion
		
		#region class methods
		public static void ActivateFeature (EFeatureType feature, bool b)
		{
			if (b)
				Singleton<Uninput>.Instance.m_EnableFeatures |= feature;
			else
				Singleton<Uninput>.Instance.m_EnableFeatures &= ~feature;
		}

		private bool IsEnabled (EFeatureType feature)
		{
			return (m_EnableFeatures & feature) != 0;
		}
		#endregion

		//	GESTURES --------------------------------------------------------------------------
		#region Gestures
		public enum EFiringGesture
		{
			None,

			LeftMove,
			RightMove,
			UpMove,
			DownMove,
			PinchIn,
			PinchOut,
			SingleTap,
			DoubleTap,
			TripleTap,
			LongTap
		};
		public enum EGestureInfos
		{
			None,

			LongTapEnd,
			LongTapStart,
			PinchStart,
			PinchEnd
		}

		public delegate void GestureRecognizer (EFiringGesture gesture, object data);
		public static GestureRecognizer OnGestureRecognized;

		public enum EGestureStates
		{
			Freeing,
			Waiting,
			InitSingle,
			TrackingSingle,
			InitDouble,
			TrackingDouble,
			Analysing
		};
		
		private bool m_UseGest = true;
		private EGestureStates m_GestureState = EGestureStates.Waiting;
		
		private Vector2 m_Finger0StartPos = (Vector2)Vector3.zero;
		private float m_LongTouchInfoValue = 0.0f;
		private float m_TouchDelay = 0.0f;

		private EFiringGesture m_FiredGesture = EFiringGesture.None;
		private EGestureInfos m_GestureInfo = EGestureInfos.None;
		
		//	Thresholds use Square Distances for performances
		private int 	m_MaxDistTrigger	= 1600;
		private int 	m_MinDistTrigger	= 25;
		private int 	m_DBTapDistTrigger	= 225;
		private int 	m_FingersBaseDist;
		private float 	m_DoubleTimeDelay	= 0.185f;
		private float	m_LongTouchMinDelay=	0.5f;
		private float	m_LongTouchDelay	= 1; //s
		
		//	last tap info
		private float	m_LastTap			= 0;
		private bool	m_LongTapTrackOn	= false;
		private int		m_TapCount			= 0;
		
		//	last pinch info
		private float	m_PinchValue = 1;

		private void StartGesture ()
		{
		}
		private void UpdateGesture ()
		{
			if (!m_UseGest)
				return;

			m_FiredGesture = EFiringGesture.None;
			m_GestureInfo = EGestureInfos.None;

			DetectGesture ();
			FakeComputerGesture ();
			
			if (m_FiredGesture != EFiringGesture.None)
				if (OnGestureRecognized != null)
					OnGestureRecognized (m_FiredGesture, null);
		}
		
		//	Detection -------------------------------------
		private void DetectGesture ()
		{
			//	Reinit
			if (m_GestureState == EGestureStates.Freeing)
			{
				if (m_TouchCount == 0)
					m_GestureState = EGestureStates.Waiting;
			}
			//	Waiting
			else if (m_GestureState == EGestureStates.Waiting)
			{
				if (m_TouchCount == 0)
					UpdateWaiting ();

				else if (m_TouchCount == 1)
					m_GestureState = EGestureStates.InitSingle;
				
				else if (m_TouchCount == 2)
					m_GestureState = EGestureStates.InitDouble;
			}

			//	Single Finger
			else if (m_GestureState == EGestureStates.InitSingle)
				   InitGestureWithOneFinger (m_FinalTouches[0].Position);

			else if (m_GestureState == EGestureStates.TrackingSingle)
					UpdateGestureWithOneFinger (m_FinalTouches[0].Position);
			
			//	Double Finger
			else if (m_GestureState == EGestureStates.InitDouble)
				   InitGestureWithTwoFingers (m_FinalTouches[0].Position, m_FinalTouches[1].Position);
			
			else if (m_GestureState == EGestureStates.TrackingDouble)
					UpdateGestureWithTwoFingers (m_FinalTouches[0].Position, m_FinalTouches[1].Position);
		}
		
		private void UpdateWaiting ()
		{
			//	Once the double tap delay is over, fire the tap gesture
			if (m_TapCount > 0)
				if (Time.time - m_LastTap > m_DoubleTimeDelay)
				{
					switch (m_TapCount)
					{
					case 1: FireGesture (EFiringGesture.SingleTap); break;
					case 2: FireGesture (EFiringGesture.DoubleTap); break;
					case 3: FireGesture (EFiringGesture.TripleTap); break;
					}

					m_TapCount = 0;
				}
		}
		
		private void InitGestureWithOneFinger (Vector2 touch0Position)
		{
			float distanceTolerance = m_ContinuousFingerTolerance;
			if (distanceTolerance > c_FingerToleranceBase)
				distanceTolerance *= 0.5f;
			
			if (Time.time - m_LastTap < m_DoubleTimeDelay)
			{
				if (Matht.SquareDistXY (touch0Position, m_Finger0StartPos) < m_DBTapDistTrigger*distanceTolerance)
					m_TapCount++;
			}
			else
				m_TapCount++;
			
			if (m_LongTapTrackOn)
				m_GestureInfo = EGestureInfos.LongTapEnd;

			m_Finger0StartPos = touch0Position;
			
			m_GestureState = EGestureStates.TrackingSingle;
			m_TouchDelay = 0;
			m_LastTap = Time.time;
		}
		
		private void UpdateGestureWithOneFinger (Vector2 touch0Position)
		{	
			if (m_TouchCount == 1)
			{
				int distSq = (int)Matht.SquareDistXY (touch0Position, m_Finger0StartPos);

				//	Swipe
				if (distSq > m_MaxDistTrigger)
				{
					if (m_LongTapTrackOn)
						m_GestureInfo = EGestureInfos.LongTapEnd;

					//	Grab direction
					Vector2 dir = touch0Position - m_Finger0StartPos;
					dir.Normalize ();

					//	if Horizontal direction
					if (dir.x < -0.8f)
						FireGesture (EFiringGesture.LeftMove);

					else if (dir.x > 0.8f)
						FireGesture (EFiringGesture.RightMove);
					
					//	if Vertical direction
					if (dir.y > 0.8f)
						FireGesture (EFiringGesture.UpMove);
					
					else if (dir.y < -0.8f)
						FireGesture (EFiringGesture.DownMove);
				}

				else
				{
					if (distSq < m_MinDistTrigger)
					{
						//	Trigger if press longTime
						m_TouchDelay += Time.deltaTime;
						if (m_TouchDelay >= m_LongTouchMinDelay)
							m_GestureInfo = EGestureInfos.LongTapStart;
						
						if (m_TouchDelay >= m_LongTouchDelay)
						{
							FireGesture (EFiringGesture.LongTap);
							m_GestureInfo = EGestureInfos.LongTapEnd;
						}

						m_LongTouchInfoValue = (Time.time - m_LastTap - m_LongTouchMinDelay) / (m_LongTouchDelay - m_LongTouchMinDelay);
					}
					
					else
						if (m_LongTapTrackOn)
							m_GestureInfo = EGestureInfos.LongTapEnd;
				}
			}
			
			//	Exit
			else if (m_TouchCount == 0)
			{
				m_GestureInfo = EGestureInfos.LongTapEnd;
				m_GestureState = EGestureStates.Waiting;
			}
			
			//	Go towards Pinch
			else if (m_TouchCount == 2)
			{
				m_GestureInfo = EGestureInfos.LongTapEnd;
				m_GestureState = EGestureStates.InitDouble;
			}
		}
		
		//	Two Fingers Detection -------------------------
		private void InitGestureWithTwoFingers (Vector2 touch0Position, Vector2 touch1Position)
		{
			//	Init values
			m_Finger0StartPos 		= touch0Position;
			m_FingersBaseDist 		= (int)Matht.SquareDistXY (touch0Position, touch1Position);
			m_GestureState 			= EGestureStates.TrackingDouble;
			
			//	Fire
			m_GestureInfo			= EGestureInfos.PinchStart;
		}

		private void UpdateGestureWithTwoFingers (Vector2 touch0Position, Vector2 touch1Position)
		{
			if (m_TouchCount == 2)
			{
				m_PinchValue = Matht.SquareDistXY(touch0Position, touch1Position) / m_FingersBaseDist;

				//	Pinch Out
				if (Matht.SquareDistXY(touch0Position, touch1Position) > m_FingersBaseDist * 1.5f)
					FireGesture (EFiringGesture.PinchOut);
				
				//	Pinch In
				else if (Matht.SquareDistXY(touch0Position, touch1Position) < m_FingersBaseDist * 0.75f)
					FireGesture (EFiringGesture.PinchIn);
			}
			
			//	Exit
			else
			{
				m_GestureState = EGestureStates.Waiting;
				m_GestureInfo = EGestureInfos.PinchEnd;
			}
		}

		//	Developpment mode
		private void FakeComputerGesture ()
		{
			//	Simulate Pinch In / Pinch Out key shortcut
			if (Input.GetKeyDown (KeyCode.O))
				FireGesture (EFiringGesture.PinchOut);

			if (Input.GetKeyDown (KeyCode.I))
				FireGesture (EFiringGesture.PinchIn);

			
			if (m_FiredGesture != EFiringGesture.None)
				m_GestureState = EGestureStates.Freeing;
			

			//	if Forgot
			if (m_GestureInfo != EGestureInfos.None)
			{
				if (m_GestureInfo == EGestureInfos.LongTapStart)
					m_LongTapTrackOn = true;

				if (m_GestureInfo == EGestureInfos.LongTapEnd)
				{
					m_LongTapTrackOn = false;
					m_TouchDelay = 0;
				}
			}
		}

		private void FireGesture (EFiringGesture gesture)
		{
			m_FiredGesture = gesture;

			//	Reset Tap Count so no over trigger is sent
			m_TapCount = 0;
		}
		#endregion

		//	KEYBOARD ---------------------------------------------------------------------------
		#region Keyboard - dev
		
		public delegate void KeyboardNotifier (string itemID, string kbText);
		public static KeyboardNotifier OnKeyboardEnded;
		private string m_KeyboardItemID = "";
		
		private List<KeyCode> m_PressedKeys = new List<KeyCode>();
		private List<KeyCode> m_KeysDown = new List<KeyCode>();

		public static List<KeyCode> PressedKeys { get { return Singleton<Uninput>.Instance.m_PressedKeys; } }
		public static List<KeyCode> KeysDown { get { return Singleton<Uninput>.Instance.m_KeysDown; } }

		private void UpdateKeyboard ()
		{
			if (Application.platform != RuntimePlatform.WindowsEditor     &&
				Application.platform != RuntimePlatform.WindowsPlayer  &&
				Application.platform != RuntimePlatform.OSXEditor 		  &&
				Application.platform != RuntimePlatform.OSXPlayer     &&
				m_KeyboardItemID != "")
			{
				if (OnKeyboardEnded != null)
					OnKeyboardEnded (m_KeyboardItemID, "");
			
				m_KeyboardItemID = "";
			}
		}
		
		private void UpdateKeyboardInput ()
		{
			//	Key State
			CheckInputKey ();
		}
		
		private void CheckInputKey ()
		{
			m_PressedKeys.Clear();
			m_KeysDown.Clear();
			
			if (Input.anyKey)
			{
				//	List Pressed Keys
				foreach (KeyCode kc in Enum.GetValues (typeof(KeyCode)))
					if (Input.GetKey (kc))
						m_PressedKeys.Add (kc);
				//	List Down Keys
				foreach (KeyCode kc in Enum.GetValues (typeof(KeyCode)))
					if (Input.GetKeyDown (kc))
						m_KeysDown.Add (kc);
			}
		}
		#endregion
		
		//	MOTION ---------------------------------------------------------------------------
		#region Motion
		class DeviceOrientationUpdater
		{
			private DeviceOrientation m_DeviceOrientation = DeviceOrientation.Unknown;
			private DeviceOrientation m_PreviousDeviceOrientation = DeviceOrientation.Unknown;
			
			private DeviceOrientation m_ForceDeviceOrientation = DeviceOrientation.Unknown;
			private bool m_DeviceOrientationGUIEvent = false;

			private int m_DisabledDeviceOrientations = 1;
			DeviceOrientation m_LastValidDeviceOrientation = DeviceOrientation.LandscapeLeft;

			public DeviceOrientationUpdater(int disabledDeviceOrientations, DeviceOrientation defaultOrientation, bool gui)
			{
				m_DisabledDeviceOrientations = disabledDeviceOrientations;
				if (!IsOrientationEnabled(defaultOrientation))
				{
					XKLog.Log("Error", "Uninput::DeviceOrientationUpdater - defaultOrientation is not enabled : reset to LandscapeLeft");
					defaultOrientation = DeviceOrientation.LandscapeLeft;
				}
				m_LastValidDeviceOrientation = defaultOrientation;
				m_DeviceOrientationGUIEvent = gui;
			}

			public bool IsOrientationEnabled(DeviceOrientation orientation)
			{
				return ((1 << (int)orientation) & m_DisabledDeviceOrientations) == 0;
			}
			
			public DeviceOrientation Orientation
			{
				get
				{
					return EnsureOrientation(m_DeviceOrientation);
				}
				set
				{
					m_ForceDeviceOrientation = value;
				}
			}

			public void Start()
			{
				DeviceOrientation orientation = Input.deviceOrientation;
				if (!IsOrientationEnabled(orientation))
				{
					m_DeviceOrientation = m_LastValidDeviceOrientation;
					m_PreviousDeviceOrientation = m_LastValidDeviceOrientation;
				}
				else
				{
					m_DeviceOrientation = orientation;
					m_PreviousDeviceOrientation = orientation;
				}
			}
			
			public void Update()
			{
				m_PreviousDeviceOrientation = m_DeviceOrientation;
				m_DeviceOrientation = EnsureOrientation(Input.deviceOrientation);
				m_ForceDeviceOrientation = DeviceOrientation.Unknown;

				// store last valid orientation. 

				if (m_LastValidDeviceOrientation != m_DeviceOrientation) 
					m_LastValidDeviceOrientation = m_DeviceOrientation;
					
				// Callback
				if (m_PreviousDeviceOrientation != m_DeviceOrientation) 
				{
					if (m_DeviceOrientationGUIEvent)
					{
						if (OnDeviceOrientationGUIChanged != null) 
							OnDeviceOrientationGUIChanged(m_PreviousDeviceOrientation, m_DeviceOrientation);
					}
					else
					{
						if (OnDeviceOrientationChanged != null) 
							OnDeviceOrientationChanged(m_PreviousDeviceOrientation, m_DeviceOrientation);
					}
				}
			}
			
			private DeviceOrientation EnsureOrientation(DeviceOrientation orientation)
			{
				if (!IsOrientationEnabled(orientation))
				{	
					if (IsOrientationEnabled(m_ForceDeviceOrientation))
						return m_ForceDeviceOrientation;

					return m_LastValidDeviceOrientation;
				}
				return orientation;
			}
		}
		
		private DeviceOrientationUpdater m_OrientationUpdater = new DeviceOrientationUpdater(1, s_DefaultDeviceOrientation, false);
		private DeviceOrientationUpdater m_OrientationGUIUpdater = new DeviceOrientationUpdater((1 << (int)DeviceOrientation.Unknown) | (1 << (int)DeviceOrientation.FaceUp) | (1 << (int)DeviceOrientation.FaceDown), s_DefaultDeviceOrientation, true);
		private Vector3 m_Acceleration = -Vector3.up;
		public static DeviceOrientation s_DefaultDeviceOrientation = DeviceOrientation.LandscapeLeft; // Default device orientation.

		public delegate void DeviceOrientationChanger (DeviceOrientation from, DeviceOrientation to);
		public static DeviceOrientationChanger 	OnDeviceOrientationChanged;
		public static DeviceOrientationChanger	OnDeviceOrientationGUIChanged;

		public static bool IsDeviceOrientationEnabled(DeviceOrientation orientation)
		{
			return Singleton<Uninput>.Instance.m_OrientationUpdater.IsOrientationEnabled(orientation);
		}

		public static bool IsDeviceOrientationGUIEnabled(DeviceOrientation orientation)
		{
			return Singleton<Uninput>.Instance.m_OrientationGUIUpdater.IsOrientationEnabled(orientation);
		}

		public static DeviceOrientation DeviceOrientation
		{
			get { return Singleton<Uninput>.Instance.m_OrientationUpdater.Orientation; }
			set { Singleton<Uninput>.Instance.m_OrientationUpdater.Orientation = value; }
		}
		public static Vector3 Acceleration { get { return Singleton<Uninput>.Instance.m_Acceleration; } set { Singleton<Uninput>.Instance.m_Acceleration = value; } }
		
		private void StartMotion ()
		{
			StartDeviceOrientation ();
		}

		private void UpdateMotion ()
		{
			UpdateAcceleration ();
			UpdateDeviceOrientation ();
		}


		private void StartDeviceOrientation ()
		{
			m_OrientationUpdater.Start();
			m_OrientationGUIUpdater.Start();
		}

		private void UpdateDeviceOrientation()
		{
			m_OrientationUpdater.Update();
			m_OrientationGUIUpdater.Update();
		}

		private void UpdateAcceleration ()
		{
			if (Application.isEditor)
				SimulateAcceleration ();
			
			else
				m_Acceleration = Input.acceleration;
		}
		
		private void SimulateAcceleration ()
		{
			Vector3 accel = -Vector3.up;

			if (Input.GetKey (KeyCode.LeftArrow))
				accel.x += -1.0f;
			
			if (Input.GetKey (KeyCode.RightArrow))
				accel.x += 1.0f;
			
			if (Input.GetKey (KeyCode.DownArrow))
				accel.y += -1.0f;
			
			if (Input.GetKey (KeyCode.UpArrow))
				accel.y += 1.0f;

			if (Input.GetKey (KeyCode.PageDown))
				accel.z += -1.0f;
			
			if (Input.GetKey (KeyCode.PageUp))
				accel.z += 1.0f;

			if (Input.GetKey (KeyCode.LeftShift))
				accel *= 2;
			
			if (Input.GetKey (KeyCode.RightShift))
				accel *= 2;
			
			
			if (Input.GetKey (KeyCode.LeftControl))
				accel *= 0.5f;
			
			if (Input.GetKey (KeyCode.RightControl))
				accel *= 0.5f;


			//lowpass filter it.
			m_Acceleration += (accel - m_Acceleration) * 0.035f;
		}
		#endregion
		
		//	SCREEN ---------------------------------------------------------------------------
		#region Screen
		public static ScreenOrientation s_DefaultScreenOrientation = ScreenOrientation.LandscapeLeft;
		internal ScreenOrientation m_ScreenOrientation = s_DefaultScreenOrientation;
		internal ScreenOrientation m_PreviousScreenOrientation = s_DefaultScreenOrientation;
		internal ScreenOrientation m_LastValidScreenOrientation = s_DefaultScreenOrientation;
		internal float m_ScreenDpi = 125.0f;
		private const float c_ScreenDpiNormalReference = 160.0f;
		private const float c_ScreenDpiLowReference = 125.0f;
		internal float m_DpiScale = 1.0f;
		internal bool m_IsLandscape = true;

		public delegate void ScreenOrientationChanger (ScreenOrientation from, ScreenOrientation to);
		public static ScreenOrientationChanger OnScreenOrientationChanged;

		//	3rd gen camera capture
		private Camera m_CameraToCapture = null;
		private GameObject m_ExchangePlane = null;

		internal bool m_FourthGenDevice = false;
		internal bool m_FourthGenDeviceInit = false;
		
		public static ScreenOrientation ScreenOri { get { return Singleton<Uninput>.Instance.m_ScreenOrientation; } set { Singleton<Uninput>.Instance.m_ScreenOrientation = value; } }

		public static bool IsLandscape { get { return Singleton<Uninput>.Instance.m_IsLandscape; } set { Singleton<Uninput>.Instance.m_IsLandscape = value; } }
		
		private void StartScreen ()
		{
			StartScreenOrientation ();
			StartAutoRotation ();
			m_ScreenDpi = Screen.dpi;
			if (m_ScreenDpi < 100)
				m_ScreenDpi = c_ScreenDpiNormalReference;
			m_DpiScale = m_ScreenDpi / c_ScreenDpiNormalReference;
		}

		private void UpdateScreen ()
		{	 
			UpdateScreenOrientation ();
		}

		private void StartScreenOrientation () // centrée
		{	
			m_ScreenOrientation = Screen.orientation;	

			m_PreviousScreenOrientation = m_ScreenOrientation;
			m_LastValidScreenOrientation = m_ScreenOrientation;

			switch (m_LastValidScreenOrientation)
			{
			case ScreenOrientation.LandscapeRight:
				m_IsLandscape = true;
				break;
			case ScreenOrientation.LandscapeLeft:
				m_IsLandscape = true;
				break;
			default:
				m_IsLandscape = false;
				break;
			}			
		}
		
		private void UpdateScreenOrientation ()              
		{	
			m_PreviousScreenOrientation = m_ScreenOrientation;                                                      //Sauvegarde de la précédente orientation.
			m_ScreenOrientation = Screen.orientation;                                                               // Toujours à jour.        
		

			// store last valid orientation. 
			
			if (m_LastValidScreenOrientation != m_ScreenOrientation) 
				m_LastValidScreenOrientation = m_ScreenOrientation;		
		
			switch (m_LastValidScreenOrientation)
			{
			case ScreenOrientation.LandscapeRight:
				m_IsLandscape = true;
				break;
			case ScreenOrientation.LandscapeLeft:
				m_IsLandscape = true;
				break;
			default:
				m_IsLandscape = false;
				break;
			}
			
			// Callback
			if ((m_PreviousScreenOrientation != m_ScreenOrientation))
			{
				if (OnScreenOrientationChanged != null) 
					OnScreenOrientationChanged(m_PreviousScreenOrientation, m_ScreenOrientation); //retour fonction/delegate OnScreenOrientationChanged ou la fonction utilisée est définie.
			}
		}

		private void StartAutoRotation () 											//EXPERIMENTAL:
		{
		}
		#endregion
		
		//	TOUCH ---------------------------------------------------------------------------
		#region Touch
		public enum EPhase
		{
			// Summary:
			//     A finger touched the screen.
			Began = 0,
			//
			// Summary:
			//     A finger is touching the screen but hasn't moved.
			Stationary = 1,
			//
			// Summary:
			//     A finger is touching the screen and is moving on it.
			Moved = 2,
			//
			// Summary:
			//     An formerly touching finger left touch planes.
			Leave = 3,
			//
			// Summary:
			//     A finger touched an inactive object.
			Invalid = 4,
			//
			// Summary:
			//     A finger that wasn't touching an active object just left from touch planes.
			InvalidLeave = 5,
			//
			// Summary:
			//     Uninput only : empty slot.
			None = 6,
			Ended = Leave, Canceled = InvalidLeave, // the game's names
		}
		public struct STouch
		{
			// Summary:
			//     Describes the phase of the finger touch.
			public EPhase Phase;
			//
			// Summary:
			//     True is finger moved since began touching.
			public bool Moved;
			//
			// Summary:
			//     Touch position data.
			public Vector2 Position;
			//
			// Summary:
			//     Relative position data (screen/2, screen height/2) = (0, 0).
			public Vector2 RelativePosition;
			//
			// Summary:
			//     Touch position data for when touch began.
			public Vector2 BeganPosition;
			//
			// Summary:
			//     If the phase value is continuous, delta will be Time.deltaTime, otherwise 0.
			public float DeltaTime;
			//
			// Summary:
			//     The position delta since last change.
			public Vector2 DeltaPosition;
			//
			// Summary:
			//     Finger's (up to 10 fingers in heavy cases) id in the touch slots
			public int FingerID;
			
			// Summary:
			//     Number of taps.
			public int TapCount;
		}

		//	CONSTANTS - check for touches:
		private const int c_MaxMouseButton = 3;
		private const int c_MaxTouchCount = 20;
		private const float c_FingerToleranceBase = (10.0f);
		private STouch m_EmpyTouch = new STouch();

		//	TOUCHES ARRAYS 
		private STouch[]	
							m_Touches = new STouch[c_MaxTouchCount];
		private STouch[] 	m_PreviousTouches = new STouch[c_MaxTouchCount];
		internal STouch[] 	m_FinalTouches = new STouch[c_MaxTouchCount];

		//	CLASS MEMBERS 
		internal int m_TouchCount = 0;
		private int m_PreviousTouchCount = 0;
		private int m_LastTouchCount = 0;
		private float m_ContinuousFingerTolerance = 1.0f;
		private float m_BeganFingerTolerance = 1.0f;
		private float m_Roll = 0;
		private float m_PreviousRoll = 0;

		//	MISC MOUSE ON KEYBOARD
		private Vector2 m_MousePosition = Vector2.zero;

		//	INTERFACE PROPERTIES
		private bool m_DetectMouseOverUI = true;

		public static STouch[] Touches { get { return Singleton<Uninput>.Instance.m_FinalTouches; } }
		public static int TouchCount { get { return Singleton<Uninput>.Instance.m_TouchCount; } internal set { Singleton<Uninput>.Instance.m_TouchCount = value; } }
		public static float Roll { get { return Singleton<Uninput>.Instance.m_Roll; } }
		public static float ContinuousFingerTolerance { set{ Singleton<Uninput>.Instance.m_ContinuousFingerTolerance = value; } }
		public static void InvalidateTouch (int i)
		{
			int slot = Singleton<Uninput>.Instance.m_FinalTouches[i].FingerID;
			if (Singleton<Uninput>.Instance.m_FinalTouches[i].Phase == EPhase.Leave)
			{
				Singleton<Uninput>.Instance.m_Touches[slot].Phase = EPhase.InvalidLeave;	
				Singleton<Uninput>.Instance.m_FinalTouches[i].Phase = EPhase.InvalidLeave;	
			}
			else 
			{
				Singleton<Uninput>.Instance.m_Touches[slot].Phase = EPhase.Invalid;
				Singleton<Uninput>.Instance.m_FinalTouches[i].Phase = EPhase.Invalid;
			}
		}

		//	MEMBER METHODS 
		//	INIT..............
		private void StartTouch ()
		{
			m_EmpyTouch.Phase = EPhase.None;
			m_EmpyTouch.Moved = false;
			m_EmpyTouch.Position = Vector2.zero;
			m_EmpyTouch.RelativePosition = Vector2.zero;
			m_EmpyTouch.BeganPosition = Vector2.zero;
			m_EmpyTouch.DeltaTime = 0;
			m_EmpyTouch.DeltaPosition = Vector2.zero;
			m_EmpyTouch.FingerID = -1;
			m_EmpyTouch.TapCount = 0;

			for (int i = 0; i < c_MaxTouchCount; i++)
			{
				m_Touches [i] = m_EmpyTouch;
				m_PreviousTouches [i] = m_Touches [i];
				m_FinalTouches [i] = m_Touches [i];
			}

			InitFingerTolerance ();
		}
		//	UPDATE............
		private void UpdateTouch ()
		{
			//	Used to know how much the mouse wheel changed in a frame.
			m_PreviousRoll = m_Roll;
			m_Roll = Input.GetAxis ("Mouse ScrollWheel");
			
			PrepareTouches ();
			ComputePlatformTouches ();
			ComputeFinalTouches ();

			if (m_DetectMouseOverUI)
				this.InvalidateTouch ();
		}

		private bool InvalidateTouch ()
		{
			if (TouchCount == 0 || EventSystem.current == null)
				return false;

			if (Misc.IsSmartPhone || Misc.UseUnityRemote)
			{
				for (int i = 0; i < TouchCount; i ++)
					if (Touches[i].Phase == EPhase.Began  &&
						EventSystem.current.IsPointerOverGameObject (Touches[i].FingerID)  &&
						EventSystem.current.firstSelectedGameObject != null  &&
						EventSystem.current.firstSelectedGameObject.activeInHierarchy)
					{
						InvalidateTouch (i);
						return true;
					}
			}
			else
			{
				for (int i = 0; i < TouchCount; i ++)
				{
					if (Touches[i].Phase == EPhase.Began  &&
						EventSystem.current.IsPointerOverGameObject ()  //	NoPointer call creates a garbage here
						&&
						EventSystem.current.firstSelectedGameObject != null  &&
						EventSystem.current.firstSelectedGameObject.activeInHierarchy)
					{
						InvalidateTouch (i);
						return true;
					}
				}
			}
			return false;
		}
		//	SETTINGS..........
		private void InitFingerTolerance ()
		{
			switch (Application.platform)
			{
				//	Mobile
			case RuntimePlatform.IPhonePlayer:				//	IPhone
			case RuntimePlatform.Android:					//	Android
				m_ContinuousFingerTolerance = c_FingerToleranceBase * (m_ScreenDpi / c_ScreenDpiLowReference);
				m_BeganFingerTolerance = m_ContinuousFingerTolerance;
				break;
			
				//	PC
			case RuntimePlatform.OSXPlayer:					//	PC & Mac Standalone
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:				//	PC & Mac Editor
			case RuntimePlatform.OSXEditor:
				m_ContinuousFingerTolerance = 5;
				m_BeganFingerTolerance = m_ContinuousFingerTolerance;
				break;
			}
		}
		//	TOUCHES............
		private void PrepareTouches ()
		{
			//	SWITCH BUFFERS ANGD RESET CURRENTS
			var ltemp = m_PreviousTouches;
			m_PreviousTouches = m_Touches;
			m_Touches = ltemp;

			for (int i = 0; i < c_MaxTouchCount; i++)
				m_Touches[i] = m_EmpyTouch;
		}
		private void ComputePlatformTouches ()
		{
			if (Misc.IsSmartPhone || Misc.UseUnityRemote)
				ComputeMobileTouches ();
			
			else
				ComputePCTouches ();
		}

		private void ComputeFinalTouches ()
		{
			m_PreviousTouchCount = m_TouchCount;
			m_TouchCount = 0;

			//	build final touches array
			for (int i = 0; i < c_MaxTouchCount; i++)
				if (m_Touches[i].Phase != EPhase.None)
					m_FinalTouches[m_TouchCount++] = m_Touches[i];
			
			if (m_PreviousTouchCount != m_TouchCount)
			{
				m_LastTouchCount = m_PreviousTouchCount;
				if (OnTouchCountChanged != null)
					OnTouchCountChanged (m_PreviousTouchCount, m_TouchCount);
			}
			
			if (Application.isEditor)
			{
				//	Developmnt
				int fingcount = 1;
				for (KeyCode i = KeyCode.Alpha2; i <= KeyCode.Alpha9; i++)
				{
					fingcount += 1;
					if (Input.GetKeyDown (i))
					{
						if (OnTouchCountChanged != null)
							OnTouchCountChanged (fingcount - 1, fingcount);
						break;
					}
				}
			}
		}

		public delegate void TouchCountChanger (int from, int to);	//	Called when a thouch count change occurred
		public static TouchCountChanger OnTouchCountChanged;
		
		private void ComputeTouchMove (int i)
		{
			bool movedValue = false;
			m_Touches[i].Moved = m_PreviousTouches[i].Moved;
			
			// determine if the finger's moved from it's BeganPosition over a distance based on the screen DPI 
			if (!m_Touches[i].Moved)
			{
				Vector2 d = m_Touches[i].Position - m_Touches[i].BeganPosition;
				movedValue = Mathf.Abs (d.x) >= m_BeganFingerTolerance || Mathf.Abs (d.y) >= m_BeganFingerTolerance;
			}
			else
			{
				Vector2 d = m_Touches[i].DeltaPosition;
				movedValue = Mathf.Abs (d.x) >= m_ContinuousFingerTolerance || Mathf.Abs (d.y) >= m_ContinuousFingerTolerance;
			}
			m_Touches[i].Phase = (movedValue) ? EPhase.Moved : EPhase.Stationary;
			m_Touches[i].Moved = movedValue || m_Touches[i].Moved;
		}
		//	MOBILE DEVICE
		private void FillMobileTouches ()
		{
			if (!SplashScreen.isFinished)
				return;

			// custom touch detection
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch (i);
				int touchId = t.fingerId;
				try
				{
					m_Touches[touchId].FingerID = t.fingerId;
					m_Touches[touchId].Position = t.position;
					m_Touches[touchId].RelativePosition.x = t.position.x / Screen.width;
					m_Touches[touchId].RelativePosition.y = t.position.y / Screen.height;
					m_Touches[touchId].DeltaTime = t.deltaTime;
					m_Touches[touchId].DeltaPosition = t.deltaPosition;
					m_Touches[touchId].TapCount = t.tapCount;
					
					m_Touches[touchId].BeganPosition = m_PreviousTouches[touchId].BeganPosition;
					
					switch (t.phase)
					{
						case TouchPhase.Began:
							m_Touches[touchId].Phase = EPhase.Began;
							m_Touches[touchId].BeganPosition = m_Touches[touchId].Position;
							break;
							
						case TouchPhase.Stationary:
							m_Touches[touchId].Phase = EPhase.Stationary;
							break;
							
						case TouchPhase.Moved:
							ComputeTouchMove (touchId);
							break;

						default:
							m_Touches[touchId].Phase = EPhase.Leave;
							m_Touches[touchId].Moved = m_PreviousTouches[touchId].Moved;
							break;
					}
					
					if (m_PreviousTouches[touchId].Phase == EPhase.Invalid) // transmit previous invalid phase
					{
						EPhase phase = EPhase.Invalid;
						if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
							phase = EPhase.InvalidLeave;
						m_Touches[touchId].Phase = phase;
					}
				}
				catch (Exception e)
				{
					//	I think that some devices, like some tablets like the Galaxy Tab Motorola XT720 (old Android phone)
					//	have some problems with multi touch fingerId = null reference (1/10 000) but all kind of fingerID 
					//	except '0' may be affected
					//		android.view.MotionEvent is null
					//		Error at UberIHM.HandleTouch (fingerId=61)

					XKLog.Log("Error", "Exception catched : " + e +" : " +e.Message +" stack trace : " +e.StackTrace);
				}
			}
		}
		private void EnsureMobileTouches ()
		{
			//	V3C17: ensure no touch remained stucked
			for (int i = 0; i < c_MaxTouchCount; i ++)
				if (m_PreviousTouches[i].FingerID == -1)
				{
					if (m_Touches[i].FingerID != -1) // new touch
						if (m_Touches[i].Phase != EPhase.Began) // a new touch always starts as Began
							m_Touches[i].Phase = EPhase.Began;
				}
				else if (m_Touches[i].FingerID == -1)
					if (m_PreviousTouches[i].Phase != EPhase.Leave &&
						m_PreviousTouches[i].Phase != EPhase.Invalid &&
						m_PreviousTouches[i].Phase != EPhase.InvalidLeave)
					{
						m_Touches[i] = m_PreviousTouches[i];
						m_Touches[i].Phase = EPhase.Leave;
					}
		}
		private void ComputeMobileTouches ()
		{
			FillMobileTouches ();
			EnsureMobileTouches ();
		}

		//	PC : 
		private void FillPCTouches ()
		{
			m_MousePosition = Input.mousePosition;
			for (int i = 0; i < c_MaxMouseButton; i++)
			{
				//	Finger began
				if (Input.GetMouseButtonDown (i))
				{
					m_Touches[i].FingerID = i;
					m_Touches[i].Phase = EPhase.Began;
					m_Touches[i].Position = m_MousePosition;
					m_Touches[i].RelativePosition.x = m_MousePosition.x / Screen.width;
					m_Touches[i].RelativePosition.y = m_MousePosition.y / Screen.height;
					m_Touches[i].BeganPosition = m_Touches[i].Position;
				}
				
				//	Fix V3C17: even if should remain the same, update touch
				else if (m_PreviousTouches[i].Phase == EPhase.Invalid)
				{
					m_Touches[i] = m_PreviousTouches[i];
					m_Touches[i].Phase = EPhase.Invalid;

					//	Fix V3C17: force Release End invalid touches
					if (Input.GetMouseButtonUp (i))
						m_Touches[i].Phase = EPhase.InvalidLeave;
					
					else if (!Input.GetMouseButton (i))				//	But no button pressed :
					{
						m_Touches[i] = m_PreviousTouches[i];		//	Last input value is no more pressed (should never happen?)
						m_Touches[i].Phase = EPhase.None;
						m_Touches[i].FingerID = -1;
					}									//	else let it go in InvalidDrag cycle
				}
				
				//	Finger left
				else if (Input.GetMouseButtonUp (i))
				{
					m_Touches[i].FingerID = i;
					m_Touches[i].DeltaPosition = (m_MousePosition - m_PreviousTouches[i].Position);
					m_Touches[i].Phase = EPhase.Leave;
					m_Touches[i].Position = m_MousePosition;
					m_Touches[i].RelativePosition.x = m_MousePosition.x / Screen.width;
					m_Touches[i].RelativePosition.y = m_MousePosition.y / Screen.height;
					m_Touches[i].DeltaTime = Time.deltaTime;
					m_Touches[i].Moved = m_PreviousTouches[i].Moved;
					m_Touches[i].BeganPosition = m_PreviousTouches[i].BeganPosition;
				}
				
				//	Finger drag
				else if (Input.GetMouseButton (i))
				{
					m_Touches [i].FingerID = i;
					m_Touches [i].DeltaPosition = m_MousePosition - m_PreviousTouches [i].Position;
					m_Touches [i].Position = m_MousePosition;
					m_Touches [i].RelativePosition.x = m_MousePosition.x / Screen.width;
					m_Touches [i].RelativePosition.y = m_MousePosition.y / Screen.height;
					
					m_Touches [i].DeltaTime	= Time.deltaTime;
					m_Touches [i].BeganPosition	= m_PreviousTouches [i].BeganPosition;
					
					ComputeTouchMove (i);
				}
			}
		}
		private void ComputePCTouches ()
		{
			FillPCTouches ();
		}
		#endregion
	}

}
