/*
 * Connects this client to a master server and uses it to find and reach a game host. Connect picks
 * a free local port and address and registers the handlers; OnConnect sends a handshake, and a
 * successful handshake reply triggers RequestHost with the stored friend code. The host reply
 * supplies WAN and LAN endpoints: the LAN endpoint is tried first through NetworkManager, and if
 * that fails Punch runs NAT punchthrough from the same local endpoint to the WAN endpoint. Any
 * failure disconnects from the master and reports an error through the client socket.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Analytics;
using Neo.Client;
using Neo.Networking;
using Neo.Packets;
using Neo.Logging;
using Glade.UI;

namespace Glade.Client
{
    public class MasterManager : ClientBehaviour
    {
        /// <summary>
        /// Singleton reference, set in Awake by the first instance to wake.
        /// </summary>
        private static MasterManager instance;
        private string friendCode;
        private string steamId;
        public System.Action OnSetupComplete;
        public static MasterManager Instance
        {
            get { return instance; }
        }
        private IPEndPoint localEndPoint;
        private IPEndPoint remoteEndPoint;
        private IPEndPoint hostEndPoint;
        private IPEndPoint hostLanEndPoint;
        public System.Action DisconnectEvents;
        protected override void Awake()
        {
            // A second copy destroys its own GameObject and returns before base.Awake, so only the
            // first instance registers handlers.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            base.Awake();
            Client.Socket.SetHandler(NeoOpCode.Handshake, HandleHandshake);
            Client.Socket.SetHandler(NeoOpCode.HostRequest, HandleHostRequest);
        }
        public override void Connect()
        {
            int port = HolePunch.FindFreePort(-1);
            string ip = HolePunch.GetLocalIPAddress();
            base.Connect();
            // Stored because Punch later punches from this same local endpoint.
            localEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
            Client.Socket.SetLocalEndPoint(localEndPoint);
            Client.Socket.SetHandler(NeoOpCode.Handshake, HandleHandshake);
            Client.Socket.SetHandler(NeoOpCode.HostRequest, HandleHostRequest);
            Client.Socket.SetHandler(NeoOpCode.Heartbeat, HandleHeartbeat);
        }
        protected override void OnError(string message)
        {
            base.OnError(message);
            var errorBox = UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>();
            errorBox.Set(UIConfirmType.Info, "<color=white>" + message + "</color>");
        }
        protected override void OnConnect()
        {
            base.OnConnect();
            var handshake = new ClientHandshake
            {
                WelcomeMessage = "[Client->Master] Hello Master!",
                Version = 1
            };
            Client.Socket.Send(NeoOpCode.Handshake, handshake);
        }
        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            if (DisconnectEvents != null)
                DisconnectEvents();
            GameManager.Instance.Disconnect();
        }
        /// <summary>
        /// Sets the friend code before Connect, because RequestHost reads the field after the
        /// handshake succeeds.
        /// </summary>
        public void ConnectByFriendCode(string friendCode)
        {
            this.friendCode = friendCode;
            Connect();
        }
        private void RequestHost()
        {
            var packet = new HostPacket
            {
                FriendCode = friendCode,
                SteamID = steamId,
            };
            Client.Socket.Send(NeoOpCode.HostRequest, packet);
        }
        protected virtual void HandleHandshake(IMessage message)
        {
            var response = message.AsPacket<Response>();
            // Only a successful handshake leads to a host request; a failed one is logged and the
            // connection stays open.
            if (response.Code == ResponseCode.Success)
            {
                Neo.Logging.Logger.Debug("[Master->Client] Handshake: " + response.Message);
                RequestHost();
            }
            else
            {
                Neo.Logging.Logger.Warning("[Master->Client] Handshake failed: " + response.Message);
            }
        }
        protected virtual void HandleHostRequest(IMessage message)
        {
            try
            {
                var packet = message.AsPacket<HostPacket>();
                Neo.Logging.Logger.Net("Received Host information.");
                // Both endpoints are parsed here, so a missing or malformed address throws and
                // lands in the catch block.
                hostEndPoint = new IPEndPoint(IPAddress.Parse(packet.RemoteIp), packet.RemotePort);
                hostLanEndPoint = new IPEndPoint(IPAddress.Parse(packet.LanIp), packet.LanPort);
                NetworkManager.Instance.RemoteIp = packet.LanIp;
                NetworkManager.Instance.RemotePort = packet.LanPort;
                Neo.Logging.Logger.Net("Trying to connect to LAN EndPoint...");
                // The callback runs only if the LAN connection cannot be made, and starts
                // punchthrough to the WAN endpoint.
                NetworkManager.Instance.Connect(() =>
                {
                    Neo.Logging.Logger.Net("LAN EndPoint not available, starting NAT punchthrough to WAN EndPoint.");
                    Punch();
                });
            }
            catch (Exception e)
            {
                // Disconnects first, then raises the error half a second later on a thread-pool
                // thread.
                Analytics.CustomEvent("GameNotFound.");
                Disconnect();
                ThreadPool.QueueUserWorkItem(a =>
                {
                    Thread.Sleep(500);
                    Client.Socket.Error("<color=white>Couldn't find Game.</color>");
                });
                Neo.Logging.Logger.Warning(e.Message);
            }
        }
        protected void HandleHeartbeat(IMessage message)
        {
        }
        /// <summary>
        /// Punch needs Connect to have set localEndPoint and HandleHostRequest to have set
        /// hostEndPoint.
        /// </summary>
        private void Punch()
        {
            HolePunch.Punch(
                localEndPoint,
                hostEndPoint,
                socket =>
                {
                    // Leaves the master before the punched socket is handed to NetworkManager as
                    // its game connection.
                    Disconnect();
                    NetworkManager.Instance.Client.Socket.HandleConnectedSocket(socket);
                },
                message =>
                {
                    // The failure message is raised half a second after disconnecting, on a
                    // thread-pool thread, as in HandleHostRequest.
                    Disconnect();
                    ThreadPool.QueueUserWorkItem(a =>
                    {
                        Thread.Sleep(500);
                        Client.Socket.Error(message);
                    });
                }
            );
        }
    }
}
