/*
 * Carries the game over one UDP socket: a host binds its game socket through HostController, and a
 * client binds one port from the client range. Every datagram is a kind byte, then a typed-binary
 * ArrayList, then, for data, a raw payload. Joining is a handshake of Join, then Accepted with the
 * guids the host assigns, then AskExisting, then Existing and NewPlayer announcements, each passed
 * to the matching NetworkController callback. Update runs the host and client controllers, then
 * PollSocket enforces the join timeout and drains received datagrams. Peers are named by their
 * endpoint string, and m_EndPoints caches the endpoint for each guid until the connection closes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using JalbeVio.Data;

namespace JalbeVio.Net
{
	public abstract class NetworkControllerUDP: NetworkController
	{
		const int c_InvalidPort		= -1;
		const int c_MaxServers		= 4;// max servers to host and for each, max "AllowedConnections" players. May require firewall inbound rule to allow peers on a WAN
		const int c_ClientPortRange = 992;// client ports limited, a local network may not have too many connected devices
		const int c_AllowedConnexions = 256;

		/// <summary>
		/// Start replaces this with the machine's addresses; it stays loopback on iPhone, where
		/// Start returns early.
		/// </summary>
		List<string> m_LocalAddresses	= new List<string>(){"127.0.0.1"};
		
		HostController m_HostController;
		ClientController m_ClientController;

		// The address games are announced to and looked for at: loopback by default (this machine only); a host on a LAN
		// sets its broadcast address (e.g. through the JALBEVIO_BROADCAST environment variable). Sockets bind to loopback
		// when it is a loopback address, else to every interface.
		public static string BroadcastAddress = Environment.GetEnvironmentVariable("JALBEVIO_BROADCAST") ?? "127.0.0.1";
		public static IPAddress BindAddress
		{
			get { return IPAddress.IsLoopback(IPAddress.Parse(BroadcastAddress)) ? IPAddress.Loopback : IPAddress.Any; }
		}
		public static float JoinTimeOut = 5f;

		// Datagram kinds on the game socket. Each is the kind byte, then a typed-binary ArrayList (then, for Data, the raw payload).
		internal const byte c_DiscoveryQuery = (byte)'Q';
		enum EPacket : byte { Join = (byte)'J', Accepted = (byte)'A', AskExisting = (byte)'E', Existing = (byte)'X', NewPlayer = (byte)'N', ForceDisconnect = (byte)'K', Leave = (byte)'L', Data = (byte)'D' }

		// A host's game socket or a client's socket. Guids are the peers' endpoints as the host sees them ("ip:port").
		UdpState m_Socket = new UdpState();
		/// <summary>
		/// Cache of guid to endpoint, filled as peers speak or by parsing the guid, and emptied by
		/// CloseConnection.
		/// </summary>
		Dictionary<string, IPEndPoint> m_EndPoints = new Dictionary<string, IPEndPoint>();
		/// <summary>
		/// This side's guid as the host sees it; it is null until the server is created or Accepted
		/// arrives, and null again after CloseConnection.
		/// </summary>
		string m_LocalGuid = null;
		string m_ServerGuid = null;
		IPEndPoint m_ServerEndPoint = null;
		/// <summary>
		/// The time by which Accepted must arrive; -1 when no join is pending.
		/// </summary>
		float m_JoinDeadline = -1f;

		public static int InvalidPort
		{
			get{ return c_InvalidPort; }
		}
		/// <summary>
		/// The port blocks sit end to end from c_BasePort B: game ports B to B+3, listen ports B+4
		/// to B+7, client ports B+8 to B+999.
		/// </summary>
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

		public UdpState Socket
		{
			get { return m_Socket; }
		}

		public string LocalGuid
		{
			get { return m_LocalGuid; }
		}

		protected override void Awake()
		{
			base.Awake();
			// The CreateGameData hook is pointed at this controller's factory before the host and
			// client controllers are built.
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

			// Replaces the loopback default with the machine's addresses.
			m_LocalAddresses	= GetLocalIPAddresses();
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] [Obsolete("use CreateServer(bool, GameDataUDP, PlayerData) instead")]
		protected override void CreateServer(GameData gameData, PlayerData playerDatas)
		{
			throw new NotImplementedException("use CreateServer(bool, GameDataUDP, PlayerData) instead");
		}

		/// <summary>
		/// Joins all local addresses with '|' into gameData.IP, so addresses A and B give "A|B".
		/// The host's guid is the first address plus the game socket port, "A:port"; with no
		/// addresses it becomes ":port". If starting or listening fails, the server is killed and
		/// the method returns false.
		/// </summary>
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
			
			// ListenForClients runs only if StartServer succeeded, because || stops at the first
			// true operand.
			if(!m_HostController.StartServer(LANOnly, gameData) || 
			   !m_HostController.ListenForClients())
			{
				KillServer();
				
				OnCreateServerFailed();
				return false;
			}

			m_LocalGuid = ip.Split('|')[0] + ":" + m_Socket.Port;
			m_ServerGuid = m_LocalGuid;
			OnServerCreated(m_LocalGuid);
			return true;
		}

		// Binds a client port and asks the game's host to join (the host's first address, then the game port).
		protected bool ConnectToServer(GameDataUDP game, PlayerData playerDatas)
		{
			IPAddress address;
			// Returns false without sending when the game is null, its first address does not
			// parse, its port is invalid or no client port in the range can be opened.
			if(game == null || !IPAddress.TryParse(game.IP.Split('|')[0], out address) || game.Port == InvalidPort ||
			   !m_Socket.Open(BindAddress, FirstClientPort, LastClientPort))
				return false;
			// The override below stops the broadcast listener before the base method stores the
			// player data.
			ConnectToServer(game.InternalNetVersion, game.ExternalNetVersion, playerDatas);
			m_ServerEndPoint = new IPEndPoint(address, game.Port);
			// A true result only means the Join was sent; if no answer comes within JoinTimeOut
			// seconds, PollSocket reports it through OnJoinServerFailed.
			m_JoinDeadline = Time.realtimeSinceStartup + JoinTimeOut;
			SendPacket(EPacket.Join, m_ServerEndPoint, new ArrayList());
			return true;
		}
		
		protected override void ConnectToServer(int serverInternalVersion, int serverExternalVersion, PlayerData playerDatas)
		{
			// Scanning for games stops once a connection is attempted.
			if(m_ClientController != null)
			{
				m_ClientController.StopBroadcastListener();
			}
			
			base.ConnectToServer(serverInternalVersion, serverExternalVersion, playerDatas);
		}
		
		public override void StartGame()
		{
			base.StartGame();
			
			// Once the game starts the host stops listening for clients; ReactivateLobby starts
			// listening again.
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
			if(state != null)
				state.Close();
		}

		protected override void OnDestroy()
		{
			// Leave is sent while the socket is still open, before CloseConnection shuts it.
			SendLeave();
			CloseConnection();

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
			if(m_HostController != null)
			{
				m_HostController.Update();
			}
			// Socket polling comes after both controllers have updated, on every frame.
			PollSocket();
		}

		//----------------------------------------------------------------------------------------------
		// TRANSPORT - the join handshake and the messages over the UDP socket
		//----------------------------------------------------------------------------------------------

		void SendPacket(EPacket kind, IPEndPoint to, ArrayList items, byte[] tail = null)
		{
			// The datagram is the kind byte, then the serialized items, then the raw tail if there
			// is one.
			List<byte> datagram = new List<byte>();
			datagram.Add((byte)kind);
			datagram.AddRange(items.ToBinary(true));
			if(tail != null)
				datagram.AddRange(tail);
			m_Socket.Send(datagram.ToArray(), to);
		}

		/// <summary>
		/// Guids are "ip:port" strings, so an unknown guid that parses is cached as its own
		/// endpoint; anything else is logged and returns null.
		/// </summary>
		IPEndPoint EndPointOf(string guid)
		{
			IPEndPoint ep;
			if(guid == null)
				return null;
			if(m_EndPoints.TryGetValue(guid, out ep))
				return ep;
			if(IPEndPoint.TryParse(guid, out ep))
				return m_EndPoints[guid] = ep;
			XKLog.Log("Error", "NetworkControllerUDP - no address for guid " + guid);
			return null;
		}

		// Every peer's guid but mine.
		List<string> OtherGuids()
		{
			List<string> guids = new List<string>();
			foreach(object guid in m_Guids)
				if(guid.ToString() != m_LocalGuid)
					guids.Add(guid.ToString());
			return guids;
		}

		void PollSocket()
		{
			// A pending join ends once a local player exists; if the deadline passes first, the
			// socket closes and the join fails.
			if(m_JoinDeadline >= 0f)
			{
				if(m_LocalPlayer != null)
					m_JoinDeadline = -1f;
				else if(Time.realtimeSinceStartup > m_JoinDeadline)
				{
					m_JoinDeadline = -1f;
					XKLog.Log("Warning", "No answer from the server at " + m_ServerEndPoint);
					CloseConnection();
					OnJoinServerFailed();
					return;
				}
			}

			byte[] datagram;
			IPEndPoint from;
			// Handles at most 10000 datagrams per frame. Each one runs in its own try, so a
			// datagram that throws, for example on a bad cast of an item, is logged and the rest
			// still run.
			for(int count = 0; count < 10000 && m_Socket.Receive(out datagram, out from); ++count)
			{
				try
				{
					HandlePacket(datagram, from);
				}
				catch(Exception e)
				{
					XKLog.Log("Error", "NetworkControllerUDP - packet from " + from + " failed: " + e);
				}
			}
		}

		void HandlePacket(byte[] datagram, IPEndPoint from)
		{
			if(datagram.Length == 0)
				return;
			// Discovery queries carry no item list, so they are answered before any parsing.
			if(datagram[0] == c_DiscoveryQuery)
			{
				m_HostController.AnswerDiscovery(from);
				return;
			}
			// Parsing starts after the kind byte and advances index, so for Data the bytes after
			// the list are the payload.
			int index = 1;
			bool error;
			ArrayList items = TypedBinarySerializer.ParseBinary(datagram, ref index, out error) as ArrayList;
			if(error || items == null)
			{
				XKLog.Log("Warning", "NetworkControllerUDP - unreadable datagram from " + from);
				return;
			}
			bool isServer = m_LocalPlayer != null && m_LocalPlayer.IsServer;
			string sender = from.ToString();
			switch((EPacket)datagram[0])
			{
				case EPacket.Join:
					// Only a host answers Join, and only from an endpoint that is not yet a
					// player; that endpoint string becomes the new guid.
					if(isServer && !m_GuidToINetworkable.ContainsKey(sender))
					{
						m_EndPoints[sender] = from;
						OnServerReceiveConnection(sender);
					}
					break;
				case EPacket.Accepted:
					// Accepted counts only while joining and only from the host that was asked;
					// its items are this side's guid as the host sees it, then the host's guid.
					if(m_LocalPlayer == null && from.Equals(m_ServerEndPoint))
					{
						m_LocalGuid = (string)items[0];
						m_ServerGuid = (string)items[1];
						m_EndPoints[m_ServerGuid] = from;
						OnClientReceiveConnectionAccepted(m_LocalGuid, m_ServerGuid);
					}
					break;
				case EPacket.AskExisting:
					if(isServer && m_EndPoints.ContainsKey(sender))
						OnServerReceiveAskExistingPlayers(sender, new PlayerData((Hashtable)items[0]));
					break;
				case EPacket.Existing:
					if(from.Equals(m_ServerEndPoint))
						OnClientReceiveExistingPlayer((string)items[0], (string)items[1], (int)items[2] != 0, new PlayerData((Hashtable)items[3]));
					break;
				case EPacket.NewPlayer:
					if(from.Equals(m_ServerEndPoint))
						OnClientReceiveNewPlayer(m_LocalGuid, (string)items[0], new PlayerData((Hashtable)items[1]));
					break;
				case EPacket.ForceDisconnect:
					if(from.Equals(m_ServerEndPoint))
					{
						string guid = (string)items[0];
						EDisconnectionReason reason = (EDisconnectionReason)(int)items[1];
						// Before this side is a player, a disconnect that names it, or one that
						// arrives before it has a guid, is a refusal: the socket closes, the state
						// returns to the main menu and the reason is shown.
						if(m_LocalPlayer == null && (m_LocalGuid == null || guid == m_LocalGuid))
						{
							// refused while joining
							CloseConnection();
							m_NetState = ENetState.MainMenu;
							CleanConnectionData();
							NetworkManager.SpawnError(reason);
						}
						else
							OnClientReceiveForceDisconnect(guid, reason);
					}
					break;
				case EPacket.Leave:
				{
					string guid = (string)items[0];
					if(!m_GuidToINetworkable.ContainsKey(guid))
						break;
					// When the host leaves, the game ends for this side with LobbyOwnerLeft; any
					// other known guid is removed as a player.
					if(guid == m_ServerGuid)
					{
						XKLog.Log(NetworkManager.Tag, "The server left");
						Disconnect();
						NetworkManager.SpawnError(EDisconnectionReason.LobbyOwnerLeft);
					}
					else
					{
						OnPlayerLeave(guid);
						m_EndPoints.Remove(guid);
					}
					break;
				}
				case EPacket.Data:
				{
					if(m_LocalPlayer == null)
						break;	// not in the game yet (the host may ping us before it names us)
					// The items are the reference, the sender guid and the target guid, in the
					// order TransmitTo writes them.
					byte[] payload = new byte[datagram.Length - index];
					Buffer.BlockCopy(datagram, index, payload, 0, payload.Length);
					ReceiveDatas((string)items[0], payload, (string)items[1], (string)items[2]);
					break;
				}
			}
		}

		// To the target if any, else to the players the RPC mode names. On each, the message goes to the target's object,
		// else to the sender's own object (as an RPC on the sender's view). The local copy goes through the socket too, in order.
		protected override void SendData(NetData data)
		{
			base.SendData(data);
			if(m_LocalGuid == null || !m_Socket.IsOpen || m_LocalPlayer == null)
			{
				XKLog.Log(NetworkManager.Tag, "NetworkControllerUDP.SendData - not in a game yet, " + data.Reference + " dropped");
				return;
			}
			byte[] payload = data.Serialize();
			if(data.Target != null)
			{
				// The Hashtable indexer returns null for an unknown target, and the message is
				// then dropped.
				object target = m_INetworkableToGuid[data.Target];
				if(target == null)
				{
					XKLog.Log("Warning", "NetworkControllerUDP.SendData - unknown target, " + data.Reference + " dropped");
					return;
				}
				TransmitTo(target.ToString(), data.Reference, payload, target.ToString());
				return;
			}
			// The Others modes skip this side; the other modes include it, and that copy is
			// delivered through loopback. The loop runs over a copy of m_Guids.
			bool others = data.RPCMode == ERPCMode.Others || data.RPCMode == ERPCMode.OthersBuffered;
			foreach(object guid in m_Guids.ToArray())
			{
				if(!others || guid.ToString() != m_LocalGuid)
					TransmitTo(guid.ToString(), data.Reference, payload, m_LocalGuid);
			}
		}

		/// <summary>
		/// destination picks the endpoint, while toGuid is the guid written into the packet: the
		/// target for targeted sends, the sender for broadcasts. TransmitData is called first for
		/// each copy.
		/// </summary>
		void TransmitTo(string destination, string reference, byte[] payload, string toGuid)
		{
			TransmitData(reference, payload, m_LocalGuid, toGuid);
			IPEndPoint ep = destination == m_LocalGuid ? new IPEndPoint(IPAddress.Loopback, m_Socket.Port) : EndPointOf(destination);
			SendPacket(EPacket.Data, ep, new ArrayList { reference, m_LocalGuid, toGuid }, payload);
		}

		protected override void ServerSendConnectionAcceptation<T>(T guid)
		{
			base.ServerSendConnectionAcceptation(guid);
			// Tells the new client its guid and the host's guid, in the order the Accepted case
			// reads them.
			SendPacket(EPacket.Accepted, EndPointOf(guid.ToString()), new ArrayList { guid.ToString(), m_LocalGuid });
		}

		protected override void ClientAskExistingPlayers<T>(T guid, T serverGuid, PlayerData playerDatas)
		{
			base.ClientAskExistingPlayers(guid, serverGuid, playerDatas);
			// PlayerData is copied into a plain Hashtable for serialization, as in the other
			// player messages.
			SendPacket(EPacket.AskExisting, m_ServerEndPoint, new ArrayList { new Hashtable(playerDatas) });
		}

		protected override void ServerSendExistingPlayer<T>(T target, T guid, bool isServer, PlayerData playerDatas)
		{
			base.ServerSendExistingPlayer(target, guid, isServer, playerDatas);
			// isServer travels as 1 or 0, and the Existing case reads it back with != 0.
			SendPacket(EPacket.Existing, EndPointOf(target.ToString()), new ArrayList { target.ToString(), guid.ToString(), isServer ? 1 : 0, new Hashtable(playerDatas) });
		}

		protected override void ServerSendPlayerToOthers<T>(T guid, PlayerData playerDatas)
		{
			base.ServerSendPlayerToOthers(guid, playerDatas);
			foreach(string other in OtherGuids())
				SendPacket(EPacket.NewPlayer, EndPointOf(other), new ArrayList { guid.ToString(), new Hashtable(playerDatas) });
		}

		// To every client, and to the player itself (who may not be in the game yet).
		protected override void ServerSendForceDisconnectPlayerToOthers<T>(T guid, EDisconnectionReason reason)
		{
			base.ServerSendForceDisconnectPlayerToOthers(guid, reason);
			List<string> targets = OtherGuids();
			if(!targets.Contains(guid.ToString()))
				targets.Add(guid.ToString());
			foreach(string other in targets)
				SendPacket(EPacket.ForceDisconnect, EndPointOf(other), new ArrayList { guid.ToString(), (int)reason });
			// The endpoint is forgotten only after all sends, so it can still be resolved for the
			// message to that player.
			m_EndPoints.Remove(guid.ToString());
		}

		// Tells the others that we leave, then closes the socket.
		protected override void DisconnectInternal()
		{
			SendLeave();
			CloseConnection();
			base.DisconnectInternal();
		}

		void SendLeave()
		{
			// Sent only while in a game; peers ignore Leave for guids they do not know.
			if(m_Socket.IsOpen && m_LocalGuid != null && m_LocalPlayer != null)
			{
				foreach(string other in OtherGuids())
					SendPacket(EPacket.Leave, EndPointOf(other), new ArrayList { m_LocalGuid });
			}
		}

		void CloseConnection()
		{
			// Resets the socket and all join state, so the next host or join starts fresh.
			m_Socket.Close();
			m_EndPoints.Clear();
			m_LocalGuid = null;
			m_ServerGuid = null;
			m_ServerEndPoint = null;
			m_JoinDeadline = -1f;
		}
	}
}
