/*
 * Keeps the roster of players in a networked game and the state every transport shares. Each
 * player object is registered under a guid in several lookup tables, which PushPlayer and
 * RemovePlayer keep in step, and the local and server players are also held in their own fields.
 * Derived controllers call CreateServer or ConnectToServer first, then CreateINetworkablePlayer as
 * peers arrive, and ClearPlayersData when they leave. Each LateUpdate sends dirty local player
 * infos and game data through virtual hooks, then commits them. The class also decides whether a
 * guid may join a game and attaches the chat sub-controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Context;
using JalbeVio.Net.Gui;

namespace JalbeVio.Net
{
	public abstract class NetworkControllerBase : XKBehaviour
	{
		[SerializeField]
		int m_InternalNetworkVersion = 39;
		[SerializeField]
		int m_ExternalNetworkVersion = NetworkManager.s_ExternalVersion;
		
		/// <summary>
		/// When true, CheckPlayerCanJoin no longer refuses a game because it is locked.
		/// </summary>
		[SerializeField]
		bool m_ShowLockedGames = false;
		
		// if not the data of the local game, this is the currently joined game
		protected GameData m_CurrentGame	= null;
		
		/// <summary>
		/// Set by CreateServer and ConnectToServer, and cleared by ClearPlayersData.
		/// </summary>
		protected PlayerData m_PlayerDatas	= null;

		// List of guids
		protected ArrayList m_Guids			= new ArrayList();

		// key: guid (value returned by GetGuid on each derived class) -> value: INetworkable
		// Contains all users
		protected Hashtable m_GuidToINetworkable = new Hashtable();

		// just a reference to server
		protected INetworkable m_ServerPlayer	= null;

		// just a reference to local player
		protected INetworkable m_LocalPlayer	= null;

		// Basic infos of the local player, these fields are cleaned after Disconnect() is called
		protected XKHashtable m_LocalPlayerInfos = null;

		/// <summary>
		/// A copy of the local infos that UpdatePlayerInfos takes only when the local player is the
		/// server; it is cleared with the other player data.
		/// </summary>
		protected XKHashtable m_LastLocalPlayerInfos = null;

		/// <summary>
		/// Created by the first ActivateChat call and set back to null by RemoveChat.
		/// </summary>
		protected ChatSubNetController			m_ChatController = null;

		/// <summary>
		/// Maps a guid's ToString() back to the guid object, so RemovePlayer can find the entries
		/// from the string in PlayerDatas.GUID even when guids are not strings.
		/// </summary>
		protected Hashtable m_StringToGuid = new Hashtable();
		/// <summary>
		/// Reverse of m_GuidToINetworkable; PushPlayer and RemovePlayer update both tables
		/// together.
		/// </summary>
		protected Hashtable m_INetworkableToGuid = new Hashtable();
		
		// used for common methods like CheckPlayerCanJoin
		// when a local networkable is created, there is no connection at this time
		// this make the guid to play with those networkable before any real connection is complete
		// Use AddFakeNetworkable to add one
		protected Hashtable m_INetworkableToFakeGuid = new Hashtable();
		/// <summary>
		/// Reverse of m_INetworkableToFakeGuid, keyed by the fake guid string; IsFakeUser looks up
		/// a guid's string form here.
		/// </summary>
		protected Hashtable m_FakeGuidToINetworkable = new Hashtable();

		public GameData CurrentGame
		{
			get { return m_CurrentGame; }
			set { m_CurrentGame = value; }
		}
		
		public int PlayerCount
		{
			// Counts every guid pushed, fake networkables included; CreateINetworkablePlayer
			// copies this count into GameData.ConnectedPlayers.
			get{ return m_Guids.Count; }
		}
		
		/// <summary>
		/// Returns the live list, not a copy, so changing it bypasses the other lookup tables.
		/// </summary>
		public ArrayList Guids
		{
			get{ return m_Guids; }
		}
		
		public Hashtable GuidToINetworkable
		{
			get{ return m_GuidToINetworkable; }
		}

		public Hashtable INetworkableToGuid
		{
			get{ return m_INetworkableToGuid; }
		}

		/// <summary>
		/// Returns null and logs an error when networkable is null or was never pushed.
		/// </summary>
		public object GetNetworkableGuid(INetworkable networkable)
		{
			if(networkable != null && m_INetworkableToGuid.ContainsKey(networkable))
			{
				return m_INetworkableToGuid[networkable];
			}
			
			XKLog.Log("Error", "Attempt to get the guid of an unknown networkable");
			return null;	
		}
		
		/// <summary>
		/// The position follows the order of PushPlayer calls; the result is -1 when the
		/// networkable has no guid.
		/// </summary>
		public int GetIdxInGuidsOf(INetworkable networkable)
		{
			object guid = GetNetworkableGuid(networkable);
			if(guid != null)
			{
				return m_Guids.IndexOf(guid);
			}
			
			return -1;
		}

		/// <summary>
		/// Compares by string form, so an int guid 3 matches the fake guid "3".
		/// </summary>
		public bool IsFakeUser<T>(T guid)
		{
			return m_FakeGuidToINetworkable.Contains(guid.ToString());
		}

		public bool ShowLockedGames
		{
			get { return m_ShowLockedGames; }
			set { m_ShowLockedGames = value; }
		}

		public XKHashtable LocalPlayerInfos
		{
			get { return m_LocalPlayerInfos; }
		}

		internal INetworkable LocalPlayer
		{
			get { return m_LocalPlayer; }
		}

		public ChatSubNetController ChatController
		{
			get { return m_ChatController; }
		}
        
		/// <summary>
		/// Runs after every Update, so the flush sees this frame's changes to player infos and game
		/// data.
		/// </summary>
		protected override void LateUpdate()
		{
			base.LateUpdate();
			
			CheckGameData();
		}

		public abstract bool IsAsync{ get; }
		
		public virtual void StartGame()
		{
			XKLog.Log(NetworkManager.Tag, "StartGame");
		}
		
		/// <summary>
		/// Only the hosting player unlocks the game, and that path reads m_CurrentGame, so it
		/// expects a current game.
		/// </summary>
		public virtual void ReactivateLobby()
		{
			if(m_LocalPlayer != null)
			{
				if(m_LocalPlayer.IsServer)
				{
					// Set the core networkmanager to not locked, in case it was in the previous game
					m_CurrentGame.Locked = false;
				}
			}
		}

		/// <summary>
		/// Runs the checks in a fixed order and returns the first reason that applies: null game,
		/// version, ban, lock, then room. A full game still admits a guid listed in ReservedGuids,
		/// or, when the game has private slots, one that CheckPlayerIsFriend accepts. Because the
		/// base CheckPlayerIsFriend returns true, a game with EmptySlots 0 and PrivateSlots 2
		/// answers None.
		/// </summary>
		public virtual EDisconnectionReason CheckPlayerCanJoin<T>(T guid, T friend, int internalVersion, int externalVersion, GameData game, 
			                                                      bool checkForUpdate = true, bool log = true)
		{
			// A missing game returns None, the same value as an accepted join, after logging.
			if(game == null)
			{
				XKLog.Log("Error", "CheckPlayerCanJoin failed, game is null - EDisconnectionReason.None is returned");
				return EDisconnectionReason.None;
			}

			// On a version mismatch, checkForUpdate makes NetworkManager check against the game's
			// own versions before the join is refused.
			if(!NetworkManager.IsVersionCompatible(internalVersion, externalVersion, log))
			{
				if(checkForUpdate)
					NetworkManager.CheckForUpdate(game.InternalNetVersion, game.ExternalNetVersion, game.DevGame);
				return EDisconnectionReason.BadVersion;
			}
			
			// Bans are matched on the guid's string form, while ReservedGuids below is searched
			// with the guid itself.
			if(game.BannedGuids != null && game.BannedGuids.Contains(guid.ToString()))
			{
				return EDisconnectionReason.Banned;
			}
			
			if(!m_ShowLockedGames && game.Locked)
			{
				return EDisconnectionReason.ConnectionFailed_GameStarted;
			}

			// HasEmptySlot is virtual so a transport can count slots its own way; the base version
			// tests EmptySlots > 0.
			if(!HasEmptySlot(game))
			{
				bool reservedUser = game.ReservedGuids != null && game.ReservedGuids.Contains(guid);
				bool privateUser = (game.PrivateSlots != 0) && CheckPlayerIsFriend(friend);
				
				if(!reservedUser && !privateUser)
					return EDisconnectionReason.Full;
			}
			
			return EDisconnectionReason.None;
		}
		
		/// <summary>
		/// The base version accepts every friend check, so any private slot lets a guid into a full
		/// game.
		/// </summary>
		protected virtual bool CheckPlayerIsFriend<T>(T guid)
		{
			return true;
		}

		protected virtual bool HasEmptySlot(GameData game)
		{
			return game.EmptySlots > 0;	
		}

		/// <summary>
		/// NetCtrl is set before Initialize so the sub-controller can reach this controller while
		/// it initializes.
		/// </summary>
		protected T AddSubNetController<T>() where T: SubNetControllerBase, new()
		{
			T subNetController		= ComponentContainer.AddXKComponent<T>(true); 
			subNetController.NetCtrl= this;
			subNetController.Initialize();
			return subNetController;
		}

		/// <summary>
		/// The first call creates the chat and restores earlier messages; later calls keep it and
		/// reset it only when asked. A renderer that is passed in gets wired in both directions;
		/// when none is passed, a default one is made only if the chat has no renderer yet.
		/// </summary>
		public ChatSubNetController ActivateChat(ChatSubNetRenderer r, bool reset)
		{
			if(m_ChatController == null)
			{
				m_ChatController = AddSubNetController<ChatSubNetController>();
				m_ChatController.CheckPreviousMessages();
			}
			else
			{
				if(reset)
					m_ChatController.Reset();
			}

			if(r != null)
			{
				r.ChatController		= m_ChatController;
				m_ChatController.Renderer = r;
			}
			else if(m_ChatController.Renderer == null)
			{
				m_ChatController.CreateDefaultRenderer();
			}

			return m_ChatController;
		}

		/// <summary>
		/// The field is set to null even when no chat existed, so a later ActivateChat builds a new
		/// one.
		/// </summary>
		public void RemoveChat()
		{
			if(m_ChatController != null)
				ComponentContainer.RemoveXKComponent<ChatSubNetController>(m_ChatController);
			m_ChatController = null;
		}
		
		/// <summary>
		/// Makes this the controller that NetworkManager reports as current, and stores the hosted
		/// game and the host's player data.
		/// </summary>
		protected virtual void CreateServer(GameData gameData, PlayerData playerDatas)
		{
			NetworkManager nwManager				= NetworkManager.Instance;
			nwManager.CurrentNetworkController		= this;
			m_PlayerDatas							= playerDatas;
			m_CurrentGame							= gameData;
		}

		/// <summary>
		/// Unlike CreateServer, this does not store a game; the version check here only logs its
		/// result.
		/// </summary>
		protected virtual void ConnectToServer(int serverInternalVersion, int serverExternalVersion, PlayerData playerDatas)
		{
			NetworkManager nwManager				= NetworkManager.Instance;
			nwManager.CurrentNetworkController		= this;
			NetworkManager.IsVersionCompatible(serverInternalVersion, serverExternalVersion, true);
			m_PlayerDatas							= playerDatas;
		}

		protected internal INetworkable ConvertFromGuidToINetworkable(object guid, string method)
		{
			return ConvertFromGuidToINetworkable(guid, method, "", false);
		}
		
		/// <summary>
		/// Logs two distinct failures: a guid that was never registered, and a guid registered with
		/// a null player. guidType goes in front of "Guid" in the message, and logAsWarning lowers
		/// the log level.
		/// </summary>
		protected internal INetworkable ConvertFromGuidToINetworkable(object guid, string method, string guidType, bool logAsWarning)
		{
			if(!m_GuidToINetworkable.ContainsKey(guid))
			{
				XKLog.Log(logAsWarning?"Warning":"Error", string.Format("{0} failed, {1}Guid: {2} is unknown", method, guidType, guid.ToString()));
				return null;
			}
			
			INetworkable networkable = (INetworkable) m_GuidToINetworkable[guid];
			if(networkable == null)
			{
				XKLog.Log(logAsWarning?"Warning":"Error", string.Format("{0} failed, {1}Guid: {2} is known but player is null", method, guidType, guid.ToString()));
			}
			return networkable;
		}

		/// <summary>
		/// Returns null before registering anything when the PlayerData is null, the guid is
		/// already known, a second server is requested or the CreatePlayer callback is missing. On
		/// success the player is pushed under playerGuid, stored as local and/or server, and the
		/// game's ConnectedPlayers is set to the new PlayerCount.
		/// </summary>
		protected INetworkable CreateINetworkablePlayer<T>(bool isLocalPlayer, bool isServer, T playerGuid, PlayerData playerDatas)
		{
			if(playerDatas == null)
			{
				XKLog.Log("Error", "CreateINetworkablePlayer - PlayerDatas is null");
				return null;
			}
			
			if(m_GuidToINetworkable.ContainsKey(playerGuid))
			{
				XKLog.Log("Error", "CreateINetworkablePlayer - Player already exist in m_GuidToINetworkable: " + playerDatas.ToString());
				return null;
			}
			
			if(m_ServerPlayer != null && isServer == true)
			{
				XKLog.Log("Error", "CreateINetworkablePlayer - A Server already exist");
				return null;
			}

			if(NetworkManager.CreatePlayer == null)
			{
				XKLog.Log("Error", "CreateINetworkablePlayer - CreatePlayer Callback function is not yet defined");
				return null;
			}
			
			// An Id of -1 means no id is assigned yet; the player takes the lowest id that no
			// known player uses.
			if(playerDatas.Id == -1)
			{
				playerDatas.Id = FindAvailableId();
			}

			INetworkable networkablePlayer = NetworkManager.CreatePlayer(isLocalPlayer, isServer, playerDatas);
			if(networkablePlayer != null)
			{
				// The callback may return an object already registered under another guid; that
				// object is rejected before any table is touched.
				if(m_INetworkableToGuid.ContainsKey(networkablePlayer))
				{
					XKLog.Log("Error", "CreateINetworkablePlayer - Player already exist in m_INetworkableToGuid: " + playerDatas.ToString());
					return null;
				}
				networkablePlayer.SetLocalServer(isLocalPlayer, isServer);
				networkablePlayer.PlayerDatas			= playerDatas;
				
				PushPlayer(playerGuid, networkablePlayer);
				
				if(isLocalPlayer == true)
				{
					m_LocalPlayer = networkablePlayer;
				}
				
				if(isServer == true)
				{
					m_ServerPlayer = networkablePlayer;
				}

				if(m_CurrentGame == null)
				{
					XKLog.Log("Error", "CurrentGame is null, connected players field not updated");
				}
				else
				{
					m_CurrentGame.ConnectedPlayers = PlayerCount;
				}
				
				XKLog.Log(NetworkManager.Tag, "CreateINetworkablePlayer - isServer: " + isServer + " - isLocalPlayer: " + isLocalPlayer + " - user: " + playerDatas.ToString());
			}
			else
			{
				XKLog.Log("Error", "CreateINetworkablePlayer - NetworkManager.CreatePlayer failed. The given callback returned null");
			}
			
			return networkablePlayer;
		}

		// Consider this as the local user - this method can only be called from a NetworkController
		internal void AddFakeNetworkable(INetworkable networkable)
		{
			// The fake guid is written into PlayerDatas.GUID so that RemovePlayer can later find
			// the entries by that string.
			object guid = CreateFakeGuid(networkable);
			if(guid == null)
			{
				XKLog.Log("Error", "NetworkControllerBase.AddFakeNetworkable - CreateFakeGuid returned null");
				return;
			}

			string fakeGuid = guid.ToString();
			networkable.PlayerDatas.GUID = fakeGuid;
			if(m_GuidToINetworkable.ContainsKey(guid))
			{
				XKLog.Log("Error", "NetworkControllerBase.AddFakeNetworkable - Guid is already known: " + guid);
				return;
			}

			PushPlayer(guid, networkable);

			// register the networkable with its fake guid
			m_INetworkableToFakeGuid.Add(networkable, fakeGuid);
			m_FakeGuidToINetworkable.Add(fakeGuid, networkable);
		}

		// Consider this as the local user - this method can only be called from a NetworkController
		internal virtual void RemoveFakeNetworkable(INetworkable networkable)
		{
			// Removal goes through PlayerDatas.GUID, which AddFakeNetworkable set to the fake
			// guid.
			RemovePlayer(networkable);

			// unregister the networkable from fake guid
			if(m_INetworkableToFakeGuid.Contains(networkable))
			{
				object fakeGuid = m_INetworkableToFakeGuid[networkable];
				m_INetworkableToFakeGuid.Remove(networkable);
				m_FakeGuidToINetworkable.Remove(fakeGuid);
			}
			else
			{
				XKLog.Log("Error", "RemoveFakeNetworkable failed, the networkable was unknown - " + networkable);
			}
		}
		
		/// <summary>
		/// The default fake guid is the player's Id as a string; for example, Id 2 gives "2".
		/// </summary>
		protected virtual object CreateFakeGuid(INetworkable networkable)
		{
			return networkable.PlayerDatas.Id.ToString();
		}

		/// <summary>
		/// Tests a guid against the current game, using the guid as its own friend id, with no
		/// update check and no logging.
		/// </summary>
		protected EDisconnectionReason CheckPlayerCanJoin<T>(T guid)
		{
			return CheckPlayerCanJoin(guid, guid, 39, NetworkManager.s_ExternalVersion, m_CurrentGame, false, false);
		}

		/// <summary>
		/// Pushing the same guid again overwrites the three tables but keeps a single entry in
		/// m_Guids, and logs a warning.
		/// </summary>
		protected virtual void PushPlayer(object playerGuid, INetworkable networkablePlayer)
		{
			m_GuidToINetworkable[playerGuid]					= networkablePlayer;
			m_StringToGuid[playerGuid.ToString()]				= playerGuid;
			m_INetworkableToGuid[networkablePlayer]				= playerGuid;
			
			if(m_Guids.Contains(playerGuid))
			{				
				XKLog.Log("Warning", "CreateINetworkablePlayer - Guids list already contains the guid");
			}
			else
			{
				m_Guids.Add(playerGuid);
			}
		}

		// finds the first id available in all the players we know.
		private int FindAvailableId()
		{
			// With n known players, the candidates 0..n are built and each player's Id is removed,
			// so at least one candidate remains. For example, three players with Ids 0, 2 and 3
			// leave [1], so the result is 1.
			int i;
			List<int> ids = new List<int>();
			for(i=0 ; i<m_Guids.Count+1 ; i++)
			{
				ids.Add(i);
			}
			
			for(i=0 ; i<m_Guids.Count ; i++)
			{
				INetworkable networkablePlayer	= (INetworkable)m_GuidToINetworkable[m_Guids[i]] ;
				ids.Remove(networkablePlayer.PlayerDatas.Id);
			}
			return ids[0];
		}

		/// <summary>
		/// Looks up the guid from the player's GUID string; if that string is empty or unknown,
		/// nothing is removed and an error is logged. m_LocalPlayer and m_ServerPlayer are not
		/// changed.
		/// </summary>
		private void RemovePlayer(INetworkable networkablePlayer)
		{
			string stringGuid	= networkablePlayer.PlayerDatas.GUID;
			object guid			= string.IsNullOrEmpty(stringGuid) ? null : m_StringToGuid[stringGuid];
			if(!string.IsNullOrEmpty(stringGuid) && guid != null)
			{
				m_StringToGuid.Remove(stringGuid);
				m_Guids.Remove(guid);
				m_GuidToINetworkable.Remove(guid);
				m_INetworkableToGuid.Remove(networkablePlayer);
			}
			else
			{
				XKLog.Log("Error", "NetworkControllerBase.RemovePlayer failed - stringGuid: " + stringGuid + " - playerGuid: " + guid);
			}
		}

		//----------------------------------------------------------------------------------------------
		// COMMON METHODS
		//----------------------------------------------------------------------------------------------

		protected virtual void ClearPlayersData()
		{	
			// Drops every player reference and empties every lookup table, then unregisters this
			// controller from NetworkManager.
			m_LocalPlayer				= null;
			m_ServerPlayer				= null;

			m_PlayerDatas				= null;
			m_CurrentGame				= null;
			m_LocalPlayerInfos			= null;
			m_LastLocalPlayerInfos		= null;
			
			m_Guids.Clear();
			m_GuidToINetworkable.Clear();
			m_INetworkableToGuid.Clear();
			m_StringToGuid.Clear();

			m_INetworkableToFakeGuid.Clear();
			m_FakeGuidToINetworkable.Clear();
			
			NetworkManager nwManager			= NetworkManager.Instance;
			nwManager.CurrentNetworkController	= null;
		}

		public abstract void SendNetData(NetData data);

		public abstract void Disconnect();

		/// <summary>
		/// Drops the first idx bytes and shrinks the array. For example, a 10-byte buffer with idx
		/// 3 keeps bytes 3 to 9 as a 7-byte array.
		/// </summary>
		protected static void KeepEffectiveDatas(ref byte[] buffer, int idx)
		{
			int length = buffer.Length;
			Buffer.BlockCopy(buffer, idx, buffer, 0, length - idx);
			Array.Resize(ref buffer, length - idx);
		}

		protected void CheckGameData()
		{
			// Player infos are flushed before game data.
			CheckLocalPlayerInfos();
			CheckGameDataState();
		}
		
		private void CheckLocalPlayerInfos()
		{
			if(m_LocalPlayerInfos == null)
			{
				return;
			}
			
			// IsClean is false when values have changed since the last Commit; the base
			// SendPlayerInfos commits, so each change is sent once.
			if(!m_LocalPlayerInfos.IsClean)
			{
				SendPlayerInfos(JalbeVio.Context.Const.ENetDirection.ClientToServer, m_LocalPlayerInfos, GetNetworkableGuid(m_LocalPlayer));
			}
		}

		/// <summary>
		/// Sends pi for the local player without storing it; m_LocalPlayerInfos is set later by
		/// UpdatePlayerInfos. When infos already exist and clearPreviousPlayerInfos is false,
		/// nothing is sent.
		/// </summary>
		public void AddLocalPlayerInfos(XKHashtable pi, bool clearPreviousPlayerInfos)
		{
			if(m_LocalPlayer == null)
			{
				XKLog.Log("Error", "NetworkController::AddLocalPlayerInfos - The local player is null");
				return;
			}
			
			if(m_LocalPlayerInfos != null)
			{
				if(clearPreviousPlayerInfos)
				{
					m_LocalPlayerInfos = null;
				}
				else
				{
					return;
				}
			}
			
			object guid = GetNetworkableGuid(m_LocalPlayer);
			if(guid != null)
			{
				SendPlayerInfos(JalbeVio.Context.Const.ENetDirection.ClientToServer, pi, guid);
			}
		}
		
		/// <summary>
		/// Derived transports do the sending; the base version only commits the infos, which marks
		/// them clean.
		/// </summary>
		protected virtual void SendPlayerInfos(JalbeVio.Context.Const.ENetDirection dir, XKHashtable infos, object senderGuid)
		{
			infos.Commit();
		}
		
		/// <summary>
		/// The game keeps its own copy of pi, and nothing else changes if the game rejects the
		/// update. Guids are compared by string form to detect the local player.
		/// </summary>
		protected void UpdatePlayerInfos(object guid, XKHashtable pi)
		{
			if(m_CurrentGame == null || m_LocalPlayer == null)
			{
				return;
			}
			
			object localGuid = GetNetworkableGuid(m_LocalPlayer);
			if(!m_CurrentGame.UpdatePlayerInfos(guid, new XKHashtable(pi)))
			{
				return;
			}

			if(localGuid != null && guid != null && localGuid.ToString() == guid.ToString())
			{
				m_LocalPlayerInfos = pi;

				INetworkable networkable = (INetworkable)m_GuidToINetworkable[guid];
				if(m_LocalPlayerInfos != null &&
				   networkable != null &&
				   networkable.IsServer)
				{
					m_LastLocalPlayerInfos = new XKHashtable(pi);
				}
			}
		}
		
		protected virtual void CheckGameDataState()
		{
			if(m_LocalPlayer == null)
			{
				return;
			}
			
			if(m_CurrentGame == null)
			{
				XKLog.Log("Warning", "CheckGameDataState: local player is not null but current game is");
				return;
			}
			
			// The steps run in the order send, commit, notify, so the same changes are not sent
			// again on the next frame.
			if(!m_CurrentGame.IsClean)
			{
				SendGameData();
				m_CurrentGame.Commit();

				OnGameDatasUpdated();
			}
		}

		protected virtual void SendGameData()
		{
		}

		protected virtual void OnGameDatasUpdated()
		{
		}
	}
}
