/*
 * Runs the server's gameplay handling end to end: each test boots the server scene offline on a
 * free port with its own seed, joins one or more GameClient sockets, and sends the game client's
 * packets while stepping the engine loop until the expected replies or world state show up.
 * Helpers build the packets (item use, interactions, inventory updates and moves), set or look up
 * tiles directly in loaded chunks, and wait on a client's probe for running totals of received op
 * codes. Start must run before Join, since Join connects to the port Start picked. The constructor
 * and Dispose reset the static engine loop, and Dispose also clears the argument source that Start
 * sets.
 */
using System.Collections.Generic;
using System.Linq;
using Glade.Actors.Server;
using Glade.Items;
using Glade.Map;
using Glade.Map.Server;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using Xunit;
using MapManager = Glade.Map.Server.MapManager;

namespace Tests
{
    /// <summary>
    /// The server's gameplay jobs (tiles, world items, inventories, chests, crafting) on the started
    /// server scene, each driven by a client socket sending the game client's packets.
    /// </summary>
    [Collection("Engine")]
    public class ServerGameplayTests : System.IDisposable
    {
        /// <summary>
        /// Op codes passed to GameClient.Join for every client these tests join.
        /// </summary>
        private static readonly NeoOpCode[] Heard =
        {
            NeoOpCode.ClientHandshake, NeoOpCode.SpawnPlayer, NeoOpCode.TileDestroy, NeoOpCode.C2WTileDataChanged,
            NeoOpCode.Interaction, NeoOpCode.ITEM_UPDATE, NeoOpCode.PlayerInventorySync, NeoOpCode.InventoryUpdate,
            NeoOpCode.RequestInventorySync
        };

        /// <summary>
        /// Set by Start and read by Join; until Start runs it holds the int default of zero.
        /// </summary>
        private int port;


        public ServerGameplayTests()
        {
            // Tests in the Engine collection share one static engine, so the loop is reset before
            // a test builds its scene.
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Undoes both pieces of static state Start set: the loop and the command-line argument
            // source.
            EngineLoop.Reset();
            Neo.Neo.Args.Source = null;
        }

        /// <summary>
        /// Starts the server scene offline; each test has its own world seed.
        /// </summary>
        private void Start(int seed)
        {
            // Join later connects every client of this test to this port.
            port = HolePunch.FindFreePort();
            // BuildScene reads its settings from these arguments, so they must be set first: the
            // port, the world seed and the offline flag.
            Neo.Neo.Args.Source = new[] { "-neoPort", port.ToString(), "-seed", seed.ToString(), "-offline" };
            ServerHost.Program.BuildScene();
            // One step runs the freshly built scene once before any client joins.
            EngineLoop.Step();
        }

        private static ItemAsset Item(ItemType type) => CatalogHolder.Instance.itemCatalog.GetAssetOfType(type);
        private static TileAsset TileOf(TileType type) => CatalogHolder.Instance.tileCatalog.GetAssetOfType(type);

        /// <summary>
        /// Count and index are narrowed to short and byte in an unchecked context, so out-of-range
        /// values wrap instead of throwing.
        /// </summary>
        private static InventoryItemData Entry(ItemType type, int count, int index) => new InventoryItemData { itemAssetId = (short)type, count = (short)count, index = (byte)index };

        /// <summary>
        /// Handshake, RequestPlayer, both inventories and ChunkLoadComplete, as the client sends them;
        /// returns once the chunks around the player are rendered.
        /// </summary>
        private GameClient Join(params InventoryItemData[] items) => GameClient.Join(port, Heard, "", items);

        /// <summary>
        /// Explicitly casting a null reference yields null, so this returns null when no chunk is
        /// loaded under the player; a loaded chunk of another type throws InvalidCastException.
        /// </summary>
        private static ChunkServer Chunk(GameClient client) => (ChunkServer)MapManager.Instance.map.GetChunkFromWorldPosition(client.Player.Position);

        /// <summary>
        /// World positions of cells of the player's chunk where the asset may be placed, with the cell
        /// below free too when asked.
        /// </summary>
        private static List<Vector2Int> FreeCells(GameClient client, TileAsset asset, bool freeBelow = false)
        {
            // Only the player's own chunk is scanned, so a test that needs more cells than it has
            // fails on the list index or First.
            ChunkServer chunk = Chunk(client);
            var cells = new List<Vector2Int>();
            // Rows start at 1, so row 0 is skipped and y - 1 stays inside the chunk when freeBelow
            // checks the cell below. Cells come out row by row upward, leftmost first.
            for (int y = 1; y < 10; y++)
                for (int x = 0; x < 10; x++)
                    if (chunk.blockingMask[x, y].IsPlacementAllowed(asset) && (!freeBelow || chunk.blockingMask[x, y - 1].IsPlacementAllowed(asset)))
                        cells.Add(new Vector2Int(chunk.x * 10 + x, chunk.y * 10 + y));
            return cells;
        }

