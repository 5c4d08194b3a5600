using System.Net.Sockets;

using UnityEngine;

namespace JalbeVio.Net
{
    public class UdpState
    {
        public UdpState()
        {
            
        }
    }
};
