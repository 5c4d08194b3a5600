/*
 * Keeps the data shared between players of an asynchronous game in the int-keyed store inherited
 * from GameData, under the keys of EAsyncGameData. Each list or table has a property whose getter
 * returns null when the key is absent and whose setter removes the key when given null. The Add
 * and Update methods need that container to be set first: they log and return false while it is
 * null. Player tables are keyed by guid.ToString(), and the methods that add to a list or table
 * directly set m_State to m_DefaultModifiedState.
 */
using UnityEngine;
using System.Collections;
using JalbeVio;

namespace JalbeVio.Net 
{
	//put all your network data passed between players in this object
	public abstract class AsyncGameData : GameData 
	{
		// On revoie ce qu'il faut si on trouve le truc (Playerdatas pour l'instant)
		override protected object CheckEntry(System.Collections.DictionaryEntry entry) 
		{
			// Turns raw entries into typed objects; only int keys are checked, and any other entry
			// goes to the base class unchanged.
			if (entry.Key is int) 
			{
				// A PlayerDatas entry is converted only when its value is a Hashtable, otherwise
				// the base class handles it.
				if ((int)entry.Key == (int)EAsyncGameData.PlayerDatas && 
				    entry.Value is Hashtable) 
				{
					return new PlayerData((Hashtable)entry.Value);
				}
				else if ((int)entry.Key == (int)EAsyncGameData.RoundPlayerInfos) 
				{
					// The RoundPlayerInfos value must be an ArrayList, or this cast throws; one
					// list per round is kept in it.
					ArrayList list = (ArrayList)entry.Value;
					for(int i = 0; i < list.Count; ++i)
					{
						if (list[i] is Hashtable)
						{
							// Each Hashtable element is replaced in place by an XKHashtable
							// wrapper, so the same list is returned with its elements converted.
							list[i] = new XKHashtable( (Hashtable)list[i] );
						}
					}
					return list;
				}
			}
			return base.CheckEntry(entry);
		}
		
		/// <summary>
		/// Values are stored as int keys; Count is one past the last key.
		/// </summary>
		public enum EAsyncGameData 
		{
			PlayerDatas = 		18,
			PlayerGuids = 		19,
			StoredMessages =	20,
			GameEndedGuids =	21,
			RoundPlayerInfos = 	22,
			SeenGuids = 		23,
			
			Count = 24
		}

		// "PlayerGuids"
		public System.Collections.ArrayList PlayerGuids
		{
			get 
			{
				return GetValue<System.Collections.ArrayList>(EAsyncGameData.PlayerGuids, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.PlayerGuids);
				} 
				else 
				{
					SetValue(EAsyncGameData.PlayerGuids, value);
				}
			}
		}

