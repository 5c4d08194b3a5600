/*
 * Runs turn-based (asynchronous) games, where nothing goes directly between peers: everything
 * lives in the current AsyncGameData, which holds player guids, per-round player tables, stored
 * messages and per-player data. Outgoing data is appended to the local player's stored messages.
 * When a new game state arrives, OnGameUpdated works out which players joined or left and then
 * dispatches every stored message not yet read. Server creation builds fresh game tables and
 * carries the round list over from the game recorded by OnNextRound. Leaving and round removal
 * edit those same tables. A leave during the first round is finished by Disconnect, which relies
 * on the m_LeavingGame flag.
 */
using JalbeVio.Context;
using JalbeVio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace JalbeVio.Net
{
	public abstract class AsyncNetworkController : NetworkControllerBase
	{
		public delegate void NetworkEventDlg();
		private const float c_GameCheckInterval = 1f;
		public static NetworkEventDlg ServerCreated;
		public static NetworkEventDlg ServerJoined;
		public static NetworkEventDlg EnterInGameEvent;
		public static NetworkEventDlg GameUpdatedEvent;
		/// <summary>
		/// Counts down only while a reload is flagged. It starts at -1, so the first flagged reload
		/// runs on that frame, and each later one waits for one second of flagged frames.
		/// </summary>
		private float m_GameCheckTimer = -1f;
		private bool m_ReloadGameNeeded;
		/// <summary>
		/// -1 means the round is unknown, and round-based methods then fall back to the last round
		/// in RoundPlayerInfos.
		/// </summary>
		private int m_CurrentRoundIndex = -1;
		/// <summary>
		/// Set when the local player leaves during round 0. Disconnect then cleans the player out
		/// of the game, and ClearPlayersData resets the flag.
		/// </summary>
		private bool m_LeavingGame;
		/// <summary>
		/// Game recorded by OnNextRound. OnServerCreated takes its round list and settings from it,
		/// and OnRemoveRound restores tables from it when a round empties.
		/// </summary>
		protected AsyncGameData m_PreviousGame;
		public sealed override bool IsAsync
		{
			get
			{
				return true;
			}
		}
		public int CurrentRoundIndex
		{
			get
			{
				return this.m_CurrentRoundIndex;
			}
		}
		public abstract void UpdateGame();
		protected override void Update()
		{
			base.Update();
			if (this.m_ReloadGameNeeded)
			{
				this.m_GameCheckTimer -= UnityEngine.Time.deltaTime;
				if (this.m_GameCheckTimer < 0f)
				{
					this.m_GameCheckTimer = 1f;
					this.m_ReloadGameNeeded = false;
					this.UpdateGame();
				}
			}
		}
		protected override void ClearPlayersData()
		{
			base.ClearPlayersData();
			this.m_PreviousGame = null;
			this.m_CurrentRoundIndex = -1;
			this.m_LeavingGame = false;
		}
		/// <summary>
		/// A message is not sent anywhere; it is stored in the game as the reference string, then
		/// the target's guid string, then the typed buffer. ReceiveNotYetReadedMessages on each
		/// client reads it back in that order.
		/// </summary>
		public override void SendNetData(NetData data)
		{
			List<byte> list = new List<byte>();
			list.AddRange(BinarySerializer.SerializeB(data.Reference));
			if (data.Target != null)
			{
				string value = (string)this.m_INetworkableToGuid[data.Target];
				list.AddRange(BinarySerializer.SerializeB(value));
			}
			else
			{
				// An empty target guid makes each receiver deliver the message to its own local
				// player.
				list.AddRange(BinarySerializer.SerializeB(""));
			}
			list.AddRange(TypedBinarySerializer.ToBinary(data.Buffer));
			object index = this.m_INetworkableToGuid[this.m_LocalPlayer];
			((AsyncGameData)this.m_CurrentGame).AddStoredMessages(index, new System.Collections.ArrayList(list));
		}
		public override EDisconnectionReason CheckPlayerCanJoin<T>(T guid, T friend, int internalVersion, int externalVersion, GameData game, bool checkForUpdate, bool log)
		{
			EDisconnectionReason eDisconnectionReason = base.CheckPlayerCanJoin<T>(guid, friend, internalVersion, externalVersion, game, checkForUpdate, log);
			// A full game still lets a guid back in when that guid is already among its players,
			// so members can rejoin their own game.
			if (eDisconnectionReason == EDisconnectionReason.Full && ((AsyncGameData)game).PlayerGuids.Contains(guid))
			{
				return EDisconnectionReason.None;
			}
			return eDisconnectionReason;
		}
		public override void Disconnect()
		{
			// Only a player who left during round 0 is removed from the game's tables here. This
			// must happen before ClearPlayersData, which drops the guid mapping and resets the
			// flag.
			if (this.m_LeavingGame)
			{
				AsyncGameData asyncGame = (AsyncGameData)this.m_CurrentGame;
				object guid = this.m_INetworkableToGuid[this.m_LocalPlayer];
				this.OnPlayerLeave(guid);
				this.CleanPlayer<object>(asyncGame, guid);
			}
			this.CheckGameData();
			this.ClearPlayersData();
		}
		public void EndGame()
		{
			if (this.m_LocalPlayer == null || this.m_CurrentGame == null)
			{
				return;
			}
			AsyncGameData asyncGame = (AsyncGameData)this.m_CurrentGame;
			object guid = this.m_INetworkableToGuid[this.m_LocalPlayer];
			this.OnEndGame<object>(asyncGame, guid);
		}
		/// <summary>
		/// Takes the local player out of the current round, or out of the whole game when that
		/// round is round 0 and the player is its only entry.
		/// </summary>
		public void RemoveRound()
		{
			if (this.m_LocalPlayer == null || this.m_CurrentGame == null)
			{
				return;
			}
			AsyncGameData asyncGameData = (AsyncGameData)this.m_CurrentGame;
			object guid = this.m_INetworkableToGuid[this.m_LocalPlayer];
			int num = this.m_CurrentRoundIndex;
			// Example: with 3 rounds stored and the index unknown (-1), round 2 is used.
			if (num < 0)
			{
				num = asyncGameData.RoundPlayerInfos.Count - 1;
			}
			if (num == 0)
			{
				XKHashtable xKHashtable = (XKHashtable)asyncGameData.RoundPlayerInfos[num];
				if (xKHashtable.Count == 1 && xKHashtable.ContainsKey(guid))
				{
					this.LeaveGame();
					return;
				}
			}
			this.OnRemoveRound<object>(asyncGameData, guid);
		}
		public void LeaveGame()
		{
			if (this.m_LocalPlayer == null || this.m_CurrentGame == null)
			{
				return;
			}
			AsyncGameData asyncGameData = (AsyncGameData)this.m_CurrentGame;
			object guid = this.m_INetworkableToGuid[this.m_LocalPlayer];
			this.OnLeaveGame<object>(guid, asyncGameData);
			// Leaving during round 0 is completed later by Disconnect.
			if (this.m_CurrentRoundIndex == 0)
			{
				this.m_LeavingGame = true;
			}
		}
		/// <summary>
		/// Unlike LeaveGame, this also removes the guid from every round's player table.
		/// </summary>
		public void CompleteLeaveGame()
		{
			if (this.m_LocalPlayer == null || this.m_CurrentGame == null)
			{
				return;
			}
			AsyncGameData asyncGameData = (AsyncGameData)this.m_CurrentGame;
			object guid = this.m_INetworkableToGuid[this.m_LocalPlayer];
			this.OnCompleteLeaveGame<object>(guid, asyncGameData);
			if (this.m_CurrentRoundIndex == 0)
			{
				this.m_LeavingGame = true;
			}
		}
		protected void OnConnectionFailed(EDisconnectionReason reason)
		{
			if (this.m_LocalPlayer != null && this.m_INetworkableToGuid.ContainsKey(this.m_LocalPlayer))
			{
				this.OnPlayerLeave(this.m_INetworkableToGuid[this.m_LocalPlayer]);
			}
			this.ClearPlayersData();
			NetworkManager.SpawnError(reason);
		}
		protected void OnEnterInGame()
		{
			if (AsyncNetworkController.EnterInGameEvent != null)
			{
				AsyncNetworkController.EnterInGameEvent();
			}
		}
		/// <summary>
		/// Fills a newly created game with the creator as its only player. The creator gets an
		/// empty stored-message list, its pending player data, and empty ended and seen lists. The
		/// creator is then registered locally as a server player, and the ServerCreated and
		/// EnterInGame events are raised.
		/// </summary>
		protected void OnServerCreated<T>(T guid)
		{
			AsyncGameData asyncGameData = (AsyncGameData)this.m_CurrentGame;
			if (this.m_PreviousGame != null && this.m_PreviousGame.AdditionalSettings != null)
			{
				asyncGameData.AdditionalSettings = this.m_PreviousGame.AdditionalSettings;
			}
			System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
			arrayList.Add(guid);
			asyncGameData.PlayerGuids = arrayList;
			XKHashtable value = new XKHashtable();
			value[guid] = new System.Collections.ArrayList();
			asyncGameData.StoredMessages = value;
			XKHashtable value2 = new XKHashtable();
			value2[guid] = this.m_PlayerDatas;
			asyncGameData.PlayerDatas = value2;
			asyncGameData.GameEndedGuids = new System.Collections.ArrayList();
			System.Collections.ArrayList arrayList2 = null;
			// Rounds continue from the previous game. Example: if the previous game had 2 rounds,
			// the new round table is appended at index 2, and that becomes the current round.
			if (this.m_PreviousGame != null)
			{
				arrayList2 = this.m_PreviousGame.RoundPlayerInfos;
			}
			if (arrayList2 == null)
			{
				arrayList2 = new System.Collections.ArrayList();
			}
			XKHashtable value3 = new XKHashtable();
			XKHashtable xKHashtable = new XKHashtable
			{
				{
					guid,
					value3
				}
			};
			arrayList2.Add(xKHashtable);
			asyncGameData.RoundPlayerInfos = arrayList2;
			this.m_CurrentRoundIndex = arrayList2.Count - 1;
			asyncGameData.SeenGuids = new System.Collections.ArrayList();
			this.OnPlayerEnter(true, true, guid, this.m_PlayerDatas);
			// The pending player data now belongs to the game's PlayerDatas table and the new
			// player, so the field is cleared.
			this.m_PlayerDatas = null;
			if (AsyncNetworkController.ServerCreated != null)
			{
				AsyncNetworkController.ServerCreated();
			}
			this.OnEnterInGame();
		}
		protected void OnNextRound(AsyncGameData gameData)
		{
			this.m_PreviousGame = gameData;
		}
		/// <summary>
		/// Compares the players known locally with the game's player list. Example: if A and B are
		/// known and the game lists A and C, then C enters as a remote non-server player and B
		/// leaves. Unread messages are then delivered and GameUpdatedEvent is raised.
		/// </summary>
		protected void OnGameUpdated(AsyncGameData gameData)
		{
			// Starts from a copy so that removing the still-present guids leaves only the players
			// who have gone.
			System.Collections.ArrayList arrayList = (System.Collections.ArrayList)this.m_Guids.Clone();
			System.Collections.ArrayList playerGuids = gameData.PlayerGuids;
			for (int i = 0; i < playerGuids.Count; i++)
			{
				object obj = playerGuids[i];
				if (this.m_GuidToINetworkable.ContainsKey(obj))
				{
					arrayList.Remove(obj);
				}
				else
				{
					// A listed guid that has no player data yet is not entered.
					PlayerData playerDatas = gameData.GetPlayerDatas(obj);
					if (playerDatas != null)
					{
						this.OnPlayerEnter(false, false, obj, playerDatas);
					}
				}
			}
			for (int j = 0; j < arrayList.Count; j++)
			{
				this.OnPlayerLeave(arrayList[j]);
			}
			if (gameData.ConnectedPlayers != this.PlayerCount)
			{
				XKLog.Log("Error", string.Format("ConnectedPlayers ({0}) != PlayerCount ({1})", gameData.ConnectedPlayers.ToString(), this.PlayerCount.ToString()));
			}
			this.ReceiveNotYetReadedMessages();
			if (AsyncNetworkController.GameUpdatedEvent != null)
			{
				AsyncNetworkController.GameUpdatedEvent();
			}
		}
		protected void OnEndGame<T>(AsyncGameData asyncGame, T guid)
		{
			XKLog.Log(NetworkManager.Tag, "OnEndGame");
			asyncGame.AddGameEndedGuid(guid);
		}
		/// <summary>
		/// Removes the guid from the current round's table. If that empties the round, the round is
		/// dropped and the game's player, message and data tables are restored from m_PreviousGame.
		/// Otherwise only this player's entries are cleaned. A missing round list, round table or
		/// previous game makes it fall back to LeaveGame.
		/// </summary>
		protected void OnRemoveRound<T>(AsyncGameData asyncGame, T guid)
		{
			XKLog.Log(NetworkManager.Tag, "OnRemoveRound");
			if (!UnityEngineExtensions.IsValid(asyncGame, "AsyncGame"))
			{
				return;
			}
			System.Collections.ArrayList roundPlayerInfos = asyncGame.RoundPlayerInfos;
			if (roundPlayerInfos == null)
			{
				this.LeaveGame();
				return;
			}
			int num = this.m_CurrentRoundIndex;
			if (num < 0)
			{
				num = asyncGame.RoundPlayerInfos.Count - 1;
			}
			XKHashtable xKHashtable = (XKHashtable)roundPlayerInfos[num];
			if (!UnityEngineExtensions.IsValid(xKHashtable, "RoundPlayerInfos[" + num))
			{
				this.LeaveGame();
				return;
			}
			xKHashtable.Remove(guid);
			if (xKHashtable.Count == 0)
			{
				if (!UnityEngineExtensions.IsValid(this.m_PreviousGame, "PreviousGame"))
				{
					this.LeaveGame();
					return;
				}
				roundPlayerInfos.RemoveAt(num);
				asyncGame.RoundPlayerInfos = roundPlayerInfos;
				asyncGame.GameEndedGuids = this.m_PreviousGame.GameEndedGuids;
				asyncGame.SeenGuids = this.m_PreviousGame.SeenGuids;
				asyncGame.PlayerGuids = this.m_PreviousGame.PlayerGuids;
				asyncGame.StoredMessages = this.m_PreviousGame.StoredMessages;
				asyncGame.PlayerDatas = this.m_PreviousGame.PlayerDatas;
				return;
			}
			asyncGame.RoundPlayerInfos = roundPlayerInfos;
			this.CleanPlayer<T>(asyncGame, guid);
		}
		protected void OnLeaveGame<T>(T guid, AsyncGameData gameData)
		{
			XKLog.Log(NetworkManager.Tag, "OnLeaveGame");
			System.Collections.ArrayList playerGuids = gameData.PlayerGuids;
			if (playerGuids != null)
			{
				playerGuids.Remove(guid);
				gameData.PlayerGuids = playerGuids;
			}
		}
		protected virtual void OnCompleteLeaveGame<T>(T guid, AsyncGameData gameData)
		{
			XKLog.Log(NetworkManager.Tag, "OnCompleteLeaveGame");
			System.Collections.ArrayList playerGuids = gameData.PlayerGuids;
			if (playerGuids != null)
			{
				playerGuids.Remove(guid);
				gameData.PlayerGuids = playerGuids;
			}
			playerGuids = gameData.RoundPlayerInfos;
			for (int i = 0; i < playerGuids.Count; i++)
			{
				((XKHashtable)playerGuids[i]).Remove(guid);
			}
			gameData.RoundPlayerInfos = playerGuids;
		}
		/// <summary>
		/// Removes the guid from the ended, seen, stored-message and player-data tables. Each
		/// collection is assigned back to its property after the change.
		/// </summary>
		private void CleanPlayer<T>(AsyncGameData asyncGame, T guid)
		{
			System.Collections.ArrayList gameEndedGuids = asyncGame.GameEndedGuids;
			if (gameEndedGuids != null)
			{
				gameEndedGuids.Remove(guid);
				asyncGame.GameEndedGuids = gameEndedGuids;
			}
			gameEndedGuids = asyncGame.SeenGuids;
			if (gameEndedGuids != null)
			{
				gameEndedGuids.Remove(guid);
				asyncGame.SeenGuids = gameEndedGuids;
			}
			XKHashtable storedMessages = asyncGame.StoredMessages;
			if (storedMessages != null)
			{
				storedMessages.Remove(guid);
				asyncGame.StoredMessages = storedMessages;
			}
			storedMessages = asyncGame.PlayerDatas;
			if (storedMessages != null)
			{
				storedMessages.Remove(guid);
				asyncGame.PlayerDatas = storedMessages;
			}
		}
		/// <summary>
		/// If the networkable player cannot be created, the whole connection fails through
		/// OnConnectionFailed.
		/// </summary>
		private void OnPlayerEnter(bool isLocal, bool isServer, object guid, PlayerData playerDatas)
		{
			INetworkable networkable = this.CreateINetworkablePlayer<object>(isLocal, isServer, guid, playerDatas);
			if (networkable == null)
			{
				this.OnConnectionFailed(EDisconnectionReason.ConnectionFailed_INetworkable);
				return;
			}
			networkable.OnEnter();
		}
		/// <summary>
		/// Each sender guid has a read counter. Only messages from that index up to the count taken
		/// at the start are dispatched, and then the counter moves to that count. Example: with 5
		/// stored and 3 read, messages 3 and 4 are delivered and the counter becomes 5.
		/// </summary>
		private void ReceiveNotYetReadedMessages()
		{
			AsyncGameData asyncGameData = (AsyncGameData)this.m_CurrentGame;
			System.Collections.ArrayList playerGuids = asyncGameData.PlayerGuids;
			if (!UnityEngineExtensions.IsValid(playerGuids, "PlayerGuids"))
			{
				return;
			}
			for (int i = 0; i < playerGuids.Count; i++)
			{
				object obj = playerGuids[i];
				if (UnityEngineExtensions.IsValid(obj, "guid"))
				{
					System.Collections.ArrayList storedMessages = asyncGameData.GetStoredMessages(obj);
					if (UnityEngineExtensions.IsValid(storedMessages, "storedMessagesByGuid " + obj))
					{
						int count = storedMessages.Count;
						for (int j = asyncGameData.GetStoredMessageReadedCount(obj); j < count; j++)
						{
							byte[] array = (byte[])((System.Collections.ArrayList)storedMessages[j]).ToArray(typeof(byte));
							if (UnityEngineExtensions.IsValid(array, "datas"))
							{
								int num = 0;
								BinarySerializer.UnSerializeB(array, ref num, out string text);
								BinarySerializer.UnSerializeB(array, ref num, out string text2);
								// The offset past both header strings is handed over before the
								// array reaches ReceiveData.
								NetworkControllerBase.KeepEffectiveDatas(ref array, num);
								INetworkable networkable;
								if (string.IsNullOrEmpty(text2))
								{
									networkable = this.m_LocalPlayer;
								}
								else
								{
									networkable = this.ConvertFromGuidToINetworkable(text2, "ReceiveNotYetReadedMessages");
								}
								if (networkable != null)
								{
									networkable.ReceiveData(text, array, networkable);
								}
							}
						}
						asyncGameData.SetStoredMessagesReadedCount(obj, count);
					}
				}
			}
		}
		/// <summary>
		/// Drops the guid from every lookup, including the string-keyed one, which is keyed by
		/// guid.ToString(). It then sets ConnectedPlayers from the remaining count and removes the
		/// player's infos from the game.
		/// </summary>
		private void OnPlayerLeave(object guid)
		{
			INetworkable networkable = this.ConvertFromGuidToINetworkable(guid, "OnPlayerLeave", "", true);
			if (networkable != null)
			{
				networkable.OnLeave();
				this.m_INetworkableToGuid.Remove(networkable);
			}
			this.m_Guids.Remove(guid);
			this.m_GuidToINetworkable.Remove(guid);
			this.m_StringToGuid.Remove(guid.ToString());
			if (this.m_CurrentGame == null)
			{
				XKLog.Log("Error", "CurrentGame is null, connected players field not updated");
				return;
			}
			this.m_CurrentGame.ConnectedPlayers = this.PlayerCount;
			if (this.m_CurrentGame.PlayersInfos != null)
			{
				this.m_CurrentGame.RemovePlayerInfos(guid);
			}
		}
		protected override void SendPlayerInfos(JalbeVio.Context.Const.ENetDirection dir, XKHashtable infos, object senderGuid)
		{
			base.SendPlayerInfos(dir, infos, senderGuid);
			// The infos are also recorded for the sender locally.
			this.UpdatePlayerInfos(senderGuid, infos);
		}
	}
}
