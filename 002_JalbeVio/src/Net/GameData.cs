/*
 * Describes a game as a hashtable keyed by the integer values of EGameData. Typed properties read
 * each key with a default and write it with a modification state. The states used are Dirty,
 * Clean, Updated, the current state or the default modified state. Player infos form a nested
 * table keyed by guid.ToString(). Slot availability is worked out from max, connected, private and
 * reserved counts. Only the parameterless constructor fills in the version, name and dev-game
 * defaults. A game built from a received table keeps the values it was given.
 */
using JalbeVio.Data;
using System.Collections;
using System.Collections.Generic;
namespace JalbeVio.Net
{
	public abstract class GameData : XKHashtable
	{
		public enum EGameData
		{
			UniqueGameName,
			Name,
			InternalNetVersion,
			ExternalNetVersion,
			Ping,
			Region,
			SkillPoint,
			MaxPlayers,
			ConnectedPlayers,
			PrivateSlots,
			ReservedGuids,
			Locked,
			AutoStart,
			BannedGuids,
			RemainingGameTime,
			DevGame,
			PlayersInfos,
			AdditionalSettings,
			Count
		}
		private static int	s_DefaultMaxPlayers = 8;
		private static int	s_DefaultPrivateSlots = 0;
		
		public string UniqueGameName 
		{
			get { return GetValue<string>(EGameData.UniqueGameName, ""); }
			private set { SetValue(EGameData.UniqueGameName, value, EState.Dirty); }
		}
		public string Name
		{ 
			get	{ return GetValue<string>(EGameData.Name, ""); }
		}
		public int InternalNetVersion
		{
			get { return GetValue<int>(EGameData.InternalNetVersion, 0); }
			set { SetValue(EGameData.InternalNetVersion, value, EState.Clean); }
		}
		public int ExternalNetVersion
		{
			get { return GetValue<int>(EGameData.ExternalNetVersion, 0); }
			set { SetValue(EGameData.ExternalNetVersion, value, EState.Clean); }
		}
		public int Ping 
		{
			get { return GetValue<int>(EGameData.Ping, 0); }
			// The ping is written with the current state, so the table's modification state stays
			// as it is.
			set { SetValue(EGameData.Ping, value, m_State); }
		}
		public ERegion Region
		{
			get { return (ERegion)GetValue<int>(EGameData.Region, 0); }
		}
		public int SkillPoint
		{
			get { return GetValue<int>(EGameData.SkillPoint, NetworkManager.DefaultSkillPoint); }
			set { SetValue(EGameData.SkillPoint, value, EState.Updated); }
		}
		public int MaxPlayers
		{
			get { return GetValue<int>(EGameData.MaxPlayers, s_DefaultMaxPlayers);  }
			set { SetValue(EGameData.MaxPlayers, value); }
		}
		public int ConnectedPlayers
		{
			// When the value is unset, the game counts its creator as connected.
			get { return GetValue<int>(EGameData.ConnectedPlayers, 1);  }
			set { SetValue(EGameData.ConnectedPlayers, value); }
		}
		
		public int PrivateSlots
		{
			get { return GetValue<int>(EGameData.PrivateSlots, s_DefaultPrivateSlots); }
		}
		
		public ArrayList ReservedGuids
		{
			get { return GetValue<ArrayList>(EGameData.ReservedGuids, null); }
		}
		
		/// <summary>
		/// This method return the number of players who can join the game. The slots may be reserved.
		/// </summary>
		public int EmptySlots
		{
			get 
			{
				// Example: with 8 max, 3 connected, 1 private slot and 2 reserved guids, this
				// gives 2. The result can go below zero.
				int nbReserved = (ReservedGuids == null) ? 0 : ReservedGuids.Count;
				return MaxPlayers - ConnectedPlayers - PrivateSlots - nbReserved;
			}
		}
		public virtual bool IsAvailable
		{
			get { return Locked == false && EmptySlots > 0; }
		}
		
		public bool Locked
		{
			get
			{	
				// Stored as an int, 1 for locked and 0 for unlocked.
				return GetValue<int>(EGameData.Locked, 0) != 0;
			}
			set 
			{ 
				SetValue(EGameData.Locked, value?1:0, EState.Updated);
			}
		}
		
		public ArrayList BannedGuids
		{
			get { return GetValue<ArrayList>(EGameData.BannedGuids, null); }
			set 
			{ 
				// Assigning null removes the key instead of storing a null entry.
				if(value == null)
				{
					RemoveValue(EGameData.BannedGuids);
				}
				else
				{
					SetValue(EGameData.BannedGuids, value, m_State); 
				}
			}
		}
		public bool DevGame 
		{
			get 
			{ 
				// When unset, a game counts as a dev game when running in the editor.
				return GetValue<int>(EGameData.DevGame, UnityEngine.Application.isEditor.ToInt()) != 0; 
			}
			set 
			{ 
				SetValue(EGameData.DevGame, value?1:0, EState.Dirty); 
			}
		}
		
		public XKHashtable PlayersInfos
		{
			get { return GetValue<XKHashtable>(EGameData.PlayersInfos, null); }
		}
		
