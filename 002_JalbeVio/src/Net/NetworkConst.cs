/*
 * Declares network enums: disconnection reasons, GUI interface roles, GUI states and RPC targets.
 */
using UnityEngine;

namespace JalbeVio.Net
{
  public enum EDisconnectionReason
  {
    ConnectionFailed_JoinServerFailed,
    ConnectionFailed_GameStarted,
    ConnectionFailed_GameFinished,
    ConnectionFailed_SyncError,
    ConnectionFailed_Checksum,
    ConnectionFailed_INetworkable,
    ConnectionFailed_UnknownPlayer,
    ConnectionFailed_NullGuid,

    ConnectionFailed,
    TimeOut,
    BadVersion,
    Kicked,
    Banned,
    NoUserName,
    NoGameName,
    NewVersionAvailable,
    Full,
    CreateServerFailed,
    LobbyOwnerLeft,
    LobbyMemberLeft,
    AllLobbyMembersLeft,

    /// <summary>
    /// Count sits before None, so None is not counted among the reasons.
    /// </summary>
    Count,
    None
  }

  public enum EInterfaceType
  {
    None,
    Host,
    Client,
    HostAndClient,

    Count
  }

  ///
  /// NetGui state.
  ///
  public enum ENetState
  {
    MainMenu,
    JoinMenu,
    HostMenu,
    WaitServer,
    WaitClient,
    Processing,
    Playing,

    Count,
    /// <summary>
    /// None is -1, outside the 0 to Count range of the real states.
    /// </summary>
    None = -1
  }

  //
  // To communicate with clients
  //
  public enum ERPCMode
  {
    Server,
    Others,
    All,
    /// <summary>
    /// Explicit values skip 3 and 4; OthersBuffered is 5 and AllBuffered is 6.
    /// </summary>
    OthersBuffered = 5,
    AllBuffered = 6
  }
}
