/*
 * Holds the server's map. It is seeded by one integer, keeps the list of chunks in memory, picks
 * each chunk's biome from the MapManager biome heightmap, and saves chunks as .dat files in a
 * folder for each seed. The constructor runs in a fixed order. It reads the custom map metadata
 * from streaming assets, prepares the world folder, and on a new world writes predefined chunk
 * files to disk before any chunk is requested. LoadChunksAt then collects a block of chunks around
 * a position, taking each one from memory, from disk (which may hold those written templates) or
 * from fresh generation. The shared seedSequence makes template placement repeat for a given seed
 * as long as the rolls happen in the same order. Two export methods render the whole map into PNG
 * files.
 */
using Neo;
using Neo.Packets;
using Neo.Logging;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;
using Debug = UnityEngine.Debug;
using Logger = Neo.Logging.Logger;
using Glade.Server;

namespace Glade.Map.Server
{
    /// <summary>
    /// Holds/Manages the complete map on the server
    /// </summary>
    public class MapDataServer : MapData
    {
        /// <summary>
        /// Static, so every instance shares it. The constructor sets it to the seed's text, and the
        /// disk load and save paths are built from it, so a second instance would redirect all of
        /// them.
        /// </summary>
        public static string mapName;
        /// <summary>
        /// Root folder for every saved world. Each world is a subfolder named by mapName.
        /// </summary>
        public static string mapFolder = Path.Combine(Application.persistentDataPath, "map");

        /// <summary>
        /// Every MapMeta read from CustomMaps, whatever its type. The Dungeon, Overworld and Custom
        /// lists hold the same objects, split by their type field.
        /// </summary>
        List<MapMeta> PredefinedChunks;
        public List<MapMeta> DungeonChunks;
        List<MapMeta> OverworldChunks;
        /// <summary>
        /// Holds the "Once" templates that have already been chosen, so RollPredefinedChunk hands
        /// each one out at most once.
        /// </summary>
        List<MapMeta> PlacedOverworldChunks;
        List<MapMeta> CustomChunks;

        /// <summary>
        /// Seeded with the world seed, and each Next call advances it. A roll's result therefore
        /// depends on how many rolls came before it, not only on the chunk coordinates.
        /// </summary>
        public System.Random seedSequence { get; private set; }

        /// <param name="seed">The world seed used for generating the biomes.</param>

        public MapDataServer(int seed)
        {
            // The seed and the random sequence are fixed first, so every later roll for this world
            // starts from the same state.
            this.seed = seed;
            seedSequence = new System.Random(seed);
            InitTerrain();
            chunks = new List<Chunk>();

            // Parent transform for rendered chunks. GenerateChunk attaches each chunk's rendered
            // object here.
            container = new GameObject("Map").GetComponent<Transform>();
            LightSources = new List<Tile>();

            //MAP SAVE/LOAD
            LoadPredefinedChunks();
            // The world folder is named after the seed, so the same seed reopens the same saved
            // world.
            mapName = seed.ToString();
            // SetupMapFolder reports a new world when the folder is missing or holds no .dat
            // files. Only then are templates written, so an existing world keeps its layout. It
            // must run after LoadPredefinedChunks, which fills the lists that placement reads.
            bool isNewMap = SetupMapFolder(mapFolder, mapName);
            if (isNewMap)
            {
                PlacePredefinedChunks();
            }

            edgeDetectionHelper = new EdgeDetectionHelper();
        }

        /// <summary>
        /// Adds the chunk depending on the passed world position.
        /// Then all needed neighbours will be loaded for complete terrain data
        /// </summary>
        public List<ChunkServer> LoadChunksAt(int x, int y)
        {
            // Collects existing and newly created chunks alike, ordered row by row from the lowest
            // y and, within a row, from the lowest x.
            List<ChunkServer> chunksInNeed = new List<ChunkServer>();


            // Floors instead of truncating, so negative positions land in the right chunk. If
            // dimension were 16, x = -1 gives -0.0625 and floors to -1, while integer division
            // would give 0.
            int chunkX = Mathf.FloorToInt(x / (float)MapManager.dimension);
            int chunkY = Mathf.FloorToInt(y / (float)MapManager.dimension);
            // Range 2 covers a 5x5 block of 25 chunks centred on the chunk that holds the
            // position.
            int range = 2;

            for (int iy = -range; iy <= range; iy++)
            {
                int yChunkPosition = chunkY + iy;
                for (int ix = -range; ix <= range; ix++)
                {
                    int xChunkPosition = chunkX + ix;
                    // Linear search of the in-memory list for each of the 25 cells. The cast
                    // expects every stored chunk to be a ChunkServer.
                    ChunkServer chunkInNeed = (ChunkServer)chunks.Find(c => c.x == xChunkPosition && c.y == yChunkPosition);

                    if (chunkInNeed == null)
                    {
                        // GenerateChunk also adds the chunk to the list, so the next call finds it
                        // in memory.
                        chunkInNeed = GenerateChunk(xChunkPosition, yChunkPosition);
                    }
                    chunksInNeed.Add(chunkInNeed);
                }
            }

            return chunksInNeed;
        }