		/// <summary>
		/// Logs and returns null for a null guid, a missing PlayersInfos table, an unknown guid, or
		/// an entry that is not an XKHashtable.
		/// </summary>
		public XKHashtable GetPlayerInfos(object guid)
		{
			if(guid == null)
			{
				XKLog.Log("Error", "GameData.GetPlayerInfos - guid is null");
				return null;
			}
			XKHashtable playersInfos = PlayersInfos;
			if(playersInfos == null)
			{
				XKLog.Log("Error", "GameData.GetPlayerInfos - PlayersInfos are not initialized yet!");
				return null;
			}
			string key = guid.ToString();
			if(playersInfos.ContainsKey(key) == false)
			{
				XKLog.Log("Error", string.Format("GameData::GetPlayerInfos - The given guid ({0}) is unknwon", key));
				return null;
			}
			XKHashtable infos = playersInfos[key] as XKHashtable;
			if(infos == null)
			{
				if(playersInfos[key] == null)
				{
					XKLog.Log("Error", "GameData::GetPlayerDatas - The player infos are not stored in a XKHashtable and the entry is null");
				}
				else
				{
					XKLog.Log("Error", "GameData::GetPlayerDatas - The player infos are not stored in a XKHashtable " + playersInfos[key].GetType());
				}
			}
			return infos;
		}
		
		public bool HasPlayerInfos(object playerGuid)
		{
			XKHashtable playersInfos = PlayersInfos;
			return playersInfos != null 
				&& playerGuid != null 
				&& playersInfos.Contains(playerGuid.ToString());
		}
		
		public XKHashtable AdditionalSettings
		{
			get { return GetValue<XKHashtable>(EGameData.AdditionalSettings, null); }
			set { SetValue(EGameData.AdditionalSettings, value, m_State); }
		}
		
		public bool UpdatePlayerInfos(object guid, XKHashtable pi)
		{
			if(guid == null)
			{
				XKLog.Log("Error", "GameData.UpdatePlayerInfos - guid is null");
				return false;
			}
			XKHashtable playersInfos = PlayersInfos;
			if(playersInfos == null)
			{
				XKLog.Log("Error", "GameData.UpdatePlayerInfos - PlayersInfos are not initialized yet!");
				return false;
			}

			// Adds or replaces the entry for the guid's string form. It fails only when the guid
			// or the PlayersInfos table is missing.
			playersInfos.SetValue(guid.ToString(), pi);
			return true;
		}
		public void RemovePlayerInfos(object guid)
		{
			if(guid == null)
			{
				XKLog.Log("Error", "GameData.RemovePlayerInfos - guid is null");
				return;
			}
			XKHashtable playersInfos = PlayersInfos;
			if(playersInfos == null)
			{
				XKLog.Log("Error", "GameData::RemovePlayerInfos - PlayersInfos are not initialized!");
				return;
			}
			string key = guid.ToString();
			if(playersInfos.ContainsKey(key) == false)
			{
				XKLog.Log("Error", string.Format("GameData::RemovePlayerInfos - The given guid ({0}) is unknwon - {1}", key, CollectionSerializer.ToJson(playersInfos, false)));
				return;
			}
			playersInfos.Remove(key);
			// A removal marks the game with the default modified state.
			m_State = m_DefaultModifiedState;
		}
		
		/// <summary>
		/// Guids are stored as strings, without duplicates. The list is assigned back so that a
		/// newly created list is stored in the table.
		/// </summary>
		public void AddBannedGuid(object guid)
		{
			if(guid == null)
			{
				XKLog.Log("Error", "GameData.AddBannedGuid - guid is null");
				return;
			}
			ArrayList list = BannedGuids;
			if(list == null)
			{
				list = new ArrayList();
			}
			string strGuid = guid.ToString();
			if(list.Contains(strGuid) == false)
			{
				list.Add(strGuid);
			}
			BannedGuids = list;
		}
		
		private T GetValue<T>(EGameData key, T defaultValue) 
		{
			return GetValue<T>((int)key, defaultValue);
		}
		private void SetValue(EGameData key, object value)
		{
			SetValue(key, value, m_DefaultModifiedState);
		}
		private void SetValue(EGameData key, object value, EState modifiedState)
		{
			SetValue((int)key, value, modifiedState);
		}
		private void RemoveValue(EGameData key)
		{
			Remove((int)key);
		}
		
		private void SetDefaults()
		{
			InternalNetVersion = 39;
			ExternalNetVersion = NetworkManager.s_ExternalVersion;
			UniqueGameName = NetworkManager.UniqueGameName;
			DevGame = UnityEngine.Application.isEditor;
		}
		
		protected GameData() : base() 
		{
			SetDefaults();
		}
		protected GameData(Hashtable table) : base(table) 
		{}
		
		public override string ToString() 
		{
			// Starts with 1 or 0 for the locked flag, followed directly by the name.
			return string.Format("{0}{1}(ping:{2} skill:{3})", Locked.ToInt(), Name, Ping, SkillPoint);
		}
	}
}