        /// <summary>
        /// Sets a tile as world generation or a saved map would have it (test setup).
        /// </summary>
        private static Tile PlaceTile(Vector2Int cell, TileAsset asset)
        {
            // The cell must lie in a loaded chunk; otherwise chunk is null and the next line
            // throws.
            Glade.Map.Chunk chunk = MapManager.Instance.map.GetChunkFromWorldPosition(cell);
            Vector2Int local = chunk.WorldPositionToTilePosition(cell);
            // Sets the tile straight into the chunk, facing Down, on the layer the asset belongs
            // to; no packet is involved, so clients hear of it only through whatever the chunk
            // itself sends.
            Tile tile = chunk.SetTileAt(local.x, local.y, chunk.GetPlaceableLayerForTileAsset(asset), asset, TileRotation.Down);
            // One step lets the new tile run before the test acts on it.
            EngineLoop.Step();
            return tile;
        }

        private static Tile TileAt(Vector2Int cell, TileAsset asset)
        {
            Glade.Map.Chunk chunk = MapManager.Instance.map.GetChunkFromWorldPosition(cell);
            Vector2Int local = chunk.WorldPositionToTilePosition(cell);
            // Reads whatever sits on the layer the asset would use, so it can return a tile of
            // another asset on that layer, or null when the layer is empty.
            return chunk.GetTileAt(local.x, local.y, chunk.GetPlaceableLayerForTileAsset(asset));
        }

        private static void MoveTo(GameClient client, Vector2 position)
        {
            // Reports both coordinates, as the client reports movement.
            client.Send(NeoOpCode.SPAWNER, new PlayerUpdate { guid = client.Player.guid, updateType = PlayerUpdate.UpdateType.Movement, updateX = true, updateY = true, x = position.x, y = position.y });
            // The RunUntil result is ignored, so a move the server refuses or corrects surfaces
            // only in later asserts.
            EngineLoop.RunUntil(() => client.Player.Position == position, 30);
        }

        private static void Use(GameClient client, ItemType item, Vector2 position, Vector2 aim)
        {
            // The tests pass the target cell with a zero aim to place items and use the shovel,
            // and the player's position with Vector2.up to swing at the cell above.
            client.Send(NeoOpCode.ITEMACTION, new ItemAction { ownerId = client.Id, itemId = (short)item, x = position.x, y = position.y, mx = aim.x, my = aim.y });
        }

        private static InteractData Interaction(GameClient client, Tile tile, InteractData.InteractionType type, bool start)
        {
            // A tile is addressed by its chunk coordinates, narrowed to short, plus its local x, y
            // and z.
            return new InteractData { playerId = client.Id, interactionType = type, start = start, chunkx = (short)tile.chunk.x, chunky = (short)tile.chunk.y, x = tile.x, y = tile.y, z = tile.z };
        }

        private static InventoryUpdate Update(GameClient client, InventoryUpdate.State state, ItemType item, int count, int index, int newIndex)
        {
            return new InventoryUpdate { state = state, target = InventoryUpdate.Target.Actor, actorId = client.Id, itemId = (short)item, count = (short)count, index = (short)index, newIndex = (short)newIndex };
        }

        /// <summary>
        /// A Move between the player's inventory and a tile's (toTile) or back.
        /// </summary>
        private static InventoryUpdate Move(GameClient client, Tile tile, bool toTile, ItemType item, int count, int index, int newIndex)
        {
            // index is the slot in the source inventory and newIndex the slot in the destination:
            // moving 3 wood from slot 0 to chest slot 4 uses index 0 and newIndex 4.
            var update = new InventoryUpdate { state = InventoryUpdate.State.Move, target = toTile ? InventoryUpdate.Target.ActorToTile : InventoryUpdate.Target.TileToActor, itemId = (short)item, count = (short)count, index = (short)index, newIndex = (short)newIndex };
            // The fields ending in _2 describe the destination, so the tile's address goes there
            // when moving to the tile, and into the plain fields when moving back, with the
            // player's id on the opposite side.
            if (toTile)
                (update.actorId, update.chunkx_2, update.chunky_2, update.x_2, update.y_2, update.z_2) = (client.Id, (short)tile.chunk.x, (short)tile.chunk.y, tile.x, tile.y, tile.z);
            else
                (update.actorId_2, update.chunkx, update.chunky, update.x, update.y, update.z) = (client.Id, (short)tile.chunk.x, (short)tile.chunk.y, tile.x, tile.y, tile.z);
            return update;
        }

