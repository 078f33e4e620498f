/*
 * Runs a master server from MasterHost.Program on a free port and talks to it over loopback. The
 * tests use either raw Probe sockets acting as hosts and clients, or the game's own server and
 * client NetworkManager with MasterManager components. Register fixes the host's local port before
 * connecting, so endpoints the master reports back can be compared with it. The tests cover host
 * registration, lookups by friend code in either letter case, the exchange of LAN and public
 * endpoints between a client and a host, the no-host answer, and removal of a disconnected host.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The master server's job, through the real Glade.Master.NetworkManager over loopback.
    /// </summary>
    [Collection("Engine")]
    public class MasterTests : IDisposable
    {
        private readonly Glade.Master.NetworkManager master;

        public MasterTests()
        {
            EngineLoop.Reset();
            Neo.Neo.Args.Source = new string[0];
            master = MasterHost.Program.BuildScene(HolePunch.FindFreePort());
            EngineLoop.Step();
        }

        public void Dispose()
        {
            // The flag is static, so it is set here for every later user of HolePunch before the
            // engine is reset.
            HolePunch.cancel = true;
            EngineLoop.Reset();
        }

        /// <summary>
        /// A host connects from a known local port, greets the master and sends HostSetup.
        /// </summary>
        private Probe Register(string friendCode, out int localPort)
        {
            var host = new GameObject("Host").AddComponent<Probe>();
            host.RemotePort = master.Port;
            localPort = HolePunch.FindFreePort();
            // Binding the local endpoint before Connect makes localPort the source port the master
            // sees. HostRequest answers later report it as the host's RemotePort.
            host.Client.Socket.SetLocalEndPoint(new IPEndPoint(IPAddress.Loopback, localPort));
            // Handlers are set before Connect so that early replies are recorded.
            host.Listen(NeoOpCode.Handshake, NeoOpCode.HostSetup, NeoOpCode.HostRequest);
            host.Connect();
            // Unlike Probe.Join, these waits are not asserted. A failed setup shows up in the
            // calling test's own checks.
            EngineLoop.RunUntil(() => host.Connected, 30);
            host.Client.Socket.Send(NeoOpCode.Handshake, new ClientHandshake { WelcomeMessage = "hello", Version = 1 });
            host.Client.Socket.Send(NeoOpCode.HostSetup, new HostPacket { FriendCode = friendCode, DisplayName = "Test Server", LanIp = "127.0.0.1", LanPort = 8000, PlayerCountMax = 4 });
            EngineLoop.RunUntil(() => host.Got(NeoOpCode.HostSetup).Count == 1, 30);
            return host;
        }

        /// <summary>
        /// A game server with its MasterManager, registered at the master.
        /// </summary>
        private Glade.Server.NetworkManager StartGameServer()
        {
            var server = new GameObject("Server").AddComponent<Glade.Server.NetworkManager>();
            server.Port = HolePunch.FindFreePort();
            server.gameObject.AddComponent<Glade.Server.MasterManager>().RemotePort = master.Port;
            // The server counts as registered once its MasterManager socket knows its remote
            // endpoint. The first test compares that endpoint's port with the port the master
            // stored for the host.
            EngineLoop.RunUntil(() => Glade.Server.MasterManager.Instance.Client.Socket.RemoteEndPoint != null, 30);
            return server;
        }

        [Fact]
        public void GameServerRegistersAndLearnsItsPublicEndpoint()
        {
            var server = StartGameServer();

            var host = master.Hosts.Single();
            Assert.Equal((server.FriendCode, "127.0.0.1", server.Port), (host.FriendCode, host.LanIp, host.LanPort));
            Assert.Equal(host.RemotePort, Glade.Server.MasterManager.Instance.Client.Socket.RemoteEndPoint.Port);
        }

        [Fact]
        public void ClientFindsTheHostByFriendCodeAndJoinsItsLanEndpoint()
        {
            var server = StartGameServer();
            var client = new GameObject("Client").AddComponent<Glade.Client.NetworkManager>();
            var finder = client.gameObject.AddComponent<Glade.Client.MasterManager>();
            finder.RemotePort = master.Port;

            // The code is lowered, so the master's lookup must ignore case. Afterwards the client
            // must point at the server's LAN address and port, and the server must hold one peer.
            finder.ConnectByFriendCode(server.FriendCode.ToLower());
            EngineLoop.RunUntil(() => server.Peers.Count == 1, 30);

            Assert.Equal(("127.0.0.1", server.Port), (client.RemoteIp, client.RemotePort));
            Assert.Single(server.Peers);
        }

        [Fact]
        public void HostRequestGivesBothEndpointsAndTellsTheHostTheClients()
        {
            var host = Register("ABCD", out int hostPort);
            var client = Probe.Join(master.Port, NeoOpCode.HostRequest);

            // LanPort 9 is the client's own claimed LAN port. The host must learn it along with
            // the client's address, and the client's remote port must be one of the master's peers
            // other than the host.
            client.Client.Socket.Send(NeoOpCode.HostRequest, new HostPacket { FriendCode = "abcd", LanIp = "127.0.0.1", LanPort = 9 });
            EngineLoop.RunUntil(() => client.Received.Count == 1 && host.Got(NeoOpCode.HostRequest).Count == 1, 30);

            var found = client.Received.Single().AsPacket<HostPacket>();
            Assert.Equal(("127.0.0.1", 8000, "127.0.0.1", hostPort), (found.LanIp, found.LanPort, found.RemoteIp, found.RemotePort));
            var told = host.Got(NeoOpCode.HostRequest).Single().AsPacket<HostPacket>();
            Assert.Equal(("127.0.0.1", 9, "127.0.0.1"), (told.LanIp, told.LanPort, told.RemoteIp));
            Assert.Contains(master.Peers, p => p.Port == told.RemotePort && p.Port != hostPort);
        }

        [Fact]
        public void UnknownFriendCodeIsAnsweredNoHostFound()
        {
            Register("ABCD", out _);
            var client = Probe.Join(master.Port, NeoOpCode.HostRequest);

            client.Client.Socket.Send(NeoOpCode.HostRequest, new HostPacket { FriendCode = "WXYZ" });
            EngineLoop.RunUntil(() => client.Received.Count == 1, 30);

            var answer = client.Received.Single().AsPacket<Response>();
            // The failure answer comes back as a Response on the HostRequest opcode, which is why
            // the probe listens there.
            Assert.Equal((ResponseCode.Failure, "No Host found."), (answer.Code, answer.Message));
        }

        [Fact]
        public void HostThatDisconnectsIsRemoved()
        {
            var host = Register("ABCD", out _);
            Assert.Single(master.Hosts);

            host.Disconnect();
            EngineLoop.RunUntil(() => master.Hosts.Count == 0, 30);

            Assert.Empty(master.Hosts);
        }
    }
}
