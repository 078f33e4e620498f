/*
 * Builds a test client that goes through the server's join sequence over a real socket. A Probe
 * connects, and the handshake reply supplies the client id and PUID. The server-side Player is
 * then looked up by that id, and Join waits until loading is over. The returned object lets a test
 * send packets and read back, typed by opcode, what the probe recorded.
 */
using System.Collections.Generic;
using System.Linq;
using Glade.Actors.Server;
using Glade.Items;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using Xunit;
using GameManager = Glade.Server.GameManager;

namespace Tests
{
    /// <summary>
    /// A game client joined to the server scene as the real client joins: its socket, its PUID and the
    /// server's player for it.
    /// </summary>
    public class GameClient
    {
        public Probe Probe;
        public Player Player;
        public string Puid;
        /// <summary>
        /// Reads through Player, so it is valid only after Join has found the server's player.
        /// </summary>
        public short Id => Player.id;

        public void Send(NeoOpCode opCode, ISerializablePacket packet) => Probe.Client.Socket.Send(opCode, packet);
        /// <summary>
        /// Converts every recorded message of that opcode, in arrival order, so a test sees all
        /// answers received so far.
        /// </summary>
        public List<T> Got<T>(NeoOpCode opCode) where T : ISerializablePacket, new() => Probe.Got(opCode).Select(m => m.AsPacket<T>()).ToList();

        /// <summary>
        /// Handshake, RequestPlayer, both inventories and ChunkLoadComplete, as the game client sends them.
        /// </summary>
        public static GameClient Join(int port, NeoOpCode[] heard, string puid = "", params InventoryItemData[] items)
        {
            var client = new GameClient { Probe = Probe.Join(port, heard) };
            client.Send(NeoOpCode.ClientHandshake, new ClientHandshake { WelcomeMessage = "hi", Version = 1, puid = puid });
            Assert.True(EngineLoop.RunUntil(() => client.Probe.Got(NeoOpCode.ClientHandshake).Count == 1, 30));
            // The handshake answer arrives on the ClientHandshake opcode but is read as
            // ClientData. Its ClientId and puid are reused for RequestPlayer, so the PUID kept on
            // the client is whatever the server returned, not the one passed in.
            var data = client.Probe.Got(NeoOpCode.ClientHandshake)[0].AsPacket<ClientData>();
            client.Puid = data.puid;
            client.Send(NeoOpCode.RequestPlayer, new ClientData { ClientId = data.ClientId, puid = data.puid, Message = "Tester" });
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.GetPlayerById(data.ClientId) != null, 30));
            client.Player = GameManager.Instance.GetPlayerById(data.ClientId);
            client.Send(NeoOpCode.PlayerInventorySync, new InventoryData { width = 5, height = 5, target = InventoryUpdate.Target.Actor, actorId = client.Id, items = items.ToList() });
            client.Send(NeoOpCode.PlayerInventorySync, new InventoryData { width = 9, height = 1, target = InventoryUpdate.Target.Actor, actorId = client.Id, items = new List<InventoryItemData>() });
            client.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
            // Join returns only once the player has left the Loading state and every chunk
            // registered to it reports finishedRendering. A timeout fails the assertion.
            Assert.True(EngineLoop.RunUntil(() => !client.Player.HasState(Glade.Actors.Actor.State.Loading) && client.Player.registeredChunks.All(c => c.finishedRendering), 60));
            EngineLoop.Step();
            return client;
        }
    }
}
