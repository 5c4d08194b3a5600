using System;
using System.Collections;
using UnityEngine;
using JalbeVio;
using JalbeVio.Net;

namespace JalbeVio.Samples.Net
{
	public class NetworkColorAvatar : XKBehaviour, INetworkable
	{
		/// <summary>
		/// The network manager.
		/// </summary>
		private static NetworkManager	s_NetworkManager	= null;
		private static new Camera		s_Camera			= null;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is local player.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is local player; otherwise, <c>false</c>.
		/// </value>
		public bool	m_IsLocalPlayer	= false;		// Value modified during creation.
		public bool IsLocalPlayer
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
		public bool	m_IsServer		= false;		// Value modified during creation.
		public bool IsServer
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
		public	PlayerData	PlayerDatas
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

		protected override void Update()
		{
			base.Update();
			if (m_IsLocalPlayer && Uninput.PressedKeys.Contains(KeyCode.C))
			{
				SendRandomBackgroundColor();
			}
		}

		#region Network management
		/// <summary>
		/// Called when the object is completely created.
		/// </summary>
		public void OnEnter()
		{
			// Do nothing.
		}

		/// <summary>
		/// Called when INetworkable must be destroyed.
		/// </summary>
		public void OnLeave()
		{
			Destroy(this);
		}

		/// <summary>
		/// Called when an error occured with this object.
		/// </summary>
		/// <param name="error"></param>
		public void OnError(string error)
		{
			// do nothing.
		}

		/// <summary>
		/// Called for every message for this INetworkable.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <param name="buffer">Buffer.</param>
		void INetworkable.ReceiveData(string reference, byte[] buffer, INetworkable from)
		{
			if (reference == "BackGroundColor")
				ReceiveBackgroundColorData(reference, buffer, from);
			else
				XKLog.Log("Warning", "Received data of unknown reference: " + reference);
		}
		#endregion

		#region network part from here.

		#region Data Sending
		/// <summary>
		/// Sends the random background color.
		/// </summary>
		private void SendRandomBackgroundColor()
		{
			Color randomColor = new Color(Rand.GetRandomNumber(), Rand.GetRandomNumber(), Rand.GetRandomNumber());
			NetData data = new NetData("BackGroundColor", ERPCMode.All, NetworkBaseGUI<NetworkControllerUnity>.WaitForSyncTime);
			ArrayList colors = new ArrayList();
			colors.Add(randomColor.r);
			colors.Add(randomColor.g);
			colors.Add(randomColor.b);
			colors.Add(randomColor.a);
			data.PushData(colors);
			s_NetworkManager.NetworkController.SendNetData(data);
			XKLog.Log(NetworkManager.Tag, "BackGroundColor sent");
		}
		#endregion

		#region Data Reception
		/// <summary>
		/// Receives the background color data.
		/// </summary>
		/// <param name="reference">Reference.</param>
		/// <param name="buffer">Buffer.</param>
		private void ReceiveBackgroundColorData(string reference, byte[] buffer, INetworkable from)
		{
			ArrayList tabArgs;
			if (NetData.ExtractListFromMessage(reference, buffer, out tabArgs))
			{
				Color colorData;
				
				ArrayList colors = (ArrayList)tabArgs[0];
				colorData = new Color((float)colors[0], (float)colors[1], (float)colors[2], (float)colors[3]);

				string fromGuid = s_NetworkManager.NetworkController.INetworkableToGuid[from] as string;
				string localGuid = s_NetworkManager.NetworkController.INetworkableToGuid[this] as string;
				XKLog.Log(NetworkManager.Tag,"Receiving: '" + colorData.ToString() + "' from '" + fromGuid + " - I am '" + localGuid + "'");
				// Apply background color from network.
				ApplyBackgroundColorData(colorData);
			}
		}
		#endregion

		#region Data Applying
		/// <summary>
		/// Applies the background color data.
		/// </summary>
		/// <param name="color">Color.</param>
		private void	ApplyBackgroundColorData(Color color)
		{
			if (s_Camera != null)
				s_Camera.backgroundColor	= color;
			XKLog.Log(NetworkManager.Tag, "BackGroundColor updated to " + color.ToString());
		}
		#endregion
		#endregion

		public static INetworkable CreateTestObject(bool isLocalPlayer, bool isServer, PlayerData playerDatas)
		{
			s_Camera	= FindObjectOfType(typeof(Camera)) as Camera;
			if (s_NetworkManager == null)
				Singleton<NetworkManager>.GetInstance(out s_NetworkManager);
			if (s_NetworkManager == null)
				return null;
			GameObject obj		= s_NetworkManager.GameObject;
			NetworkColorAvatar avatar = obj.AddComponent<NetworkColorAvatar>();
			return avatar;
		}
	}
}
