/*
 * Hosts a game on the LAN through the controller's shared socket. StartServer binds a free game
 * port and records it in the game. ListenForClients turns announcing on if the socket is open.
 * Update then broadcasts the game to every lobby listen port once per second. AnswerDiscovery
 * builds each announcement from the game prefix and the game's binary data.
 */
using System.Collections.Generic;
using System.Net;
using JalbeVio.Context;
using JalbeVio.Data;
using UnityEngine;

namespace JalbeVio.Net
{
	public class HostController : XKObject
	{
		const float c_BroadcastPeriod = 1f;

		NetworkControllerUDP			m_NetworkController = null;
		GameDataUDP						m_CurrentGame = null;
		bool							m_Listening = false;
		float							m_NextBroadcast = 0f;
		
		
		public HostController(NetworkControllerUDP controller)
		{
			m_NetworkController = controller;
		}

		// Binds the first free game port and writes it in the game's data.
		public bool StartServer(bool LANOnly, GameDataUDP game)
		{
			m_CurrentGame = game;
			UdpState socket = m_NetworkController.Socket;
			if(!socket.Open(NetworkControllerUDP.BindAddress, NetworkControllerUDP.FirstGamePort, NetworkControllerUDP.LastGamePort))
				return false;
			// The client tells games apart by this port together with the IP.
			game.SetValue((int)GameDataUDP.EGameData.Port, socket.Port);
			XKLog.Log(NetworkManager.Tag, "Server on port " + socket.Port + ", announced to " + NetworkControllerUDP.BroadcastAddress);
			return true;
		}

		// Announces the game on the lobby listen ports, and answers the clients' queries.
		public bool ListenForClients()
		{
			m_Listening = m_NetworkController.Socket.IsOpen;
			// A zero time makes the first Update after this broadcast at once.
			m_NextBroadcast = 0f;
			return m_Listening;
		}
		
		public void StopListening()
		{
			m_Listening = false;
		}

		public bool IsListening
		{
			get { return m_Listening; }
		}

		public override void Update()
		{
			base.Update();
			if(m_Listening && Time.realtimeSinceStartup >= m_NextBroadcast)
			{
				m_NextBroadcast = Time.realtimeSinceStartup + c_BroadcastPeriod;
				IPAddress broadcast = IPAddress.Parse(NetworkControllerUDP.BroadcastAddress);
				for(int port = NetworkControllerUDP.FirstListenPort; port <= NetworkControllerUDP.LastListenPort; ++port)
					AnswerDiscovery(new IPEndPoint(broadcast, port));
			}
		}

		// The game prefix then the game's data, as ClientController.ParseGameData reads them.
		internal void AnswerDiscovery(IPEndPoint to)
		{
			// The controller's current game is preferred over the one given to StartServer.
			GameDataUDP game = (m_NetworkController.CurrentGame as GameDataUDP) ?? m_CurrentGame;
			if(!m_Listening || game == null)
				return;
			List<byte> datagram = new List<byte>(m_NetworkController.GamePrefixBytes);
			datagram.AddRange(game.ToBinary(true));
			m_NetworkController.Socket.Send(datagram.ToArray(), to);
		}
	}
}
