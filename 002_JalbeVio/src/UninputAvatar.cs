/*
 * Moves one player's input and screen feedback over the network through the shared Uninput state.
 * A local avatar that is not the server samples Uninput's touches, keys, screen orientation and
 * motion every frame. It packs the parts due for sending into a single "G" message. On receipt,
 * those parts are written back into Uninput, except that touches are queued as frames and replayed
 * one per Update, with phase correction. The server's local avatar periodically sends a PNG
 * screenshot back, which the other side shows on a feedback plane. A version handshake must set
 * ConnectionValidated before Update sends or applies any of this.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JalbeVio.Net;
using JalbeVio.Data;

namespace JalbeVio
{
	/// <summary>
	/// One instance per networked player; whether it sends input, applies it or streams screenshots
	/// depends on the local and server flags set through SetLocalServer.
	/// </summary>
	public class UninputAvatar : XKObject, INetworkable
	{
		/// <summary>
		/// Single-letter references that tag each message, and each block inside a "G" message; the
		/// sender and the receiver must use the same letters.
		/// </summary>
		public const string c_RefConfiguration = "C";
		public const string c_RefFeedback = "F";
		public const string c_RefGlobal = "G";
		public const string c_RefKey = "K";
		public const string c_RefMotion = "M";
		public const string c_RefScreenOrientation = "S";
		public const string c_RefTouch = "T";
		public const string c_RefVersion = "V";



		/// <summary>
		/// One received frame of touches; frameNumber is the sender's Time.frameCount at sampling,
		/// and touchCount matches the array length.
		/// </summary>
		public class CNetTouches : XKObject
		{
			public Uninput.STouch[] touches;
			public int touchCount;
			public int frameNumber;
		}

		/// <summary>
		/// Each value is used as the screenshot's base pixel size in UpdateVisualFeedback, so
		/// VeryLow yields the smallest image.
		/// </summary>
		public enum ETextureQuality
		{
			VeryLow = 96,
			Low = 128,
			Good = 256,
			High = 512
		}

		/// <summary>
		/// Controls when a block is packed: Never skips it, OnChange sends it only when it differs
		/// from the last sent state, and Everytime sends it on every call.
		/// </summary>
		public enum EUpdateFrequency
		{
			Never,
			OnChange,
			Everytime
		}

		/// <summary>
		/// Static fields shared by all avatars, fetched from the singletons the first time any
		/// avatar runs Initialize.
		/// </summary>
		private static NetworkManager s_NetworkManager = null;
		private static ScreenshotManager s_ScreenshotManager = null;


		// Unconfigurable
		public bool m_IsLocalPlayer = false;
		public bool m_IsServer = false;
		public bool m_SendTestData = true;


		/// <summary>
		/// Maps a reference letter to its EUpdateFrequency; it is filled in Initialize, which must
		/// run before Update because the Update* methods unbox these entries.
		/// </summary>
		private Hashtable m_UpdateFrequencies = new Hashtable();
		/// <summary>
		/// Last sent state per reference letter; it is written only under OnChange, and a missing
		/// entry counts as changed.
		/// </summary>
		private Hashtable m_LastStates = new Hashtable();

		// Configurable through clientside control panel
		private float m_FeedbackTimer = 1.0f;
		/// <summary>
		/// Screenshot base size used by UpdateVisualFeedback; it is changed through FeedbackQuality
		/// by UnserializeConfiguration.
		/// </summary>
		private ETextureQuality m_FeedbackQuality = ETextureQuality.VeryLow;

		// Unity utilities
		private float m_ComputeWaitingTime = 1.0f;
		public PlayerData m_PlayerDatas = null;

		/// <summary>
		/// Starts true, so nothing is sent until a touch appears; after the last touch ends, one
		/// empty touch block still goes out.
		/// </summary>
		private bool m_LastTouchWasEmpty = true;
		/// <summary>
		/// Fetched lazily from Uninput.NetworkFeedback on the first feedback message, then hidden
		/// again in OnLeave.
		/// </summary>
		private GameObject m_FeedbackPlane = null;

		/// <summary>
		/// FIFO of received touch frames, filled by UnserializeTouch and drained one frame per
		/// Update by UpdateTouchesOverride.
		/// </summary>
		private List<CNetTouches> m_TouchesBuffer = new List<CNetTouches>();

		/// <summary>
		/// Starts at zero, so the first Update on the server's local avatar sends a screenshot at
		/// once.
		/// </summary>
		private float m_FeedbackTimeLeft = 0.0f;

		private bool m_ShouldRecomputeGUI = false;

		// Initialization
		public override void Initialize()
		{
			base.Initialize();

			// Plain assignment replaces any earlier handler, so only the avatar initialized last
			// receives orientation callbacks.
			Uninput.OnScreenOrientationChanged = new Uninput.ScreenOrientationChanger(OnScreenOrientationChanged);

			if(s_NetworkManager == null)
				s_NetworkManager = Singleton<NetworkManager>.Instance;

			if(s_ScreenshotManager == null)
				s_ScreenshotManager = Singleton<ScreenshotManager>.Instance;

			InitializeFrequencies();
		}

		public override void Update()
		{
			base.Update();

			// The layout recompute runs even before the handshake completes, because it does not
			// depend on the connection.
			if(m_ShouldRecomputeGUI)
				ComputeScreenChange();

			// Nothing is sent or applied until the version handshake in UnserializeVersion has
			// validated the connection.
			if(NetworkConnector.ConnectionValidated == false)
				return;

			if(m_IsLocalPlayer)
			{
				// The server's local avatar replays received touches and streams screenshots,
				// while a local avatar that is not the server sends its own input; remote avatars
				// do nothing here.
				if(m_IsServer)
				{
					UpdateTouchesOverride();
					UpdateVisualFeedback();
				}
				else
				{
					UpdateDatas();
				}
			}
		}

		private void InitializeFrequencies()
		{
			// Touches default to Everytime, while keys, orientation and motion are sent only when
			// they change.
			m_UpdateFrequencies.Add(c_RefTouch, EUpdateFrequency.Everytime);
			m_UpdateFrequencies.Add(c_RefKey, EUpdateFrequency.OnChange);
			m_UpdateFrequencies.Add(c_RefScreenOrientation, EUpdateFrequency.OnChange);
			m_UpdateFrequencies.Add(c_RefMotion, EUpdateFrequency.OnChange);
		}

		public void OnEnter()
		{
			// once in the game (not at creation, when the controller does not know this player yet)
			if(m_IsLocalPlayer && (m_IsServer == false))
				SendVersion();
			else if(m_IsServer == false)
				Uninput.Overridden = true;	// on the host, a client's input replaces the local one until it leaves
		}

		public void OnLeave()
		{
			if(m_IsLocalPlayer)
			{
				Uninput.Avatar = null;
				if(m_FeedbackPlane != null)
					m_FeedbackPlane.SetActive(false);
			}
			else
			{
				Uninput.Overridden = false;
			}
		}

		public void OnError(string error)
		{

		}

		void INetworkable.ReceiveData(string reference, byte[] buffer, INetworkable from)
		{
			// Touch, key and orientation data arrive only as blocks inside a "G" message;
			// references not listed here are ignored.
			switch(reference)
			{
				case c_RefGlobal:
					UnserializeDatas(reference, buffer, from);
					break;
				case c_RefMotion:
					UnserializeMotion(reference, buffer, from);
					break;
				case c_RefFeedback:
					UnserializeFeedback(reference, buffer, from);
					break;
				case c_RefConfiguration:
					UnserializeConfiguration(reference, buffer, from);
					break;
					
				case c_RefVersion:
					UnserializeVersion(reference, buffer, from);
					break;
			}
		}

		public bool IsLocalPlayer { get { return m_IsLocalPlayer; } }
		public bool IsServer { get { return m_IsServer; } }
		/// <summary>
		/// Called by the networking layer to decide which role Update takes for this avatar.
		/// </summary>
		void INetworkable.SetLocalServer(bool local, bool server)
		{
			m_IsLocalPlayer = local;
			m_IsServer = server;
		}

		public PlayerData PlayerDatas { get { return m_PlayerDatas; } set { m_PlayerDatas = value; } }

		// Inputs
		private void UnserializeDatas(string reference, byte[] buffer, INetworkable from)
		{
			int index = 0;
			bool error = false;

			// The payload is a flat list: a block count, then each block as its reference letter
			// followed by its fields, in the order UpdateDatas pushes them.
			ArrayList list = (ArrayList)TypedBinarySerializer.ParseBinary(buffer, ref index, out error);

			// The same variable is reused as a read cursor into the parsed list, so it restarts at
			// the first item.
			index = 0;

			if(error == false)
			{
				int nb = (int)list[index++];
				for(int i = 0; i < nb; i++)
				{
					// The Unserialize* helpers move the cursor to list.Count when a count is out
					// of range, which ends this loop.
					if(index >= list.Count)
						break;

					string type = (string)list[index++];

					// Each case consumes exactly the fields its sender pushed; a tag not listed
					// here reads no fields.
					switch(type)
					{
						case c_RefTouch:
							UnserializeTouch(reference, list, from, ref index);
							break;
						case c_RefKey:
							UnserializeKey(reference, list, from, ref index);
							break;
						case c_RefScreenOrientation:
							UnserializeScreenOrientation(reference, list, from, ref index);
							break;
						case c_RefMotion:
							// Motion is read in place: one orientation int, then the acceleration
							// x, y and z floats.
							Uninput.DeviceOrientation = (DeviceOrientation)((int)list[index++]);
							Uninput.Acceleration = new Vector3((float)list[index++], (float)list[index++], (float)list[index++]);
							break;
					}
				}
			}
			else
			{
				XKLog.Log("Error", "UnserializeDatas - Unable to deserialize version datas"); 
			}
		}

		private void UpdateDatas()
		{
			// Gathers each block that is due into one message, then sends it immediately; when no
			// block is due, nothing is sent that frame.
			NetData netData = new NetData(c_RefGlobal);
			List<object[]> datas = new List<object[]>();

			object[] tmpData = null;

			tmpData = UpdateTouches();
			if(tmpData != null) datas.Add(tmpData);

			tmpData = UpdateKeys();
			if(tmpData != null) datas.Add(tmpData);

			tmpData = UpdateScreenOrientation();
			if(tmpData != null) datas.Add(tmpData);

			tmpData = UpdateMotion();
			if(tmpData != null) datas.Add(tmpData);

			if(datas.Count > 0)
			{
				// The block count goes first, so UnserializeDatas knows how many tagged blocks to
				// read.
				netData.PushData(datas.Count);
				foreach(object[] items in datas)
					for(int i = 0; i < items.Length; i++)
						netData.PushData(items[i]);
				
				netData.SendType = NetData.ESendType.Immediate;
				netData.RPCMode = NetworkBaseGUI<NetworkControllerUnity>.RPCMode;
				
				s_NetworkManager.NetworkController.SendNetData(netData);
			}
		}

		private void UnserializeTouch(string reference, ArrayList lst, INetworkable from, ref int idx)
		{
			// The sender divides positions by its own screen size, and the receiver multiplies by
			// its own. For example, x = 320 on a 640-wide sender becomes 0.5, which becomes 640 on
			// a 1280-wide receiver.
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;

			float px, py;

			CNetTouches datas = new CNetTouches();

			datas.frameNumber = (int)lst[idx++];
			int count = (int)lst[idx++];
			// Each touch takes 13 list items, so the count must fit both Uninput.Touches and the
			// items left. For example, 30 remaining items allow at most 2 touches.
			if(count < 0 || count > Uninput.Touches.Length || count > (lst.Count - idx) / 13)
			{
				XKLog.Log("Error", "UnserializeTouch - Invalid touch count " + count);
				idx = lst.Count;
				return;
			}
			datas.touchCount = count;
			datas.touches = new Uninput.STouch[datas.touchCount];

			for(int i = 0; i < datas.touchCount; i++)
			{
				px = (float)lst[idx++]; py = (float)lst[idx++];
				datas.touches[i].DeltaPosition = new Vector2(px * screenWidth, py * screenHeight);
				datas.touches[i].DeltaTime = (float)lst[idx++];
				datas.touches[i].FingerID = (int)lst[idx++];
				datas.touches[i].Moved = (((int)lst[idx++]) > 0);
				datas.touches[i].Phase = (Uninput.EPhase)((int)lst[idx++]);
				px = (float)lst[idx++]; py = (float)lst[idx++];
				datas.touches[i].Position = new Vector2(px * screenWidth, py * screenHeight);
				px = (float)lst[idx++]; py = (float)lst[idx++];
				datas.touches[i].BeganPosition = new Vector2(px * screenWidth, py * screenHeight);
				px = (float)lst[idx++]; py = (float)lst[idx++];
				// RelativePosition is sent unscaled, so it is stored as received.
				datas.touches[i].RelativePosition = new Vector2(px, py);
				datas.touches[i].TapCount = (int)lst[idx++];
			}

			// Frames go into the buffer of whichever avatar Uninput.Avatar holds, not necessarily
			// the avatar that received them.
			Uninput.Avatar.TouchesBuffer.Add(datas);
		}

		private void UpdateTouchesOverride()
		{


			// Applies at most one buffered frame per call; with an empty buffer, Uninput keeps its
			// previous touches.
			if(m_TouchesBuffer.Count == 0)
				return;

			CNetTouches current = m_TouchesBuffer[0];


			// Check if some have leave, if so keep it in order to have a little latency
			for(int i = 0; i < current.touchCount; i++)
			{
				// A frame that ends a touch waits until a following frame is buffered, so the
				// phase correction below can see what comes next.
				if(current.touches[i].Phase == Uninput.EPhase.Leave || current.touches[i].Phase == Uninput.EPhase.Ended)
				{
					if(m_TouchesBuffer.Count < 2)
						return;
				}
			}
			
			// UnserializeTouch limited touchCount to Uninput.Touches.Length, so the indexes below
			// stay in range.
			Uninput.TouchCount = current.touchCount;
			for(int i = 0; i < current.touchCount; i++)
			{
				Uninput.Touches[i].DeltaPosition = current.touches[i].DeltaPosition;
				Uninput.Touches[i].DeltaTime = current.touches[i].DeltaTime;
				Uninput.Touches[i].FingerID = current.touches[i].FingerID;
				Uninput.Touches[i].Moved = current.touches[i].Moved;
				Uninput.Touches[i].Position = current.touches[i].Position;
				Uninput.Touches[i].RelativePosition = current.touches[i].RelativePosition;
				Uninput.Touches[i].TapCount = current.touches[i].TapCount;

				// When the next frame is known, the phase is chosen from the previous, current and
				// next phases; otherwise only the previous and current are checked.
				if(m_TouchesBuffer.Count > 1 && m_TouchesBuffer[1].touches.Length > i)
				{
					Uninput.Touches[i].Phase = CorrectTransitValidity(Uninput.Touches[i].Phase, current.touches[i].Phase, m_TouchesBuffer[1].touches[i].Phase);
				}
				else
				{
					// An invalid step falls back through the phase cycle: Ended becomes
					// Stationary, Leave becomes None, None becomes Began, and any other phase is
					// kept.
					if(CheckPhaseValidity(Uninput.Touches[i].Phase, current.touches[i].Phase))
						Uninput.Touches[i].Phase = current.touches[i].Phase;
					else if(Uninput.Touches[i].Phase == Uninput.EPhase.Ended)
						Uninput.Touches[i].Phase = Uninput.EPhase.Stationary;
					else if(Uninput.Touches[i].Phase == Uninput.EPhase.Leave)
						Uninput.Touches[i].Phase = Uninput.EPhase.None;
					else if(Uninput.Touches[i].Phase == Uninput.EPhase.None)
						Uninput.Touches[i].Phase = Uninput.EPhase.Began;
					else
						Uninput.Touches[i].Phase = Uninput.Touches[i].Phase;
				}
			}

			// The frame is dropped only after it is applied; an early return above leaves it
			// queued for the next Update.
			m_TouchesBuffer.RemoveAt(0);
		}

		private Uninput.EPhase CorrectTransitValidity(Uninput.EPhase previous, Uninput.EPhase next, Uninput.EPhase after)
		{
			// Keeps the received phase when both steps, previous to next and next to after, are
			// allowed.
			if(CheckPhaseValidity(previous, next) && CheckPhaseValidity(next, after))
				return next;

			Uninput.EPhase nextPhase = Uninput.EPhase.None;

			// Otherwise, if previous can go straight to after, previous is kept when it may
			// repeat, and the jump to after is taken when it may not. For example, Moved, Began,
			// Moved yields Moved, and Began, Began, Moved yields Moved.
			if(CheckPhaseValidity(previous, after))
			{
				if(CheckPhaseValidity(previous, previous))
					nextPhase = previous;
				else
					nextPhase = after;
			}
			else
			{
				// When previous cannot reach after, phases whose numeric value is 2 or less are
				// forced to Leave, and the others to Began.
				if((int)previous <= 2)
					nextPhase = Uninput.EPhase.Leave;
				else
					nextPhase = Uninput.EPhase.Began;
			}

			return nextPhase;
		}

		private bool CheckPhaseValidity(Uninput.EPhase previous, Uninput.EPhase next)
		{
			// Allowed steps: Began, Stationary and Moved go to Stationary, Moved or Leave; Leave
			// goes to None or Began; None goes to Began. Both invalid phases accept anything, and
			// any other previous phase, Ended included, returns false.
			switch(previous)
			{
				case Uninput.EPhase.Invalid:
				case Uninput.EPhase.InvalidLeave:
					return true;
				case Uninput.EPhase.Began:
					return (next == Uninput.EPhase.Stationary || next == Uninput.EPhase.Moved || next == Uninput.EPhase.Leave);
				case Uninput.EPhase.Stationary:
					return (next == Uninput.EPhase.Stationary || next == Uninput.EPhase.Moved || next == Uninput.EPhase.Leave);
				case Uninput.EPhase.Moved:
					return (next == Uninput.EPhase.Stationary || next == Uninput.EPhase.Moved || next == Uninput.EPhase.Leave);
				case Uninput.EPhase.Leave:
					return (next == Uninput.EPhase.None || next == Uninput.EPhase.Began);
				case Uninput.EPhase.None:
					return (next == Uninput.EPhase.Began);
			}

			return false;
		}

		private object[] UpdateTouches()
		{
			if((EUpdateFrequency)m_UpdateFrequencies[c_RefTouch] == EUpdateFrequency.Never)
				return null;

			// Touches are sent every frame while any are down, plus one frame with zero touches
			// after release, so the receiver sees the touches end.
			if(m_LastTouchWasEmpty == true && Uninput.TouchCount == 0)
				return null;

			List<object> datas = new List<object>();
			datas.Add(c_RefTouch);
			datas.Add(Time.frameCount);
			int count = Uninput.TouchCount;
			datas.Add(count);
			// Positions and deltas are normalized by this screen's size; RelativePosition goes out
			// unscaled. The 13 fields must stay in the order UnserializeTouch reads them.
			float sw = 1.0f / Screen.width, sh = 1.0f / Screen.height;
			for(int i = 0; i < count; i++)
			{
				datas.Add(Uninput.Touches[i].DeltaPosition.x * sw);
				datas.Add(Uninput.Touches[i].DeltaPosition.y * sh);
				datas.Add(Uninput.Touches[i].DeltaTime);
				datas.Add(Uninput.Touches[i].FingerID);
				datas.Add((Uninput.Touches[i].Moved == true ? 1 : 0));
				datas.Add((int)Uninput.Touches[i].Phase);
				datas.Add(Uninput.Touches[i].Position.x * sw);
				datas.Add(Uninput.Touches[i].Position.y * sh);
				datas.Add(Uninput.Touches[i].BeganPosition.x * sw);
				datas.Add(Uninput.Touches[i].BeganPosition.y * sh);
				datas.Add(Uninput.Touches[i].RelativePosition.x);
				datas.Add(Uninput.Touches[i].RelativePosition.y);
				datas.Add(Uninput.Touches[i].TapCount);
			}

			m_LastTouchWasEmpty = (Uninput.TouchCount == 0);

			return datas.ToArray();
		}

		private void UnserializeKey(string reference, ArrayList lst, INetworkable from, ref int idx)
		{
			// The received list replaces the pressed keys; a count of zero leaves none pressed.
			Uninput.PressedKeys.Clear();

			int nb = (int)lst[idx++];
			if(nb < 0 || nb > lst.Count - idx)
			{
				XKLog.Log("Error", "UnserializeKey - Invalid key count " + nb);
				idx = lst.Count;
				return;
			}
			for(int i = 0; i < nb; i++)
			{
				Uninput.PressedKeys.Add((KeyCode)(int)lst[idx++]);
			}
		}

		private object[] UpdateKeys()
		{
			int freq = (int)m_UpdateFrequencies[c_RefKey];
			if(freq == (int)EUpdateFrequency.Never)
				return null;

			bool hasChanged = false;
			List<int> codes = new List<int>();
			int count = Uninput.PressedKeys.Count;
			// The stored list is copied because matching keys are removed from it below, and the
			// original must stay intact as the sent state.
			List<int> previous = (m_LastStates[c_RefKey] as List<int>);

			// If previous is null, whatever the option, we must send our
			if(previous == null)
				hasChanged = true;
			else
				previous = new List<int>(previous);

			for(int i = 0; i < count; i++)
			{
				int v = (int)Uninput.PressedKeys[i];
				// Each current key that is found in the copy is removed from it; a key that is not
				// found marks a change. For example, previous A, B and current B, C: B is removed
				// and C is not found, so the keys have changed.
				if(hasChanged == false && freq == (int)EUpdateFrequency.OnChange)
				{
					if(previous.Contains(v) == true)
						previous.Remove(v);
					else
						hasChanged = true;
				}

				codes.Add(v);
			}
			// Leftover keys mean some were released. For example, previous A, B and current A
			// leaves B, which counts as a change.
			if(hasChanged == false && previous.Count > 0)
				hasChanged = true;

			if(freq == (int)EUpdateFrequency.Everytime ||
			   (freq == (int)EUpdateFrequency.OnChange && hasChanged == true))
			{
				List<object> datas = new List<object>();
				datas.Add(c_RefKey);
				datas.Add(count);

				for(int i = 0; i < codes.Count; i++)
					datas.Add(codes[i]);

				// The sent state is kept only under OnChange, the only mode that compares against
				// it.
				if(freq == (int)EUpdateFrequency.OnChange)
					m_LastStates[c_RefKey] = codes;

				return datas.ToArray();
			}

			return null;
		}


		private void UnserializeScreenOrientation(string reference, ArrayList lst, INetworkable from, ref int idx)
		{
			Uninput.ScreenOri = (ScreenOrientation)((int)lst[idx++]);
			Uninput.IsLandscape = (((int)lst[idx++]) > 0);
		}
		
		private object[] UpdateScreenOrientation()
		{
			int freq = (int)m_UpdateFrequencies[c_RefScreenOrientation];
			if(freq == (int)EUpdateFrequency.Never)
				return null;

			object[] current = new object[2];

			current[0] = (int)Uninput.ScreenOri;
			current[1] = (Uninput.IsLandscape == true ? 1 : 0);

			// With no stored state, the first call always counts as a change.
			bool hasChanged = true;
			if(m_LastStates[c_RefScreenOrientation] != null)
			{
				object[] last = m_LastStates[c_RefScreenOrientation] as object[];
				hasChanged = ((int)current[0] != (int)last[0] || (int)current[1] != (int)last[1]);
			}

			if(freq == (int)EUpdateFrequency.Everytime ||
			   (freq == (int)EUpdateFrequency.OnChange && hasChanged == true))
			{
				List<object> datas = new List<object>();
				datas.Add(c_RefScreenOrientation);
				datas.Add((int)current[0]);
				datas.Add((int)current[1]);

				if(freq == (int)EUpdateFrequency.OnChange)
					m_LastStates[c_RefScreenOrientation] = current;

				return datas.ToArray();
			}
			return null;
		}
		
		private void UnserializeMotion(string reference, byte[] buffer, INetworkable from)
		{
			int index = 0;

			bool error = false;

			// A standalone "M" message carries only orientation and acceleration, with no tag or
			// count before them.
			ArrayList list = (ArrayList)TypedBinarySerializer.ParseBinary(buffer, ref index, out error);

			index = 0;

			if(error == false)
			{
				Uninput.DeviceOrientation = (DeviceOrientation)((int)list[index++]);
				Vector3 accel = Vector3.zero;
				accel.x = (float)list[index++];
				accel.y = (float)list[index++];
				accel.z = (float)list[index++];
				Uninput.Acceleration = accel;
			}
			else
			{
				XKLog.Log("Error", "UnserializeMotion - Unable to deserialize version datas"); 
			}
		}
		
		private object[] UpdateMotion()
		{
			int freq = (int)m_UpdateFrequencies[c_RefMotion];
			if(freq == (int)EUpdateFrequency.Never)
				return null;

			object[] current = new object[4];
			
			current[0] = (int)Uninput.DeviceOrientation;
			current[1] = Uninput.Acceleration.x;
			current[2] = Uninput.Acceleration.y;
			current[3] = Uninput.Acceleration.z;
			
			bool hasChanged = true;
			if(m_LastStates[c_RefMotion] != null)
			{
				object[] last = m_LastStates[c_RefMotion] as object[];
				Vector3 accel = Vector3.zero;
				accel.x = (float)last[1]; accel.y = (float)last[2]; accel.z = (float)last[3];
				// Unity's Vector3 inequality is approximate, so acceleration changes of about 1e-5
				// or less do not count as a change.
				hasChanged = ((int)Uninput.DeviceOrientation != (int)last[0] || Uninput.Acceleration != accel);
			}
			
			if(freq == (int)EUpdateFrequency.Everytime ||
			   (freq == (int)EUpdateFrequency.OnChange && hasChanged == true))
			{
				List<object> datas = new List<object>();
				datas.Add(c_RefMotion);
				datas.Add((int)current[0]);
				datas.Add((float)current[1]);
				datas.Add((float)current[2]);
				datas.Add((float)current[3]);
				
				if(freq == (int)EUpdateFrequency.OnChange)
					m_LastStates[c_RefMotion] = current;
				
				return datas.ToArray();
			}
			return null;
		}

		public float FeedbackTimer { set { m_FeedbackTimer = value; } }
		public ETextureQuality FeedbackQuality { set { m_FeedbackQuality = value; } }

		public bool ShouldRecomputeGUI { set { m_ShouldRecomputeGUI = value; } }

		// Outputs
		private void UnserializeFeedback(string reference, byte[] buffer, INetworkable from)
		{
			int index = 0;

			// Without a feedback plane from Uninput, the screenshot is discarded before parsing.
			if(m_FeedbackPlane == null)
				m_FeedbackPlane = Uninput.NetworkFeedback;
			if(m_FeedbackPlane == null)
				return;

			bool error = false;

			ArrayList list = (ArrayList)TypedBinarySerializer.ParseBinary(buffer, ref index, out error);

			index = 0;

			if(error == false)
			{
				int w = (int)list[index++], h = (int)list[index++];
				int size = (int)list[index++];
				// The byte count must fit the items that follow, since each PNG byte arrives as
				// its own int item.
				if(size < 0 || size > list.Count - index)
				{
					XKLog.Log("Error", "UnserializeFeedback - Invalid feedback size " + size);
					return;
				}
				byte[] array = new byte[size];
				for(int i = 0; i < size; i++)
					array[i] = (byte)(int)list[index++];

				Texture2D text = new Texture2D(w, h);
				// LoadImage decodes the PNG and sizes the texture to the image, so w and h serve
				// only as initial dimensions.
				text.LoadImage(array);
				text.Apply();

				if(m_FeedbackPlane.activeInHierarchy == false)
					m_FeedbackPlane.SetActive(true);

				Texture prev = m_FeedbackPlane.GetComponent<Renderer>().material.mainTexture;
				m_FeedbackPlane.GetComponent<Renderer>().material.mainTexture = text;
				// The replaced texture is destroyed at once so that each new screenshot does not
				// leave the old one in memory.
				GameObject.DestroyImmediate(prev);
			}
			else
			{
				XKLog.Log("Error", "UnserializeFeedback - Unable to deserialize version datas"); 
			}
		}

		private void UpdateVisualFeedback()
		{
			m_FeedbackTimeLeft -= Time.deltaTime;
			if(m_FeedbackTimeLeft < 0.0f)
			{
				m_FeedbackTimeLeft = m_FeedbackTimer;

				// The quality value is stretched by the screen's aspect ratio and truncated. For
				// example, Low (128) on a 1920 by 1080 screen gives 128 × 1920 / 1080 = 227.
				int scale = (int)(((float)((int)m_FeedbackQuality * Screen.width) / Screen.height));
				s_ScreenshotManager.TakeScreenshot(scale, (int)m_FeedbackQuality, 1);

				NetData dt = new NetData(c_RefFeedback);
				
				dt.PushData(s_ScreenshotManager.Texture.width);
				dt.PushData(s_ScreenshotManager.Texture.height);

				byte[] array = s_ScreenshotManager.GetPNG();
				dt.PushData(array.Length);

				// Each byte is pushed as a separate int, matching the per-item read loop in
				// UnserializeFeedback.
				for(int i = 0; i < array.Length; i++)
					dt.PushData((int)array[i]);

				s_NetworkManager.NetworkController.SendNetData(dt);
			}
		}

		// Configuration
		private void UnserializeConfiguration(string reference, byte[] buffer, INetworkable from)
		{
			int index = 0;
			bool error = false;

			ArrayList list = (ArrayList)TypedBinarySerializer.ParseBinary(buffer, ref index, out error);
			
			index = 0;

			if(error == false)
			{
				// The first string sets the screenshot interval, and the second sets its quality;
				// unknown values fall back to 1 second and VeryLow.
				string param = (string)list[index++];

				switch(param)
				{
					// The settings go to the avatar in Uninput.Avatar, not necessarily the one
					// that received the message.
					case "0.1s": Uninput.Avatar.FeedbackTimer = 0.1f; break;
					case "0.2s": Uninput.Avatar.FeedbackTimer = 0.2f; break;
					case "0.5s": Uninput.Avatar.FeedbackTimer = 0.5f; break;
					case "1s": Uninput.Avatar.FeedbackTimer = 1.0f; break;
					case "2s": Uninput.Avatar.FeedbackTimer = 2.0f; break;
					case "5s": Uninput.Avatar.FeedbackTimer = 5.0f; break;
					case "10s": Uninput.Avatar.FeedbackTimer = 10.0f; break;
					default: Uninput.Avatar.FeedbackTimer = 1.0f; break;
				}

				param = (string)list[index++];
				
				switch(param)
				{
					case "high" : Uninput.Avatar.FeedbackQuality = ETextureQuality.High; break;
					case "good" : Uninput.Avatar.FeedbackQuality = ETextureQuality.Good; break;
					case "low" : Uninput.Avatar.FeedbackQuality = ETextureQuality.Low; break;
					case "very low" : Uninput.Avatar.FeedbackQuality = ETextureQuality.VeryLow; break;
					default: Uninput.Avatar.FeedbackQuality = ETextureQuality.VeryLow; break;
				}
			}
			else
			{
				XKLog.Log("Error", "UnserializeConfiguration - Unable to deserialize version datas"); 
			}
		}
		
		public void SendConfigurationChanges(Hashtable configuration)
		{
			NetData netData = new NetData(c_RefConfiguration, NetworkBaseGUI<NetworkControllerUnity>.RPCMode, NetworkBaseGUI<NetworkControllerUnity>.WaitForSyncTime);

			// The hashtable must hold string values under "FeedbackTime" and "FeedbackQuality", in
			// the forms UnserializeConfiguration matches, such as "0.5s" or "good".
			netData.PushData((string)configuration["FeedbackTime"]);
			netData.PushData((string)configuration["FeedbackQuality"]);

			s_NetworkManager.NetworkController.SendNetData(netData);
		}

		// Handshake
		public List<CNetTouches> TouchesBuffer { get { return m_TouchesBuffer; } }

		private void UnserializeVersion(string reference, byte[] buffer, INetworkable from)
		{
			int index = 0;

			bool error = false;

			ArrayList list = (ArrayList)TypedBinarySerializer.ParseBinary(buffer, ref index, out error);

			if(error == false)
			{
				// The first item tells requests (0) from replies (1), and the second is the
				// sender's version. A request is checked against 2 and answered with a result,
				// which sets ConnectionValidated on success.
				bool isReceiving = (((int)list[0]) > 0);
				int version = (int)list[1];

				if(isReceiving == false)
				{
					if(version != 2)
					{
						NetworkConnector.ErrorLog = "ERROR\n Uninput versions are not compatible.\n Client disconnected.";
						XKLog.Log("Error", "UnserializeVersion - Uninput versions are not compatible.\n Client disconnected. "+version+" vs "+ 2);
							
						SendVersionResult(false, from);
					}
					else
					{
						SendVersionResult(true, from);
						NetworkConnector.ConnectionValidated = true;
					}
				}
				else
				{
					// A reply carries a third item, the result; zero or less makes this side
					// disconnect.
					int result = (int)list[2];
					if(result <= 0)
					{
						NetworkConnector.ErrorLog = "ERROR\n Uninput versions are not compatible.\n You have been disconnected.";								          
						XKLog.Log("Error", "UnserializeVersion - Uninput versions are not compatible.\n You have been disconnected. "+version+" vs "+ 2);
						s_NetworkManager.NetworkController.Disconnect();
					}
					else
					{
						NetworkConnector.ConnectionValidated = true;
					}
				}
			}
			else
			{
				XKLog.Log("Error", "UnserializeVersion - Unable to deserialize version datas"); 
			}
		}

		private void SendVersion()
		{
			NetData netData = new NetData(c_RefVersion, NetworkBaseGUI<NetworkControllerUnity>.RPCMode, NetworkBaseGUI<NetworkControllerUnity>.WaitForSyncTime);

			// A request is the flag 0 followed by this side's version.
			netData.PushData((int)(false ? 1 : 0));
			netData.PushData(2);

			s_NetworkManager.NetworkController.SendNetData(netData);
		}

		private void SendVersionResult(bool res, INetworkable from)
		{
			// The reply is addressed to the requester and carries the flag 1, the version and the
			// result as 1 or 0.
			NetData netData = new NetData(c_RefVersion, NetworkBaseGUI<NetworkControllerUnity>.RPCMode, NetworkBaseGUI<NetworkControllerUnity>.WaitForSyncTime, from);
			
			netData.PushData((int)(true ? 1 : 0));
			netData.PushData(2);
			netData.PushData((int)(res ? 1 : 0));

			s_NetworkManager.NetworkController.SendNetData(netData);
		}
		
		// Local updates
		public void OnScreenOrientationChanged(ScreenOrientation from, ScreenOrientation to)
		{
			// Only a flag is set here; the layout is recomputed later from Update through
			// ComputeScreenChange.
			if(Uninput.Avatar != null)
				Uninput.Avatar.ShouldRecomputeGUI = true;
		}

		private void ComputeScreenChange()
		{
			// Waits for about one second of frames before recomputing. The countdown is not
			// restarted by further orientation changes, and it resets to 1 after it fires.
			m_ComputeWaitingTime -= Time.deltaTime;
			if(m_ComputeWaitingTime < 0.0f)
			{
				m_ShouldRecomputeGUI = false;
				m_ComputeWaitingTime = 1.0f;
				NetworkConnector.ComputeRectangles();

				if(Uninput.NetworkFeedback != null)
				{
					// The feedback plane's width follows the screen's aspect ratio times its z
					// scale. For example, 16:9 with z = 1 gives a width of about 1.78.
					float new_width = ((float)Screen.width / Screen.height) * Uninput.NetworkFeedback.transform.localScale.z;
					Uninput.NetworkFeedback.transform.localScale = new Vector3(new_width, Uninput.NetworkFeedback.transform.localScale.y, Uninput.NetworkFeedback.transform.localScale.z);
				}
			}
		}

		private NetworkBaseGUI<NetworkControllerUnity> NetworkConnector { get { return (NetworkBaseGUI<NetworkControllerUnity>)s_NetworkManager.NetworkConnector; } }
	}

	public static class XKDebug
	{
		/// <summary>
		/// Pauses the editor only when logging is on and the given log type is enabled.
		/// </summary>
		public static void Break(string type)
		{
			if(XKLog.IsLog == false)
				return;
			
			if(XKLog.IsLogTypeEnabled(type) == false)
				return;
			
			Debug.Break();
		}
	}
}