        private static void WaitFor(GameClient client, NeoOpCode opCode, int count)
        {
            // Counts are totals since the client joined, so callers pass running totals such as 2
            // and then 4.
            EngineLoop.RunUntil(() => client.Probe.Got(opCode).Count >= count, 30);
            // Asserting the exact count means an extra reply beyond the expected total also fails.
            Assert.Equal(count, client.Probe.Got(opCode).Count);
        }

        private static InventoryData Open(GameClient client, Tile tile)
        {
            // Counting earlier replies first makes repeated opens of the same or another container
            // work.
            int opened = client.Probe.Got(NeoOpCode.OpenInventory).Count;
            // Every container in these tests, offerings and signs included, is opened with the
            // Chest interaction type.
            client.Send(NeoOpCode.Interact, Interaction(client, tile, InteractData.InteractionType.Chest, true));
            WaitFor(client, NeoOpCode.OpenInventory, opened + 1);
            return client.Got<InventoryData>(NeoOpCode.OpenInventory).Last();
        }

        /// <summary>
        /// Flattens entries to (asset id, count, slot) tuples so whole inventories compare by
        /// value.
        /// </summary>
        private static List<(short, short, byte)> Contents(InventoryData data) => data.items.Select(i => (i.itemAssetId, i.count, i.index)).ToList();

