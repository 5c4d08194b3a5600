/*
 * Finds games on the local network for a client. ListenServer binds a port in the lobby listen
 * range, where hosts announce their games. FindServer clears the list and broadcasts a one-byte
 * discovery query to every game port. Update collects received datagrams and parses each one with
 * ParseGameData. Each accepted game is added to Games unless it is already listed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using JalbeVio.Context;
using JalbeVio.Data;
using UnityEngine;

namespace JalbeVio.Net
{
	public class ClientController : XKObject
	{
		public delegate GameDataUDP CreateGameDataDlg(Hashtable datas);
		public static CreateGameDataDlg CreateGameData;
		
		NetworkControllerUDP	m_NetworkController = null;
		
		List<GameDataUDP>	m_Games = new List<GameDataUDP>();
		
		UdpState			m_BroadCastState = new UdpState();
		int					m_Port = NetworkControllerUDP.InvalidPort;
		List<byte[]>		m_Received = new List<byte[]>();

		
		public ClientController(NetworkControllerUDP controller)
		{
			m_NetworkController = controller;
		}
		
		public override void Update ()
		{
			base.Update();
			
			byte[] datagram;
			IPEndPoint from;
			while(m_BroadCastState.Receive(out datagram, out from))
			{
				lock(m_Received)
					m_Received.Add(datagram);
			}

			if(m_Received.Count > 0)
			{
				lock(m_Received)
				{
					foreach(byte[] game in m_Received)
					{
						GameDataUDP gameData = ParseGameData(game);
						// A game whose IP and port were already known was put into the list in
						// place of the old entry by ParseGameData, so Contains finds it and no
						// duplicate is added.
						if(gameData != null && m_Games.Contains(gameData) == false)
						{
							m_Games.Add(gameData);
						}
					}
					m_Received.Clear();
				}
			}
		}
		
		public List<GameDataUDP> Games 
		{
			get { return m_Games; }
		}
		
		// Binds a free lobby listen port, where hosts announce their games.
		public void ListenServer()
		{
			if(!m_BroadCastState.IsOpen)
				m_BroadCastState.Open(NetworkControllerUDP.BindAddress, NetworkControllerUDP.FirstListenPort, NetworkControllerUDP.LastListenPort);
			m_Port = m_BroadCastState.Port;
		}
		// Asks the hosts for their games at once (answered to the listen port) instead of waiting for their next announce.
		public void FindServer()
		{
			m_Games.Clear();
			IPAddress broadcast = IPAddress.Parse(NetworkControllerUDP.BroadcastAddress);
			for(int port = NetworkControllerUDP.FirstGamePort; port <= NetworkControllerUDP.LastGamePort; ++port)
				m_BroadCastState.Send(new byte[] { NetworkControllerUDP.c_DiscoveryQuery }, new IPEndPoint(broadcast, port));
		}
		public void StopBroadcastListener()
		{
			NetworkControllerUDP.CloseUdpState(m_BroadCastState);
			m_Port = NetworkControllerUDP.InvalidPort;
		}
		
		/// <summary>
		/// Returns null when the data is null, when the prefix does not match, when the hashtable
		/// fails to parse, when no CreateGameData factory is set, or when the version is
		/// incompatible.
		/// </summary>
		GameDataUDP ParseGameData(byte[] raw)
		{
			int i = 0;
			bool bParseError = true;
			byte[] gamePrefix = m_NetworkController.GamePrefixBytes;
			if(raw == null)
			{
				XKLog.Log("Warning", "received null data");
				return null;
			}
			
			if(raw.Length >= gamePrefix.Length)
			{
				bParseError = false;
				for(i = 0; i < gamePrefix.Length; ++i)
				{
					if(raw[i] != gamePrefix[i])
					{
						bParseError = true;
						break;
					}
				}
			}
			if(bParseError == true)
			{
                XKLog.Log("Warning", "ParseGameData - Invalid prefix, expected " + m_NetworkController.GamePrefix + ", got: " + Encoding.ASCII.GetString(raw, 0, Math.Min(raw.Length, gamePrefix.Length)));
                return null;
			}
			
			// After a full prefix match, i equals the prefix length, so the hashtable is read from
			// just after the prefix.
			Hashtable dico = TypedBinarySerializer.ParseBinaryHashtable(raw, ref i, out bParseError);
			if(dico == null || bParseError == true)
			{
				XKLog.Log("Warning", "ParseGameData - couldn't parse hashtable");
				return null;
			}

			if(CreateGameData == null)
			{
				XKLog.Log("Error", "ParseGameData - CreateGameData is null");
				return null;
			}
			GameDataUDP gameData = CreateGameData(dico);
			
			// check public version
			if(NetworkManager.IsVersionCompatible(gameData, Application.isEditor) == false)
			{
				// An incompatible game is dropped, but its versions are still passed on to the
				// update check.
				NetworkManager.CheckForUpdate(gameData.InternalNetVersion, gameData.ExternalNetVersion, gameData.DevGame);
				return null;
			}

			
			// update if we already know this game
			for(i = 0 ; i < m_Games.Count ; ++i)
			{
				if(m_Games[i].IP == gameData.IP && m_Games[i].Port == gameData.Port)
				{
					m_Games[i] = gameData;
					break;
				}
			}

			return gameData;
		}
	}
}
