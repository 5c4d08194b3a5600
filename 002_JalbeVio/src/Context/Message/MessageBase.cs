/*
 * Serves as the base class for network messages that write themselves to nested ArrayLists and
 * read themselves back. ToObjectList builds a four-entry list (recreation ids, routing, message
 * body, debug data) through overridable Push methods, and Rebuild reads the same four entries back
 * in that order through the matching Rebuild methods. All pushes and pops share m_PopIdx and
 * m_ProcessingMessageData, so each sub-list is read from index 0, and batching applies only
 * between the Pre and Post calls around the body. In NonTyped binary format the body's scalars go
 * through a BatchingList, whose int and float buffers are placed at the front of the body list.
 */
using System.Collections;
using System;
using JalbeVio.Context;
using JalbeVio.Context.Const;
using UnityEngine;
using JalbeVio;
using JalbeVio.Data;

namespace JalbeVio.Context.Message
{
    public abstract class MessageBase : XKObject
    {
        protected ContextManager m_ContextManager;


        // Routing
        protected int m_SenderId;
        protected ENetDirection m_NetDirection;


        // Payload
        protected bool m_IsDirty;
        internal bool IsDirty
        {
            get
            {
                return m_IsDirty;
            }
        }


        // Below values are used to optimize some parsings
        protected int m_PopIdx;

        /// <summary>
        /// True only between PreMessagePush and PostMessagePush or between PreMessagePop and
        /// PostMessagePop. Routing and debug data are handled while it is false, so they are never
        /// batched.
        /// </summary>
        protected bool m_ProcessingMessageData;
        protected BatchingList m_BatchingList;

        protected bool CanUseBatchingList
        {
            get
            {
                return MessageBuilder.BinaryFormat == MessageBuilder.EBinaryFormat.NonTyped
                        && m_ProcessingMessageData;
            }
        }

        // Debug purpose
        private bool m_SequenceIdSet = false;
        private byte m_SequenceId;
        /// <summary>
        /// Static flag shared by all messages. When it is set, PushDebug appends a checksum of the
        /// body list and RebuildDebug compares it.
        /// </summary>
        private static bool s_Checksum = false;
        private bool     m_SumChecked = false;



        public int SenderId { set { m_SenderId = value; } }
        public ENetDirection NetDirection { get { return m_NetDirection; } set { m_NetDirection = value; } }

        public virtual bool ResetSequenceId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Setting the id also marks it as set, which makes PushDebug write it.
        /// </summary>
        internal byte SequenceId
        {
            get
            {
                return m_SequenceId;
            }

            set
            {
                m_SequenceId = value;
                m_SequenceIdSet = true;
            }
        }
        internal bool SequenceIdSet
        {
            get
            {
                return m_SequenceIdSet;
            }
        }
        internal bool SumChecked
        {
            get
            {
                return m_SumChecked;
            }
        }


        /// <summary>
        /// Values are converted by GetObjectToPush, and a null result is not added. The return
        /// value is always true.
        /// </summary>
        protected bool PushObject(ArrayList list, object obj)
        {
            object obj2 = GetObjectToPush(obj);
            if (obj2 != null)
            {
                list.Add(obj2);
            }

            return true;
        }

        /// <summary>
        /// Must come before PushMessage so that GetObjectToPush batches body values into a freshly
        /// cleared BatchingList.
        /// </summary>
        protected void PreMessagePush()
        {
            m_ProcessingMessageData = true;
            if (CanUseBatchingList)
            {
                m_BatchingList.Clear();
            }
        }

        /// <summary>
        /// Each Insert at index 0 pushes earlier items back, so inserting the floats and then the
        /// ints leaves the list as {int[], float[], other entries...}, the order PreMessagePop
        /// expects. Empty buffers are not inserted.
        /// </summary>
        protected void PostMessagePush(ArrayList list)
        {
            if (CanUseBatchingList)
            {
                int[] intBuffer = m_BatchingList.IntBuffer;
                float[] floatBuffer = m_BatchingList.FloatBuffer;
                if (floatBuffer != null && floatBuffer.Length > 0)
                {
                    list.Insert(0, floatBuffer);
                }
                if (intBuffer != null && intBuffer.Length > 0)
                {
                    list.Insert(0, intBuffer);
                }
            }

            m_ProcessingMessageData = false;
        }