        [Fact]
        public void ToolsAndShovelDestroyTilesThatDropLootAndClientDestructionIsRelayed()
        {
            Start(501);
            var digger = Join(Entry(ItemType.Pickaxe, 1, 0), Entry(ItemType.Shovel, 1, 1));
            var other = Join();
            TileAsset rock = TileOf(TileType.RockTile);
            // The cell below must be free too, because the digger stands just below each rock to
            // swing upward at it.
            var cells = FreeCells(digger, rock, true);
            // The fourth and later cells are kept for the sand check at the end of this test.
            Vector2Int a = cells[0], b = cells[1], c = cells[2];
            foreach (var cell in new[] { a, b, c })
                PlaceTile(cell, rock);

            // Two pickaxe swings of 5 break the 10 health rock, which drops its 2 stones.
            MoveTo(digger, new Vector2(a.x + 0.5f, a.y - 0.75f));
            Use(digger, ItemType.Pickaxe, digger.Player.Position, Vector2.up);
            // Waits for the first hit to register before pinning the exact health.
            EngineLoop.RunUntil(() => TileAt(a, rock).health < 10, 30);
            Assert.Equal(5, TileAt(a, rock).health);
            Use(digger, ItemType.Pickaxe, digger.Player.Position, Vector2.up);
            // Waits on the other client, so the destruction and its loot must reach a client that
            // did not dig.
            EngineLoop.RunUntil(() => other.Probe.Got(NeoOpCode.TileDestroy).Count == 1 && other.Probe.Got(NeoOpCode.ITEM_UPDATE).Count == 1, 30);
            Assert.Null(TileAt(a, rock));
            var destroyed = other.Got<TileDestroy>(NeoOpCode.TileDestroy).Single();
            Assert.Equal((a.x, a.y), (destroyed.x, destroyed.y));
            var loot = other.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Single();
            Assert.Equal((ItemData.State.WorldAppear, (short)ItemType.Stone, (short)2), (loot.state, loot.id, loot.count));

            // The shovel forces destruction of the topmost tile of its cell.
            Use(digger, ItemType.Shovel, new Vector2(b.x, b.y), Vector2.zero);
            // A running total: the rock's destruction plus the shovel's.
            EngineLoop.RunUntil(() => other.Probe.Got(NeoOpCode.TileDestroy).Count == 2, 30);
            Assert.Null(TileAt(b, rock));

            // A client's own TileDestroy is applied and relayed to the other clients.
            digger.Send(NeoOpCode.TileDestroy, new TileDestroy { x = c.x, y = c.y, z = TileAt(c, rock).z });
            // Waits for a running total of at least 4, two more than before, and then only checks
            // that one of them names c.
            EngineLoop.RunUntil(() => other.Probe.Got(NeoOpCode.TileDestroy).Count >= 4, 30);
            Assert.Null(TileAt(c, rock));
            Assert.Contains(other.Got<TileDestroy>(NeoOpCode.TileDestroy), d => d.x == c.x && d.y == c.y);

            // A one-cell tile that flags nothing leaves its cell's blocking mask when it goes.
            TileAsset sand = TileOf(TileType.DesertSand1);
            // Skips the three rock cells and takes the first remaining cell whose sand layer holds
            // no tile with an asset, so the new sand does not land on existing sand.
            Vector2Int e = cells.Skip(3).First(cell => TileAt(cell, sand)?.HasAsset != true);
            Tile sandTile = PlaceTile(e, sand);
            digger.Send(NeoOpCode.TileDestroy, new TileDestroy { x = e.x, y = e.y, z = sandTile.z });
            EngineLoop.RunUntil(() => TileAt(e, sand) == null, 30);
            // The removed tile still knows its chunk and local cell, which is how its old mask
            // entry is found.
            Assert.DoesNotContain(sandTile, sandTile.chunk.blockingMask[sandTile.x, sandTile.y].TileMaskMap);
        }
        [Fact]
        public void PlaceablesGoWhereTheBlockingMaskAllowsAndDoorsToggle()
        {
            Start(502);
            var builder = Join(Entry(ItemType.WoodWall, 2, 0), Entry(ItemType.WoodDoor, 1, 1), Entry(ItemType.WoodFloor, 1, 2));
            TileAsset wall = TileOf(TileType.WallTile), door = TileOf(TileType.DoorwayTile);
            // The wall's cell is used for the floor as well, because the wall is then placed on
            // top of that floor.
            Vector2Int at = FreeCells(builder, wall)[0];

            // A wood floor covers the generated ground (flagged Floor) there, and the wall goes on it.
            Use(builder, ItemType.WoodFloor, at, Vector2.zero);
            // Each accepted placement answers with one tile change, so 1, 2 and 3 below count the
            // floor, the wall and the door.
            WaitFor(builder, NeoOpCode.C2WTileDataChanged, 1);
            Assert.NotNull(TileAt(at, TileOf(TileType.WoodFloorTile)));
            Use(builder, ItemType.WoodWall, at, Vector2.zero);
            WaitFor(builder, NeoOpCode.C2WTileDataChanged, 2);
            Assert.Equal((short)wall.id, builder.Got<TileDataUpdate>(NeoOpCode.C2WTileDataChanged)[1].tileAssetId);
            Assert.NotNull(TileAt(at, wall));
            // Started with 2 walls and placed one.
            Assert.Equal(1, builder.Player.inventory.GetItemCount(Item(ItemType.WoodWall)));

            // The cell now holds a wall: refused, and the client is given its item back.
            Use(builder, ItemType.WoodWall, at, Vector2.zero);
            // The refusal answers with an InventoryUpdate, not a tile change.
            WaitFor(builder, NeoOpCode.InventoryUpdate, 1);
            var back = builder.Got<InventoryUpdate>(NeoOpCode.InventoryUpdate)[0];
            Assert.Equal((InventoryUpdate.State.Add, (short)ItemType.WoodWall, (short)1), (back.state, back.itemId, back.count));
            // The server's count stays at 1, and the unchanged total of tile changes shows nothing
            // was placed.
            Assert.Equal(1, builder.Player.inventory.GetItemCount(Item(ItemType.WoodWall)));
            Assert.Equal(2, builder.Probe.Got(NeoOpCode.C2WTileDataChanged).Count);

            Vector2Int doorCell = FreeCells(builder, door)[0];
            Use(builder, ItemType.WoodDoor, doorCell, Vector2.zero);
            WaitFor(builder, NeoOpCode.C2WTileDataChanged, 3);
            Tile doorTile = TileAt(doorCell, door);
            var chunk = (ChunkServer)doorTile.chunk;
            // A new door is expected in the chunk's navMeshTiles.
            Assert.Contains(doorTile, chunk.navMeshTiles);

            builder.Send(NeoOpCode.Interact, Interaction(builder, doorTile, InteractData.InteractionType.Door, true));
            WaitFor(builder, NeoOpCode.Interaction, 1);
            // The first Door interaction sets memoryA to 1 and takes the door out of navMeshTiles.
            Assert.Equal((1, false), (doorTile.tileData.memoryA, chunk.navMeshTiles.Contains(doorTile)));
            builder.Send(NeoOpCode.Interact, Interaction(builder, doorTile, InteractData.InteractionType.Door, true));
            WaitFor(builder, NeoOpCode.Interaction, 2);
            // The second sets memoryA back to 0 and returns the door to navMeshTiles.
            Assert.Equal((0, true), (doorTile.tileData.memoryA, chunk.navMeshTiles.Contains(doorTile)));

            // A tile that takes the water state out of a dry cell gives none back when it goes.
            TileAsset drainer = Object.Instantiate(TileOf(TileType.RockTile));
            drainer.RemovedBlockedStates = BlockingMaskTile.BlockedState.Water;
            Tile drain = PlaceTile(FreeCells(builder, drainer)[0], drainer);
            // Killed directly rather than through a packet, so only the mask bookkeeping on
            // removal is checked.
            drain.Kill();
            Assert.False(drain.chunk.blockingMask[drain.x, drain.y].HasState(BlockingMaskTile.BlockedState.Water));

            // A wall reaching into the next chunk leaves that chunk's wall mask when it goes.
            var wide = ScriptableObject.CreateInstance<TileAssetWall>();
            (wide.prefab, wide.frames, wide.colliderBlock, wide.HasDirectionPrefabs) = (wall.prefab, wall.frames, new Vector2Int(2, 1), false);
            // Local column 9 is the chunk's last, so the wall's second cell falls in column 0 of
            // the chunk to the right; First throws if that column has no free cell.
            Tile wideTile = PlaceTile(FreeCells(builder, wide).First(c => c.x == chunk.x * 10 + 9), wide);
            // wideTile.y is local, and neighbouring chunks share rows, so the same row index is
            // used in the next chunk.
            WallMaskTile beyond = MapManager.Instance.map.GetChunkAt(chunk.x + 1, chunk.y).wallMask[0, wideTile.y];
            Assert.Same(wideTile, beyond.wallTile);
            wideTile.Kill();
            Assert.Null(beyond.wallTile);
        }

