/*
 * Accumulates the values of one outgoing network message under a reference, together with how and
 * to whom it should be sent, and converts them to and from bytes through TypedBinarySerializer.
 * PushData appends values, and Serialize encodes the whole buffer in push order. On receipt,
 * ExtractListFromMessage rebuilds the value list and reports whether parsing succeeded.
 */
using System;
using System.Collections;
using JalbeVio.UnityGUI;
using JalbeVio.Data;
using UnityEngine;

namespace JalbeVio.Net
{
    public class NetData : XKObject
    {
        #region PUBLIC/ENUM MEMBERS
        public enum ESendType
        {
            WaitForSyncTime,        //Data received on a call are not sent imediately but are stored and sent at the next sync
            Immediate,              //Data are sent immediately on call
        }
        #endregion

        #region PRIVATE MEMBERS
        private string m_Reference;
        private ArrayList m_Buffer = new ArrayList();
        /// <summary>
        /// Default delay in seconds, kept alongside the send type for callers that batch sends.
        /// </summary>
        private float m_SyncTime = 0.1f;
        private ESendType m_SendType = ESendType.Immediate;
        private ERPCMode m_RPCMode = ERPCMode.All;
        private INetworkable m_Target = null;
        #endregion

        #region CONSTRUCTEURS
        public NetData(string reference) : this(reference, ERPCMode.All, ESendType.Immediate)
        {
        }

        public NetData(string reference, ERPCMode rpcMode) : this(reference, rpcMode, ESendType.Immediate)
        {
        }

        public NetData(string reference, ERPCMode rpcMode, ESendType sendType) : this(reference, rpcMode, sendType, null)
        {
        }

        /// <summary>
        /// A reference that fails the validity check is replaced with "Error" rather than rejected,
        /// so construction always succeeds.
        /// </summary>
        public NetData(string reference, ERPCMode rpcMode, ESendType sendType, INetworkable target)
        {
            if (!reference.IsValid("NetData.Reference"))
                reference = "Error";
            m_Reference = reference;
            m_RPCMode = rpcMode;
            m_SendType = sendType;
            m_Target = target;
        }
        #endregion

        #region ENCODEUR/DECODEUR
        /// <summary>
        /// Add an object to the data buffer
        /// </summary>
        public void PushData(System.Object o)
        {
            // Enums are stored as their int value so the serializer gets a plain number. Unboxing
            // with (int) requires the enum's underlying type to be int.
            if (o is System.Enum)
                o = (int)o;
            Buffer.Add(o);
        }


        public byte[] Serialize()
        {
			// Encodes the entire buffer as one list, so the receiver gets back an ArrayList in
			// push order.
			return (TypedBinarySerializer.ToBinary(Buffer)).ToArray();
        }

		/// <summary>
		/// Unserialize un tableau d'octets pour recr?er une ArrayList d'objets ? l'int?rieur
		/// </summary>
		public static ArrayList Unserialize( byte [] buffer)
		{
			// Parsing starts at byte 0 and expects the whole message to be one list value; any
			// other top-level value is treated as a failure.
			int i = 0;
			bool error ;
			System.Object ret = TypedBinarySerializer.ParseBinary( buffer, ref i, out error );
			if ( error || !(ret is ArrayList) )
				return null;
			return (ArrayList)ret;
		}

		/// <summary>
		/// Extrait le message r?cup?r? du reseaux en une liste d'objets, ou null si pb 
		/// </summary>
		public static bool ExtractListFromMessage(string reference, byte[] buffer, out ArrayList res)
		{
			// Fails with an error log when parsing fails. An empty list is only warned about and
			// still counts as success.
			res = null;
			res = Unserialize( buffer );
			if ( res == null ) { 
				XKLog.Log( "Error", "NetData.ExtractListFromMessage - error detected in byte buffer: " + reference); 
				return false;
			}
			if ( res.Count == 0 )
				XKLog.Log( "Warning", "NetData.ExtractListFromMessage - a message without body was received as: " + reference);
			return true;
		}
        #endregion

        #region Properties
        #region ACCESSEURS
        public string Reference
        {
            get { return m_Reference; }
        }
        /// <summary>
        /// Returns the live buffer, so items added through it are serialized just like pushed ones,
        /// but without the enum-to-int conversion.
        /// </summary>
        public ArrayList Buffer
        {
            get { return m_Buffer; }
        }
        public ESendType SendType
        {
            get { return m_SendType; }
            set { m_SendType = value; }
        }
        public float SyncTime
        {
            get { return m_SyncTime;}
            set { m_SyncTime = value;}
        }
        public ERPCMode RPCMode
        {
            get { return m_RPCMode; }
            set { m_RPCMode = value; }
        }
        public INetworkable Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }
        #endregion
        #endregion
    }
}
