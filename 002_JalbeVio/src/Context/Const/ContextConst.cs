/*
 * Declares enums for context data: value type tags, network direction and message kind, and
 * integer width choices.
 */
using UnityEngine;

namespace JalbeVio.Context.Const
{
  /// <summary>
  /// Backed by byte, so one tag fits in a single byte; Count marks the end of the tags.
  /// </summary>
  public enum EType : byte
  {
    Int,
    Float,
    String,
    Hashtable,
    ArrayList,
    Key,
    Value,
    Vector3,
    
    Double,
    Byte,
    Short,

    Vector2,
    ByteArray,
    IntArray,
    FloatArray,

    StringUtf16,
    UInt,
    NULL,

    Count
  }

  public enum ENetDirection
  {
    ClientToServer,
    ServerToClient,
    NotStored,
    Stored,
    ClientToClient,
    ClientToAll
  }

  public enum ENetMessage
  {
    Common,
    Sync,
    Game,
    Transit
  }
  
  public enum EIntType
  {
    Byte,
    Short,
    Int
  }
}
