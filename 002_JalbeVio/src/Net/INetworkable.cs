/*
 * Contract for a network participant: enter, leave and error callbacks, role flags, incoming byte
 * buffers and player data.
 */
using UnityEngine;

namespace JalbeVio.Net
{
  public interface INetworkable
  {
    void OnEnter();
    void OnLeave();
    void OnError(string error);
    void SetLocalServer(bool local, bool server);

    void ReceiveData(string reference, byte[] buffer, INetworkable from);
    
    bool IsLocalPlayer { get; }
    bool IsServer { get; }

    PlayerData PlayerDatas { get; set; }
  }
}