        [Fact]
        public void DroppedItemsAppearArePickedUpByWalkingOntoThemAndDrownInWater()
        {
            Start(503);
            var dropper = Join(Entry(ItemType.Wood, 5, 0));
            ChunkServer chunk = Chunk(dropper);
            // One and a half units to the right of the player, far enough that the drop is not
            // picked up at once.
            Vector2 spot = dropper.Player.Position + new Vector2(1.5f, 0);
            // The item's position is given relative to the chunk's container, i.e. in chunk-local
            // units, with the chunk coordinates alongside.
            dropper.Send(NeoOpCode.ITEMDROP, new ItemData((short)ItemType.Wood, 3, spot - (Vector2)chunk.container.position, 0, new Vector2Int(chunk.x, chunk.y)) { state = ItemData.State.WorldAppear, ActorId = dropper.Id });
            // The client reports the removal separately from the drop; 5 wood minus 3 leaves the 2
            // asserted below.
            dropper.Send(NeoOpCode.InventoryUpdate, Update(dropper, InventoryUpdate.State.Remove, ItemType.Wood, 3, 0, -1));
            WaitFor(dropper, NeoOpCode.ITEM_UPDATE, 1);
            var appeared = dropper.Got<ItemData>(NeoOpCode.ITEM_UPDATE)[0];
            Assert.Equal((ItemData.State.WorldAppear, (short)ItemType.Wood, (short)3), (appeared.state, appeared.id, appeared.count));
            // Single also asserts the chunk holds exactly one dropped item while it settles from
            // WorldAppear to World.
            Assert.True(EngineLoop.RunUntil(() => chunk.droppedItems.Single().itemData.state == ItemData.State.World, 30));
            Assert.Equal(2, dropper.Player.inventory.GetItemCount(Item(ItemType.Wood)));

            // Stepping a little off the item's spot still picks it up.
            MoveTo(dropper, spot + new Vector2(0.25f, 0.1f));
            WaitFor(dropper, NeoOpCode.ITEM_UPDATE, 2);
            var pickup = dropper.Got<ItemData>(NeoOpCode.ITEM_UPDATE)[1];
            Assert.Equal((ItemData.State.Pickup, dropper.Id, (short)3), (pickup.state, pickup.ActorId, pickup.count));
            // The 3 picked up bring the 2 left back to 5.
            Assert.Equal(5, dropper.Player.inventory.GetItemCount(Item(ItemType.Wood)));
            Assert.Empty(chunk.droppedItems);

            // Water in the next chunk's first column; an item landing just left of it rounds into it.
            Vector2Int water = new Vector2Int(chunk.x * 10 + 10, Mathf.FloorToInt(dropper.Player.Position.y) + 3);
            PlaceTile(water, TileOf(TileType.SandSeaFish));
            // With water.x at 30 the item lands at x 29.7, which lies in this chunk but is
            // expected to round into the water cell at 30.
            dropper.Send(NeoOpCode.ITEMDROP, new ItemData((short)ItemType.Wood, 1, new Vector2(water.x - 0.3f, water.y + 0.5f) - (Vector2)chunk.container.position, 0, new Vector2Int(chunk.x, chunk.y)) { state = ItemData.State.WorldAppear, ActorId = dropper.Id });
            // A running total: the appear and the kill add two to the earlier two.
            WaitFor(dropper, NeoOpCode.ITEM_UPDATE, 4);
            var drowned = dropper.Got<ItemData>(NeoOpCode.ITEM_UPDATE)[3];
            Assert.Equal((ItemData.State.Kill, ItemData.KillReason.WaterDrown), (drowned.state, drowned.killReason));
            Assert.Empty(chunk.droppedItems);

            // A player who has only stood on its spawn steps straight into the water: it loses 5 health and is put back there.
            var swimmer = Join();
            Vector2 spawn = swimmer.Player.Position;
            // Sent directly rather than through MoveTo, because the server puts the player back,
            // so the exact water position would never be reached.
            swimmer.Send(NeoOpCode.SPAWNER, new PlayerUpdate { guid = swimmer.Player.guid, updateType = PlayerUpdate.UpdateType.Movement, updateX = true, updateY = true, x = water.x + 0.5f, y = water.y + 0.5f });
            Assert.True(EngineLoop.RunUntil(() => swimmer.Player.Health < swimmer.Player.HealthMax, 30));
            Assert.Equal(swimmer.Player.HealthMax - 5, swimmer.Player.Health);
            // Expects the centre of the spawn cell: from a spawn of (12.3, 7.8), x is floor 12
            // plus 0.5 and y is round(7.3) = 7 plus 0.5, giving (12.5, 7.5).
            Assert.True(EngineLoop.RunUntil(() => swimmer.Player.Position == new Vector2(Mathf.FloorToInt(spawn.x) + 0.5f, Mathf.RoundToInt(spawn.y - 0.5f) + 0.5f), 30));
        }

