using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Neo.Networking
{
    public static class HolePunch
    {
        /// <summary>
        /// Set to stop a running Punch (the game client sets it once it is connected).
        /// </summary>
        public static bool cancel;

        public static float Timeout = 10f;

        /// <summary>
        /// The first IPv4 address of this machine's own host name.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                    return address.ToString();
            }
            return IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// A port free for TCP: the one asked for when above 0, otherwise one the system picks.
        /// </summary>
        public static int FindFreePort(int port = -1)
        {
            var listener = new TcpListener(IPAddress.Any, port > 0 ? port : 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// On a worker thread: TCP connects from local to remote, retrying until it connects,
        /// cancel is set or Timeout runs out, then hands the connected socket on.
        /// </summary>
        public static void Punch(IPEndPoint local, IPEndPoint remote, Action<Socket> onConnected, Action<string> onError = null)
        {
            cancel = false;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                for (var end = DateTime.UtcNow.AddSeconds(Timeout); !cancel && DateTime.UtcNow < end; Thread.Sleep(100))
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        socket.Bind(local);
                        socket.Connect(remote);
                        onConnected(socket);
                        return;
                    }
                    catch (SocketException)
                    {
                        socket.Close();
                    }
                }
                if (!cancel && onError != null)
                    onError("Could not reach " + remote + ".");
            });
        }
    }
}
