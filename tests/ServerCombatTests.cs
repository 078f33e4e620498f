using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Glade.Actors;
using Glade.Actors.Server;
using Glade.Map;
using Glade.Map.Server;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using Xunit;
using GameManager = Glade.Server.GameManager;
using MapManager = Glade.Map.Server.MapManager;

namespace Tests
{
    /// <summary>
    /// The server's NPCs, combat, death, beds, dungeons and fishing on the started server scene, driven by
    /// client sockets sending the game client's packets. Each test first saves the chunks around the
    /// spawn point (25, -14) as sand with its spawner tiles (the server's own chunk files), as a saved
    /// world would have them.
    /// </summary>
    [Collection("Engine")]
    public class ServerCombatTests : IDisposable
    {
        private static readonly NeoOpCode[] Heard =
        {
            NeoOpCode.ClientHandshake, NeoOpCode.SpawnPlayer, NeoOpCode.UpdatePlayer, NeoOpCode.PlayerUpdate, NeoOpCode.NPC_SPAWN,
            NeoOpCode.NPC_DESPAWN, NeoOpCode.NpcAggro, NeoOpCode.PlayerAction, NeoOpCode.ITEM_UPDATE, NeoOpCode.InventoryUpdate,
            NeoOpCode.EnterDungeon, NeoOpCode.Interact, NeoOpCode.AnimationTrigger, NeoOpCode.Rotation, NeoOpCode.TileDestroy,
            NeoOpCode.C2WTileDataChanged
        };

        private readonly int port;


        public ServerCombatTests()
        {
            EngineLoop.Reset();
            UnityEngine.Random.InitState(6);
            port = HolePunch.FindFreePort();
            Neo.Neo.Args.Source = new[] { "-neoPort", port.ToString(), "-seed", new System.Random().Next(1, 1000000).ToString(), "-offline" };
            ServerHost.Program.BuildScene();
            EngineLoop.Step();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Neo.Neo.Args.Source = null;
        }

        private static void SaveArena(params (int x, int y, TileType type)[] tiles) => Arena.Save(MapDataServer.mapFolder, MapDataServer.mapName, tiles);

        private static InventoryItemData Entry(ItemType type, int count, int index) => new InventoryItemData { itemAssetId = (short)type, count = (short)count, index = (byte)index };