        [Fact]
        public void InventorySyncSetsBothInventoriesAndUpdatesAreCheckedThenAppliedOrResynced()
        {
            Start(504);
            var p = Join(Entry(ItemType.Wood, 10, 0), Entry(ItemType.Stone, 4, 1), Entry(ItemType.LeatherHelmet, 1, 2));
            Inventory inventory = p.Player.inventory;
            // 25 inventory slots, all 10 wood counted, and the 4 stone in slot 1.
            Assert.Equal((25, 10, 4), (inventory.inventorySlots.Length, inventory.GetItemCount(Item(ItemType.Wood)), inventory.inventorySlots[1].count));
            Assert.Equal(9, p.Player.equipmentInventory.inventorySlots.Length);

            // Wood moves from slot 0 to the empty slot 5.
            p.Send(NeoOpCode.InventoryUpdate, Update(p, InventoryUpdate.State.ChangeIndex, ItemType.Wood, 0, 0, 5));
            var swap = Update(p, InventoryUpdate.State.SwapIndex, ItemType.Wood, 0, 5, 1);
            // itemId_2 names the item in the destination slot; after the swap wood is in slot 1
            // and stone in slot 5.
            swap.itemId_2 = (short)ItemType.Stone;
            p.Send(NeoOpCode.InventoryUpdate, swap);
            // Splits 4 of the 10 wood in slot 1 into slot 6, leaving 6.
            p.Send(NeoOpCode.InventoryUpdate, Update(p, InventoryUpdate.State.SplitStack, ItemType.Wood, 4, 1, 6));
            // Each of the three accepted updates brings one reply.
            WaitFor(p, NeoOpCode.InventoryUpdate, 3);
            Assert.Equal(("Wood", 6, "Stone", 4, "Wood", 4), (inventory.inventorySlots[1].itemAsset.name, inventory.inventorySlots[1].count, inventory.inventorySlots[5].itemAsset.name, inventory.inventorySlots[5].count, inventory.inventorySlots[6].itemAsset.name, inventory.inventorySlots[6].count));

            // Equip and unequip: a Move between the player's inventory and its equipment.
            var equip = new InventoryUpdate { state = InventoryUpdate.State.Move, target = InventoryUpdate.Target.ActorToActor, actorId = p.Id, actorId_2 = p.Id, targetInventoryType_2 = Inventory.TargetInventoryType.Equipment, itemId = (short)ItemType.LeatherHelmet, count = 1, index = 2, newIndex = 3 };
            p.Send(NeoOpCode.InventoryUpdate, equip);
            // A running total of 5, so the equip brings two replies.
            WaitFor(p, NeoOpCode.InventoryUpdate, 5);
            Assert.Equal(Item(ItemType.LeatherHelmet), p.Player.equipmentInventory.inventorySlots[3].itemAsset);
            Assert.True(inventory.inventorySlots[2].isEmpty);
            // Splitting two helmets off the one equipped is refused: a resync is asked for.
            var split = Update(p, InventoryUpdate.State.SplitStack, ItemType.LeatherHelmet, 2, 3, 3);
            split.targetInventoryType = Inventory.TargetInventoryType.Equipment;
            p.Send(NeoOpCode.InventoryUpdate, split);
            // A refused update is answered with RequestInventorySync rather than an
            // InventoryUpdate.
            WaitFor(p, NeoOpCode.RequestInventorySync, 1);
            // The mirror of the equip: here the source side carries the equipment type, and the
            // helmet goes to inventory slot 7.
            var unequip = new InventoryUpdate { state = InventoryUpdate.State.Move, target = InventoryUpdate.Target.ActorToActor, actorId = p.Id, targetInventoryType = Inventory.TargetInventoryType.Equipment, actorId_2 = p.Id, itemId = (short)ItemType.LeatherHelmet, count = 1, index = 3, newIndex = 7 };
            p.Send(NeoOpCode.InventoryUpdate, unequip);
            WaitFor(p, NeoOpCode.InventoryUpdate, 7);
            Assert.True(p.Player.equipmentInventory.inventorySlots[3].isEmpty);
            Assert.Equal(Item(ItemType.LeatherHelmet), inventory.inventorySlots[7].itemAsset);

            // Moving wood onto the stone's slot is refused: nothing changes and a resync is asked for.
            p.Send(NeoOpCode.InventoryUpdate, Update(p, InventoryUpdate.State.ChangeIndex, ItemType.Wood, 0, 1, 5));
            WaitFor(p, NeoOpCode.RequestInventorySync, 2);
            // Still 7: the refusal adds no InventoryUpdate.
            Assert.Equal(7, p.Probe.Got(NeoOpCode.InventoryUpdate).Count);
            Assert.Equal(("Wood", "Stone"), (inventory.inventorySlots[1].itemAsset.name, inventory.inventorySlots[5].itemAsset.name));

            // So is a split naming stone from the wood's slot.
            p.Send(NeoOpCode.InventoryUpdate, Update(p, InventoryUpdate.State.SplitStack, ItemType.Stone, 2, 1, 8));
            WaitFor(p, NeoOpCode.RequestInventorySync, 3);
            // Slot 1 keeps its 6 wood and slot 8 stays empty.
            Assert.Equal((6, true), (inventory.inventorySlots[1].count, inventory.inventorySlots[8].isEmpty));
        }