        /// <summary>
        /// Mirrors PostMessagePush: it takes a leading int[] and then a following float[] when
        /// present, and leaves m_PopIdx after them so non-batched pops read the remaining entries.
        /// When the int buffer was empty the body starts directly with float[], and the second
        /// check still finds it.
        /// </summary>
        protected void PreMessagePop(ArrayList list)
        {
            m_PopIdx = 0;
            m_ProcessingMessageData = true;

            if (CanUseBatchingList)
            {
                m_BatchingList.Clear();
                if (list.Count > m_PopIdx && list[m_PopIdx] is int[])
                {
                    m_BatchingList.SetIntBuffer((int[])list[m_PopIdx++]);
                }
                if (list.Count > m_PopIdx && list[m_PopIdx] is float[])
                {
                    m_BatchingList.SetFloatBuffer((float[])list[m_PopIdx++]);
                }
            }
        }

        private void PostMessagePop()
        {
            m_ProcessingMessageData = false;
        }

        /// <summary>
        /// Converts a value for the wire. With batching, byte, short, bool and enums become int;
        /// without it, bool becomes byte 0 or 1 and enums go through MessageBuilder.CastEnum.
        /// Doubles always become float. With batching, the converted value is passed to
        /// m_BatchingList.Add and is replaced by its return value.
        /// </summary>
        private object GetObjectToPush(object obj)
        {
            object obj2 = null;
            if (obj is byte)
            {
                obj2 = CanUseBatchingList ? (int)(byte)obj : obj;
            }
            else if (obj is short)
            {
                obj2 = CanUseBatchingList ? (int)(short)obj : obj;
            }
            else if (obj is int || obj is float || obj is string
                || obj is Vector3
                || obj is byte[] || obj is ArrayList || obj is Hashtable)
            {
                obj2 = obj;
            }
            else if (obj is bool)
            {
                if (CanUseBatchingList)
                {
                    obj2 = (bool)obj ? 1 : 0;
                }
                else
                {
                    obj2 = (bool)obj ? (byte)1 : (byte)0;
                }
            }
            else if (obj is double)
            {
                obj2 = (float)(double)obj;
            }
            else if (obj is Enum)
            {
                obj2 = CanUseBatchingList ? (int)obj : MessageBuilder.CastEnum(obj);
            }
            else
            {
                obj2 = obj;
            }

            if (CanUseBatchingList)
            {
                obj2 = m_BatchingList.Add(obj2);
            }

            return obj2;
        }

        /// <summary>
        /// Picks a path using the same flag that was used while pushing, so pop calls must come in
        /// the same order and under the same batching state as the push calls.
        /// </summary>
        protected T PopObject<T>(ArrayList list)
        {
            T val = default(T);
            if (CanUseBatchingList)
            {
                val = PopObjectBatched<T>(list);
            }
            else
            {
                val = PopObjectNonBatched<T>(list);
            }

            return val;
        }

        /// <summary>
        /// Reads list[m_PopIdx] and advances. An exact type match is returned unchanged; otherwise
        /// enums are rebuilt from byte, short or int, double from float, and bool from byte, with
        /// an error logged for other source types. A null slot or an exhausted list is logged and
        /// returns default(T), and any other type mismatch returns default(T) without a log.
        /// </summary>
        protected T PopObjectNonBatched<T>(ArrayList list)
        {
            if (list == null || m_PopIdx >= list.Count)
            {
                XKLog.Log("Error", GetType().Name + " - Trying to pop object of type '" + typeof(T) + "' at idx " + m_PopIdx + " but list " + (list == null ? "is null" : ("contains " + list.Count + " objects")));
                return default(T);
            }
            object obj = list[m_PopIdx++];
            if (obj == null)
            {
                XKLog.Log("Error", "Null object at index " + (m_PopIdx - 1));
                return default(T);
            }

            object obj2 = default(T);
            if (typeof(T) != obj.GetType())
            {
                if (typeof(T).IsEnum)
                {
                    obj2 = MessageBuilder.UncastEnum<T>(obj);
                    if (obj2 == null)
                    {
                        XKLog.Log("Error", "PopObjectNonBatched: couldn't pop " + typeof(T).Name + ". Expected byte, short or int value, got " + obj.GetType().Name);
                    }
                }
                else if (typeof(T) == typeof(double))
                {
                    if (obj.GetType() == typeof(float))
                    {
                        obj2 = (double)(float)obj;
                    }
                    else
                    {
                        XKLog.Log("Error", "PopObjectNonBatched: couldn't pop double. Expected float value, got " + obj.GetType().Name);
                    }
                }
                else if (typeof(T) == typeof(bool))
                {
                    if (obj.GetType() == typeof(byte))
                    {
                        obj2 = (byte)obj == 0 ? false : true;
                    }
                    else
                    {
                        XKLog.Log("Error", "PopObjectNonBatched: couldn't pop bool. Expected byte value, got " + obj.GetType().Name);
                    }
                }
            }
            else
            {
                obj2 = obj;
            }

            return (T)obj2;
        }

