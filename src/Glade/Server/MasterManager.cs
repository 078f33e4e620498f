/*
 * Singleton client of a master server that registers this game server as a joinable host and
 * connects joining players through hole punching. Awake binds the client socket to a free local
 * port and registers the packet handlers. After connecting, it sends a handshake, and an Ok reply
 * triggers host registration. The master's HostSetup reply sets the remote endpoint, and each
 * HostRequest punches through to a joining player and hands the socket to NetworkManager's server.
 * The -offline argument turns off connecting at start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Neo;
using Neo.Networking;
using Neo.Packets;
using Neo.Client;
using UnityEngine;
using Neo.Logging;
using Logger = Neo.Logging.Logger;

namespace Glade.Server
{
    public class MasterManager : ClientBehaviour
    {
        static MasterManager instance;
        public static MasterManager Instance { get { return instance; } }

        public bool OfflineMode { get; private set; }

        private IPEndPoint localEndPoint;
        private IPEndPoint remoteEndPoint;


        protected override void Awake()
        {
            // A second instance destroys its own GameObject and returns before base.Awake, so only
            // the first keeps the socket and handlers.
            if (instance != null && instance != this)
            {
                Destroy(base.gameObject);
                return;
            }

            instance = this;

            base.Awake();

            OfflineMode = Neo.Neo.Args.IsProvided("-offline");

            ConnectOnStart = !OfflineMode;

            // Manager local ip and port endpoint
            int selectedPort = HolePunch.FindFreePort(-1);
            string localIpAddress = HolePunch.GetLocalIPAddress();
            // The local endpoint is stored because HostRequest punches from this same address and
            // port.
            localEndPoint = new IPEndPoint(IPAddress.Parse(localIpAddress), selectedPort);
            Client.Socket.SetLocalEndPoint(localEndPoint);

            // Handle messages
            Client.Socket.SetHandler(NeoOpCode.Handshake, HandleHandshake);
            Client.Socket.SetHandler(NeoOpCode.HostRequest, HandleHostRequest);
            Client.Socket.SetHandler(NeoOpCode.HostSetup, HandleHostSetup);
            Client.Socket.SetHandler(NeoOpCode.Heartbeat, HandleHeartbeat);
        }

        protected override void OnConnect()
        {
            base.OnConnect();
            var packet = new ClientHandshake()
            {
                WelcomeMessage = "[GameServer->Master] Hello Master!",
                Version = 1
            };
            // The handshake is the first message after connecting; host registration waits for its
            // Ok response.
            Client.Socket.Send(NeoOpCode.Handshake, packet);
        }

        protected virtual void HandleHandshake(IMessage message)
        {
            var response = message.AsPacket<Response>();
            if (response.Code == ResponseCode.Ok)
            {
                Logger.Debug($"[Master->GameServer] Handshake: {response.Message}");
                RegisterHost();
            }
            else
            {
                Logger.Warning($"[Master->GameServer] Handshake failed: {response.Message}");
            }
        }

        protected void HandleHeartbeat(IMessage message)
        {
        }

        protected virtual void HandleHostSetup(IMessage message)
        {
            var packet = message.AsPacket<HostPacket>();
            // Points the client socket's remote endpoint at the address and port carried in the
            // master's HostSetup packet.
            remoteEndPoint = new IPEndPoint(IPAddress.Parse(packet.RemoteIp), packet.RemotePort);
            Client.Socket.SetRemoteEndPoint(remoteEndPoint);
            Logger.Info("[Master->GameServer] Host Setup complete.");
        }

        protected virtual void HandleHostRequest(IMessage message)
        {
            var packet = message.AsPacket<HostPacket>();
            IPEndPoint newClient = new IPEndPoint(IPAddress.Parse(packet.RemoteIp), packet.RemotePort);
            Logger.Info("Received info about Client wanting to join.");

            HolePunch.Punch(localEndPoint, newClient, (socket) =>
            {
                // The callback hands the punched socket to the server's socket as a connected
                // peer, so NetworkManager.Instance must exist by then.
                NetworkManager.Instance.Server.Socket.HandleConnectedSocket(socket);
            });
        }

        private void RegisterHost()
        {
            // RemotePort and LanPort both carry NetworkManager's port, and the host advertises at
            // most 4 players.
            var packet = new HostPacket()
            {
                FriendCode = NetworkManager.Instance.FriendCode,
                SteamID = NetworkManager.Instance.SteamId,
                DisplayName = NetworkManager.Instance.DisplayName,
                RemotePort = NetworkManager.Instance.Port,
                LanIp = NetworkManager.Instance.Server.Socket.LanIp,
                LanPort = NetworkManager.Instance.Port,
                PlayerCountMax = 4
            };

            Client.Socket.Send(NeoOpCode.HostSetup, packet);
        }
    }
}
