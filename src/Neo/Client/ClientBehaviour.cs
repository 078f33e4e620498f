using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Neo.Networking;
using Neo.Tcp;
using Logger = Neo.Logging.Logger;

namespace Neo.Client
{
    /// <summary>
    /// The client's socket. Network threads only queue events; Dispatch runs them on the main
    /// thread: connect, handlers by opcode, disconnect and errors.
    /// </summary>
    public class ClientSocket : NeoSocket
    {
        private readonly Action onConnect;
        private readonly Action onDisconnect;
        private readonly Action<string> onError;
        private volatile Connection connection;
        private IPEndPoint localEndPoint;

        public IPEndPoint RemoteEndPoint { get; private set; }
        public bool IsConnected { get { return connection != null; } }

        public ClientSocket(Action onConnect, Action onDisconnect, Action<string> onError)
        {
            this.onConnect = onConnect;
            this.onDisconnect = onDisconnect;
            this.onError = onError;
        }

        /// <summary>
        /// The local endpoint the next connect binds to.
        /// </summary>
        public void SetLocalEndPoint(IPEndPoint endPoint)
        {
            localEndPoint = endPoint;
        }

        public void SetRemoteEndPoint(IPEndPoint endPoint)
        {
            RemoteEndPoint = endPoint;
        }

        /// <summary>
        /// Starts at the next Dispatch, so endpoints set right after the call still apply; the
        /// connect itself runs on a worker thread. On failure onFailure runs, or else OnError.
        /// </summary>
        public void Connect(string ip, int port, Action onFailure)
        {
            events.Enqueue(() =>
            {
                var local = localEndPoint;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        if (local != null)
                        {
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            socket.Bind(local);
                        }
                        socket.Connect(IPAddress.Parse(ip), port);
                    }
                    catch (Exception e)
                    {
                        socket.Close();
                        if (onFailure != null)
                            events.Enqueue(onFailure);
                        else
                            Error("Could not connect to " + ip + ":" + port + ": " + e.Message);
                        return;
                    }
                    HandleConnectedSocket(socket);
                });
            });
        }

        /// <summary>
        /// Takes a connected socket (from Connect or a punch) as this client's connection.
        /// </summary>
        public void HandleConnectedSocket(Socket socket)
        {
            var next = new Connection(socket);
            events.Enqueue(() =>
            {
                var previous = connection;
                connection = next;
                previous?.Close();
                onConnect();
            });
            next.Start(Receive,
                c => events.Enqueue(() =>
                {
                    if (connection != c)
                        return;
                    connection = null;
                    onDisconnect();
                }));
        }

        /// <summary>
        /// Closes the connection; OnDisconnect follows on the main thread.
        /// </summary>
        public void Disconnect()
        {
            connection?.Close();
        }

        /// <summary>
        /// Raises OnError on the main thread; callable from any thread.
        /// </summary>
        public void Error(string message)
        {
            events.Enqueue(() => onError(message));
        }

        public void Send(NeoOpCode opCode, ISerializablePacket packet)
        {
            connection?.Send(opCode, packet);
        }

        public void Send(IMessage message)
        {
            connection?.Send(message);
        }
    }

    /// <summary>
    /// Holds the client's socket (reached as Client.Socket).
    /// </summary>
    public class NeoClient
    {
        public ClientSocket Socket { get; set; }
    }

    /// <summary>
    /// A TCP client of RemoteIp:RemotePort: connects in Start when ConnectOnStart is set,
    /// dispatches from Update and sends a Heartbeat message each HeartbeatInterval seconds.
    /// </summary>
    public class ClientBehaviour : MonoBehaviour
    {
        public string RemoteIp = "127.0.0.1";
        public int RemotePort = 8000;
        public bool ConnectOnStart;
        public float HeartbeatInterval = 5f;

        private float nextHeartbeat;

        public NeoClient Client { get; private set; }

        protected virtual void Awake()
        {
            Client = new NeoClient { Socket = new ClientSocket(OnConnect, OnDisconnect, OnError) };
        }

        protected virtual void Start()
        {
            if (ConnectOnStart)
                Connect();
        }

        protected virtual void Update()
        {
            if (Client == null)
                return;
            Client.Socket.Dispatch();
            if (Client.Socket.IsConnected && Time.time >= nextHeartbeat)
            {
                nextHeartbeat = Time.time + HeartbeatInterval;
                Client.Socket.Send(new Message((short)NeoOpCode.Heartbeat, new byte[0]));
            }
        }

        protected virtual void OnDestroy()
        {
            Client?.Socket.Disconnect();
        }

        public virtual void Connect()
        {
            Client.Socket.Connect(RemoteIp, RemotePort, null);
        }

        /// <summary>
        /// Connects; onFailure runs on the main thread instead of OnError when it fails.
        /// </summary>
        public void Connect(Action onFailure)
        {
            Client.Socket.Connect(RemoteIp, RemotePort, onFailure);
        }

        public void Disconnect()
        {
            Client.Socket.Disconnect();
        }

        protected virtual void OnConnect()
        {
            Logger.Net("Connected to " + RemoteIp + ":" + RemotePort + ".");
        }

        protected virtual void OnDisconnect()
        {
            Logger.Net("Disconnected.");
        }

        protected virtual void OnError(string message)
        {
            Logger.Error(message);
        }
    }
}
