/*
 * Keeps one editable map in memory and writes it to disk in the chunk and metadata files the
 * server reads. MapEditor owns an EditorMap, which creates EditorChunk objects on demand; each
 * chunk stores its tiles as TileClient objects. Placement goes through CanPlace and the blocking
 * mask, then Remove, then the chunk's SetTileAt. Load needs a map to exist already, so it must run
 * after Start. The host program meets this by stepping one frame before it loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Glade.Editor.UI;
using Glade.Items;
using Glade.Map;
using Glade.Map.Client;
using Neo.Packets;
using UnityEngine;

namespace Glade.Editor.Map
{
    /// <summary>
    /// Holds the edited map, places and removes its tiles by the blocking mask's rules, and saves
    /// and loads it in the files the server reads: &lt;mapsFolder&gt;/&lt;title&gt;/MapMeta.metadat
    /// and one &lt;x&gt;_&lt;y&gt;.dat (ChunkData) per chunk.
    /// </summary>
    public class MapEditor : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the host program and Save and Load reach the editor through it.
        /// </summary>
        public static MapEditor Instance;

        public TileCatalog tileCatalog;
        /// <summary>
        /// Size of a new map in chunks, and its number of layers.
        /// </summary>
        public Vector2Int mapSize = new Vector2Int(2, 2);
        /// <summary>
        /// Read only in Start, where it fixes the depth of every chunk and the number of Layers
        /// entries, for example 12 rows named Layer 0 to Layer 11.
        /// </summary>
        public int layerCount = 12;
        /// <summary>
        /// Folder of the custom maps; StreamingAssets/CustomMaps when empty.
        /// </summary>
        public string mapsFolder;
        /// <summary>
        /// The tile type whose first placed tile becomes the map's EntrancePoint.
        /// </summary>
        public TileType entranceTile = TileType.ExitEntrance;

        /// <summary>
        /// Null until Start has run, so CanPlace, Place, Remove, Save and Load all need Start
        /// first.
        /// </summary>
        public EditorMap map { get; private set; }
        public Action OnMapInitialized;
        public Action<TileAsset> OnEnterPlacementMode;
        public Action OnExitPlacementMode;
        public bool PlacementMode { get; private set; }

        void Awake()
        {
            Instance = this;
            // Awake runs during Instantiate, so a folder the host assigns right after
            // instantiating replaces this default.
            if (string.IsNullOrEmpty(mapsFolder))
                mapsFolder = Path.Combine(Application.streamingAssetsPath, "CustomMaps");
        }

        void Start()
        {
            map = new EditorMap(layerCount);
            map.Fill(mapSize.x, mapSize.y, Biome.Type.Forest);
            OnMapInitialized?.Invoke();
        }

        public void EnterPlacementMode(TileAsset tileAsset)
        {
            // Leaving first means listeners always see an exit before each new enter, even when
            // one asset is swapped for another.
            if (PlacementMode)
                ExitPlacementMode();
            PlacementMode = true;
            OnEnterPlacementMode?.Invoke(tileAsset);
        }

        public void ExitPlacementMode()
        {
            PlacementMode = false;
            OnExitPlacementMode?.Invoke();
        }

        /// <summary>
        /// True when every cell of the rotated footprint lies on the map and its mask allows the asset.
        /// </summary>
        public bool CanPlace(TileAsset asset, Vector2Int pos, TileRotation rotation)
        {
            // The footprint swaps width and height with the rotation. A 2x3 block placed at (5,5)
            // checks the cells from x 5 to 6 and y 5 to 7, and may cross into a neighbouring
            // chunk.
            Vector2Int block = asset.GetRotatedColliderBlock(rotation);
            for (int x = 0; x < block.x; x++)
                for (int y = 0; y < block.y; y++)
                {
                    Vector2Int p = new Vector2Int(pos.x + x, pos.y + y);
                    if (map.GetChunkFromWorldPosition(p) == null || !map.GetBlockingMaskTile(p).IsPlacementAllowed(asset))
                        return false;
                }
            return true;
        }

        public Tile Place(TileAsset asset, Vector2Int pos, TileRotation rotation, int layer)
        {
            if (!CanPlace(asset, pos, rotation))
                return null;
            Chunk chunk = map.GetChunkFromWorldPosition(pos);
            Vector2Int t = chunk.WorldPositionToTilePosition(pos);
            // Clears any tile on the same layer at the anchor cell, including a larger tile
            // covering it, before the new tile is written.
            Remove(pos, layer);
            return chunk.SetTileAt(t.x, t.y, layer, asset, rotation);
        }

        /// <summary>
        /// Removes the tile of the layer at pos, or the larger tile of that layer covering pos.
        /// </summary>
        public bool Remove(Vector2Int pos, int layer)
        {
            Chunk chunk = map.GetChunkFromWorldPosition(pos);
            if (chunk == null)
                return false;
            Vector2Int t = chunk.WorldPositionToTilePosition(pos);
            Tile tile = chunk.GetTileAt(t.x, t.y, layer);
            // An empty cell may still be covered by a multi-cell tile anchored elsewhere; the
            // blocking mask lists those tiles per layer.
            if (tile == null || !tile.HasAsset)
                tile = Array.Find(chunk.blockingMask[t.x, t.y].TileMaskMap, m => m != null && m.z == layer);
            // Only a tile still stored at its own slot in its chunk counts, so a mask entry
            // pointing to a replaced tile is ignored.
            if (tile == null || !tile.HasAsset || tile.chunk.tiles[tile.z, tile.y, tile.x] != tile)
                return false;
            tile.Kill();
            return true;
        }

        /// <summary>
        /// Saves under the name and the biome, type and rarity chosen in the editor's UI.
        /// </summary>
        public void Save()
        {
            MapEditorUIManager ui = MapEditorUIManager.Instance;
            Save(ui.CurrentEnteredMapName, ui.GetSelectedBiome(), ui.GetSelectedMapType(), ui.GetSelectedRarity());
        }

        public void Save(string title, Biome.Type biome, MapMeta.MapType type, MapMeta.Rarity rarity)
        {
            string folder = Path.Combine(mapsFolder, title);
            Directory.CreateDirectory(folder);
            // Clearing old chunk files first keeps chunks that were removed since the last save
            // from coming back on load.
            foreach (string file in Directory.GetFiles(folder, "*.dat"))
                File.Delete(file);
            int maxX = 0, maxY = 0;
            bool entranceFound = false;
            MapMeta meta = new MapMeta { title = title, biome = biome, type = type, rarity = rarity };
            foreach (Chunk chunk in map.chunks)
            {
                chunk.biome = biome;
                chunk.SaveAsPacket().SaveToDisk(mapsFolder, title);
                // The bounding box spans from chunk 0 to the furthest chunk. Chunks at x 0 and 1
                // give maxX 2, so the width is 2 * Chunk.size.
                maxX = Mathf.Max(maxX, chunk.x + 1);
                maxY = Mathf.Max(maxY, chunk.y + 1);
                // The first match in chunk list order, then z, y, x order, becomes the entrance.
                // Chunk (1,0) with a tile at (3,4) gives (Chunk.size + 3, 4). Without a match,
                // EntrancePoint keeps its default.
                foreach (Tile tile in chunk.tiles)
                    if (!entranceFound && tile != null && tile.type == entranceTile)
                    {
                        meta.EntrancePoint = new Vector2Int(chunk.x * Chunk.size + tile.x, chunk.y * Chunk.size + tile.y);
                        entranceFound = true;
                    }
            }
            meta.boundingBox = new Vector2(maxX * Chunk.size, maxY * Chunk.size);
            File.WriteAllBytes(Path.Combine(folder, "MapMeta.metadat"), meta.ToBytes());
        }

        /// <summary>
        /// Replaces the edited map with a saved one and shows its name, biome, type and rarity.
        /// </summary>
        public MapMeta Load(string title)
        {
            string folder = Path.Combine(mapsFolder, title);
            MapMeta meta = new MapMeta();
            meta.FromBytes(File.ReadAllBytes(Path.Combine(folder, "MapMeta.metadat")), meta);
            // A 0x0 fill removes every current chunk and light source but adds none; the saved
            // chunk files supply them.
            map.Fill(0, 0, meta.biome);
            List<ChunkData> chunks = new List<ChunkData>();
            foreach (string file in Directory.GetFiles(folder, "*.dat"))
            {
                ChunkData data = new ChunkData();
                data.FromBytes(File.ReadAllBytes(file), data);
                chunks.Add(data);
                map.AddChunk(data.x, data.y, data.biome);
            }
            // Tiles are set only after every chunk file has added its chunk, so all chunks exist
            // while tiles are placed.
            foreach (ChunkData data in chunks)
                foreach (TileData t in data.tiles)
                    if (t != null)
                        map.GetChunkAt(data.x, data.y).SetTileAt(t.x, t.y, t.z, tileCatalog.GetAssetOfId(t.tileAssetId), t.rotation);

            MapEditorUIManager ui = MapEditorUIManager.Instance;
            // Without a UI manager in the scene, only the map is replaced.
            if (ui != null)
            {
                ui.MapNameField.text = meta.title;
                ui.UpdateEnteredMapName();
                ui.SetSelectedBiome(meta.biome);
                ui.SetSelectedMapType(meta.type);
                ui.SetSelectedRarity(meta.rarity);
            }
            return meta;
        }
    }

    /// <summary>
    /// The edited map: chunks of a fixed number of layers, one entry of Layers per layer.
    /// </summary>
    public class EditorMap : MapData
    {
        /// <summary>
        /// Its count is the chunk depth given to every new EditorChunk.
        /// </summary>
        public List<string> Layers = new List<string>();

        public EditorMap(int layerCount)
        {
            chunks = new List<Chunk>();
            LightSources = new List<Tile>();
            container = new GameObject("Map").transform;
            edgeDetectionHelper = new EdgeDetectionHelper();
            for (int i = 0; i < layerCount; i++)
                Layers.Add("Layer " + i);
        }

        /// <summary>
        /// Drops every chunk and makes width x height empty ones.
        /// </summary>
        public void Fill(int width, int height, Biome.Type biome)
        {
            // Destroy takes effect at the end of the frame, but the list is cleared at once, so
            // lookups stop finding the old chunks immediately.
            foreach (Chunk chunk in chunks)
                UnityEngine.Object.Destroy(chunk.container.gameObject);
            chunks.Clear();
            LightSources.Clear();
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    AddChunk(x, y, biome);
        }

        public Chunk AddChunk(int x, int y, Biome.Type biome)
        {
            // An existing chunk at these coordinates is returned rather than duplicated, so two
            // files naming the same chunk share one chunk.
            Chunk chunk = GetChunkAt(x, y) ?? new EditorChunk(x, y, Layers.Count, this, biome);
            if (!chunks.Contains(chunk))
                chunks.Add(chunk);
            return chunk;
        }
    }

    public class EditorChunk : Chunk
    {
        public EditorChunk(int x, int y, int depth, EditorMap map, Biome.Type biome)
        {
            this.x = x;
            this.y = y;
            this.map = map;
            this.biome = biome;
            // Tiles are indexed as [layer, y, x], while the masks are indexed as [x, y].
            tiles = new Tile[depth, height, width];
            blockingMask = new BlockingMaskTile[width, height];
            edgeMask = new EdgeMaskTile[width, height];
            wallMask = new WallMaskTile[width, height];
            overlapTasks = new List<ChunkOverlapTask>();
            droppedItems = new List<SerializedItem>();
            Init();
            // Parenting under the map's container happens after Init, which the code uses to set
            // up the chunk's own container.
            container.SetParent(map.container, false);
        }

        public override Tile CreateTile(int x, int y, int z)
        {
            // Stores the new tile in its slot as well as returning it.
            return tiles[z, y, x] = new TileClient(x, y, z, this);
        }

        public override Tile SetTileAt(int x, int y, int z, TileAsset tileAsset, TileRotation tileRotation = TileRotation.Down)
        {
            Tile tile = base.SetTileAt(x, y, z, tileAsset, tileRotation);
            // Runs after the base call so that the registered tile is the one just set.
            edgeMask[x, y].RegisterTile(tile, true);
            return tile;
        }
    }
}
