/*
 * Turns a rebuilt ArrayList back into a MessageBase and converts enums to and from byte, short or
 * int. RecreateMessage reads the id list at vals[0] and picks one of three registered delegates by
 * the first id. That delegate creates the concrete message from the later ids, and Rebuild is then
 * called on it. The delegates stay null until other code assigns them, and an unassigned one gives
 * a null message. Enum conversion uses DefaultEnumType, which starts as Int.
 */
using System;
using System.Collections;
using UnityEngine;
using JalbeVio.Data;
using JalbeVio.Context.Const;

namespace JalbeVio.Context.Message
{
    public static class MessageBuilder
    {
        // --- Builder
        public delegate MessageBase RecreateMessageDlg(ArrayList vals, ArrayList ids, int idsIdx);

        public static RecreateMessageDlg RecreateCommonMessage = null;
        public static RecreateMessageDlg RecreateGameMessage = null;
        public static RecreateMessageDlg RecreateSyncMessage = null;

        public static MessageBase RecreateMessage(ArrayList vals)
        {
            if (vals == null || vals.Count == 0)
            {
                XKLog.Log("Error", "MessageBuilder.RecreateMessage - vals is null or empty"); 
                return null;
            }
            MessageBase msg = null;
            ArrayList idsList = (ArrayList)vals[0];
            // An id that matches none of the three cases leaves msg null, so null is returned
            // without a log.
            if (idsList.Count > 0) switch (UncastEnum<ENetMessage>(idsList[0]))
                {
                    case ENetMessage.Common:    if (RecreateCommonMessage != null)  { msg = RecreateMessage(vals, idsList, 1, RecreateCommonMessage);   } break;
                    case ENetMessage.Game:      if (RecreateGameMessage   != null)  { msg = RecreateMessage(vals, idsList, 1, RecreateGameMessage);     } break;
                    case ENetMessage.Sync:      if (RecreateSyncMessage   != null)  { msg = RecreateMessage(vals, idsList, 1, RecreateSyncMessage);     } break;
                }
            
            if (msg != null)
            {
                msg.Rebuild(vals);
            }
            return msg;
        }

        /// <summary>
        /// Checks that ids[idsIdx] exists and decodes to a non-negative int before passing control
        /// to onSuccess. UncastEnumAsInt returns -1 for an id that isn't byte, short or int, and
        /// that case is logged. Running past the end of ids logs the whole value list as JSON and
        /// calls Debug.Break, which pauses the editor.
        /// </summary>
        public static MessageBase RecreateMessage(ArrayList vals, ArrayList ids, int idsIdx, RecreateMessageDlg onSuccess)
        {
            MessageBase msg = null;
            if (idsIdx < ids.Count)
            {
                if (UncastEnumAsInt(ids[idsIdx]) >= 0)
                {
                    if (onSuccess != null)
                    {
                        msg = onSuccess(vals, ids, idsIdx);
                    }
                }
                else
                {
                    XKLog.Log("Error", "MessageBuilder.RecreateMessage - the given ID is not an enum value (" + ids[idsIdx].GetType() + ") at idx(" + idsIdx
                                                                    + ")\n" + CollectionSerializer.ToJson(vals, false));
                }
            }
            else
            {
                XKLog.Log("Error", "MessageBuilder.RecreateMessage - No new Id to read, unable to rebuild message: " + idsIdx + " / " + ids.Count + " - " + CollectionSerializer.ToJson(vals, false));
                Debug.Break();
            }

            return msg;
        }



        // --- Enum type
        public enum EBinaryFormat
        {
            Typed,
            NonTyped
        }

        public static EIntType DefaultEnumType { get { return s_DefaultEnumType; } }
        private static EIntType s_DefaultEnumType = EIntType.Int;


        public static EBinaryFormat BinaryFormat { get { return s_BinaryFormat; } }
        private static EBinaryFormat s_BinaryFormat = EBinaryFormat.Typed;
        

        internal static object CastEnum(object value)
        {
            return CastEnum(value, DefaultEnumType);
        }

        internal static object CastEnum(object value, EIntType type)
        {
            switch (type)
            {
                case EIntType.Byte: return CastEnumToByte(value);
                case EIntType.Short: return CastEnumToShort(value);
                case EIntType.Int: return CastEnumToInt(value);
                default: XKLog.Log("Error", "CastEnum: unhandled type - " + type + " - " + value); return null;
            }
        }

        /// <summary>
        /// Unboxes as int and then narrows with SystemExtensions.ToByte; ToShort is used the same
        /// way below.
        /// </summary>
        internal static object CastEnumToByte(object value)
        {
            return SystemExtensions.ToByte((int)value); 
        }

        internal static object CastEnumToShort(object value)
        {
            return SystemExtensions.ToShort((int)value);
        }

        internal static object CastEnumToInt(object value)
        {
            return (int)value;
        }

        /// <summary>
        /// Returns default(T) when the object is not byte, short or int, because UncastEnumAsInt
        /// reports that case as -1.
        /// </summary>
        public static T UncastEnum<T>(object obj)
        {
            int val = UncastEnumAsInt(obj);
            if (val == -1)
            {
                return default(T);
            }
            return (T)(object)val;
        }

        /// <summary>
        /// Example: (short)7 and (byte)7 both give 7, while a string gives -1 and an error log.
        /// </summary>
        public static int UncastEnumAsInt(object obj)
        {
            int val = -1;
            if (obj is byte) val = (byte)obj;
            else if (obj is short) val = (short)obj;
            else if (obj is int) val = (int)obj;
            else XKLog.Log("Error", "UncastEnumAsInt: argument's type is neither byte, nor short, nor int - " + obj + " - " + obj.GetType());
            return val;
        }
    }
}