		// "PlayerDatas"
		public XKHashtable PlayerDatas
		{
			get 
			{
				return GetValue<XKHashtable>(EAsyncGameData.PlayerDatas, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.PlayerDatas);
				} 
				else 
				{
					SetValue(EAsyncGameData.PlayerDatas, value);
				}
			}
		}
		
		// accesseur pour le player guid
		public PlayerData GetPlayerDatas(object guid) 
		{
			return GetPlayerDatas(guid, true);
		}
		public PlayerData GetPlayerDatas(object guid, bool log) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.GetPlayerDatas - guid is null");
				// GetPlayerDatas returns null for four cases: null guid, missing table, unknown
				// guid, or an entry that is not a PlayerData.
				return null;
			} 
			else 
			{
				XKHashtable h = PlayerDatas;
				if (h == null) 
				{
					XKLog.Log("Error", "GameData.GetPlayerDatas - PlayerDatas are not initialized yet!");
					return null;
				}
				// Keys are the string form, so a guid object and its ToString() reach the same
				// entry.
				string g = guid.ToString();
				if (!h.ContainsKey(g)) 
				{
					// The log flag only silences the unknown-guid case, for callers that test
					// membership; the other errors are always logged.
					if (log) 
					{
						XKLog.Log("Error", string.Format("GameData::GetPlayerDatas - The given guid ({0}) is unknwon", g));
					}
					return null;
				}
				else 
				{
					PlayerData v = (h[g] as PlayerData);
					if (v == null) 
					{
						if (h[g] == null) 
						{
							XKLog.Log("Error", "GameData::GetPlayerDatas - The player datas are not stored in a PlayerData and the entry is null");
						} 
						else 
						{
							XKLog.Log("Error", "GameData::GetPlayerDatas - The player datas are not stored in a PlayerData " + h[g].GetType());
						}
					}
					return v;
				}
			}
		}

		// "StoredMessages" 
		public XKHashtable StoredMessages
		{
			get 
			{
				return GetValue<XKHashtable>(EAsyncGameData.StoredMessages, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.StoredMessages);
				} 
				else 
				{
					SetValue(EAsyncGameData.StoredMessages, value);
				}
			}
		}
		/// <summary>
		/// Kept only on this instance, outside the shared store, so it is not part of the game
		/// data. Keys are the guid objects as passed, not their strings, so a guid and its string
		/// form count separately.
		/// </summary>
		private System.Collections.Hashtable m_StoredMessagesReadedCount = new System.Collections.Hashtable();

		public System.Collections.ArrayList GetStoredMessages(object guid) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.GetStoredMessages - guid is null");
				return null;
			} 
			else 
			{
				XKHashtable h = StoredMessages;
				if (h == null) 
				{
					XKLog.Log("Error", "GameData.GetStoredMessages - StoredMessages are not initialized yet!");
					return null;
				}
				string g = guid.ToString();
				if (!h.ContainsKey(g)) 
				{
					XKLog.Log("Error", string.Format("GameData::GetStoredMessages - The given guid ({0}) is unknwon", g));
					return null;
				} 
				else 
				{
					System.Collections.ArrayList v = (h[g] as System.Collections.ArrayList);
					if (v == null) 
					{
						if (h[g] == null) 
						{
							XKLog.Log("Error", "AsyncGameData::GetStoredMessages - The stored messages are not stored in an ArrayList and the entry is null");
						} 
						else 
						{
							XKLog.Log("Error", "AsyncGameData::GetStoredMessages - The stored messages are not stored in an ArrayList " + h[g].GetType());
						}
					}
					return v;
				}
			}
		}
		public int GetStoredMessageReadedCount(object guid) 
		{
			// A guid never set reads as 0 messages read.
			if (!m_StoredMessagesReadedCount.Contains(guid))
				return 0;
			return (int)m_StoredMessagesReadedCount[guid];
		}
		public void SetStoredMessagesReadedCount(object guid, int count) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.SetStoredMessagesReadedCount - guid is null");
			} 
			else 
			{
				m_StoredMessagesReadedCount[guid] = count;
			}
		}

		// "GameEndedGuids" 
		public System.Collections.ArrayList GameEndedGuids 
		{
			get 
			{
				return GetValue<System.Collections.ArrayList>(EAsyncGameData.GameEndedGuids, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.GameEndedGuids);
				} 
				else 
				{
					SetValue(EAsyncGameData.GameEndedGuids, value);
				}
			}
		}
		
		// "RoundPlayerInfos"
		public System.Collections.ArrayList RoundPlayerInfos
		{
			get 
			{
				return GetValue<System.Collections.ArrayList>(EAsyncGameData.RoundPlayerInfos, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.RoundPlayerInfos);
				} 
				else 
				{
					SetValue(EAsyncGameData.RoundPlayerInfos, value);
				}
			}
		}
		
		// "SeenGuids"
		public System.Collections.ArrayList SeenGuids
		{
			get 
			{
				return GetValue<System.Collections.ArrayList>(EAsyncGameData.SeenGuids, null);
			}
			set 
			{
				if (value == null) 
				{
					RemoveValue(EAsyncGameData.SeenGuids);
				} 
				else 
				{
					SetValue(EAsyncGameData.SeenGuids, value);
				}
			}
		}

		// Add Player guid
		public bool AddPlayerGuid(object guid) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddPlayerGuid - guid is null");
				return false;
			} 
			else 
			{
				System.Collections.ArrayList al = PlayerGuids;
				if (al == null) 
				{
					XKLog.Log("Error", "AsyncGameData.AddPlayerGuid - PlayerGuids are not initialized yet!");
					return false;
				} 
				else 
				{
					// A duplicate is ignored but still returns true; the modified state changes
					// only when a guid is really added. Contains uses Equals, so the guid is
					// compared as given, without ToString.
					if (!al.Contains(guid)) 
					{
						al.Add(guid);
						m_State = m_DefaultModifiedState;
					}
					return true;
				}
			}
		}

		// Update player datas
		public bool UpdatePlayerDatas(object guid, PlayerData pd) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.UpdatePlayerDatas - guid is null");
				return false;
			}
			XKHashtable htPlayerDatas = PlayerDatas;
			if (htPlayerDatas == null) 
			{
				XKLog.Log("Error", "AsyncGameData.UpdatePlayerDatas - PlayerDatas are not initialized yet!");
				return false;
			}
			// A null pd is logged and nothing is stored, yet the call still returns true; the
			// table's own SetValue handles the change, with no direct write to m_State here.
			if (pd == null) 
			{
				XKLog.Log("Error", "AsyncGameData.UpdatePlayerDatas - playerDatas in argument is null");
				return true;
			}
			htPlayerDatas.SetValue(guid.ToString(), pd);
			return true;
		}
		
		// Add empty stored message list for the guid
		public bool AddStoredMessages(object guid) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddStoredMessages - guid is null");
				return false;
			}
			XKHashtable h = StoredMessages;
			if (h == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddStoredDatas - StoredDatas are not initialized yet!");
				return false;
			} else {
				// Overwrites any existing list, so earlier messages for this guid are dropped.
				h[guid.ToString()] = new System.Collections.ArrayList();
				m_State = m_DefaultModifiedState;
				return true;
			}
		}

		// Add data to Player stored message list
		public bool AddStoredMessages(object guid, object datas) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddStoredMessages - guid is null");
				return false;
			}
			XKHashtable h = StoredMessages;
			if (h == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddStoredDatas - StoredDatas are not initialized yet!");
				return false;
			} 
			else 
			{
				System.Collections.ArrayList msgs = null;
				// Converting the guid to its string before Contains and the indexer keeps lookup
				// and storage on the same key.
				guid = guid.ToString();
				if (h.Contains(guid)) 
				{
					// An existing entry must be an ArrayList or this cast throws.
					msgs = (System.Collections.ArrayList)h[guid];
				} 
				else 
				{
					msgs = new System.Collections.ArrayList();
				}
				msgs.Add(datas);
				// Storing the list back is needed when it was just created; for an existing list
				// it stores the same object again.
				h[guid] = msgs;
				m_State = m_DefaultModifiedState;
				return true;
			}
		}

		// Add Game End
		public bool AddGameEndedGuid(object guid) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.AddGameEndedGuid - guid is null");
				return false;
			} 
			else 
			{
				System.Collections.ArrayList al = GameEndedGuids;
				if (al == null) 
				{
					XKLog.Log("Error", "AsyncGameData.AddGameEndedGuid - GameEndedGuids are not initialized yet!");
					return false;
				} 
				else 
				{
					if (!al.Contains(guid)) 
					{
						al.Add(guid);
						m_State = m_DefaultModifiedState;
					}
					return true;
				}
			}
		}

		// Update round player infos
		public bool UpdateRoundPlayerInfos(object guid, XKHashtable pi) 
		{
			if (guid == null) 
			{
				XKLog.Log("Error", "AsyncGameData.UpdateRoundPlayerInfos - guid is null");
				return false;
			} 
			else 
			{
				System.Collections.ArrayList al = RoundPlayerInfos;
				// An empty list counts as uninitialized because the update targets the last round.
				if (al == null || al.Count == 0) 
				{
					XKLog.Log("Error", "AsyncGameData.UpdateRoundPlayerInfos - RoundPlayerInfos are not initialized yet!");
					return false;
				} 
				else 
				{
					// Only the latest round, the last element, is updated; earlier rounds stay as
					// they are. E.g. with three rounds, index 2 gets the entry for this guid.
					XKHashtable h = al[al.Count - 1] as XKHashtable;
					if (h == null) 
					{
						if (al[al.Count - 1] == null) 
						{
							XKLog.Log("Error", "AsyncGameData::UpdateRoundPlayerInfos - The round player infos are not stored in a XKHashtable and the entry is null");
						} 
						else 
						{
							XKLog.Log("Error", "AsyncGameData::UpdateRoundPlayerInfos - The round player infos are not stored in a XKHashtable " + al[al.Count - 1].GetType());
						}
						return false;
					} 
					else 
					{
						// Replaces any earlier value for this guid in the round. The change goes
						// through the table's SetValue, with no direct write to m_State here.
						h.SetValue(guid.ToString(), pi);
						return true;
					}
				}
			}
		}
		
		
		/// <summary>
		/// These helpers cast the enum to int so the keys match the int keys that CheckEntry tests
		/// and the base class stores.
		/// </summary>
		private T GetValue<T>(EAsyncGameData key, T defaultValue) 
		{
			return GetValue<T>((int)key, defaultValue);
		}
		private void SetValue(EAsyncGameData key, object value) 
		{
			// Every property setter goes through this overload, so stored values get
			// m_DefaultModifiedState.
			SetValue(key, value, m_DefaultModifiedState);
		}
		private void SetValue(EAsyncGameData key, object value, XKHashtable.EState modifiedState) 
		{
			SetValue((int)key, value, modifiedState);
		}
		private void RemoveValue(EAsyncGameData key) 
		{
			Remove((int)key);
		}
	}
}
