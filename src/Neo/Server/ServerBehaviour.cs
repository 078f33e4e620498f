using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Neo.Logging;
using Neo.Networking;
using Neo.Tcp;
using Logger = Neo.Logging.Logger;

namespace Neo.Server
{
    /// <summary>
    /// A connected client as the server sees it.
    /// </summary>
    public class PeerServer : Connection
    {
        public PeerServer(Socket socket) : base(socket)
        {
        }
    }

    /// <summary>
    /// The listening socket. Network threads only queue events; Dispatch runs them on the main
    /// thread: connects, handlers by opcode, and disconnects.
    /// </summary>
    public class ServerSocket : NeoSocket
    {
        private readonly Action<IPeer> onConnect;
        private readonly Action<IPeer> onDisconnect;
        private TcpListener listener;

        public List<IPeer> Peers { get; private set; }

        public ServerSocket(Action<IPeer> onConnect, Action<IPeer> onDisconnect)
        {
            this.onConnect = onConnect;
            this.onDisconnect = onDisconnect;
            Peers = new List<IPeer>();
        }

        public void Listen(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            var current = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                        HandleConnectedSocket(current.AcceptSocket());
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Adds a connected socket (accepted or punched) as a peer.
        /// </summary>
        public void HandleConnectedSocket(Socket socket)
        {
            var peer = new PeerServer(socket);
            events.Enqueue(() =>
            {
                Peers.Add(peer);
                onConnect(peer);
            });
            peer.Start(Receive,
                p => events.Enqueue(() =>
                {
                    if (Peers.Remove(p))
                        onDisconnect(p);
                }));
        }

        public void Stop()
        {
            listener?.Stop();
            foreach (var peer in Peers)
                ((Connection)peer).Close();
        }
    }

    /// <summary>
    /// Holds the server's socket (reached as Server.Socket).
    /// </summary>
    public class NeoServer
    {
        public ServerSocket Socket { get; set; }
    }

    /// <summary>
    /// A TCP server: listens on Port from Start (-neoPort overrides it), dispatches from Update and
    /// sends every peer a Heartbeat message each HeartbeatInterval seconds.
    /// </summary>
    public class ServerBehaviour : MonoBehaviour
    {
        public int Port = 8000;
        public float HeartbeatInterval = 5f;

        private float nextHeartbeat;

        public NeoServer Server { get; private set; }

        public List<IPeer> Peers { get { return Server.Socket.Peers; } }

        protected virtual void Awake()
        {
            if (global::Neo.Neo.Args.IsProvided("-neoPort"))
                Port = global::Neo.Neo.Args.Port;
            Server = new NeoServer { Socket = new ServerSocket(OnConnect, OnDisconnect) };
        }

        protected virtual void Start()
        {
            Server.Socket.Listen(Port);
            Logger.Net("Listening on port " + Port + ".");
        }

        protected virtual void Update()
        {
            Server.Socket.Dispatch();
            if (Time.time >= nextHeartbeat)
            {
                nextHeartbeat = Time.time + HeartbeatInterval;
                Broadcast(new Message((short)NeoOpCode.Heartbeat, new byte[0]));
            }
        }

        protected virtual void OnDestroy()
        {
            Server?.Socket.Stop();
        }

        /// <summary>
        /// Sends to every peer.
        /// </summary>
        public void Broadcast(IMessage message)
        {
            Broadcast(null, message);
        }

        /// <summary>
        /// Sends to every peer but except.
        /// </summary>
        public void Broadcast(IPeer except, IMessage message)
        {
            foreach (var peer in Peers.ToArray())
            {
                if (peer != except)
                    peer.Send(message);
            }
        }

        /// <summary>
        /// Runs on the main thread after the peer was added to Peers.
        /// </summary>
        protected virtual void OnConnect(IPeer peer)
        {
            Logger.Net("Peer " + peer.IpAddress + ":" + peer.Port + " connected.");
        }

        /// <summary>
        /// Runs on the main thread after the peer was dropped from Peers.
        /// </summary>
        protected virtual void OnDisconnect(IPeer peer)
        {
            Logger.Net("Peer " + peer.IpAddress + ":" + peer.Port + " disconnected.");
        }
    }
}
