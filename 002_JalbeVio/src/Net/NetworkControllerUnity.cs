/*
 * Concrete UDP controller whose game data is GameDataUnity; most of its overrides only forward to
 * NetworkControllerUDP. It adds a CreateServer that builds the game and player data from names, a
 * ConnectToServer that turns a failed immediate check into OnJoinServerFailed, and a StartGame
 * that raises ServerReadyToStart.
 */
using System.Collections;
using UnityEngine;
using JalbeVio.Net;

namespace JalbeVio.Net
{
	public class NetworkControllerUnity : NetworkControllerUDP
	{
		public const string c_ErrorServerFull	= "ServerFull";
		public const string c_ErrorServerLocked	= "ServerLocked";

		//----------------------------------------------------------------------------------------------
		// STATIC INIT METHODS - these static methods could be part of a ControllerFactory
		//----------------------------------------------------------------------------------------------

		protected override void Awake()
		{
			base.Awake();
		}

		public static NetworkControllerUnity CreateNetworkController(GameObject go)
		{
			// Adds the controller as a component, so its Awake runs and hooks up the game-data
			// factory.
			return go.AddComponent<NetworkControllerUnity>();
		}

		// for backward compatibility only
		public void CreateServer(bool LANOnly, string gameName, string playerName)
		{
			// The region comes from the controller's Region value, and skill points start at
			// NetworkManager.DefaultSkillPoint. Failures reach callers through
			// OnCreateServerFailed, which the UDP CreateServer calls.
			GameDataUnity game = new GameDataUnity();
			game.SetValue((int)GameData.EGameData.Name, gameName);
			game.SetValue((int)GameData.EGameData.Region, (int)Region);
			PlayerData playerDatas = new PlayerData();
			playerDatas.Name = playerName;
			playerDatas.SkillPoint = NetworkManager.DefaultSkillPoint;
			CreateServer(LANOnly, game, playerDatas);
		}

		public void ConnectToServer(GameDataUnity game, PlayerData playerDatas)
		{
			// A false return means nothing was sent, so the failure is reported here; a timeout is
			// reported later by PollSocket.
			if(!ConnectToServer((GameDataUDP)game, playerDatas))
				OnJoinServerFailed();
		}

		//----------------------------------------------------------------------------------------------
		// LAUNCH GAME / CLOSE LOCAL OBJECTS METHODS
		//----------------------------------------------------------------------------------------------

		public override void StartGame()
		{
			base.StartGame();
			
			// The callback is optional; nothing happens when none is set.
			if(NetworkController.ServerReadyToStart != null)
				NetworkController.ServerReadyToStart();
		}
		
		public void BroadcastNetworkPlayers()
		{
		}

		protected override void DisconnectInternal()
		{
			base.DisconnectInternal();
		}

		//----------------------------------------------------------------------------------------------
		// ABSTRACT METHODS DEFINITION - not open to derived classes				
		//----------------------------------------------------------------------------------------------

		protected override void OnRemotePlayerLeave<T>(T playerGuid, bool isServer)
		{
			base.OnRemotePlayerLeave(playerGuid, isServer);
		}

		protected override void SendData(NetData data)
		{
			base.SendData(data);
		}

		protected override void TransmitData<T>(string reference, byte[] buffer, T fromGuid, T toGuid)
		{
			base.TransmitData(reference, buffer, fromGuid, toGuid);
		}

		protected override void ClearPlayersData()
		{
			base.ClearPlayersData();
		}

		//----------------------------------------------------------------------------------------------
		// ABSTRACT METHOD DEFINITION - Methods that depend on network framework
		//----------------------------------------------------------------------------------------------

		protected override GameData CreateGameData(Hashtable table)
		{
			// Both factories return GameDataUnity, so game data built through either path has the
			// same type.
			return CreateGameDataUDP(table);
		}

		protected override GameDataUDP CreateGameDataUDP(Hashtable table)
		{
			return new GameDataUnity(table);
		}

		// network framework specific
		
		protected override void ServerSendConnectionAcceptation<T>(T guid)
		{
			base.ServerSendConnectionAcceptation(guid);
		}

		protected override void ServerSendExistingPlayer<T>(T target, T guid, bool isServer, PlayerData playerDatas)
		{
			base.ServerSendExistingPlayer(target, guid, isServer, playerDatas);
		}

		protected override void ServerSendPlayerToOthers<T>(T guid, PlayerData playerDatas)
		{
			base.ServerSendPlayerToOthers(guid, playerDatas);
		}

		protected override void ServerSendForceDisconnectPlayerToOthers<T>(T guid, EDisconnectionReason reason)
		{
			base.ServerSendForceDisconnectPlayerToOthers(guid, reason);
		}

		protected override void ClientAskExistingPlayers<T>(T guid, T serverGuid, PlayerData playerDatas)
		{
			base.ClientAskExistingPlayers(guid, serverGuid, playerDatas);
		}
	}
}
