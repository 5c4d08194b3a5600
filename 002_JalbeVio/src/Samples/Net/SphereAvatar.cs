using System.Collections;
using UnityEngine;
using JalbeVio;
using JalbeVio.Net;

namespace JalbeVio.Samples.Net
{
	public class SphereAvatar : XKBehaviour, INetworkable
	{
		private bool	m_NeedToAskColor	= true;

		/// <summary>
		/// The network manager.
		/// </summary>
		private static	NetworkManager	s_NetworkManager	= null;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is local player.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is local player; otherwise, <c>false</c>.
		/// </value>
		public bool		m_IsLocalPlayer	= false;		// Value modified during creation.
		public	bool	IsLocalPlayer
		{
			get
			{
				return m_IsLocalPlayer;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is server.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is server; otherwise, <c>false</c>.
		/// </value>
		public bool		m_IsServer		= false;		// Value modified during creation.
		public	bool 	IsServer
		{
			get
			{
				return m_IsServer;
			}
		}

		void INetworkable.SetLocalServer(bool local, bool server)
		{
			m_IsLocalPlayer	= local;
			m_IsServer 		= server;
		}

		/// <summary>
		/// Gets or sets the player datas.
		/// </summary>
		/// <value>
		/// The player datas.
		/// </value>
		public PlayerData	m_PlayerDatas;
		public PlayerData	PlayerDatas
		{
			get
			{
				return m_PlayerDatas;
			}
			set
			{
				m_PlayerDatas	= value;
			}
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void Update()
		{
			base.Update();
			if (m_NeedToAskColor)
			{
				AskColor();
				m_NeedToAskColor = false;
			}
			if (m_IsLocalPlayer)
			{
				UpdateLocalPlayer();
				if (Input.GetKeyDown(KeyCode.S))
					SendGUID();
			}
		}

		void OnGUI()
		{
			if (m_IsLocalPlayer)
			{
				GUIHelper.SetItemCount(GUIHelper.EItemCount.W03_H05);
				GUIHelper.Box(2, 0, "Ping: " + PlayerDatas.PingAsMilliseconds, Color.white);
			}
		}

		private void UpdateLocalPlayer()
		{
			bool enabled = false;
			Vector2 pos = Vector2.zero;

			if (Input.GetMouseButton(0))
			{
				Vector2 mousePos = Vector2.zero;
                mousePos.x = Input.mousePosition.x;
                mousePos.y = Input.mousePosition.y;

				enabled = true;
                pos = mousePos * 0.01f - new Vector2(5, 5);
            }
            else 
			{
                if (Input.touchCount > 0)
				{
					enabled = true;
					pos = Input.touches[0].position * 0.01f - new Vector2(5, 5);
                }
            }
			ApplyTouchData(pos, enabled);

			// Display touch only if its mine.
			NetData netData = new NetData("Touch", ERPCMode.All);			// Description to send for a network frame update.
			netData.PushData(enabled.ToInt());
			netData.PushData(pos.x);
			netData.PushData(pos.y);
			s_NetworkManager.NetworkController.SendNetData(netData);
		}

		private void	UpdateColorSending(Color c, INetworkable target)
		{
		}

		private void	AskColor()
		{
			NetData data = new NetData("AskColor", NetworkBaseGUI<NetworkControllerUnity>.RPCMode, NetworkBaseGUI<NetworkControllerUnity>.WaitForSyncTime);
			data.PushData(1);
			s_NetworkManager.NetworkController.SendNetData(data);
		}

		private void	SendGUID()
		{
			INetworkable	target	= null;
			INetworkable	local	= this;
			foreach(INetworkable o in s_NetworkManager.NetworkController.INetworkableToGuid.Keys)
			{
				if (o != null && o.Equals(local) == false)
				{
					target = o;
					break;
				}
			}
			if (UnityEngineExtensions.IsValid(target, "Other"))
			{
				string guid	= s_NetworkManager.NetworkController.INetworkableToGuid[this] as string;
				NetData data = new NetData("Guid", ERPCMode.All, NetData.ESendType.Immediate, target);
				data.PushData(guid);
				s_NetworkManager.NetworkController.SendNetData(data);
			}
		}


		#region Network management
		public new void	OnEnter()
		{
			// Do nothing.
		}

		public new void OnLeave()
		{
			Destroy(this.gameObject);
		}

		public void OnError(string error)
		{
			// do nothing.
		}

		/// <summary>
		/// Called for every message for this avatar.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <param name="buffer">Buffer.</param>
		void INetworkable.ReceiveData(string reference, byte[] buffer, INetworkable from)
		{
			if (reference == "Touch")
				ReceiveTouchData(reference, buffer, from);
			else if (reference == "Color")
				ReceiveColorData(reference, buffer, from);
			else if (reference == "AskColor")
				ReceiveAskColor(reference, buffer, from);
			else if (reference == "Guid")
				ReceiveGUID(reference, buffer, from);
		}
		#endregion

		#region network part from here.

		#region Data Sending

		#endregion

		#region Data Reception
		/// <summary>
		/// Receives the touch data.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <param name="buffer">Buffer.</param>
		private void ReceiveTouchData(string reference, byte[] buffer, INetworkable from)
		{
			ArrayList tabArgs;
			// Recognize if this touch is for the current plateform
			if (NetData.ExtractListFromMessage(reference, buffer, out tabArgs))
			{
				bool			enabledData	= false;
				Vector2			posData		= Vector2.zero;
				
				enabledData		= ((int)tabArgs[0] > 0) ? true : false;
				posData.x		= (float)tabArgs[1];
				posData.y		= (float)tabArgs[2];

				// Apply touch information from network to this player.
				ApplyTouchData(posData, enabledData);
			}
		}

		/// <summary>
		/// Receives the color data.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <param name="buffer">Buffer.</param>
		private void ReceiveColorData(string reference, byte[] buffer, INetworkable from)
		{
			ArrayList tabArgs;

			if (NetData.ExtractListFromMessage(reference, buffer, out tabArgs))
			{
				Color colorData;
				
				ArrayList colors = (ArrayList)tabArgs[0];
				colorData.r = (float)colors[0];
				colorData.g = (float)colors[1];
				colorData.b = (float)colors[2];
				colorData.a = (float)colors[3];

				// Apply color information from network to this player.
				ApplyColorData(colorData);
			}
		}

		private void ReceiveAskColor(string reference, byte[] buffer, INetworkable from)
		{
			if (m_Colors.ContainsKey(this))		// my colour, to the one who asks
			{
				Color c = (Color)m_Colors[this];
				UpdateColorSending(c, from);
			}
			else
				XKLog.Log("Error", "No color for this INetworkable");
		}

		private void ReceiveGUID(string reference, byte[] buffer, INetworkable from)
		{
			ArrayList tabArgs;

			if (NetData.ExtractListFromMessage(reference, buffer, out tabArgs))
			{
				string guid	= (string)tabArgs[0];
				string fromGuid = s_NetworkManager.NetworkController.INetworkableToGuid[from] as string;
				string localGuid = s_NetworkManager.NetworkController.INetworkableToGuid[this] as string;
				XKLog.Log("Receiving: '" + guid + "' from '" + fromGuid + " - I am '" + localGuid + "'");
			}
		}
		#endregion

		#region Data Applying
		/// <summary>
		/// Applies the touch data.
		/// </summary>
		/// <param name="pos">Position.</param>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		private void	ApplyTouchData(Vector3 pos, bool enabled)
		{
			GetComponent<Renderer>().enabled = enabled;
			transform.position = pos;
		}

		/// <summary>
		/// Applies the color data.
		/// </summary>
		/// <param name="c">C.</param>
		private void	ApplyColorData(Color c)
		{
			gameObject.GetComponent<Renderer>().material.color = c;
		}
		#endregion
		#endregion

		public static INetworkable CreateTestObject(bool isLocalPlayer, bool isServer, PlayerData playerDatas)
		{
			if (s_NetworkManager == null)
				Singleton<NetworkManager>.GetInstance(out s_NetworkManager);
			
			var obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			SphereAvatar avatar = obj.AddComponent<SphereAvatar>();
			avatar.GetComponent<Renderer>().enabled = false;
			avatar.GetComponent<Renderer>().material.color = Color.white;
			Color c = new Color(Random.Range(0.2f, 1f), Random.Range(0.2f, 1f), Random.Range(0.2f, 1f));
			obj.GetComponent<Renderer>().material.color = c;
			avatar.m_Colors.Add(avatar, c);
			((INetworkable)avatar).SetLocalServer(isLocalPlayer, isServer);
			avatar.PlayerDatas				= playerDatas;
			return avatar;
		}

		private Hashtable	m_Colors = new Hashtable();
	}
}