        /// <summary>
        /// Loads the chunk from disk, and if not existing creates a new one
        /// </summary>
        public ChunkServer GenerateChunk(int x, int y)
        {
            // Disk comes first, so saved chunks and written templates win over generation.
            ChunkServer chunk = LoadChunkFromDisk(x, y);
            if (chunk == null)
            {
                // The biome is only consulted for chunks that are not on disk. A loaded chunk
                // keeps whatever its file holds.
                chunk = new ChunkServer(x, y, this, GetBiomeForPosition(x, y));
            }
            // Added without checking for an existing entry at the same coordinates. Callers must
            // look in chunks first, as LoadChunksAt does.
            chunks.Add(chunk);
            // Passing false to SetParent keeps the rendered object's local transform values
            // unchanged under the map container.
            chunk.RenderInCoroutine().SetParent(container, false);
            return chunk;
        }

        /// <summary>
        /// Returns the biome for a chunk coordinate. In the lagoon path below it is read from the
        /// MapManager heightmap, centred on chunk (0,0).
        /// </summary>
        private Biome GetBiomeForPosition(int x, int y)
        {
            var mode = 0;
            bool perlin = false;
            bool lagoon = true;

            //TESTING
            if (mode != 0)
            {
                //BIOMES
                //wenn magnitude weiter von 0,0 weit entfernt ist, dann wird das meer zunehmen
                Vector2 position = new Vector2(x, y);
                if (position.magnitude > 10)
                {
                    //BIOME: ocean
                    return Biome.Ocean;
                }
                else if (position.magnitude > 5)
                {
                    //BIOME: desert
                    return Biome.Desert;
                }
                else
                {
                    //BIOME: forest
                    return Biome.Forest;
                }
            }
            else if (perlin)
            {

                //PERLIN
                var scale = 10f;
                var islandSize = 20;
                float[,] unloadedPerlinNoise = null;
                unloadedPerlinNoise = NoiseMap.Generate(0, 0, islandSize * 2, islandSize * 2, scale, seed);

                Vector2 position = new Vector2(x, y);
                if (position.magnitude < islandSize - 1)
                {
                    //BIOMES

                    //proceduraler biometyp
                    float value = unloadedPerlinNoise[x + islandSize, y + islandSize];
                    if (value >= 0 && value <= 0.5)
                    {
                        //BIOME: forest
                        return Biome.Forest;
                    }
                    else if (value >= 0.5 && value <= 1)
                    {
                        //BIOME: desert
                        return Biome.Desert;
                    }
                }
                else
                {
                    //BIOME: ocean
                    return Biome.Ocean;
                }
            }

            if (lagoon)
            {
                //OCEAN NOISEMAP
                if (MapManager.Instance.BiomeHeightmap == null)
                {
                    // Without a heightmap every chunk becomes forest, even coordinates that would
                    // otherwise be ocean.
                    Debug.LogWarning("NO BIOME TEXTURE SET ON MAPMANAGER SERVER");
                    return Biome.Forest;
                }

                // Half the map size in chunks. With Mapsize 20, oceanSize is 10: x and y from -9
                // to 9 are sampled at indices 1 to 19, and everything further out is ocean.
                var oceanSize = MapManager.Instance.Mapsize / 2;

                if (Mathf.Abs(x) < oceanSize && Mathf.Abs(y) < oceanSize)
                {
                    // Scales the sampled value to 0..255 and floors it. For example, 0.2 gives 51,
                    // which falls in the 33..64 band and returns Ice.
                    int textureValue = Mathf.FloorToInt((MapManager.Instance.BiomeHeightmapValues[x + oceanSize, y + oceanSize] * 255));

                    // Bands: 0 is Ocean, 1..32 is Spacer, 33..96 is Ice (two bands), 97..128 is
                    // Desert, and above 128 is Forest.
                    if (textureValue == 0)
                    {
                        //BIOME: ocean
                        return Biome.Ocean;
                    }
                    else if (textureValue <= 32)
                    {
                        //BIOME: stone
                        return Biome.Spacer;
                    }
                    else if (textureValue <= 64)
                    {
                        //BIOME: ice
                        return Biome.Ice;
                    }
                    else if (textureValue <= 96)
                    {
                        //BIOME: ice
                        return Biome.Ice;
                    }
                    else if (textureValue <= 128)
                    {
                        //BIOME: desert
                        return Biome.Desert;
                    }
                    else
                    {
                        //BIOME: forest
                        return Biome.Forest;
                    }
                }
                else
                {
                    //BIOME: ocean
                    return Biome.Ocean;
                }
            }
            else
            { 
                //BIOME: ocean
                return Biome.Ocean;
            }
        }

