#if XKT
using System;
using System.Collections;
using System.Net.Sockets;

using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.Net
{
    [Serializable]
    public class PlayerData : XKHashtable
    {
        private enum EPlayerData
        {
            InternalNetVersion = 0,
            ExternalNetVersion = 1,
            Id = 2,
            Name = 3,
            SkillPoint = 4,
            GUID = 5
        }

        private const int   c_LastPingCount = 3;
        private const int   c_DefaultPing = 30;

        //~StartC#
        public delegate void PingUpdatedDlg();
        //~EndC#

        [SerializeField] private string m_Name = "";
        [SerializeField] private int    m_SkillPoint;
        [SerializeField] private int    m_SmoothPing = c_DefaultPing;
        private int[]                   m_LastPing = new int[c_LastPingCount];
        private int                     m_LastPingIdx;
        private int                     m_CurrentLastPingCount;

        public PingUpdatedDlg           PingUpdated;

        #region Class methods
        public PlayerData()
        {
            InternalNetVersion = NetworkManager.c_InternalVersion;
            ExternalNetVersion = NetworkManager.s_ExternalVersion;
        }

        public PlayerData(Hashtable table) : base(table)
        {
        }

        protected override object CheckEntry(DictionaryEntry entry)
        {
            if (entry.Key is int && ((int)entry.Key) == 3 && entry.Value is string)
                return (StringUtf16)(string)entry.Value;

            return base.CheckEntry(entry);
        }
        #endregion
        #region Public methods
        public override string ToString()
        {
            return Name + "(" + m_SkillPoint.ToString() + " - " + m_SmoothPing + ")";
        }

        public void SetPing(int milliseconds)
        {
            if (milliseconds <= 0)
                milliseconds = 1;
            m_LastPing[m_LastPingIdx] = milliseconds;
            m_LastPingIdx = (m_LastPingIdx + 1) % c_LastPingCount;
            if (m_CurrentLastPingCount < c_LastPingCount)
                m_CurrentLastPingCount++;

            m_SmoothPing = 0;
            int index = m_LastPingIdx - 1 + c_LastPingCount;
            for (int i = 0; i < m_CurrentLastPingCount; i++)
                m_SmoothPing += m_LastPing[(index - i) % c_LastPingCount];

            m_SmoothPing /= m_CurrentLastPingCount;

            if(PingUpdated != null)
                PingUpdated();
        }
        #endregion

        #region Public properties
        public int Id
        {
            get { return GetValue<int>(EPlayerData.Id, -1); }
            set { SetValue(EPlayerData.Id, value); }
        }

        public int InternalNetVersion
        {
            get { return GetValue<int>(EPlayerData.InternalNetVersion, 0); }
            private set { SetValue(EPlayerData.InternalNetVersion, value); }
        }

        public int ExternalNetVersion
        {
            get { return GetValue<int>(EPlayerData.ExternalNetVersion, 0); }
            private set { SetValue(EPlayerData.ExternalNetVersion, value); }
        }

        public string Name
        {
            get { return (string)GetValue(EPlayerData.Name, (StringUtf16)StringUtf16.Empty); }
            set
            {
                SetValue(EPlayerData.Name, (StringUtf16)value);
                m_Name = Name;
            }
        }

        public string GUID
        {
            get { return GetValue<string>(EPlayerData.GUID, ""); }
            internal set { SetValue(EPlayerData.GUID, value); }
        }

        public int SkillPoint
        {
            get { return GetValue<int>(EPlayerData.SkillPoint, 0); }
            set
            {
                SetValue(EPlayerData.SkillPoint, value);
                m_SkillPoint = value;
            }
        }

        public int PingAsMilliseconds
        {
            get { return m_SmoothPing; }
        }

        public bool ReachLastPingCount
        {
            get { return (m_CurrentLastPingCount == c_LastPingCount); }
        }

        #endregion

        #region Private utils
        private T GetValue<T>(EPlayerData key, T defaultValue)
        {
            return GetValue((int)key, defaultValue);
        }

        private void SetValue(EPlayerData key, object value)
        {
            SetValue((int)key, value);
        }

        #endregion
    }
}
#endif