        /// <summary>
        /// Steps the game in 50 ms frames (sleeping a little for the sockets) until done or the game time is up,
        /// and no sooner than realSeconds have passed on the clock (packets take real time on a busy machine).
        /// </summary>
        private static bool Until(Func<bool> done, float seconds = 10, float realSeconds = 0)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0; t < seconds || clock.Elapsed.TotalSeconds < realSeconds; t += 0.05f)
            {
                if (done())
                    return true;
                EngineLoop.Step(0.05f);
                Thread.Sleep(1);
            }
            return done();
        }

        private static void Wait(Func<bool> done, float seconds = 10) => Assert.True(Until(done, seconds, 60));

        private GameClient Join(string puid = "", params InventoryItemData[] items) => GameClient.Join(port, Heard, puid, items);

        private static void MoveTo(GameClient client, Vector2 position)
        {
            client.Send(NeoOpCode.SPAWNER, new PlayerUpdate { guid = client.Player.guid, updateType = PlayerUpdate.UpdateType.Movement, updateX = true, updateY = true, x = position.x, y = position.y });
            Wait(() => client.Player.Position == position);
        }

        private static void Use(GameClient client, ItemType item, Vector2 position, Vector2 aim) =>
            client.Send(NeoOpCode.ITEMACTION, new ItemAction { ownerId = client.Id, itemId = (short)item, x = position.x, y = position.y, mx = aim.x, my = aim.y });

        private static T Npc<T>() where T : NPC => GameManager.Instance.Npcs.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Back at the start (every arena chunk loaded, no spawner within 20), until the spawner of T has one.
        /// </summary>
        private static T Fresh<T>(GameClient client) where T : NPC
        {
            MoveTo(client, new Vector2(25f, -14f));
            Wait(() => Npc<T>() != null, 30);
            return Npc<T>();
        }

        /// <summary>
        /// Steps up to the NPC and swings the item at it until it is hurt.
        /// </summary>
        private static void Strike(GameClient client, NPC npc, ItemType item)
        {
            short health = npc.Health;
            Wait(() =>
            {
                MoveTo(client, npc.Position + new Vector2(-0.8f, 0f));
                Use(client, item, client.Player.Position, (npc.Position - client.Player.Position).normalized);
                return Until(() => npc.Health != health, 0.4f);
            });
        }

        private static List<PlayerUpdate> UpdatesOf(GameClient client, Actor actor) => client.Got<PlayerUpdate>(NeoOpCode.PlayerUpdate).Where(u => u.guid == actor.guid).ToList();

        [Fact]
        public void ASpawnerSpawnsItsNpcWhichRoamsChasesAttacksDiesAndDropsLoot()
        {
            SaveArena((47, -14, TileType.HoleGrass));
            var client = Join();
            Wait(() => Npc<NPC>() != null);
            NPC wolf = Npc<NPC>();
            Wait(() => client.Got<PlayerSpawn>(NeoOpCode.NPC_SPAWN).Any(s => s.guid == wolf.guid && s.prefabId == 1));
            Assert.Equal(new Vector2(47.5f, -13.5f), wolf.Position);

            // Idle, it roams around its spawner and tells the clients where it goes.
            Wait(() => UpdatesOf(client, wolf).Any(u => u.updateType == PlayerUpdate.UpdateType.Movement) && wolf.Position != new Vector2(47.5f, -13.5f), 20);

            // A player in sight is noticed, chased and bitten.
            MoveTo(client, wolf.Position + new Vector2(-4f, 0f));
            Wait(() => client.Got<NpcAggro>(NeoOpCode.NpcAggro).Any(a => a.guid == wolf.guid && a.target == client.Player.guid));
            Wait(() => client.Player.Health < client.Player.HealthMax, 20);
            Wait(() => client.Got<ItemAction>(NeoOpCode.PlayerAction).Any(a => a.ownerId == wolf.id && a.itemId == (short)ItemType.Bite)
                && client.Got<PlayerUpdate>(NeoOpCode.UpdatePlayer).Any(u => u.guid == client.Player.guid && u.updateType == PlayerUpdate.UpdateType.Health));

            // A player who runs off during a wind-up leaves it: the wind-up ends with the chase.
            Wait(() => wolf.HasState(Actor.State.Anticipation));
            MoveTo(client, new Vector2(25f, -14f));
            Wait(() => wolf.HateList.Count == 0 && !wolf.HasState(Actor.State.Anticipation));
            MoveTo(client, wolf.Position + new Vector2(-1f, 0f));

            // Its spawner now spawns by day only, and it is night.
            wolf.spawner.spawnDayTime = TimeManager.TimeOfDay.Day;
            TimeManager.SetTime(21 * 3600 + 1);

            // The player's sword hurts it until it dies and drops its fiber.
            while (!wolf.Equals(null) && wolf.Health > 0)
            {
                Vector2 aim = (wolf.Position - client.Player.Position).normalized;
                Use(client, ItemType.Sword, client.Player.Position, aim);
                Until(() => false, 0.5f);
            }
            Wait(() => client.Got<PlayerDespawn>(NeoOpCode.NPC_DESPAWN).Any(d => d.guid == wolf.guid)
                && client.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Any(i => i.id == (short)ItemType.Fiber && i.state == ItemData.State.WorldAppear));
            Assert.Contains(UpdatesOf(client, wolf), u => u.updateType == PlayerUpdate.UpdateType.Health);
            Assert.Empty(GameManager.Instance.Npcs);

            // Its spawner brings a new one back once no player is near and day has come.
            MoveTo(client, new Vector2(25f, -14f));
            Assert.False(Until(() => Npc<NPC>() != null, 15));
            TimeManager.SetTime(9 * 3600 + 1);
            Wait(() => Npc<NPC>() != null, 30);
            Wait(() => client.Got<PlayerSpawn>(NeoOpCode.NPC_SPAWN).Count(s => s.prefabId == 1) == 2);
        }

        [Fact]
        public void RangedSlimeAndGolemNpcsAttackEachInTheirWay()
        {
            SaveArena((47, -14, TileType.Hole), (3, -14, TileType.SealFurSlug), (25, 8, TileType.Boss));
            var client = Join();
            Wait(() => GameManager.Instance.Npcs.Count == 3);
            NPCRanged spitter = Npc<NPCRanged>();

            // The spitter spits from afar.
            MoveTo(client, spitter.Position + new Vector2(-4f, 0f));
            Wait(() => client.Got<ItemAction>(NeoOpCode.PlayerAction).Any(a => a.ownerId == spitter.id && a.itemId == (short)ItemType.Spit), 20);
            Wait(() => client.Player.Health < client.Player.HealthMax, 20);

            // The slime jumps after the player and bites on contact.
            NPCSlime slime = Fresh<NPCSlime>(client);
            short health = client.Player.Health;
            MoveTo(client, slime.Position + new Vector2(3f, 0f));
            Wait(() => UpdatesOf(client, slime).Any(u => u.updateType == PlayerUpdate.UpdateType.Jump), 20);
            Wait(() => client.Player.Health < health, 20);

            // The golem turns to the player, walks into it and its fists hit.
            NPC3D golem = Fresh<NPC3D>(client);
            health = client.Player.Health;
            MoveTo(client, golem.Position + new Vector2(0f, -3f));
            Wait(() => client.Probe.Got(NeoOpCode.Rotation).Count > 0, 20);
            Wait(() => client.Player.Health < health, 20);
        }

        [Fact]
        public void SandwormLeapsGhostTeleportsAndCastsAndFishSwimInWater()
        {
            var pond = from x in Enumerable.Range(21, 9) from y in Enumerable.Range(4, 6) select (x, y, TileType.SandSeaFish);
            SaveArena(pond.Append((47, -14, TileType.HoleCactus)).Append((3, -14, TileType.CandleFloorTile)).Append((25, 7, TileType.Reeds)).ToArray());
            var client = Join();
            var other = Join();
            Wait(() => GameManager.Instance.Npcs.Count == 3);
            SandwormServer worm = Npc<SandwormServer>();
            Fish fish = Npc<Fish>();

            // The fish swims, but only in the pond; a fishing rod cast is relayed to the other clients.
            Wait(() => UpdatesOf(client, fish).Any(u => u.updateType == PlayerUpdate.UpdateType.Movement && (u.mx != 0 || u.my != 0)), 20);
            Until(() => false, 3);
            Assert.InRange(fish.Position.x, 20.5f, 30.5f);
            Assert.InRange(fish.Position.y, 3.5f, 10.5f);
            Use(client, ItemType.FishingRod, new Vector2(25f, 6f), Vector2.up);
            Wait(() => other.Got<ItemAction>(NeoOpCode.ITEMACTION).Any(a => a.itemId == (short)ItemType.FishingRod));

            // The sandworm swims at the player under the sand, leaps out and hurts it.
            MoveTo(client, worm.Position + new Vector2(-6f, 0f));
            Wait(() => UpdatesOf(client, worm).Any(u => u.updateType == PlayerUpdate.UpdateType.NPCAction), 20);
            Wait(() => client.Player.Health < client.Player.HealthMax, 20);

            // The ghost teleports to a player out of its reach, then casts its ice tornado.
            TeleportingGhost ghost = Fresh<TeleportingGhost>(client);
            short health = client.Player.Health;
            MoveTo(client, ghost.Position + new Vector2(5f, 0f));
            Wait(() => client.Got<ItemAction>(NeoOpCode.PlayerAction).Any(a => a.ownerId == ghost.id && a.itemId == (short)ItemType.Teleport), 20);
            Wait(() => Vector2.Distance(ghost.Position, client.Player.Position) < 2f);
            Wait(() => client.Got<ItemAction>(NeoOpCode.PlayerAction).Any(a => a.ownerId == ghost.id && a.itemId == (short)ItemType.IceTornado), 20);
            Wait(() => client.Player.Health < health, 20);
        }

        [Fact]
        public void ARodCastAtWaterBaitsAFishWhichTheNextUsePullsIn()
        {
            var pond = from x in Enumerable.Range(21, 9) from y in Enumerable.Range(4, 6) select (x, y, TileType.SandSeaFish);
            SaveArena(pond.Append((25, 7, TileType.Reeds)).Append((30, -14, TileType.SandSeaFish)).ToArray());
            var client = Join();
            Wait(() => Npc<Fish>() != null);
            Fish fish = Npc<Fish>();
            Func<Vector2, bool> baited = at => Physics2D.RaycastAll(at - Vector2.up, Vector2.up, 2f, 1).Any(h => h.collider.GetComponent<FishingBait>() != null);

            // Cast at water the bait lies there; with no bite the next use only takes it back.
            Use(client, ItemType.FishingRod, new Vector2(30.5f, -13.5f), Vector2.up);
            Wait(() => baited(new Vector2(30.5f, -13.5f)));
            Use(client, ItemType.FishingRod, new Vector2(30.5f, -13.5f), Vector2.up);
            Wait(() => !baited(new Vector2(30.5f, -13.5f)));

            // Cast at the fish, it bites; pulled in, a fish appears at the owner's feet.
            Vector2 cast = Vector2.zero;
            Wait(() =>
            {
                cast = fish.Position;
                Use(client, ItemType.FishingRod, cast, Vector2.up);
                Until(() => false, 0.3f);
                Use(client, ItemType.FishingRod, cast, Vector2.up);
                return Until(() => client.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Any(), 0.5f);
            });
            var caught = client.Got<ItemData>(NeoOpCode.ITEM_UPDATE).First();
            Assert.Equal((ItemData.State.WorldAppear, (short)ItemType.Fish), (caught.state, caught.id));
            Assert.False(baited(cast));
        }

        [Fact]
        public void WeaponsShootTheirProjectilesAndDamageFollowsTheMaterialTier()
        {
            SaveArena((47, -14, TileType.HoleGrass), (28, -14, TileType.RockTile));
            var client = Join();
            Wait(() => GameManager.Instance.Npcs.Count == 1);
            NPC wolf = GameManager.Instance.Npcs.First(n => n.GetType() == typeof(NPC));
            MoveTo(client, new Vector2(41f, -14f));
            Wait(() => wolf.HasState(Actor.State.Aggro));
            Func<Vector2> aim = () => (wolf.Position - client.Player.Position).normalized;

            // The chain hook pulls the wolf in.
            Use(client, ItemType.ChainHook, client.Player.Position, aim());
            Wait(() => UpdatesOf(client, wolf).Any(u => u.updateType == PlayerUpdate.UpdateType.KnockBack));

            // The boomerang hits on its way and comes back to its thrower.
            short health = wolf.Health;
            Vector2 from = client.Player.Position, dir = aim();
            Func<bool> flying = () => Physics2D.RaycastAll(from - dir * 2f, dir, 12f, 1).Any(h => h.collider.GetComponent<Glade.Projectiles.Boomerang>() != null);
            Use(client, ItemType.Boomerang, wolf.Position + dir * 2f, dir);
            Wait(flying);
            Wait(() => wolf.Health < health);
            Wait(() => !flying());

            // An arrow flies until it hits.
            health = wolf.Health;
            MoveTo(client, wolf.Position + new Vector2(-4f, 0f));
            Use(client, ItemType.Bow, client.Player.Position, aim());
            Wait(() => wolf.Equals(null) || wolf.Health < health);

            // A wooden sword cannot hurt a stone rock (lower material tier); the stone pickaxe can.
            MoveTo(client, new Vector2(28.5f, -15f));
            TileServer rock = (TileServer)MapManager.Instance.map.GetChunkAt(2, -2).GetTileAt(8, 6, 1);
            Use(client, ItemType.Sword, client.Player.Position, Vector2.up);
            Until(() => false, 0.5f);
            Assert.Equal(10, rock.health);
            Wait(() =>
            {
                Use(client, ItemType.Pickaxe, client.Player.Position, Vector2.up);
                return Until(() => rock.health == 5, 0.5f);
            });

            // Knocked back into the rock, the player stops at it.
            client.Player.KnockBack(new Vector2(28.5f, -12f));
            Wait(() => !client.Player.HasState(Actor.State.KnockBack));
            Assert.True(client.Player.Position.y < -14f);
        }

        [Fact]
        public void ABedSetsTheSpawnPointWhereTheDeadRespawnAndPotionsHealAndRecall()
        {
            SaveArena();
            var a = Join("", Entry(ItemType.Bed, 1, 0), Entry(ItemType.HealthPotion, 2, 1), Entry(ItemType.RecallPotion, 1, 2), Entry(ItemType.Wood, 5, 10), Entry(ItemType.Stone, 3, 11));
            var b = Join();
            Vector2 home = new Vector2(27f, -13.5f);

            // A places its bed and sleeps in it: the spawn point is saved.
            MoveTo(a, home);
            Use(a, ItemType.Bed, new Vector2(28f, -14f), Vector2.zero);
            Wait(() => b.Got<TileDataUpdate>(NeoOpCode.C2WTileDataChanged).Any(t => t.tileAssetId == (short)TileType.Hay));
            var placed = b.Got<TileDataUpdate>(NeoOpCode.C2WTileDataChanged).Single();
            a.Send(NeoOpCode.Interact, new InteractData { playerId = a.Id, interactionType = InteractData.InteractionType.Chest, chunkx = placed.chunkX, chunky = placed.chunkY, x = placed.x, y = placed.y, z = placed.z, start = true });
            Wait(() => Glade.Server.PlayerSave.LoadPlayerFromFile(a.Puid, Glade.Server.PlayerSave.PlayerSavePath)?.spawnPoint == home);

            // A slash does half damage to the bed (its damage modifier for slashing).
            Tile bed = MapManager.Instance.map.GetChunkAt(placed.chunkX, placed.chunkY).GetTileAt(placed.x, placed.y, placed.z);
            MoveTo(b, new Vector2(28.5f, -15f));
            Use(b, ItemType.Sword, b.Player.Position, Vector2.up);
            Wait(() => bed.health < 20);
            Assert.InRange(bed.health, 12, 15);

            // B slays A: A drops one of its two stacks from slot 10 on, then respawns at its bed.
            MoveTo(a, new Vector2(24f, -14f));
            MoveTo(b, new Vector2(23f, -14f));
            Wait(() =>
            {
                Use(b, ItemType.Sword, b.Player.Position, new Vector2(1f, 0f));
                return Until(() => a.Player.HasState(Actor.State.Death), 0.3f);
            });
            Wait(() => b.Got<PlayerUpdate>(NeoOpCode.UpdatePlayer).Any(u => u.guid == a.Player.guid && u.updateType == PlayerUpdate.UpdateType.State && (u.state & Actor.State.Death) != 0));
            Wait(() => b.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Any(i => i.id == (short)ItemType.Wood || i.id == (short)ItemType.Stone));
            Assert.Single(b.Got<ItemData>(NeoOpCode.ITEM_UPDATE));
            Assert.Single(a.Player.inventory.inventorySlots.Skip(10), slot => !slot.isEmpty);
            Wait(() => !a.Player.HasState(Actor.State.Death), 5);
            Assert.Equal((home, a.Player.HealthMax), (a.Player.Position, a.Player.Health));

            // A health potion heals 30; a recall potion brings A home.
            MoveTo(a, new Vector2(24f, -14f));
            Wait(() =>
            {
                Use(b, ItemType.Sword, b.Player.Position, new Vector2(1f, 0f));
                return Until(() => a.Player.Health < a.Player.HealthMax, 0.3f);
            });
            short health = a.Player.Health;
            Use(a, ItemType.HealthPotion, a.Player.Position, Vector2.zero);
            Wait(() => a.Player.Health >= Math.Min(health + 30, a.Player.HealthMax));
            Wait(() => a.Player.inventory.GetItemCount(CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.HealthPotion)) == 1);
            MoveTo(a, new Vector2(35f, -10f));
            Use(a, ItemType.RecallPotion, a.Player.Position, Vector2.zero);
            Wait(() => a.Player.Position == home && a.Got<InventoryUpdate>(NeoOpCode.InventoryUpdate).Count > 0);
        }

        [Fact]
        public void AVillagerGivesBonesAndACollectableBecomesATrinket()
        {
            SaveArena((28, -14, TileType.Hay), (3, -14, TileType.MushroomMature));
            var client = Join();
            Wait(() => GameManager.Instance.Npcs.Count == 2);
            NPC skeleton = GameManager.Instance.Npcs.Single(n => n.GetComponent<VillagerSkeleton>() != null);
            NPC mushroom = GameManager.Instance.Npcs.Single(n => n.GetComponent<CollectableNPC>() != null);
            Assert.True(Vector2.Distance(skeleton.Position, new Vector2(28f, -14f)) < 2f);

            // The villager beside its bed answers an interaction with five bones, and one during the drop with none.
            var interact = new InteractData { playerId = client.Id, interactionType = InteractData.InteractionType.NPC, NPCguid = skeleton.guid, start = true };
            client.Send(NeoOpCode.Interact, interact);
            client.Send(NeoOpCode.Interact, interact);
            Func<int> bones = () => client.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Count(i => i.id == (short)ItemType.Stone);
            Wait(() => bones() >= 5);
            Assert.False(Until(() => bones() > 5, 3));

            // The collectable leaves its trinket, its spawner tile and the world.
            MoveTo(client, mushroom.Position + new Vector2(1.5f, 0f));
            client.Send(NeoOpCode.Interact, new InteractData { playerId = client.Id, interactionType = InteractData.InteractionType.NPC, NPCguid = mushroom.guid, start = true });
            Wait(() => client.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Any(i => i.id == (short)ItemType.Fiber));
            Wait(() => client.Got<PlayerDespawn>(NeoOpCode.NPC_DESPAWN).Any(d => d.guid == mushroom.guid));
            Wait(() => client.Got<TileDestroy>(NeoOpCode.TileDestroy).Any(d => d.x == 3 && d.y == -14));

            // An interaction with the gone mushroom does nothing (the move after it shows it was read).
            var logged = new List<object>();
            Action<object> log = logged.Add;
            Neo.Logging.Logger.OnMessage += log;
            try
            {
                client.Send(NeoOpCode.Interact, new InteractData { playerId = client.Id, interactionType = InteractData.InteractionType.NPC, NPCguid = mushroom.guid, start = true });
                MoveTo(client, new Vector2(26f, -14f));
            }
            finally
            {
                Neo.Logging.Logger.OnMessage -= log;
            }
            Assert.DoesNotContain(logged, line => line.ToString().Contains("Exception"));
        }

        [Fact]
        public void ATeleporterSendsThePlayerIntoItsDungeonAndTheExitBringsItBack()
        {
            SaveArena((28, -14, TileType.ExitEntrance));
            var client = Join();
            client.Send(NeoOpCode.SPAWNER, new PlayerUpdate { guid = client.Player.guid, updateType = PlayerUpdate.UpdateType.Movement, updateX = true, updateY = true, x = 28.5f, y = -13.5f });
            Wait(() => client.Got<EnterDungeon>(NeoOpCode.EnterDungeon).Any(d => d.dungeonName == "Crypt"));
            MapMeta crypt = client.Player.currentDungeon;
            Vector2 entrance = crypt.GetEntranceWorldPosition();
            Assert.Equal(new Vector2(MapManager.Instance.Mapsize * 10, MapManager.Instance.Mapsize * 10), crypt.CurrentWorldPosition);
            Assert.Equal(entrance + new Vector2(0f, -1f), client.Player.Position);
            Assert.True(client.Player.HasState(Actor.State.Loading));
            client.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
            Wait(() => !client.Player.HasState(Actor.State.Loading));
            Assert.Equal(TileType.ExitEntrance, MapManager.Instance.map.GetChunkFromWorldPosition(entrance).GetTileAt(5, 2, 1).type);

            // Its exit tile brings the player back beside the teleporter it came through.
            client.Send(NeoOpCode.SPAWNER, new PlayerUpdate { guid = client.Player.guid, updateType = PlayerUpdate.UpdateType.Movement, updateX = true, updateY = true, x = entrance.x + 0.5f, y = entrance.y + 0.5f });
            Wait(() => client.Got<EnterDungeon>(NeoOpCode.EnterDungeon).Any(d => d.dungeonName == "Overworld"));
            Assert.Equal(new Vector2(29.5f, -14.6f), client.Player.Position);
            Assert.False(client.Player.IsInDungeon);
        }
    }
}
