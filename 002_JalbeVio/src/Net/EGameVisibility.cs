using UnityEngine;

namespace JalbeVio.Net
{
  //
  // Shared network-related things.
  //
  public enum EGameVisibility
  {
    Private,    // Players have to be informed the server IP/Port to connect to it
    FriendsOnly,
    Public,
    Invisible
  }
}
