using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;

namespace JalbeVio.Net
{
	public abstract class NetworkControllerUDP: NetworkController
	{
		const int c_InvalidPort		= -1;
		const int c_MaxServers		= 4;// max servers to host and for each, max "AllowedConnections" players. May require firewall inbound rule to allow peers on a WAN
		const int c_ClientPortRange = 992;// client ports limited, a local network may not have too many connected devices
		const int c_AllowedConnexions = 256;

		List<string> m_LocalAddresses	= new List<string>(){"127.0.0.1"};
		
		HostController m_HostController;
		ClientController m_ClientController;

		public static int InvalidPort
		{
			get{ return c_InvalidPort; }
		}
		public static int FirstGamePort
		{
			get{ return c_BasePort;}
		}
		public static int LastGamePort
		{
			get{ return FirstGamePort + c_MaxServers - 1;}
		}
		public static int FirstListenPort
		{
			get{ return LastGamePort + 1;}
		}
		public static int LastListenPort
		{
			get{ return FirstListenPort + c_MaxServers - 1;}
		}
		public static int FirstClientPort
		{
			get{ return LastListenPort + 1;}
		}
		public static int LastClientPort
		{
			get{ return FirstClientPort + c_ClientPortRange - 1;}
		}
		public static int MaxServers
		{
			get{ return c_MaxServers;}
		}
		public static int AllowedConnections
		{
			get{ return c_AllowedConnexions;}
		}
		
		public List<string> LocalAddresses
		{
			get { return m_LocalAddresses; }
		}

		public HostController HostController
		{
			get { return m_HostController; }
		}

		public ClientController ClientController
		{
			get { return m_ClientController; }
		}

		protected override void Awake()
		{
			base.Awake();
			ClientController.CreateGameData = CreateGameDataUDP;
			
			m_HostController	= new HostController(this);
			m_ClientController	= new ClientController(this);
		}

		protected override void Start()
		{
			base.Start();
			
			if(Application.platform == RuntimePlatform.IPhonePlayer )
			{
				XKLog.Log("Error", "System.Net.Sockets can't be use on iphone");
				return;
			}

			m_LocalAddresses	= GetLocalIPAddresses();
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] [Obsolete("use CreateServer(bool, GameDataUDP, PlayerData) instead")]
		protected override void CreateServer(GameData gameData, PlayerData playerDatas)
		{
			throw new NotImplementedException("use CreateServer(bool, GameDataUDP, PlayerData) instead");
		}

		protected bool CreateServer(bool LANOnly, GameDataUDP gameData, PlayerData playerDatas)
		{
			string ip;
			if(m_LocalAddresses != null && m_LocalAddresses.Count>0)
			{
				ip		= m_LocalAddresses[0];
				for(int i=1 ; i<m_LocalAddresses.Count ; i++)
				{
					ip += ("|" + m_LocalAddresses[i]);
				}
			}
			else
			{
				XKLog.Log("Error", "Local addresses are empty");
				ip = "";
			}
			
			gameData.IP				= ip;

			base.CreateServer(gameData, playerDatas);
			
			if(!m_HostController.StartServer(LANOnly, gameData) || 
			   !m_HostController.ListenForClients())
			{
				KillServer();
				
				OnCreateServerFailed();
				return false;
			}

			return true;
		}
		
		protected override void ConnectToServer(int serverInternalVersion, int serverExternalVersion, PlayerData playerDatas)
		{
			if(m_ClientController != null)
			{
				m_ClientController.StopBroadcastListener();
			}
			
			base.ConnectToServer(serverInternalVersion, serverExternalVersion, playerDatas);
		}
		
		public override void StartGame()
		{
			base.StartGame();
			
			if(m_HostController != null)
			{
				m_HostController.StopListening();
			}
		}

		public override void ReactivateLobby()
		{
			base.ReactivateLobby();
			if(UnityEngineExtensions.IsValid(m_HostController, "NetworkController.HostController"))
			{
				m_HostController.ListenForClients();
			}
		}

		protected internal override void KillServer()
		{
			if(m_HostController != null)
			{
				m_HostController.StopListening();
			}
			base.KillServer();
		}

		public static void CloseUdpState(UdpState state)
		{
		}

		protected override void OnDestroy()
		{
			if(m_ClientController != null)
			{
				m_ClientController.StopBroadcastListener();
			}

			if(m_HostController != null)
			{
				m_HostController.StopListening();
			}
			
			base.OnDestroy();
		}
		
		//----------------------------------------------------------------------------------------------
		// COMMON METHODS - must return the appropriate derived class of GameDataUDP
		//----------------------------------------------------------------------------------------------

		protected abstract GameDataUDP CreateGameDataUDP(Hashtable data);

		//----------------------------------------------------------------------------------------------

		protected override void Update()
		{
			base.Update();
			
			if(m_ClientController != null)
			{
				m_ClientController.Update();
			}
		}
	}
}