        [Fact]
        public void ChestsOpenTakeAndGiveItemsAndComeBackFromTheirFileAndLootChestsFillOnce()
        {
            Start(505);
            var p = Join(Entry(ItemType.Wood, 5, 0), Entry(ItemType.Chest, 1, 1));
            TileAsset chestAsset = TileOf(TileType.ItemChest), lootAsset = TileOf(TileType.ItemLootableChest);
            var cells = FreeCells(p, chestAsset);
            // The player's chest is placed through item use, while the loot chest below is set
            // directly into the chunk.
            Use(p, ItemType.Chest, cells[0], Vector2.zero);
            WaitFor(p, NeoOpCode.C2WTileDataChanged, 1);
            Tile chest = TileAt(cells[0], chestAsset);
            Tile loot = PlaceTile(cells[1], lootAsset);

            // A close for a chest that no one has opened yet is ignored.
            var logged = new List<object>();
            // Captures log messages only around the premature close and the first open.
            Neo.Logging.Logger.OnMessage += logged.Add;
            p.Send(NeoOpCode.Interact, Interaction(p, chest, InteractData.InteractionType.Chest, false));
            var opened = Open(p, chest);
            Neo.Logging.Logger.OnMessage -= logged.Add;
            Assert.DoesNotContain(logged, l => l.ToString().Contains("Exception"));
            // A chest opens as a tile inventory of 10 slots with nothing in it.
            Assert.Equal((InventoryUpdate.Target.Tile, 10, 0), (opened.target, opened.width * opened.height, opened.items.Count));
            p.Send(NeoOpCode.InventoryUpdate, Move(p, chest, true, ItemType.Wood, 3, 0, 4));
            // Each move brings two replies, so the totals run 2 and then 4.
            WaitFor(p, NeoOpCode.InventoryUpdate, 2);
            p.Send(NeoOpCode.InventoryUpdate, Move(p, chest, false, ItemType.Wood, 1, 4, -1));
            WaitFor(p, NeoOpCode.InventoryUpdate, 4);
            // 5 wood minus 3 put in plus 1 taken back; the chest keeps 2 in slot 4.
            Assert.Equal(3, p.Player.inventory.GetItemCount(Item(ItemType.Wood)));
            // The player's chest is closed before the loot chest is opened.
            p.Send(NeoOpCode.Interact, Interaction(p, chest, InteractData.InteractionType.Chest, false));
            var rolled = Contents(Open(p, loot));
            // On its first open the loot chest holds exactly one entry, of stone.
            Assert.Equal((short)ItemType.Stone, rolled.Single().Item1);
            p.Send(NeoOpCode.Interact, Interaction(p, loot, InteractData.InteractionType.Chest, false));

            // Walking away unloads and saves the chunk; coming back loads it and the chests from disk.
            Vector2 home = p.Player.Position;
            MoveTo(p, home + new Vector2(100, 0));
            // A hundred units away the chest's chunk is unloaded, so the map no longer returns it.
            EngineLoop.RunUntil(() => MapManager.Instance.map.GetChunkFromWorldPosition(cells[0]) == null, 30);
            Assert.Null(MapManager.Instance.map.GetChunkFromWorldPosition(cells[0]));
            MoveTo(p, home);
            // Up to 60 steps for every chunk around the player to render and the reloaded chest to
            // have its object; one more step follows before the chests are opened.
            EngineLoop.RunUntil(() => p.Player.registeredChunks.All(c => c.finishedRendering) && TileAt(cells[0], chestAsset)?.gameObject != null, 60);
            EngineLoop.Step();
            // The reloaded chest must hold the 2 wood in slot 4 as before.
            Assert.Equal(new List<(short, short, byte)> { ((short)ItemType.Wood, 2, 4) }, Contents(Open(p, TileAt(cells[0], chestAsset))));
            // Equal to the first roll, so the loot chest is not filled again after reloading.
            Assert.Equal(rolled, Contents(Open(p, TileAt(cells[1], lootAsset))));
        }

