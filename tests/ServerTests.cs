/*
 * Starts the dedicated server scene on a free loopback port and drives it with Probe clients that
 * record every received packet by opcode. Each test calls StartServer first, which stores the port
 * and server fields that Join and the other helpers read. Join does the handshake, requests a
 * player and, unless told not to, reports its chunks loaded. Assertions check both the packets a
 * probe holds and the server's own state through the GameManager and MapManager singletons. Tests
 * that restart the server call EngineLoop.Reset before StartServer again, and Dispose resets the
 * loop and clears the arguments for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Glade.Map.Server;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using Xunit;
using ServerPlayer = Glade.Actors.Server.Player;

namespace Tests
{
    /// <summary>
    /// The dedicated server's jobs: its real scene (host/Server) driven by game clients over loopback.
    /// </summary>
    [Collection("Engine")]
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Set by StartServer; tests read its Port and set CloseAfterLastPeer on it.
        /// </summary>
        private Glade.Server.NetworkManager server;
        /// <summary>
        /// Chosen by StartServer and passed as -neoPort; Join connects here, so after a restart
        /// later joins reach the newest server.
        /// </summary>
        private int port;

        /// <summary>
        /// A joined client: its connection, the ClientData of the handshake and its own SpawnPlayer.
        /// </summary>
        private class Joined
        {
            public Probe Probe;
            public ClientData Data;
            public PlayerSpawn Self;
            /// <summary>
            /// Decodes every message of the opcode recorded so far, in recorded order, on each
            /// call; a later call also sees packets that arrived in between.
            /// </summary>
            public List<T> Got<T>(NeoOpCode op) where T : ISerializablePacket, new() => Probe.Got(op).Select(m => m.AsPacket<T>()).ToList();
            public void Send(NeoOpCode op, ISerializablePacket packet) => Probe.Client.Socket.Send(op, packet);
        }

        public void Dispose()
        {
            // Tests in the "Engine" collection share this loop, so it is reset before the next one
            // starts.
            EngineLoop.Reset();
            // Clears this test's command line so the next StartServer begins from only the
            // arguments it sets.
            Neo.Neo.Args.Source = null;
        }

        /// <summary>
        /// A fresh seed, so the world folder is new.
        /// </summary>
        private static int NewSeed() => System.Random.Shared.Next(1000000, int.MaxValue);

        /// <summary>
        /// The fixed arguments come first and the extras follow, e.g. StartServer(s, m, "-offline")
        /// gives -neoPort p -seed s -offline.
        /// </summary>
        private void StartServer(int seed, int masterPort, params string[] args)
        {
            port = HolePunch.FindFreePort();
            Neo.Neo.Args.Source = new[] { "-neoPort", port.ToString(), "-seed", seed.ToString() }.Concat(args).ToArray();
            server = ServerHost.Program.BuildScene("127.0.0.1", masterPort).GetComponentInChildren<Glade.Server.NetworkManager>();
            EngineLoop.Step();
        }

        /// <summary>
        /// Fails the test if done has not become true within the given seconds, 60 by default.
        /// </summary>
        private static void Wait(Func<bool> done, float seconds = 60)
        {
            Assert.True(EngineLoop.RunUntil(done, seconds));
        }

        /// <summary>
        /// Connects, greets and requests a player as a game client does; unless loading is set it also reports
        /// its chunks loaded.
        /// </summary>
        private Joined Join(string puid = "", string name = "Tester", bool loading = false)
        {
            var probe = Probe.Join(port, NeoOpCode.ClientHandshake, NeoOpCode.SpawnPlayer, NeoOpCode.ServerData, NeoOpCode.CHUNK_CREATE,
                NeoOpCode.CHUNK_DESTROY, NeoOpCode.DespawnPlayer, NeoOpCode.UpdatePlayer, NeoOpCode.PlayerUpdate, NeoOpCode.ChatMessage,
                NeoOpCode.PlayerInventorySync, NeoOpCode.ITEM_UPDATE);
            probe.Client.Socket.Send(NeoOpCode.ClientHandshake, new ClientHandshake { WelcomeMessage = "Hello Server !!", Version = 1, puid = puid });
            // The server replies on the same opcode, and that reply is decoded as ClientData with
            // the assigned ClientId and puid.
            Wait(() => probe.Got(NeoOpCode.ClientHandshake).Count == 1);
            var joined = new Joined { Probe = probe, Data = probe.Got(NeoOpCode.ClientHandshake)[0].AsPacket<ClientData>() };
            // Echoes the assigned ClientId and puid and carries the display name in Message.
            joined.Send(NeoOpCode.RequestPlayer, new ClientData { ClientId = joined.Data.ClientId, puid = joined.Data.puid, Message = name });
            // The join counts as done only when ServerData and all 25 chunks of the 5 by 5 window
            // around the spawn have arrived.
            Wait(() => probe.Got(NeoOpCode.ServerData).Count == 1 && probe.Got(NeoOpCode.CHUNK_CREATE).Count == 25);
            // The first SpawnPlayer received is taken as this client's own player.
            joined.Self = joined.Got<PlayerSpawn>(NeoOpCode.SpawnPlayer)[0];
            if (!loading)
            {
                joined.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
                // The first UpdatePlayer is the sign that the server has handled the loading
                // report.
                Wait(() => probe.Got(NeoOpCode.UpdatePlayer).Count > 0);
            }
            return joined;
        }

        /// <summary>
        /// Looks up the server-side player by the guid from the client's own SpawnPlayer.
        /// </summary>
        private ServerPlayer PlayerOf(Joined joined) => Glade.Server.GameManager.Instance.GetPlayerByGuid(joined.Self.guid);

        /// <summary>
        /// Flags both axes so that x and y are both applied.
        /// </summary>
        private static PlayerUpdate MoveTo(Joined joined, float x, float y) =>
            new PlayerUpdate { guid = joined.Self.guid, updateType = PlayerUpdate.UpdateType.Movement, x = x, y = y, updateX = true, updateY = true };

        /// <summary>
        /// For example, seed 123456 gives the folder 123456 inside mapFolder.
        /// </summary>
        private static string WorldFolder(int seed) => Path.Combine(MapDataServer.mapFolder, seed.ToString());

        [Fact]
        public void StartHonoursItsArgumentsAndRegistersWithTheMaster()
        {
            // The master gets its own free port and is built and stepped before the server that
            // registers with it.
            int masterPort = HolePunch.FindFreePort();
            int seed = NewSeed();
            var master = MasterHost.Program.BuildScene(masterPort);
            EngineLoop.Step();
            StartServer(seed, masterPort, "-friendCode", "ABC123");

            Wait(() => master.Hosts.Count == 1);

            var host = master.Hosts.Single();
            // The master's LAN port and the server's own port must both equal the -neoPort value.
            Assert.Equal(("ABC123", port, port), (host.FriendCode, host.LanPort, server.Port));
            Assert.Equal(seed, MapManager.Instance.map.seed);
            Assert.True(Directory.Exists(WorldFolder(seed)));
        }

        [Fact]
        public void OfflineDoesNotRegisterAndNoMasterIsNoObstacle()
        {
            int masterPort = HolePunch.FindFreePort();
            StartServer(NewSeed(), masterPort, "-offline");
            var master = MasterHost.Program.BuildScene(masterPort);
            // The condition never holds, so the loop runs the full second and the result is
            // ignored.
            EngineLoop.RunUntil(() => false, 1);
            Assert.Empty(master.Hosts);

            EngineLoop.Reset();
            // No -offline this time, but nothing listens on the fresh master port; the server must
            // keep running and still accept a join.
            StartServer(NewSeed(), HolePunch.FindFreePort());
            EngineLoop.RunUntil(() => false, 1);
            Assert.False(EngineLoop.QuitRequested);
            Assert.NotNull(PlayerOf(Join()));
        }

        [Fact]
        public void JoiningPlayersAreIntroducedAndTheirUpdatesRelayed()
        {
            StartServer(NewSeed(), HolePunch.FindFreePort(), "-offline", "-friendCode", "XYZ789");
            // Ann keeps the Loading state because she does not report her chunks, and her empty
            // puid asks the server to make one.
            var a = Join(name: "Ann", loading: true);
            var b = Join("known-puid", "Bob");

            // An empty puid is answered with a new GUID, while a given puid is kept.
            Assert.True(Guid.TryParse(a.Data.puid, out _));
            Assert.Equal("known-puid", b.Data.puid);
            Assert.NotEqual(a.Data.ClientId, b.Data.ClientId);
            // Players spawn at (25, -14), and the spawn id equals the ClientId.
            Assert.Equal(("Ann", a.Data.ClientId, 25f, -14f), (a.Self.displayName, a.Self.id, a.Self.x, a.Self.y));
            Assert.Equal("XYZ789", a.Got<ServerData>(NeoOpCode.ServerData).Single().friendCode);
            // Bob hears of Ann (with her equipment); Ann hears of Bob.
            Assert.Contains(b.Got<PlayerSpawn>(NeoOpCode.SpawnPlayer), s => s.guid == a.Self.guid);
            Assert.Contains(b.Got<InventoryData>(NeoOpCode.PlayerInventorySync), d => d.actorId == a.Self.id);
            // Ann may learn of Bob only after Bob's join finishes, so this waits rather than
            // asserts.
            Wait(() => a.Got<PlayerSpawn>(NeoOpCode.SpawnPlayer).Any(s => s.guid == b.Self.guid));

            Assert.True(PlayerOf(a).HasState(Glade.Actors.Actor.State.Loading));
            a.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
            Wait(() => !PlayerOf(a).HasState(Glade.Actors.Actor.State.Loading) && a.Probe.Got(NeoOpCode.UpdatePlayer).Count > 0);

            a.Send(NeoOpCode.PlayerUpdate, MoveTo(a, 26f, -13f));
            Wait(() => b.Got<PlayerUpdate>(NeoOpCode.PlayerUpdate).Any(u => u.guid == a.Self.guid && u.x == 26f));
            Wait(() => PlayerOf(a).Position == new Vector2(26f, -13f));

            // A player's no-clip and an item it does not hold are not taken (a move after them shows they were read).
            a.Send(NeoOpCode.PlayerUpdate, new PlayerUpdate { guid = a.Self.guid, updateType = PlayerUpdate.UpdateType.State, state = Glade.Actors.Actor.State.NoClip });
            a.Send(NeoOpCode.PlayerUpdate, new PlayerUpdate { guid = a.Self.guid, updateType = PlayerUpdate.UpdateType.ItemEquip, itemAssetId = (short)ItemType.Pickaxe });
            a.Send(NeoOpCode.PlayerUpdate, MoveTo(a, 27f, -13f));
            Wait(() => PlayerOf(a).Position == new Vector2(27f, -13f));
            Assert.False(PlayerOf(a).HasState(Glade.Actors.Actor.State.NoClip));
            Assert.Equal(PlayerOf(a).defaultMainHand, PlayerOf(a).MainHand);
        }

        [Fact]
        public void LeavingDespawnsSavesThePositionAndTheLastCloses()
        {
            StartServer(NewSeed(), HolePunch.FindFreePort(), "-offline");
            // With this set, the server is expected to quit once its last peer has gone.
            server.CloseAfterLastPeer = true;
            var a = Join("ann-puid");
            var b = Join();
            a.Send(NeoOpCode.PlayerUpdate, MoveTo(a, 27f, -12f));
            Wait(() => PlayerOf(a).Position == new Vector2(27f, -12f));

            a.Probe.Disconnect();
            Wait(() => b.Got<PlayerDespawn>(NeoOpCode.DespawnPlayer).Any(d => d.guid == a.Self.guid));
            // The save is keyed by the puid, which is why Ann joins with a fixed one.
            var save = Glade.Server.PlayerSave.LoadPlayerFromFile("ann-puid", Glade.Server.PlayerSave.PlayerSavePath);
            Assert.Equal(new Vector2(27f, -12f), save.position);
            Assert.False(EngineLoop.QuitRequested);

            // Rejoining with the same puid must place her at the saved position rather than the
            // default spawn.
            var again = Join("ann-puid");
            Assert.Equal((27f, -12f), (again.Self.x, again.Self.y));

            again.Probe.Disconnect();
            b.Probe.Disconnect();
            Wait(() => EngineLoop.QuitRequested);
        }

        [Fact]
        public void TheWorldAroundAPlayerComesFromTheSeedAndIsSaved()
        {
            int seed = NewSeed();
            StartServer(seed, HolePunch.FindFreePort(), "-offline");
            var a = Join("walker");
            var chunks = a.Got<ChunkData>(NeoOpCode.CHUNK_CREATE);
            // The spawn (25, -14) lies in chunk (2, -2): chunks 0..4 by -4..0.
            Assert.Equal(Enumerable.Range(0, 5).SelectMany(x => Enumerable.Range(-4, 5).Select(y => (x, y))).OrderBy(c => c),
                chunks.Select(c => ((int)c.x, (int)c.y)).OrderBy(c => c));
            // Each chunk holds at least one tile.
            Assert.All(chunks, c => Assert.Contains(c.tiles.Cast<TileData>(), t => t != null));
            // The spawn's chunk is the middle of the spawn structure (placed from the chunk before the spawn's); around it, the seed's.
            var structure = ((MapDataServer)MapManager.Instance.map).LoadChunkDataFromDisk(Path.Combine(Application.streamingAssetsPath, "CustomMaps", "Spawn", "1_1.dat"));
            Assert.Equal(Ids(structure), Ids(chunks.Single(c => c.x == 2 && c.y == -2)));
            var home = chunks.Single(c => c.x == 0 && c.y == -2);
            // Tile x and y are local to the chunk; they index tiles[z, y, x] further on.
            var ground = home.tiles.Cast<TileData>().First(t => t != null && t.z == 0);
            // A depth search of radius 3 visits every layer of the 25 cells closer than 3 to its centre.
            var visited = new List<Glade.Map.Tile>();
            // Starts at local tile (5, 5, 0) of chunk (0, -2) with radius 3, and the visitor
            // records each tile; the loop below drives the search.
            var search = MapManager.Instance.map.DepthSearchCircle(MapManager.Instance.map.GetChunkAt(0, -2).GetTileAt(5, 5, 0), 3, visited.Add);
            while (search.MoveNext()) { }
            Assert.Equal(25 * MapManager.Instance.map.GetChunkAt(0, -2).depth, visited.Count);
            Assert.True(ServerData(a).timeScale > 0);

            // Walking 3 chunks east drops the western chunks for this client and saves them.
            a.Send(NeoOpCode.PlayerUpdate, MoveTo(a, 55f, -14f));
            Wait(() => a.Probe.Got(NeoOpCode.CHUNK_DESTROY).Count == 15 && a.Probe.Got(NeoOpCode.CHUNK_CREATE).Count == 40);
            Assert.Equal(new[] { 0, 1, 2 }, a.Got<ChunkDestroy>(NeoOpCode.CHUNK_DESTROY).Select(d => (int)d.x).Distinct().OrderBy(x => x));
            Assert.True(File.Exists(Path.Combine(WorldFolder(seed), "0_-2.dat")));

            // A tile destroyed in the saved chunk (0,-2) stays destroyed after a restart.
            a.Send(NeoOpCode.PlayerUpdate, MoveTo(a, 25f, -14f));
            // Walking back reloads columns 0 to 2, 15 more creates, 55 in all.
            Wait(() => a.Probe.Got(NeoOpCode.CHUNK_CREATE).Count == 55);
            // Converts the local tile into world coordinates: chunk (0, -2) begins at y -20, so
            // local (3, 4) is world (3, -16).
            a.Send(NeoOpCode.TileDestroy, new TileDestroy { x = ground.x, y = -20 + ground.y, z = 0 });
            // Null-conditional because the chunk may be missing while waiting.
            Wait(() => MapManager.Instance.map.GetChunkAt(0, -2)?.GetTileAt(ground.x, ground.y, 0)?.tileAsset == null);
            Assert.NotNull(MapManager.Instance.map.GetChunkAt(0, -2));
            a.Probe.Disconnect();
            // Once its only client leaves, the server drops every chunk.
            Wait(() => MapManager.Instance.map.chunks.Count == 0);

            EngineLoop.Reset();
            StartServer(seed, HolePunch.FindFreePort(), "-offline");
            var reloaded = Join("walker").Got<ChunkData>(NeoOpCode.CHUNK_CREATE).Single(c => c.x == 0 && c.y == -2);
            Assert.Null(reloaded.tiles[0, ground.y, ground.x]);
            // Apart from the destroyed tile, the reloaded chunk matches the one first sent.
            Assert.Equal(Ids(home).Where(t => t.Item1 != (ground.x, ground.y, 0)), Ids(reloaded));

            // The same seed in a new world folder gives the same tiles.
            EngineLoop.Reset();
            // Deleting the folder forces the chunk to be generated from the seed again.
            Directory.Delete(WorldFolder(seed), true);
            StartServer(seed, HolePunch.FindFreePort(), "-offline");
            Assert.Equal(Ids(home), Ids(Join().Got<ChunkData>(NeoOpCode.CHUNK_CREATE).Single(c => c.x == 0 && c.y == -2)));
        }

        private static ServerData ServerData(Joined joined) => joined.Got<ServerData>(NeoOpCode.ServerData).Single();

        /// <summary>
        /// Sorted by position so that comparisons do not depend on the order tiles were stored.
        /// </summary>
        private static IEnumerable<((int, int, int), short)> Ids(ChunkData chunk) =>
            chunk.tiles.Cast<TileData>().Where(t => t != null).Select(t => (((int)t.x, (int)t.y, (int)t.z), t.tileAssetId)).OrderBy(t => t.Item1);

        [Fact]
        public void TimeOfDayRunsAndIsSentOnJoin()
        {
            StartServer(NewSeed(), HolePunch.FindFreePort(), "-offline");
            var first = ServerData(Join());
            // Lets half a second of game time pass between the two joins.
            EngineLoop.RunUntil(() => false, 0.5f);
            var second = ServerData(Join());
            Assert.True(second.time > first.time);
            Assert.Equal(Glade.Map.TimeManager.TimeScale, second.timeScale);
            // Day runs from morning to evening.
            Glade.Map.TimeManager.SetTime(7 * 3600);
            Assert.True(Glade.Map.TimeManager.IsDay);
            Glade.Map.TimeManager.SetTime(19 * 3600);
            Assert.True(Glade.Map.TimeManager.IsNight);
        }

        [Fact]
        public void ChatIsBroadcastAndCommandsWork()
        {
            StartServer(NewSeed(), HolePunch.FindFreePort(), "-offline");
            // Player a stays loading, so items spawned now are not sent to her yet.
            var a = Join(loading: true);
            var b = Join();
            Func<Joined, List<string>> lines = j => j.Got<ChatMessage>(NeoOpCode.ChatMessage).Select(m => m.Message).ToList();
            Action<string> say = text => a.Send(NeoOpCode.ChatMessage, new ChatMessage { guid = a.Self.guid, Message = text });

            say("hello");
            Wait(() => lines(a).Contains("hello") && lines(b).Contains("hello"));

            say("/item Wood 3");
            say("/dev 1");
            Wait(() => lines(a).Contains("Developer role granted."));
            Assert.Equal(ServerPlayer.Role.Developer, PlayerOf(a).PlayerRole);
            // Neither /item so far has produced an ITEM_UPDATE: the first came before the
            // developer role, the second while still loading.
            Assert.Empty(a.Probe.Got(NeoOpCode.ITEM_UPDATE));

            // Items spawn in the player's chunk, known as soon as it has finished loading.
            a.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
            say("/item Wood 3");
            say("/item Nothing");
            // Wood is found and yields exactly one ITEM_UPDATE, while the unknown name only
            // produces an error line.
            Wait(() => lines(a).Contains("Spawning item Wood.") && lines(a).Contains("Item Nothing could not be found.") && a.Probe.Got(NeoOpCode.ITEM_UPDATE).Count == 1);
            var item = a.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Single();
            Assert.Equal(((short)ItemType.Wood, (short)3), (item.id, item.count));
            // Player b in the same area gets the item too.
            Wait(() => b.Probe.Got(NeoOpCode.ITEM_UPDATE).Count == 1);
            // As a developer, no-clip is now accepted, unlike the refusal for an ordinary player
            // in the earlier test.
            a.Send(NeoOpCode.PlayerUpdate, new PlayerUpdate { guid = a.Self.guid, updateType = PlayerUpdate.UpdateType.State, state = Glade.Actors.Actor.State.NoClip });
            Wait(() => PlayerOf(a).HasState(Glade.Actors.Actor.State.NoClip));

            say("/dev 0");
            Wait(() => lines(a).Contains("Developer role revoked."));
            Assert.Equal(ServerPlayer.Role.Player, PlayerOf(a).PlayerRole);
            // Player b saw only the plain chat line, not the commands or their replies.
            Assert.Equal(new[] { "hello" }, lines(b));
        }
    }
}
