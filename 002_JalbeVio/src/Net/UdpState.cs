using System.Net;
using System.Net.Sockets;

using UnityEngine;

namespace JalbeVio.Net
{
    // One UDP socket of the transport (a host's game port, a client's port, or a client's lobby listen port).
    // Polled from the player loop: no thread, so everything it receives is handled on the main thread.
    public class UdpState
    {
        public UdpClient Client;
        public int Port = NetworkControllerUDP.InvalidPort;

        public UdpState()
        {
            
        }

        public bool IsOpen { get { return Client != null; } }

        // Binds the first free port of [first, last] on the address.
        public bool Open(IPAddress address, int first, int last)
        {
            Close();
            for (int port = first; port <= last; ++port)
            {
                UdpClient client = new UdpClient(AddressFamily.InterNetwork);
                try
                {
                    client.ExclusiveAddressUse = true;
                    client.Client.Bind(new IPEndPoint(address, port));
                    client.EnableBroadcast = true;
                    Client = client;
                    Port = port;
                    return true;
                }
                catch (SocketException)
                {
                    client.Dispose();
                }
            }
            XKLog.Log("Error", "UdpState.Open - no free port in " + first + "-" + last + " on " + address);
            return false;
        }

        public void Send(byte[] data, IPEndPoint to)
        {
            if (Client == null || to == null)
                return;
            if (data.Length > 65507)
            {
                XKLog.Log("Warning", "UdpState.Send - datagram of " + data.Length + " bytes dropped (over the UDP limit)");
                return;
            }
            try
            {
                Client.Send(data, data.Length, to);
            }
            catch (SocketException e)
            {
                XKLog.Log("Warning", "UdpState.Send to " + to + " failed: " + e.SocketErrorCode);
            }
        }

        // The next waiting datagram, if any (never blocks).
        public bool Receive(out byte[] data, out IPEndPoint from)
        {
            data = null;
            from = null;
            while (Client != null && Client.Available > 0)
            {
                try
                {
                    IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    data = Client.Receive(ref ep);
                    from = ep;
                    return true;
                }
                catch (SocketException)
                {
                    // an ICMP "port unreachable" of an earlier send: skip it
                }
            }
            return false;
        }

        public void Close()
        {
            if (Client != null)
                Client.Dispose();
            Client = null;
            Port = NetworkControllerUDP.InvalidPort;
        }
    }
};