        /// <summary>
        /// Scalars come from the BatchingList buffers: bool, byte, short, int and enums from the
        /// ints (bool is true when nonzero), and float and double from the floats. Other types,
        /// such as strings, arrays or ArrayLists, are read from the body list at m_PopIdx. A read
        /// past a buffer is logged, and the value read is still cast and returned.
        /// </summary>
        protected T PopObjectBatched<T>(ArrayList list)
        {
            bool outOfRange = false;
            object obj = null;
            if (typeof(T) == typeof(bool))
            {
                obj = m_BatchingList.GetInteger(out outOfRange) != 0 ? true : false;
            }
            else if (typeof(T) == typeof(byte))
            {
                // Narrowed through the SystemExtensions helpers because the buffer holds the value
                // as an int.
                obj = SystemExtensions.ToByte(m_BatchingList.GetInteger(out outOfRange));
            }
            else if (typeof(T) == typeof(short))
            {
                obj = SystemExtensions.ToShort(m_BatchingList.GetInteger(out outOfRange));
            }
            else if (typeof(T) == typeof(int))
            {
                obj = m_BatchingList.GetInteger(out outOfRange);
            }
            else if (typeof(T).IsEnum)
            {
                obj = m_BatchingList.GetInteger(out outOfRange);
            }
            else if (typeof(T) == typeof(float))
            {
                obj = m_BatchingList.GetFloat(out outOfRange);
            }
            else if (typeof(T) == typeof(double))
            {
                obj = (double)m_BatchingList.GetFloat(out outOfRange);
            }
            else if (typeof(T) == typeof(Vector2))
            {
                obj = m_BatchingList.GetVector2(out outOfRange);
            }
            else if (typeof(T) == typeof(Vector3))
            {
                obj = m_BatchingList.GetVector3(out outOfRange);
            }
            else
            {
                obj = PopObjectNonBatched<T>(list);
            }

            if (outOfRange)
            {
                XKLog.Log("Error", "PopObjectBatched: an error occured while reading from ints or floats buffer - " + typeof(T));
            }

            return (T)obj;
        }
        


        /// <summary>
        /// Called after message rebuilding if no anomaly has been found.
        /// This method should not be called if the message fails to be fully rebuilt.
        /// 
        /// In this method, the processing of queue messages can be done.
        /// </summary>
        public virtual void Execute()
        {
        }


        /// <summary> Used to check if a received message should be accepted or not.
        /// </summary>
        public virtual bool CheckValidity(bool serverCheck)
        {
            return true;
        }

        

        
        

        /// <summary>
        /// Push a minimal amount of data to allow the game state to recognize what message should be
        /// recreated from the created x bytes of data stored.
        /// 
        /// --------------
        /// Exemple of the creation of a 5 bytes message:
        ///      {EXP_CHALLENGESTATE, MSG_SECTION_STARTED, 3, CHJ_INVALID, CHJ_PERFECT}
        /// under non typedformat
        ///      
        /// 1) PushRecreationIds(), this one will produce:
        ///      {GameMessage, ChJMessage, Section_Started}
        /// 
        /// 2) PushRouting(), pushing the sender Id and net direction will produce:
        ///      {3, ClientToServer}
        /// 
        /// 3) PushMessage(), which will have for effect to produce:
        ///      {CHJ_INVALID, CHJ_PERFECT}
        /// ---------------
        ///      
        /// The RecreateMessage will thus be able to identify the sub Message
        /// ChJMessage, then ChJMessage.RecreateMessage() to identify the sub Message.
        /// </summary>
        protected virtual void PushRecreationIds(ArrayList lst) { }