        /// <summary>
        /// Setup the Map directory to save data into.
        /// </summary>
        public virtual bool SetupMapFolder(string mapFolder, string mapName)
        {
            // Each world gets its own subfolder, for example mapFolder/12345 for seed 12345.
            string mapPath = Path.Combine(mapFolder, mapName);


            // Set on every call, whether the world is new or old. Calling this method also
            // redirects player saves into this world's "players" folder.
            PlayerSave.PlayerSavePath = Path.Combine(mapPath, "players");

            //Return true if there is no directory yet. So we create the world new.
            if (Directory.Exists(mapPath) == false)
            {
                // A freshly created folder counts as a new world, so the constructor goes on to
                // place templates.
                Directory.CreateDirectory(mapPath);
                return true;
            }

            //Return true if there is no file in the folder
            string[] files = Directory.GetFiles(mapPath, "*.dat");
            // Only .dat chunk files count. A folder holding other files but no chunks is still
            // treated as new.
            if (files.Length == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes only the chunks currently in memory. Chunks that were never loaded keep their
        /// existing files or stay unsaved.
        /// </summary>
        public void SaveToDisk()
        {
            foreach (var chunk in chunks)
            {
                // The cast expects every entry to be a ChunkServer, as GenerateChunk adds them.
                var serverChunk = (ChunkServer)chunk;
                serverChunk.SaveToDisk();
            }
        }

        public ChunkServer LoadChunkFromDisk(int x, int y)
        {
            // For example, chunk (-3, 4) is looked up as "-3_4.dat" inside mapFolder/mapName.
            string chunkFile = x + "_" + y + ".dat";
            string filePath = Path.Combine(mapFolder, mapName, chunkFile);
            if (File.Exists(filePath))
            {
                Logger.Info("Loading chunk from disk: " + filePath);
                byte[] bytes = File.ReadAllBytes(filePath);
                ChunkData chunkData = new ChunkData();
                // FromBytes fills the instance passed to it. A missing file makes the method
                // return null, which sends GenerateChunk into fresh generation.
                chunkData.FromBytes(bytes, chunkData);
                return new ChunkServer(chunkData, this);
            }

            return null;
        }

        /// <summary>
        /// Takes a full file path, as PlacePredefinedChunks passes for each template .dat. Returns
        /// null and logs an error when the file is absent.
        /// </summary>
        public ChunkData LoadChunkDataFromDisk(string filePath)
        {
            if (File.Exists(filePath))
            {
                Logger.Info("Loading ChunkData from disk: " + filePath);
                byte[] bytes = File.ReadAllBytes(filePath);
                ChunkData chunkData = new ChunkData();
                chunkData.FromBytes(bytes, chunkData);
                return chunkData;
            }

            Debug.LogError("Could not load ChunkData: Path not found.");
            return null;
        }

        /// <summary>
        /// Reads "MapMeta.metadat" from one map directory. A missing file logs an error and returns
        /// null, and LoadPredefinedChunks skips that directory.
        /// </summary>
        public MapMeta LoadMapmeta(string path)
        {
            string metaFile = "MapMeta.metadat";
            string filePath = Path.Combine(path, metaFile);
            if (File.Exists(filePath))
            {
                Logger.Info("Loading MapMeta from disk: " + filePath);
                byte[] bytes = File.ReadAllBytes(filePath);
                MapMeta ourMapmeta = new MapMeta();
                ourMapmeta.FromBytes(bytes, ourMapmeta);
                return ourMapmeta;
            }

            Logger.Error("MapMeta not Found: " + filePath);            
            return null;
        }

        /// <summary>
        /// Rebuilds every list on each call, so running it again does not duplicate entries. If the
        /// CustomMaps folder is missing, all lists stay empty: RollPredefinedChunk then returns
        /// null and no custom chunk is placed.
        /// </summary>
        public virtual void LoadPredefinedChunks()
        {
            PredefinedChunks = new List<MapMeta>();
            PlacedOverworldChunks = new List<MapMeta>();

            OverworldChunks = new List<MapMeta>();
            DungeonChunks = new List<MapMeta>();
            CustomChunks = new List<MapMeta>();

            string streamingPath = Path.Combine(Application.streamingAssetsPath, "CustomMaps");
            if (Directory.Exists(streamingPath))
            {
                string[] childDirectories = Directory.GetDirectories(streamingPath);
                Logger.Info("Loading " + childDirectories.Length + " Custom Maps from " + streamingPath);

                foreach (string directory in childDirectories)
                {
                    // GetDirectories returns full paths. When the streaming path is absolute,
                    // Path.Combine returns the second, rooted argument unchanged, so this reads
                    // directory/MapMeta.metadat.
                    MapMeta predefinedChunk = LoadMapmeta(Path.Combine(streamingPath, directory));
                    if (predefinedChunk != null)
                    {
                        PredefinedChunks.Add(predefinedChunk);

                        // A type that matches no case stays in PredefinedChunks but in none of the
                        // type lists, so it is never placed.
                        switch(predefinedChunk.type)
                        {
                            case MapMeta.MapType.Overworld:
                                OverworldChunks.Add(predefinedChunk);
                                break;
                            case MapMeta.MapType.Dungeon:
                                DungeonChunks.Add(predefinedChunk);
                                break;
                            case MapMeta.MapType.Custom:
                                CustomChunks.Add(predefinedChunk);
                                break;
                        }
                        Logger.Info("Loaded Predefined Chunk " + directory + " of Type " + predefinedChunk.type.ToString() + ": SUCCESS");
                    }
                }
            }
        }

        /// <summary>
        /// A template is returned only if it passes three gates: a random pick among the overworld
        /// templates, a rarity roll, and a match with the cell's biome. "Once" templates are also
        /// refused after their first placement. Whenever OverworldChunks is not empty, each call
        /// uses exactly two values from seedSequence, pass or fail.
        /// </summary>
        public MapMeta RollPredefinedChunk(int x, int y)
        {
            if (OverworldChunks.Count == 0)
            {
                return null;
            }

            int rollFromMap = seedSequence.Next(0, OverworldChunks.Count);

            MapMeta tempChunk = OverworldChunks[rollFromMap];

            float rarity;

            // Divisor for the roll below. A larger number makes the template rarer.
            switch (tempChunk.rarity)
            {
                case MapMeta.Rarity.Common:
                    rarity = 4;
                    break;
                case MapMeta.Rarity.Uncommon:
                    rarity = 8;
                    break;
                case MapMeta.Rarity.Rare:
                    rarity = 16;
                    break;
                case MapMeta.Rarity.Once:
                default:
                    rarity = 1;
                    break;
            }

            //Roll one in tempchunk.rarity
            if (seedSequence.Next(0, 100) % rarity != 0)
            {
                return null;
            }

            // Compares the cell's biome type with the template's required biome, using the chunk
            // coordinates the caller passed.
            if (GetBiomeForPosition(x, y).type == tempChunk.biome)
            {
                if (tempChunk.rarity == MapMeta.Rarity.Once)
                {
                    // The first placement records the template. Any later roll that picks it
                    // returns null, even if it passed the other gates.
                    if (!PlacedOverworldChunks.Contains(tempChunk))
                    {
                        PlacedOverworldChunks.Add(tempChunk);
                    }
                    else
                    {
                        return null;
                    }
                }

                return tempChunk;
            }

            //If biome doesn't fit
            return null;
        }

        /// <summary>
        /// Visits every chunk cell of the map, from -Mapsize/2 up to Mapsize/2 - 1 on each axis
        /// (with Mapsize 20, that is -10 to 9). Each cell either gets a template or is left for
        /// normal generation.
        /// </summary>
        public virtual void PlacePredefinedChunks()
        {
            //Get Playerspawn
            Vector2 spawnPosition = GameManager.PlayerSpawnPosition;
            // The spawn chunk fixes where the first custom template goes: one chunk left of it and
            // one chunk below.
            Vector2Int spawnChunkPos = GetChunkPosFromWorldPos(spawnPosition);
            var mapSize = MapManager.Instance.Mapsize;

            for (int x = -(mapSize / 2); x < mapSize / 2; x++)
            {
                for (int y = -(mapSize / 2); y < mapSize / 2; y++)
                {
                    MapMeta rolledChunk;
                    // Only CustomChunks[0] is used. That cell skips RollPredefinedChunk and its
                    // two random draws, so every later roll shifts depending on whether custom
                    // templates exist.
                    if (CustomChunks.Count > 0 && x == spawnChunkPos.x - 1 && y == spawnChunkPos.y - 1)
                    {
                        UnityEngine.Debug.LogWarning("PLACING CUSTOM CHUNK");
                        rolledChunk = CustomChunks[0];
                    } else
                    {
                        rolledChunk = RollPredefinedChunk(x, y);
                    }


                    if (rolledChunk != null)
                    {
                        // The template folder is found by the meta title, not by the directory the
                        // meta was read from.
                        string customChunkPath = Path.Combine(Application.streamingAssetsPath, "CustomMaps", rolledChunk.title);

                        if (Directory.Exists(customChunkPath))
                        {
                            Logger.Info("Loading Custom Map from disk: " + customChunkPath);

                            string[] filePaths = Directory.GetFiles(customChunkPath, "*.dat");
                            foreach (string filePath in filePaths)
                            {
                                //DAT TO WORLD OFFSET
                                ChunkData currChunkData = LoadChunkDataFromDisk(filePath);
                                // Template chunk coordinates are relative to the template's
                                // origin, so adding the cell moves them. A template chunk at (1,0)
                                // placed at cell (5,-3) becomes (6,-3). The result is stored as a
                                // short.
                                currChunkData.x = (short)(currChunkData.x + x);
                                currChunkData.y = (short)(currChunkData.y + y);

                                // Written into the world folder, where LoadChunkFromDisk later
                                // finds it and uses it instead of generating that chunk.
                                currChunkData.SaveToDisk(mapFolder, mapName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the sprite's rectangle from its texture, giving that tile's pixels as a flat
        /// colour array.
        /// </summary>
        private Color[] GetPixelsFromTileType(TileType tileType)
        {
            var t_sprite = CatalogHolder.Instance.tileCatalog.GetAssetOfType(tileType).GetSprite();
            return t_sprite.texture.GetPixels((int)t_sprite.textureRect.x, (int)t_sprite.textureRect.y, (int)t_sprite.textureRect.width, (int)t_sprite.textureRect.height);
        }

        /// <summary>
        /// Builds a full-detail PNG of the map from newly generated chunks (none loaded from disk,
        /// none added to chunks). Each tile becomes a resolution x resolution pixel block, with
        /// transparent pixels filled from its biome background.
        /// </summary>
        public void CreateIngameMapTiled()
        {
            var chunksWide = MapManager.Instance.Mapsize;
            var chunksHigh = MapManager.Instance.Mapsize;
            var chunksHalfWide = chunksWide / 2;
            var chunksHalfHigh = chunksHigh / 2;
            var resolution = 2;
            // Each side is Mapsize chunks times dimension tiles times resolution pixels.
            Texture2D map = new Texture2D(chunksWide * MapManager.dimension * resolution, chunksHigh * MapManager.dimension * resolution);

            // Only these tile types are drawn. Pixels for other tiles keep the new texture's
            // initial contents.
            List<TileType> includedTileTypes = new List<TileType>();
            includedTileTypes.Add(TileType.RockTile);
            includedTileTypes.Add(TileType.GrassTile);
            includedTileTypes.Add(TileType.PalmTreeTile);
            includedTileTypes.Add(TileType.PalmTreeStumpTile);
            includedTileTypes.Add(TileType.BushTile);
            includedTileTypes.Add(TileType.BushBerryTile);
            includedTileTypes.Add(TileType.BushHerbTile);
            includedTileTypes.Add(TileType.OreTile);
            includedTileTypes.Add(TileType.WallTile);
            includedTileTypes.Add(TileType.FenceTile);
            includedTileTypes.Add(TileType.ArchTile);
            includedTileTypes.Add(TileType.WindowTile);
            includedTileTypes.Add(TileType.DoorwayTile);
            includedTileTypes.Add(TileType.BoxTile);
            includedTileTypes.Add(TileType.StorageTile);
            includedTileTypes.Add(TileType.TableTile);
            includedTileTypes.Add(TileType.ShelfTile);
            includedTileTypes.Add(TileType.CandleFloorTile);
            includedTileTypes.Add(TileType.LightHouseTile);
            includedTileTypes.Add(TileType.LightSource);

            includedTileTypes.Add(TileType.WoodFloorTile);
            includedTileTypes.Add(TileType.WoodFloorTileLeft);
            includedTileTypes.Add(TileType.WoodFloorTileRight);
            includedTileTypes.Add(TileType.WoodFloorTileBottom);
            includedTileTypes.Add(TileType.WoodFloorTileTop);
            includedTileTypes.Add(TileType.WoodFloorTileBottomLeft);
            includedTileTypes.Add(TileType.WoodFloorTileBottomRight);
            includedTileTypes.Add(TileType.WoodFloorTileTopLeft);
            includedTileTypes.Add(TileType.WoodFloorTileTopRight);
            includedTileTypes.Add(TileType.WoodFloorTileSingle);
            includedTileTypes.Add(TileType.StoneFloorTile);
            includedTileTypes.Add(TileType.StoneFloorTileLeft);
            includedTileTypes.Add(TileType.StoneFloorTileRight);
            includedTileTypes.Add(TileType.StoneFloorTileBottom);
            includedTileTypes.Add(TileType.StoneFloorTileTop);

            // One background entry for each biome that GetBiomeForPosition returns; the lookup
            // below expects the chunk biome to be one of them.
            Dictionary<Biome.Type, Color[]> overlayColors = new Dictionary<Biome.Type, Color[]>();
            overlayColors.Add(Biome.Type.Ocean, GetPixelsFromTileType(TileType.OreTile));
            overlayColors.Add(Biome.Type.Forest, GetPixelsFromTileType(TileType.GrassTile));
            overlayColors.Add(Biome.Type.Desert, GetPixelsFromTileType(TileType.TableTile));
            overlayColors.Add(Biome.Type.Ice, GetPixelsFromTileType(TileType.IceGroundClean));
            overlayColors.Add(Biome.Type.Spacer, GetPixelsFromTileType(TileType.SandDesert));


            // Caches pixel arrays per tile type, so each sprite is read once per export.
            Dictionary<TileType, Color[]> loadedPixels = new Dictionary<TileType, Color[]>();

            for (int iwide = 0; iwide < chunksWide; iwide++)
            {
                for (int ihigh = 0; ihigh < chunksHigh; ihigh++)
                {
                    var biome = GetBiomeForPosition(-chunksHalfWide + iwide,-chunksHalfHigh + ihigh);
                    // A new chunk built from the biome alone, so the image ignores saved edits and
                    // placed templates.
                    ChunkServer tempChunk = new ChunkServer(-chunksHalfWide + iwide, -chunksHalfHigh + ihigh, this, biome);

                    //Draw every included tile of the chunk
                    Tile[,,] tiles = tempChunk.tiles;
                    int upprX = tiles.GetUpperBound(0);
                    int upprY = tiles.GetUpperBound(1);
                    int upprZ = tiles.GetUpperBound(2);

                    for (int x = tiles.GetLowerBound(0); x <= upprX; ++x)
                    {
                        for (int y = tiles.GetLowerBound(1); y <= upprY; ++y)
                        {
                            for (int z = tiles.GetLowerBound(2); z <= upprZ; ++z)
                            {
                                Tile currTile = tiles[x, y, z];
                                TileAsset currTileAsset = currTile.tileAsset;

                                if (currTileAsset != null && includedTileTypes.Contains(currTileAsset.type))
                                {
                                    Color[] pixels;
                                    // On the first tile of a type, its sprite is resampled and
                                    // cached. Later tiles of that type reuse the cached array.
                                    if (!loadedPixels.ContainsKey(currTileAsset.type))
                                    {
                                        Sprite t_sprite = currTileAsset.GetSprite();
                                        Color[] t_colors = t_sprite.texture.GetPixels((int)t_sprite.textureRect.x, (int)t_sprite.textureRect.y, (int)t_sprite.textureRect.width, (int)t_sprite.textureRect.height);

                                        Texture2D t_source = new Texture2D((int)t_sprite.textureRect.width, (int)t_sprite.textureRect.height);
                                        t_source.SetPixels(t_colors, 0);

                                        pixels = new Color[256];
                                        float incX = (1.0f / resolution);
                                        float incY = (1.0f / resolution);

                                        for (int k = 0; k < pixels.Length; k++)
                                        {
                                            pixels[k] = t_source.GetPixelBilinear(incX * ((float)k % resolution), incY * Mathf.Floor(k / resolution));
                                        }

                                        loadedPixels.Add(currTileAsset.type, pixels);
                                    }
                                    else
                                    {
                                        pixels = loadedPixels[currTileAsset.type];
                                    }

                                    // Pixels with alpha below 1 take the biome background pixel at
                                    // the same index.
                                    var biomePixels = overlayColors[biome.type];
                                    for (int p = 0; p < pixels.Length; p++)
                                    {
                                        if (pixels[p].a < 1)
                                        {
                                            pixels[p] = biomePixels[p];
                                        }
                                    }
                                    // Shifts world positions by half the map so the most negative
                                    // corner lands at pixel 0, then scales by resolution. A tile
                                    // at worldPosition.x = -chunksHalfWide * dimension starts at
                                    // column 0.
                                    map.SetPixels(Mathf.FloorToInt(currTile.worldPosition.x + chunksHalfWide * MapManager.dimension) * resolution, Mathf.FloorToInt(currTile.worldPosition.y + chunksHalfHigh * MapManager.dimension) * resolution, resolution, resolution, pixels);
                                }
                            }
                        }
                    }
                }
            }

            // Apply must run before EncodeToPNG so the SetPixels writes are included. The file
            // goes into Application.dataPath.
            map.Apply();
            byte[] png = map.EncodeToPNG();
            File.WriteAllBytes(Path.Combine(Application.dataPath, "WorldMapTiled.png"), png);
        }

        /// <summary>
        /// Builds a coarse PNG with one 16x16 block per chunk. Each block shows the
        /// highest-weighted included tile of the chunk, over that chunk's biome background.
        /// </summary>
        public void CreateIngameMap()
        {
            var chunksWide = MapManager.Instance.Mapsize;
            var chunksHigh = MapManager.Instance.Mapsize;
            var chunksHalfWide = chunksWide / 2;
            var chunksHalfHigh = chunksHigh / 2;
            var resolution = 16;
            // Mapsize chunks times 16 pixels on each side, with one block per chunk.
            Texture2D map = new Texture2D(chunksWide * resolution, chunksHigh * resolution);

            List<TileType> includedTileTypes = new List<TileType>();
            includedTileTypes.Add(TileType.RockTile);
            includedTileTypes.Add(TileType.GrassTile);
            includedTileTypes.Add(TileType.PalmTreeTile);
            includedTileTypes.Add(TileType.PalmTreeStumpTile);
            includedTileTypes.Add(TileType.BushTile);
            includedTileTypes.Add(TileType.BushBerryTile);
            includedTileTypes.Add(TileType.BushHerbTile);
            includedTileTypes.Add(TileType.OreTile);
            includedTileTypes.Add(TileType.WallTile);
            includedTileTypes.Add(TileType.FenceTile);
            includedTileTypes.Add(TileType.ArchTile);
            includedTileTypes.Add(TileType.WindowTile);
            includedTileTypes.Add(TileType.DoorwayTile);
            includedTileTypes.Add(TileType.BoxTile);
            includedTileTypes.Add(TileType.StorageTile);
            includedTileTypes.Add(TileType.TableTile);
            includedTileTypes.Add(TileType.LightHouseTile);
            includedTileTypes.Add(TileType.LightSource);

            includedTileTypes.Add(TileType.WoodFloorTile);
            includedTileTypes.Add(TileType.WoodFloorTileLeft);
            includedTileTypes.Add(TileType.WoodFloorTileRight);
            includedTileTypes.Add(TileType.WoodFloorTileBottom);
            includedTileTypes.Add(TileType.WoodFloorTileTop);
            includedTileTypes.Add(TileType.WoodFloorTileBottomLeft);
            includedTileTypes.Add(TileType.WoodFloorTileBottomRight);
            includedTileTypes.Add(TileType.WoodFloorTileTopLeft);
            includedTileTypes.Add(TileType.WoodFloorTileTopRight);
            includedTileTypes.Add(TileType.WoodFloorTileSingle);
            includedTileTypes.Add(TileType.StoneFloorTile);
            includedTileTypes.Add(TileType.StoneFloorTileLeft);
            includedTileTypes.Add(TileType.StoneFloorTileRight);
            includedTileTypes.Add(TileType.StoneFloorTileBottom);
            includedTileTypes.Add(TileType.StoneFloorTileTop);

            // Every occurrence adds its type's weight, and included types not listed here (such as
            // RockTile, GrassTile and TableTile) add 1. For example, 100 grass tiles score 100,
            // while 4 fence tiles score 128, so the fence wins.
            Dictionary<TileType, int> tileTypeWeights = new Dictionary<TileType, int>();
            tileTypeWeights.Add(TileType.OreTile, 4);
            tileTypeWeights.Add(TileType.WallTile, 4);
            tileTypeWeights.Add(TileType.FenceTile, 32);
            tileTypeWeights.Add(TileType.ArchTile, 32);
            tileTypeWeights.Add(TileType.WindowTile, 32);
            tileTypeWeights.Add(TileType.DoorwayTile, 32);
            tileTypeWeights.Add(TileType.BoxTile, 32);
            tileTypeWeights.Add(TileType.StorageTile, 32);
            tileTypeWeights.Add(TileType.BushBerryTile, 16);
            tileTypeWeights.Add(TileType.BushHerbTile, 16);
            tileTypeWeights.Add(TileType.PalmTreeTile, 16);
            tileTypeWeights.Add(TileType.PalmTreeStumpTile, 16);
            tileTypeWeights.Add(TileType.BushTile, 16);
            tileTypeWeights.Add(TileType.LightHouseTile, 10000);
            tileTypeWeights.Add(TileType.LightSource, 10000);
            tileTypeWeights.Add(TileType.WoodFloorTile, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileLeft, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileRight, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileBottom, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileTop, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileBottomLeft, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileBottomRight, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileTopLeft, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileTopRight, 32);
            tileTypeWeights.Add(TileType.WoodFloorTileSingle, 32);
            tileTypeWeights.Add(TileType.StoneFloorTile, 32);
            tileTypeWeights.Add(TileType.StoneFloorTileLeft, 32);
            tileTypeWeights.Add(TileType.StoneFloorTileRight, 32);
            tileTypeWeights.Add(TileType.StoneFloorTileBottom, 32);
            tileTypeWeights.Add(TileType.StoneFloorTileTop, 32);

            // Keyed by the Biome values that GetBiomeForPosition returns. The lookups below expect
            // each chunk's biome to be one of these five.
            Dictionary<Biome, Color[]> biomeColors = new Dictionary<Biome, Color[]>();
            biomeColors.Add(Biome.Ocean, GetPixelsFromTileType(TileType.OreTile));
            biomeColors.Add(Biome.Forest, GetPixelsFromTileType(TileType.GrassTile));
            biomeColors.Add(Biome.Desert, GetPixelsFromTileType(TileType.TableTile));
            biomeColors.Add(Biome.Ice, GetPixelsFromTileType(TileType.IceGroundClean));
            biomeColors.Add(Biome.Spacer, GetPixelsFromTileType(TileType.SandDesert));


            Dictionary<TileType, Color[]> loadedColors = new Dictionary<TileType, Color[]>();

            for (int iwide = 0; iwide < chunksWide; iwide++)
            {
                for (int ihigh = 0; ihigh < chunksHigh; ihigh++)
                {
                    // Chunks are visited column by column, starting at -Mapsize/2 on both axes.
                    // iwide and ihigh also serve as the block position in the image.
                    var biome = GetBiomeForPosition(-chunksHalfWide + iwide,-chunksHalfHigh + ihigh);
                    // Generated from the biome alone, as in the tiled export, so saved files are
                    // not read.
                    ChunkServer tempChunk = new ChunkServer(-chunksHalfWide + iwide, -chunksHalfHigh + ihigh, this, biome);

                    //Find the most frequented tiletype in the chunk
                    Tile[,,] tiles = tempChunk.tiles;
                    int upprX = tiles.GetUpperBound(0);
                    int upprY = tiles.GetUpperBound(1);
                    int upprZ = tiles.GetUpperBound(2);

                    // Weighted totals for this chunk only, rebuilt on each iteration.
                    Dictionary<TileAsset, int> countedTileAssets = new Dictionary<TileAsset, int>();

                    for (int x = tiles.GetLowerBound(0); x <= upprX; ++x)
                    {
                        for (int y = tiles.GetLowerBound(1); y <= upprY; ++y)
                        {
                            for (int z = tiles.GetLowerBound(2); z <= upprZ; ++z)
                            {
                                TileAsset currTileAsset = tiles[x, y, z].tileAsset;

                                if (currTileAsset != null && includedTileTypes.Contains(currTileAsset.type))
                                {
                                    if (currTileAsset.type == TileType.LightHouseTile)
                                    {
                                        Debug.LogWarning("LIGHTHOUSE");
                                    }

                                    // Weight for this occurrence: the listed value, or 1 when the
                                    // type is not in tileTypeWeights.
                                    int weight = tileTypeWeights.ContainsKey(currTileAsset.type) ? tileTypeWeights[currTileAsset.type] : 1;

                                    if (!countedTileAssets.ContainsKey(currTileAsset))
                                    {
                                        countedTileAssets.Add(currTileAsset, weight);
                                    }
                                    else
                                    {
                                        countedTileAssets[currTileAsset] += weight;
                                    }
                                }
                            }
                        }
                    }

                    // A chunk without any included tile shows its biome background alone.
                    if (countedTileAssets.Count == 0)
                    {
                        map.SetPixels((iwide) * resolution, (ihigh) * resolution, 1 * resolution, 1 * resolution, biomeColors[biome]);
                        continue;
                    }
                    // When weights tie, the order of the dictionary decides.
                    TileAsset mostFrequentTileAsset = countedTileAssets.OrderByDescending(entry => entry.Value).ElementAt(0).Key;

                    // Each tile type is resampled once to 16x16 and then kept in loadedColors for
                    // later chunks with the same winning type.
                    if (!loadedColors.ContainsKey(mostFrequentTileAsset.type)) {

                        Sprite t_sprite = mostFrequentTileAsset.GetSprite();
                        Color[] t_colors = t_sprite.texture.GetPixels((int)t_sprite.textureRect.x, (int)t_sprite.textureRect.y, (int)t_sprite.textureRect.width, (int)t_sprite.textureRect.height);
                        
                        Texture2D t_source = new Texture2D((int)t_sprite.textureRect.width, (int)t_sprite.textureRect.height);
                        t_source.SetPixels(t_colors, 0);
                        t_source.Apply();

                        // resolution x resolution colours, filling exactly one chunk block.
                        Color[] t_resultTex = new Color[(resolution) * (resolution)];
                        {
                            float incX = (1.0f / resolution);
                            float incY = (1.0f / resolution);

                            for (int k = 0; k < t_resultTex.Length; k++)
                            {
                                // Index k maps to column k % 16 and row floor(k / 16), scaled by
                                // 1/16 into UV space. For example, k = 33 samples u = 1/16, v =
                                // 2/16.
                                t_resultTex[k] = t_source.GetPixelBilinear(incX * ((float)k % (resolution)), incY * Mathf.Floor(k / (resolution)));
                            }
                        }
                        
                        loadedColors[mostFrequentTileAsset.type] = t_resultTex;
                    }
                    // The cached array for this type, which the loop below writes into directly.
                    var currColors = loadedColors[mostFrequentTileAsset.type];
                    var biomeColor = biomeColors[biome];
                    for (int c = 0; c < currColors.Length; c++)
                    {
                        currColors[c].r = currColors[c].r * currColors[c].a + biomeColor[c].r * (1 - currColors[c].a);
                        currColors[c].g = currColors[c].g * currColors[c].a + biomeColor[c].g * (1 - currColors[c].a);
                        currColors[c].b = currColors[c].b * currColors[c].a + biomeColor[c].b * (1 - currColors[c].a);

                        if (currColors[c].a < 1)
                        {
                            currColors[c] = biomeColor[c];
                        }
                    }
                    // The block goes at pixel (iwide * 16, ihigh * 16), so iwide 0 is the leftmost
                    // chunk column, -Mapsize/2.
                    map.SetPixels((iwide) * resolution, (ihigh) * resolution, 1 * resolution, 1 * resolution, currColors);
                }
            }

            // Apply before encoding so the block writes are part of the PNG. The file goes into
            // Application.dataPath.
            map.Apply();
            byte[] png = map.EncodeToPNG();
            File.WriteAllBytes(Path.Combine(Application.dataPath, "WorldMap.png"), png);
        }

        /// <summary>
        /// Resamples source bilinearly into a new texture of the target size, with mipmaps, keeping
        /// the source format. Pixel k maps to column k % targetWidth and row floor(k /
        /// targetWidth). For a target 8 wide and 4 high, k = 10 samples u = 2/8, v = 1/4.
        /// </summary>
        private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
            Color[] rpixels = result.GetPixels(0);
            float incX = (1.0f / targetWidth);
            float incY = (1.0f / targetHeight);
            for (int k = 0; k < rpixels.Length; k++)
            {
                rpixels[k] = source.GetPixelBilinear(incX * ((float)k % targetWidth), incY * Mathf.Floor(k / targetWidth));
            }
            result.SetPixels(rpixels, 0);
            // Apply uploads the resampled pixels before the texture is returned.
            result.Apply();

            return result;
        }
    }
}
