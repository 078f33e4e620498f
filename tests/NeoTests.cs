/*
 * Checks the Neo networking layer with two small test components. Probe is a client that stores
 * each message arriving on the opcodes it listens to. Hub is a server that notes each departing
 * peer and whether it was still listed at that moment. Hub.Open starts a server on a free port,
 * and Probe.Join connects to it and waits until OnConnect has fired. The tests cover message
 * framing and order, Respond, Broadcast with and without an excluded peer, disconnect ordering,
 * heartbeats, opcode aliases sharing numbers, and serialization of lists and null strings.
 */
using System.Collections.Generic;
using System.Linq;
using Neo.Client;
using Neo.Networking;
using Neo.Packets;
using Neo.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A client that records what its handlers receive.
    /// </summary>
    public class Probe : ClientBehaviour
    {
        /// <summary>
        /// Filled by the handlers set in Listen, in arrival order. It is never cleared, so counts
        /// include everything since the probe was created.
        /// </summary>
        public readonly List<IMessage> Received = new List<IMessage>();
        public bool Connected;

        /// <summary>
        /// Call before Connect. Opcodes not passed here get no handler from the probe and are not
        /// recorded.
        /// </summary>
        public void Listen(params NeoOpCode[] opCodes)
        {
            foreach (var opCode in opCodes)
                Client.Socket.SetHandler(opCode, Received.Add);
        }

        public List<IMessage> Got(NeoOpCode opCode)
        {
            // Opcodes are compared as short because IMessage carries the number. The result is a
            // new list, so later arrivals do not change it.
            return Received.Where(m => m.OpCode == (short)opCode).ToList();
        }

        protected override void OnConnect()
        {
            base.OnConnect();
            // Set after base.OnConnect, so Join's wait ends only after the base connect handling
            // has run.
            Connected = true;
        }

        public static Probe Join(int port, params NeoOpCode[] listen)
        {
            var probe = new GameObject("Probe").AddComponent<Probe>();
            probe.RemotePort = port;
            probe.Listen(listen);
            probe.Connect();
            // Join asserts the connection, so a probe that cannot reach the port fails the test
            // here rather than later.
            EngineLoop.RunUntil(() => probe.Connected, 30);
            Assert.True(probe.Connected);
            return probe;
        }
    }

    /// <summary>
    /// A server that records its peers as they disconnect.
    /// </summary>
    public class Hub : ServerBehaviour
    {
        /// <summary>
        /// stillListed records Peers.Contains at callback time.
        /// DisconnectDropsThePeerBeforeOnDisconnect expects it to be false.
        /// </summary>
        public readonly List<(IPeer peer, bool stillListed)> Left = new List<(IPeer, bool)>();

        protected override void OnDisconnect(IPeer peer)
        {
            base.OnDisconnect(peer);
            Left.Add((peer, Peers.Contains(peer)));
        }

        public static Hub Open()
        {
            Neo.Neo.Args.Source = new string[0];
            var hub = new GameObject("Hub").AddComponent<Hub>();
            hub.Port = HolePunch.FindFreePort();
            // Args are emptied before AddComponent and Port is set right after it. One engine step
            // runs before Open returns and before any probe joins.
            EngineLoop.Step();
            return hub;
        }

        public void WaitForPeers(int count)
        {
            // The Assert after RunUntil turns a timeout into a failure that shows the expected and
            // actual peer counts.
            EngineLoop.RunUntil(() => Peers.Count == count, 30);
            Assert.Equal(count, Peers.Count);
        }
    }

    [Collection("Engine")]
    public class NeoTests : System.IDisposable
    {
        public NeoTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void MessagesArriveWholeAndInOrder()
        {
            var hub = Hub.Open();
            var chats = new List<string>();
            hub.Server.Socket.SetHandler(NeoOpCode.ChatMessage, m => chats.Add(m.AsPacket<ChatMessage>().Message));
            var probe = Probe.Join(hub.Port);

            // A 200000-character message is followed by a 6-character one. Both must arrive at
            // full length and in send order.
            probe.Client.Socket.Send(NeoOpCode.ChatMessage, new ChatMessage { Message = new string('x', 200000) });
            probe.Client.Socket.Send(NeoOpCode.ChatMessage, new ChatMessage { Message = "second" });
            EngineLoop.RunUntil(() => chats.Count == 2, 30);

            Assert.Equal(new[] { 200000, 6 }, chats.Select(c => c.Length));
            Assert.Equal("second", chats[1]);
        }

        [Fact]
        public void RespondAnswersOnTheRequestsOpcode()
        {
            var hub = Hub.Open();
            // The reply goes out through Respond and arrives on HostRequest, the request's own
            // opcode. That is why the probe listens on it and reads a Response from it.
            hub.Server.Socket.SetHandler(NeoOpCode.HostRequest, m => m.Respond(new Response { Code = ResponseCode.Success, Message = "pong" }));
            var probe = Probe.Join(hub.Port, NeoOpCode.HostRequest);

            probe.Client.Socket.Send(NeoOpCode.HostRequest, new HostPacket { FriendCode = "ping" });
            EngineLoop.RunUntil(() => probe.Received.Count == 1, 30);

            Assert.Equal("pong", probe.Got(NeoOpCode.HostRequest).Single().AsPacket<Response>().Message);
        }

        [Fact]
        public void BroadcastReachesEveryPeer()
        {
            var hub = Hub.Open();
            var probes = Enumerable.Range(0, 3).Select(i => Probe.Join(hub.Port, NeoOpCode.ChatMessage)).ToList();
            // All three peers must be listed before broadcasting, or a late peer could miss the
            // message.
            hub.WaitForPeers(3);

            hub.Broadcast(new Message(NeoOpCode.ChatMessage, new ChatMessage { Message = "all" }));
            EngineLoop.RunUntil(() => probes.All(p => p.Received.Count == 1), 30);

            Assert.All(probes, p => Assert.Equal("all", p.Received.Single().AsPacket<ChatMessage>().Message));
        }

        [Fact]
        public void BroadcastWithAPeerSkipsThatPeer()
        {
            var hub = Hub.Open();
            var sender = Probe.Join(hub.Port, NeoOpCode.ChatMessage);
            // Waiting for one peer before the others join makes Peers[0] the sender's peer, which
            // the broadcast then skips.
            hub.WaitForPeers(1);
            var others = new[] { Probe.Join(hub.Port, NeoOpCode.ChatMessage), Probe.Join(hub.Port, NeoOpCode.ChatMessage) };
            hub.WaitForPeers(3);

            hub.Broadcast(hub.Peers[0], new Message(NeoOpCode.ChatMessage, new ChatMessage { Message = "others" }));
            EngineLoop.RunUntil(() => others.All(p => p.Received.Count == 1), 30);
            // One extra step after the others have their message gives any copy sent to the sender
            // time to arrive before its list is checked empty.
            EngineLoop.Step();

            Assert.All(others, p => Assert.Single(p.Received));
            Assert.Empty(sender.Received);
        }

        [Fact]
        public void DisconnectDropsThePeerBeforeOnDisconnect()
        {
            var hub = Hub.Open();
            var probe = Probe.Join(hub.Port);
            hub.WaitForPeers(1);
            var peer = hub.Peers[0];

            probe.Disconnect();
            EngineLoop.RunUntil(() => hub.Left.Count == 1, 30);

            Assert.Equal((peer, false), hub.Left.Single());
            Assert.Empty(hub.Peers);
        }

        [Fact]
        public void ServersAndClientsSendHeartbeats()
        {
            var hub = Hub.Open();
            // A short interval makes the hub beat soon. The probe's own heartbeats are counted by
            // the server-side handler.
            hub.HeartbeatInterval = 0.05f;
            int beats = 0;
            hub.Server.Socket.SetHandler(NeoOpCode.Heartbeat, m => beats++);
            var probe = Probe.Join(hub.Port, NeoOpCode.Heartbeat);

            EngineLoop.RunUntil(() => beats > 0 && probe.Received.Count > 0, 30);

            Assert.True(beats > 0);
            Assert.NotEmpty(probe.Got(NeoOpCode.Heartbeat));
        }

        [Fact]
        public void OpcodeNamesOfOneMessageShareOneNumber()
        {
            var groups = new[]
            {
                new[] { NeoOpCode.Handshake, NeoOpCode.ClientHandshake, (NeoOpCode)NeoOpCodeExt.Handshake },
                new[] { NeoOpCode.RequestPlayer, (NeoOpCode)NeoOpCodeExt.PlayerRequest },
                new[] { NeoOpCode.SPAWNER, NeoOpCode.PlayerUpdate, (NeoOpCode)NeoOpCodeExt.NpcUpdate },
                new[] { NeoOpCode.UpdatePlayer, (NeoOpCode)NeoOpCodeExt.PlayerUpdate },
                new[] { NeoOpCode.SpawnPlayer, (NeoOpCode)NeoOpCodeExt.PlayerSpawn },
                new[] { NeoOpCode.DespawnPlayer, (NeoOpCode)NeoOpCodeExt.PlayerDespawn },
                new[] { NeoOpCode.PlayerSpawn, NeoOpCode.NPC_SPAWN, (NeoOpCode)NeoOpCodeExt.NpcSpawn },
                new[] { NeoOpCode.PlayerDespawn, NeoOpCode.NPC_DESPAWN, (NeoOpCode)NeoOpCodeExt.NpcDespawn },
                new[] { NeoOpCode.CHUNK_CREATE, (NeoOpCode)NeoOpCodeExt.ChunkData },
                new[] { NeoOpCode.CHUNK_DESTROY, (NeoOpCode)NeoOpCodeExt.ChunkDestroy },
                new[] { NeoOpCode.C2WTileDataChanged, (NeoOpCode)NeoOpCodeExt.TileCreate },
                new[] { NeoOpCode.ITEM_UPDATE, (NeoOpCode)NeoOpCodeExt.ItemUpdate },
                new[] { NeoOpCode.ITEMDROP, NeoOpCode.ItemDropped },
                new[] { NeoOpCode.CRAFTITEM, NeoOpCode.CraftItem },
                new[] { NeoOpCode.ITEMACTION, NeoOpCode.ItemAction, NeoOpCode.PlayerAction, (NeoOpCode)NeoOpCodeExt.ItemAction },
                new[] { NeoOpCode.PlayerInventorySync, NeoOpCode.ArmorInventory, NeoOpCode.OpenInventory, NeoOpCode.ACTORINVENTORY, (NeoOpCode)NeoOpCodeExt.InventoryPacket },
                new[] { NeoOpCode.InventoryUpdate, NeoOpCode.W2CRemoveItemRequest, (NeoOpCode)NeoOpCodeExt.InventoryUpdate },
                new[] { NeoOpCode.RequestInventorySync, (NeoOpCode)NeoOpCodeExt.ResyncInventory },
                new[] { NeoOpCode.Interact, NeoOpCode.Interaction, (NeoOpCode)NeoOpCodeExt.Interaction },
                new[] { NeoOpCode.EnterDungeon, (NeoOpCode)NeoOpCodeExt.DungeonInteraction },
                new[] { NeoOpCode.ChunkLoadComplete, NeoOpCode.PlayerLoadingFinished },
            };

            // Each group must collapse to one value, and the first members of all groups must
            // differ, so no two groups share a number.
            Assert.All(groups, g => Assert.Single(g.Distinct()));
            Assert.Equal(groups.Length, groups.Select(g => g[0]).Distinct().Count());
            Assert.Equal(ResponseCode.Ok, ResponseCode.Success);
        }

        [Fact]
        public void ListPacketsRoundTripAsCountThenElements()
        {
            var sent = new InventoryData { width = 3, height = 1, target = InventoryUpdate.Target.Actor, actorId = 7 };
            sent.items = new List<InventoryItemData> { new InventoryItemData { itemAssetId = 5, count = 2, index = 0 }, new InventoryItemData { itemAssetId = 9, count = 1, index = 2 } };

            var copy = new InventoryData();
            // FromBytes fills the instance passed to it. The item order and the gap in index (0,
            // then 2) must survive the round trip.
            copy.FromBytes(sent.ToBytes(), copy);

            Assert.Equal(new[] { (5, 2, 0), (9, 1, 2) }, copy.items.Select(i => ((int)i.itemAssetId, (int)i.count, (int)i.index)));
        }

        [Fact]
        public void NullStringsAreWrittenAsEmpty()
        {
            var copy = new ChatMessage();
            copy.FromBytes(new ChatMessage { guid = null, Message = "hi" }.ToBytes(), copy);

            // A null guid comes back as the empty string, while the set Message is kept.
            Assert.Equal(("", "hi"), (copy.guid, copy.Message));
        }
    }
}