        /// <summary>
        /// The top-level order is fixed as ids, routing, body, debug, and Rebuild pops in the same
        /// order. Only the body is pushed between PreMessagePush and PostMessagePush, so only it
        /// can be batched. The debug list receives the finished body, so the checksum covers its
        /// batched form.
        /// </summary>
        public ArrayList ToObjectList()
        {
            ArrayList mainList = new ArrayList();
            ArrayList rebuildIdsList = new ArrayList();
            ArrayList routingList = new ArrayList();
            ArrayList messageList = new ArrayList();
            ArrayList debugList = new ArrayList();


            PushRecreationIds(rebuildIdsList);
            PushObject(mainList, rebuildIdsList);


            PushRouting(routingList);
            PushObject(mainList, routingList);


            PreMessagePush();
            PushMessage(messageList);
            PostMessagePush(messageList);
            PushObject(mainList, messageList);


            // Debug always at the end
            PushDebug(debugList, messageList);
            PushObject(mainList, debugList);


            return mainList;
        }
        /// <summary>
        /// Writes the sender id as an int and the direction as an enum, both unbatched because no
        /// body is being processed yet.
        /// </summary>
        protected virtual void PushRouting(ArrayList lst)
        {
            PushObject(lst, m_SenderId);
            PushObject(lst, m_NetDirection);
        }
        /// <summary>
        /// Writes a byte flag, then the sequence id only when one was assigned, and then the body's
        /// checksum when checksums are on.
        /// </summary>
        protected virtual void PushDebug(ArrayList lst, ArrayList msg)
        {
            PushObject(lst, m_SequenceIdSet ? (byte)1 : (byte)0);
            if (m_SequenceIdSet)
            {
                PushObject(lst, m_SequenceId);
            }
            if (s_Checksum)
            {
                PushObject(lst, msg.Checksum());
            }
        }
        protected virtual void PushMessage(ArrayList lst) { }



        /// <summary>
        /// Pops the four top-level entries. The first, holding the recreation ids, is discarded
        /// because MessageBuilder has already used it to choose the message type. The second,
        /// stored in rebuildIdsList, holds the routing data. Routing is parsed before PreMessagePop
        /// and debug data after PostMessagePop, so both are read unbatched.
        /// </summary>
        public void Rebuild(ArrayList list)
        {
            m_PopIdx = 0;
            PopObject<ArrayList>(list);


            // Rebuild this message
            ArrayList rebuildIdsList    = PopObject<ArrayList>(list);
            ArrayList msgList           = PopObject<ArrayList>(list);
            ArrayList debugList         = PopObject<ArrayList>(list);

            RebuildRouting(rebuildIdsList);

            PreMessagePop(msgList);
            RebuildMessage(msgList);
            PostMessagePop();
            RebuildDebug(debugList, msgList);
        }
        /// <summary>
        /// After Rebuild's four top-level pops m_PopIdx is 4, so it is reset to read this list from
        /// the start.
        /// </summary>
        protected virtual void RebuildRouting(ArrayList lst)
        {
            m_PopIdx = 0;
            m_SenderId = PopObject<int>(lst);
            m_NetDirection = PopObject<ENetDirection>(lst);
        }
        /// <summary>
        /// The checksum is compared against the body list as received, including the buffers at its
        /// front, which matches what PushDebug hashed; SumChecked exposes the result.
        /// </summary>
        protected virtual void RebuildDebug(ArrayList lst, ArrayList msg)
        {
            m_PopIdx = 0;
            m_SequenceIdSet = PopObject<byte>(lst) != 0;
            if (m_SequenceIdSet)
            {
                m_SequenceId = PopObject<byte>(lst);
            }
            if (s_Checksum)
            {
                m_SumChecked = PopObject<int>(lst) == msg.Checksum();
            }
        }
        protected virtual void RebuildMessage(ArrayList lst) { }
    }
}
