/*
 * Lets network code toggle a GUI, set its interface type and its wanted state.
 */
using UnityEngine;

namespace JalbeVio.Net
{
  public interface INetworkBaseGUI
  {
    bool enabled { get; set; }
    EInterfaceType DisplayInterface { get; set; }

    void StopClientBroadcastListener();

    ENetState WantedNetState { set; }
  }
}
