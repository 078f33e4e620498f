using System.Collections.Generic;
using System.IO;
using Glade.Actors.Server;
using Glade.Items;
using Glade.Server;
using Neo.Packets;
using UnityEngine;

namespace Glade.Map.Server
{
    /// <summary>
    /// Scene singleton for the server map: builds the world from the seed, keeps the chunks around
    /// each player loaded and registered, and routes tile, item and chest requests to the chunks.
    /// </summary>
    public class MapManager : MonoBehaviour
    {
        public static MapManager Instance;

        /// <summary>
        /// Chunk edge in tiles.
        /// </summary>
        public const int dimension = 10;
        /// <summary>
        /// Chunks per side of the overworld; chunks from -Mapsize/2 to Mapsize/2 read the heightmap.
        /// </summary>
        public int Mapsize = 100;
        /// <summary>
        /// Biome texture, one texel per chunk; without one every chunk is Forest.
        /// </summary>
        public Texture2D BiomeHeightmap;
        public float[,] BiomeHeightmapValues;
        /// <summary>
        /// The world seed; -seed on the command line overrides it.
        /// </summary>
        public int seed;

        public MapDataServer map { get; private set; }
        public int chunksAwaiting;
        /// <summary>
        /// The non-walkable outlines of every loaded chunk, rebuilt by CalculateNavMesh.
        /// </summary>
        public List<List<Vector2>> navMesh = new List<List<Vector2>>();

        /// <summary>
        /// Chunks loaded around a player on each side, as in MapDataServer.LoadChunksAt.
        /// </summary>
        private const int chunkRange = 2;
        private List<MapMeta> placedDungeons = new List<MapMeta>();

        void Awake()
        {
            Instance = this;
            string seedArgument = Neo.Neo.Args.Value("-seed");
            if (seedArgument != null)
                int.TryParse(seedArgument, out seed);
        }

        /// <summary>
        /// Runs after the scene's fields are set and before any packet is handled, so the world
        /// (and PlayerSave's folder) exists before the first player is requested.
        /// </summary>
        void Start()
        {
            if (BiomeHeightmap != null)
            {
                BiomeHeightmapValues = new float[Mapsize, Mapsize];
                for (int x = 0; x < Mapsize; x++)
                    for (int y = 0; y < Mapsize; y++)
                        BiomeHeightmapValues[x, y] = BiomeHeightmap.GetPixelBilinear((x + 0.5f) / Mapsize, (y + 0.5f) / Mapsize).r;
            }
            map = new MapDataServer(seed);
        }

        void OnApplicationQuit()
        {
            if (map != null)
                map.SaveToDisk();
        }

        public void OnChunkFinished(Chunk chunk)
        {
            chunksAwaiting--;
            foreach (NpcSpawner spawner in ((ChunkServer)chunk).npcSpawners)
                spawner.Init();
            CalculateNavMesh();
        }

        public void CalculateNavMesh()
        {
            navMesh.Clear();
            foreach (ChunkServer chunk in map.chunks)
                navMesh.AddRange(chunk.navColliders);
        }

        #region players
        /// <summary>
        /// Loads (or generates) the 5x5 chunks around the player and registers the player on each,
        /// which sends it every chunk it does not have yet.
        /// </summary>
        public void RegisterPlayer(Player player)
        {
            // A despawned player's coroutine may still run until its object is destroyed.
            if (!Glade.Server.GameManager.Instance.Players.Contains(player))
                return;
            foreach (ChunkServer chunk in map.LoadChunksAt(Mathf.FloorToInt(player.Position.x), Mathf.FloorToInt(player.Position.y)))
                chunk.RegisterPlayer(player);
        }

        /// <summary>
        /// Unregisters the player from its chunks that are out of range; a chunk left without
        /// players is saved and unloaded.
        /// </summary>
        public void ValidatePlayerChunks(Player player)
        {
            if (player.registeredChunks == null)
                return;
            Vector2Int center = map.GetChunkPosFromWorldPos(player.Position);
            foreach (ChunkServer chunk in player.registeredChunks.ToArray())
            {
                if (Mathf.Abs(chunk.x - center.x) > chunkRange || Mathf.Abs(chunk.y - center.y) > chunkRange)
                    player.UnregisterChunk(chunk, true);
            }
        }