        [Fact]
        public void OfferingsRewardTheOfferingAndSignsShowTheirInventory()
        {
            Start(506);
            var p = Join(Entry(ItemType.Stone, 2, 0));
            // Both cells are checked against the obelisk asset; the shelf goes on the second.
            var cells = FreeCells(p, TileOf(TileType.ObeliskEntity));
            Tile offering = PlaceTile(cells[0], TileOf(TileType.ObeliskEntity));
            Tile sign = PlaceTile(cells[1], TileOf(TileType.ShelfTile));

            // A sign sends its inventory to the chunk's players as it starts.
            EngineLoop.RunUntil(() => p.Got<InventoryData>(NeoOpCode.ACTORINVENTORY).Any(d => d.target == InventoryUpdate.Target.Tile), 30);
            var shown = p.Got<InventoryData>(NeoOpCode.ACTORINVENTORY).Last(d => d.target == InventoryUpdate.Target.Tile);
            Assert.Equal((InventoryUpdate.Target.Tile, sign.x, sign.y), (shown.target, shown.x, shown.y));

            Open(p, offering);
            p.Send(NeoOpCode.InventoryUpdate, Move(p, offering, true, ItemType.Stone, 1, 0, 0));
            // Waits for the reward item and for an Interaction with start false.
            EngineLoop.RunUntil(() => p.Probe.Got(NeoOpCode.ITEM_UPDATE).Count == 1 && p.Got<InteractData>(NeoOpCode.Interaction).Any(i => !i.start), 30);
            var reward = p.Got<ItemData>(NeoOpCode.ITEM_UPDATE).Single();
            Assert.Equal((ItemData.State.WorldAppear, (short)ItemType.Pickaxe), (reward.state, reward.id));
            // The closing interaction must name the offering's cell.
            Assert.Contains(p.Got<InteractData>(NeoOpCode.Interaction), i => !i.start && i.x == offering.x && i.y == offering.y);

            // What is put on the sign is shown to a player who comes later.
            Open(p, sign);
            p.Send(NeoOpCode.InventoryUpdate, Move(p, sign, true, ItemType.Stone, 1, 0, 0));
            // A running total: two replies for the offering move and two for the sign move.
            WaitFor(p, NeoOpCode.InventoryUpdate, 4);
            // A client joining after the stone was put on the sign.
            var later = Join();
            EngineLoop.RunUntil(() => later.Got<InventoryData>(NeoOpCode.ACTORINVENTORY).Any(d => d.target == InventoryUpdate.Target.Tile), 30);
            var seen = later.Got<InventoryData>(NeoOpCode.ACTORINVENTORY).Last(d => d.target == InventoryUpdate.Target.Tile);
            // The later client sees the one stone in the sign's slot 0.
            Assert.Equal(new List<(short, short, byte)> { ((short)ItemType.Stone, 1, 0) }, Contents(seen));
        }

        [Fact]
        public void CraftingTakesTheIngredientsAndGivesTheProductOnServerAndClientAlike()
        {
            Start(507);
            var items = new[] { Entry(ItemType.Wood, 7, 0), Entry(ItemType.Stone, 3, 1) };
            var crafter = Join(items);
            // A client-side copy of the starting inventory with no actor, 5 by 5 like the server's
            // 25 slots, which replays the updates the crafter receives.
            var copy = new Inventory((Glade.Actors.Actor)null, new InventoryData { width = 5, height = 5, items = items.ToList() });

            crafter.Send(NeoOpCode.CRAFTITEM, new CraftItemPacket { ActorId = crafter.Id, RecipeId = (short)RecipeType.Chest, Count = 1 });
            // Crafting is answered with two inventory updates.
            WaitFor(crafter, NeoOpCode.InventoryUpdate, 2);
            // Applies every received update to the copy, in the order it arrived.
            foreach (var update in crafter.Got<InventoryUpdate>(NeoOpCode.InventoryUpdate))
                copy.ApplyInventoryUpdate(update);

            foreach (var inventory in new[] { crafter.Player.inventory, copy })
                Assert.Equal((2, 3, 1), (inventory.GetItemCount(Item(ItemType.Wood)), inventory.GetItemCount(Item(ItemType.Stone)), inventory.GetItemCount(Item(ItemType.Chest))));
        }
    }
}
