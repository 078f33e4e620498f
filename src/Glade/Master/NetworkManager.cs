/*
 * Keeps an in-memory registry of game hosts and brokers connections between those hosts and
 * joining clients. Awake creates the list and maps four op codes to handlers. A host's setup
 * message adds an entry that pairs its connection with its friend code, SteamID, LAN endpoint and
 * the public endpoint seen on its connection. A client's host request looks up an entry, sends the
 * client's endpoints to that host, and answers the client with the host's endpoints, so each side
 * learns where to reach the other. When a registered host's connection drops, its entry is
 * removed.
 */
using System.Collections.Generic;
using Neo;
using Neo.Networking;
using Neo.Packets;
using Neo.Logging;
using Neo.Server;

namespace Glade.Master
{
    /// <summary>
    /// One registered host: its connection, the identifiers clients search by, and the public and
    /// LAN endpoints a client needs to reach it.
    /// </summary>
    public class Host
    {
        public IPeer Peer { get; set; }

        public string FriendCode { get; set; }

        public string SteamID { get; set; }

        public string DisplayName { get; set; }

        public string RemoteIp { get; set; }
        public int RemotePort { get; set; }

        public string LanIp { get; set; }
        public int LanPort { get; set; }

        public int PlayerCount { get; set; }
        public int PlayerCountMax { get; set; }
    }

    public class NetworkManager : ServerBehaviour
    {
        /// <summary>
        /// Shared by every handler. Entries are appended on setup and removed on disconnect, and
        /// they stay in registration order.
        /// </summary>
        public List<Host> Hosts { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Hosts = new List<Host>();

            Server.Socket.SetHandler(NeoOpCode.ClientHandshake, HandleHandshake);
            Server.Socket.SetHandler(NeoOpCode.HostSetup, HandleHostSetup);
            Server.Socket.SetHandler(NeoOpCode.HostRequest, HandleHostRequest);
            Server.Socket.SetHandler(NeoOpCode.Heartbeat, HandleHeartbeat);
        }

        protected virtual void HandleHandshake(Neo.Networking.IMessage message)
        {
            var handshake = message.AsPacket<Neo.Packets.ClientHandshake>();

            // Every handshake is answered with Success, and nothing in the packet changes the
            // reply.
            message.Respond(new Response { Code = ResponseCode.Success, Message = "[Master] Master handshake successful!" });
        }

        protected virtual void HandleHostSetup(Neo.Networking.IMessage message)
        {
            var packet = message.AsPacket<Neo.Packets.HostPacket>();

            // The public endpoint is read from the connection as the master sees it, while the LAN
            // endpoint is whatever the host reported in its packet.
            var peerServer = message.Peer as PeerServer;

            var host = new Host
            {
                Peer = message.Peer,
                FriendCode = packet.FriendCode,
                SteamID = packet.SteamID,
                DisplayName = packet.DisplayName,
                RemoteIp = peerServer.IpAddress.ToString(),
                RemotePort = peerServer.Port,
                LanIp = packet.LanIp,
                LanPort = packet.LanPort,
                PlayerCountMax = packet.PlayerCountMax
            };

            // An entry is appended without checking for an earlier one with the same identifiers
            // or peer, and every lookup returns the first match in list order.
            Hosts.Add(host);
            Logger.Info("Host " + host.DisplayName + " Steam ID " + host.SteamID + " and FriendCode " + host.FriendCode + " registered from WAN " + host.RemoteIp + ":" + host.RemotePort + " <|> LAN " + host.LanIp + ":" + host.LanPort + ".");
            Logger.Info("Host Added. Count: " + Hosts.Count);

            // The reply tells the host its own public endpoint as observed here.
            var replyPacket = new HostPacket { RemoteIp = host.RemoteIp, RemotePort = host.RemotePort };
            message.Respond(replyPacket);
        }

        protected virtual void HandleHostRequest(Neo.Networking.IMessage message)
        {
        
            var packet = message.AsPacket<Neo.Packets.HostPacket>();
            
            Host host = null;

            // A SteamID wins over a friend code: the friend code is only searched when the SteamID
            // is empty or matched no host. E.g. a packet naming host A's SteamID and host B's
            // friend code reaches A.
            if (host == null && !string.IsNullOrEmpty(packet.SteamID))
                host = GetHostBySteamID(packet.SteamID);

            if (host == null && !string.IsNullOrEmpty(packet.FriendCode))
                host = GetHostByFriendCode(packet.FriendCode);

            // When neither identifier matches, the client gets a Failure reply and no host is
            // contacted.
            if(host == null){
                Logger.Warning("No host found.");
                message.Respond(new Response { Code = ResponseCode.Failure, Message = "No Host found." });
                return;
            }

            // Describes the requesting client: the LAN endpoint it reported in its packet, and its
            // public endpoint as seen on its connection.
            var selfPacket = new HostPacket { LanIp = packet.LanIp, LanPort = packet.LanPort, RemoteIp = message.Peer.IpAddress.ToString(), RemotePort = message.Peer.Port };
            
            // The host receives this unprompted under the HostRequest op code, so it learns the
            // client's endpoints in the same exchange in which the client learns the host's.
            host.Peer.Send(NeoOpCode.HostRequest, selfPacket);

            // The client gets both of the host's endpoints: the LAN pair as the host reported it
            // and the public pair recorded at setup.
            var hostPacket = new HostPacket { LanIp = host.LanIp, LanPort = host.LanPort, RemoteIp = host.RemoteIp, RemotePort = host.RemotePort };
            
            message.Respond(hostPacket);
        }

        /// <summary>
        /// Both sides are upper-cased before comparing, so the match ignores case: "ab12cd" finds a
        /// host stored as "AB12CD".
        /// </summary>
        private Host GetHostBySteamID(string steamID)
        {
            Logger.Info("GetHostBySteamID: " + steamID.ToUpper());
            Logger.Info("Searching in " + Hosts.Count + " Hosts.");
            return Hosts.Find(host => host.SteamID.ToUpper() == steamID.ToUpper());
        }

        /// <summary>
        /// Same case-insensitive search as GetHostBySteamID, applied to the friend code.
        /// </summary>
        private Host GetHostByFriendCode(string friendCode)
        {
            Logger.Info("GetHostByFriendCode: " + friendCode.ToUpper());
            Logger.Info("Searching in " + Hosts.Count + " Hosts.");
            return Hosts.Find(host => host.FriendCode.ToUpper() == friendCode.ToUpper());
        }

        /// <summary>
        /// Matched by reference against the peer object that sent HostSetup.
        /// </summary>
        private Host GetHostByPeer(IPeer peer)
        {
            return Hosts.Find(host => host.Peer == peer);
        }

        private void RemoveHost(Host host)
        {
            Hosts.Remove(host);
            Logger.Info("Host Removed. Count: " + Hosts.Count);
        }

        protected override void OnConnect(IPeer peer)
        {
            base.OnConnect(peer);
        }

        /// <summary>
        /// Only peers that registered as hosts change the list; client disconnects just reach the
        /// base handler.
        /// </summary>
        protected override void OnDisconnect(IPeer peer)
        {
            var host = GetHostByPeer(peer);
            if (host != null)
            {
                RemoveHost(host);
            }
            
            base.OnDisconnect(peer);
        }

        protected void HandleHeartbeat(IMessage message)
        {
            
        }
    }
}
