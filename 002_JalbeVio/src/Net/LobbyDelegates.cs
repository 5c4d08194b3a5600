/*
 * Delegate types for lobby events; entering reports whether this side is the server.
 */
using UnityEngine;

namespace JalbeVio.Net
{
  public delegate void OnNetBackRequestedDlg();
  public delegate void OnNetEnterLobbyDlg(bool isServer);
  public delegate void OnNetLeaveLobbyDlg();
}