        /// <summary>
        /// Unregisters a leaving player from all its chunks without messages to it.
        /// </summary>
        public void UnregisterPlayer(Player player)
        {
            if (player.registeredChunks == null)
                return;
            foreach (ChunkServer chunk in player.registeredChunks.ToArray())
            {
                player.UnregisterChunk(chunk);
                chunk.UnregisterPlayer(player, false);
            }
        }
        #endregion

        /// <summary>
        /// World coordinates; a position with no loaded chunk is ignored.
        /// </summary>
        public void DestroyTileAt(int x, int y, int z)
        {
            if (map.GetChunkFromWorldPosition(x, y) != null)
                map.DestroyTileAt(x, y, z);
        }

        /// <summary>
        /// A new world item (dropped or crafted) in the chunk named by item.chunkPos; it gets an id
        /// and is sent to the chunk's players.
        /// </summary>
        public void UpdateItems(ItemData item)
        {
            ChunkServer chunk = (ChunkServer)map.GetChunkAt(item.chunkPos);
            if (chunk == null)
            {
                Debug.LogError("Chunk at " + item.chunkPos + " is not loaded. Canceled dropping item");
                return;
            }
            chunk.AddNewItemFromUpdate(item);
        }

        public void InteractWithTile(InteractData interactData)
        {
            Tile tile = GetTile(interactData.chunkx, interactData.chunky, interactData.x, interactData.y, interactData.z);
            if (tile == null || tile.gameObject == null)
                return;
            Player player = GameManager.Instance.GetPlayerById(interactData.playerId);
            foreach (IInteractable interactable in tile.gameObject.GetComponents<IInteractable>())
            {
                if (interactData.start)
                    interactable.Interact(player, true);
                else
                    interactable.StopInteract(player, true);
            }
        }

        public void ForwardInventoryUpdateToInventoryTile(InventoryUpdate inventoryUpdate)
        {
            InventoryTile inventoryTile = GetInventoryTile(inventoryUpdate.chunkx, inventoryUpdate.chunky, inventoryUpdate.x, inventoryUpdate.y, inventoryUpdate.z);
            if (inventoryTile != null)
                inventoryTile.ApplyInventoryUpdate(inventoryUpdate);
        }

        /// <summary>
        /// The chest's inventory, or null when there is no chest there or it was never opened.
        /// </summary>
        public Inventory GetTileInventory(short chunkx, short chunky, byte x, byte y, byte z)
        {
            InventoryTile inventoryTile = GetInventoryTile(chunkx, chunky, x, y, z);
            return inventoryTile == null ? null : inventoryTile.inventory;
        }

        private Tile GetTile(int chunkx, int chunky, int x, int y, int z)
        {
            Chunk chunk = map.GetChunkAt(chunkx, chunky);
            return chunk == null ? null : chunk.GetTileAt(x, y, z);
        }

        private InventoryTile GetInventoryTile(int chunkx, int chunky, int x, int y, int z)
        {
            Tile tile = GetTile(chunkx, chunky, x, y, z);
            return tile == null || tile.gameObject == null ? null : tile.gameObject.GetComponent<InventoryTile>();
        }

        /// <summary>
        /// Places the dungeon's chunk files (StreamingAssets/CustomMaps/&lt;title&gt;) once per run
        /// into the world folder, east of the overworld, and sets its CurrentWorldPosition. Dungeon
        /// i starts at chunk (Mapsize + 10 i, Mapsize). Null for an unknown title.
        /// </summary>
        public MapMeta LoadDungeon(string title)
        {
            MapMeta dungeon = map.DungeonChunks.Find(d => d.title == title);
            if (dungeon == null || placedDungeons.Contains(dungeon))
                return dungeon;

            Vector2Int origin = new Vector2Int(Mapsize + 10 * map.DungeonChunks.IndexOf(dungeon), Mapsize);
            foreach (string file in Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "CustomMaps", title), "*.dat"))
            {
                ChunkData chunkData = map.LoadChunkDataFromDisk(file);
                chunkData.x = (short)(chunkData.x + origin.x);
                chunkData.y = (short)(chunkData.y + origin.y);
                chunkData.SaveToDisk(MapDataServer.mapFolder, MapDataServer.mapName);
            }
            dungeon.CurrentWorldPosition = new Vector2(origin.x * dimension, origin.y * dimension);
            placedDungeons.Add(dungeon);
            return dungeon;
        }
    }
}
