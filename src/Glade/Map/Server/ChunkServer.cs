/*
 * Server-side map chunk: it builds its tile grid either procedurally from a biome's noise layers
 * or from saved chunk data, and keeps a list of obstacle polygons for navigation that it merges
 * when tiles are added and rebuilds whenever a tile changes. It also tracks the players subscribed
 * to it. A registering player gets a chunk snapshot and spawn messages for the chunk's NPCs, and
 * dropped-item changes reach all subscribers through the Broadcast methods. When the last player
 * unregisters, the chunk destroys itself, which saves it to disk as "x_y.dat" under the map
 * folder. Each constructor increments MapManager's count of awaiting chunks, and Destroy
 * decrements it and unhooks the render-finish handlers if rendering has not finished yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Glade;
using Glade.Actors;
using Glade.Actors.Server;
using Glade.Items;
using Neo;
using Neo.Networking;
using Neo.Packets;
using Neo.Logging;
using Logger = Neo.Logging.Logger;

namespace Glade.Map.Server
{
    public class ChunkServer : Chunk
    {
        /// <summary>
        /// One flag per cell, indexed [x, y], set during generation when a decoration is placed
        /// with its origin in that cell.
        /// </summary>
        public bool[,] dekoMask;

        /// <summary>
        /// Tiles whose nav colliders OnTileChanged rebuilds from; AddNavMeshTile does not check for
        /// duplicates, and RemoveNavMeshTile only drops the tile from this list.
        /// </summary>
        public List<TileServer> navMeshTiles;
        /// <summary>
        /// Players that receive this chunk's broadcasts; emptying it through UnregisterPlayer
        /// destroys the chunk.
        /// </summary>
        public List<NetPlayer> registeredPlayers;
        public List<NPC> registeredNPCs;

        /// <summary>
        /// Obstacle polygons as vertex lists. ApplyNavCollider and both optimisation passes read
        /// indices 0 to 3, so every path needs at least four vertices.
        /// </summary>
        public List<List<Vector2>> navColliders;

        public List<NpcSpawner> npcSpawners;


        /// <summary>
        /// Builds a new chunk procedurally. The tile array gets one slice per biome layer plus
        /// BlockingMaskTile.blockedStateCount extra slices. InitPreGenerate must run before
        /// Generate, because Generate casts every fetched tile to TileServer and only finds such
        /// tiles because every cell was pre-filled. If MapManager is missing, the render-finish
        /// handlers are never hooked.
        /// </summary>
        public ChunkServer(int x, int y, MapDataServer map, Biome biome) : base()
        {
            if (MapManager.Instance != null)
            {
                MapManager.Instance.chunksAwaiting++;
            }
            this.x = x;
            this.y = y;
            this.map = map;

            this.biome = biome.type;
            this.navColliders = new List<List<Vector2>>();
            this.npcSpawners = new List<NpcSpawner>();

            int depth = biome.layers.Count + BlockingMaskTile.blockedStateCount;

            this.tiles = new Tile[depth, MapManager.dimension, MapManager.dimension];
            this.blockingMask = new BlockingMaskTile[MapManager.dimension, MapManager.dimension];
            this.wallMask = new WallMaskTile[MapManager.dimension, MapManager.dimension];
            this.edgeMask = new EdgeMaskTile[MapManager.dimension, MapManager.dimension];
            this.dekoMask = new bool[MapManager.dimension, MapManager.dimension];

            this.navMeshTiles = new List<TileServer>();
            
            Init();
            InitPreGenerate();

            this.overlapTasks = new List<ChunkOverlapTask>();
            // Subscribes this chunk to the map's chunk-data event, so the map keeps a reference to
            // it through that event.
            map.OnChunkDataReady += this.QueueOverlapTask;
            this.registeredPlayers = new List<NetPlayer>();
            this.registeredNPCs = new List<NPC>();
            this.droppedItems = new List<SerializedItem>();

            Generate(biome.layers);

            if (MapManager.Instance == null)
            {
                Debug.LogWarning("OnRenderFinish failed: MapManger is null.");
                return;
            }

            OnRenderFinish += this.OptimizeNavColliders;
            OnRenderFinish += MapManager.Instance.OnChunkFinished;
        }

        /// <summary>
        /// Rebuilds a chunk from saved ChunkData instead of generating it. The masks are allocated
        /// before getTiles receives this chunk, and Init only runs once the loaded tiles are in
        /// place. Saved items are restored last.
        /// </summary>
        public ChunkServer(ChunkData chunkData, MapDataServer map)
        {
            if(MapManager.Instance != null) MapManager.Instance.chunksAwaiting++;
            this.x = chunkData.x;
            this.y = chunkData.y;
            this.map = map;
            this.biome = chunkData.biome;

            this.navColliders = new List<List<Vector2>>();
            this.npcSpawners = new List<NpcSpawner>();
            this.blockingMask = new BlockingMaskTile[MapManager.dimension, MapManager.dimension];
            this.wallMask = new WallMaskTile[MapManager.dimension, MapManager.dimension];
            this.edgeMask = new EdgeMaskTile[MapManager.dimension, MapManager.dimension];
            this.dekoMask = new bool[MapManager.dimension, MapManager.dimension];

            this.navMeshTiles = new List<TileServer>();

            this.tiles = chunkData.getTiles(this);

            this.overlapTasks = new List<ChunkOverlapTask>();
            map.OnChunkDataReady += this.QueueOverlapTask;
            this.registeredPlayers = new List<NetPlayer>();
            this.registeredNPCs = new List<NPC>();
            this.droppedItems = new List<SerializedItem>();
            if (MapManager.Instance == null)
            {
                Debug.LogWarning("OnRenderFinish failed: MapManger is null.");
            }
            else
            {
                OnRenderFinish += this.OptimizeNavColliders;
                OnRenderFinish += MapManager.Instance.OnChunkFinished;
            }

            Init();
            InitItems(chunkData.itemDataList);
        }

        /// <summary>
        /// Every tile write through this override triggers a full nav-collider rebuild via
        /// OnTileChanged. The cast assumes the base returns a TileServer, which CreateTile and
        /// InitPreGenerate ensure.
        /// </summary>
        public override Tile SetTileAt(int x, int y, int z, TileAsset tileAsset, TileRotation tileRotation)
        {
            Tile result = base.SetTileAt(x, y, z, tileAsset, tileRotation);
            this.OnTileChanged((TileServer)result);
            return result;
        }

        /// <summary>
        /// The new collider only merges with the path added just before it (see ApplyNavCollider).
        /// Broader merging waits for OptimizeNavColliders.
        /// </summary>
        public void AddNavMeshTile(TileServer tile, List<Vector2> navCollider)
        {
            this.navMeshTiles.Add(tile);
            ApplyNavCollider(navCollider);
        }

        public void RemoveNavMeshTile(TileServer tile)
        {
            this.navMeshTiles.Remove(tile);
        }

        /// <summary>
        /// Discards all colliders and rebuilds them from navMeshTiles, using only tiles that have
        /// an asset that is not walkable. It then merges them, recalculates the global nav mesh,
        /// and restarts the tile-change coroutine for registered players whose current tile has the
        /// changed tile's x and y.
        /// </summary>
        public override void OnTileChanged(Tile tile)
        {
            this.navColliders.Clear();

            for (int i = 0; i < navMeshTiles.Count; i++)
            {
                var chunkTile = navMeshTiles[i];
                if (chunkTile == null) continue;
                if (!chunkTile.HasAsset) continue;
                if (!chunkTile.tileAsset.isWalkable)
                {
                    var newNavCollider = chunkTile.GetNavCollider();
                    ApplyNavCollider(newNavCollider);
                }
            }

            OptimizeNavColliders(this);

            MapManager.Instance.CalculateNavMesh();

            foreach (var player in registeredPlayers)
            {
                if (player.tile != null && player.tile.x == tile.x && player.tile.y == tile.y)
                {
                    player.StartCoroutine(player.OnTileOnChanged());
                }
            }
        }

        /// <summary>
        /// Merges a new quad into the last added path when they share an edge, otherwise appends
        /// it. Example: last path (0,0),(1,0),(1,1),(0,1) and new path (0,1),(1,1),(1,2),(0,2):
        /// new[1] equals last[2] and new[0] equals last[3], so last[2] and last[3] become (1,2) and
        /// (0,2), giving (0,0),(1,0),(1,2),(0,2).
        /// </summary>
        public void ApplyNavCollider(List<Vector2> path)
        {
            if (this.navColliders.Count > 0)
            {
                bool appliedNavCollider = false;
                List<Vector2> previousPath = this.navColliders[this.navColliders.Count - 1];
                Vector2 previousPos2 = previousPath[2];
                Vector2 previousPos3 = previousPath[3];

                Vector2 pos0 = path[0];
                Vector2 pos1 = path[1];

                if (previousPos2.x == pos1.x && previousPos2.y == pos1.y && previousPos3.x == pos0.x && previousPos3.y == pos0.y)
                {
                    previousPath[2] = path[2];
                    previousPath[3] = path[3];
                    appliedNavCollider = true;
                }

                if (appliedNavCollider) return;
            }
            this.navColliders.Add(path);
        }

        /// <summary>
        /// First merge pass. yLast is only assigned in the skip branch, so it stays at the first
        /// path's starting y, and every path starting on that same y is left untouched. Each other
        /// path is compared against up to 10 earlier paths, nearest first. A merged path is removed
        /// and i is decremented so that the element shifted into slot i is not skipped.
        /// </summary>
        private void OptimizeNavColliders(Chunk chunk)
        {
            List<Vector2> currentPath;
            float yMinLast = float.NaN;
            float yLast = float.NaN;
            for (int i = 0; i < navColliders.Count; i++)
            {
                currentPath = navColliders[i];
                int lastIndex = currentPath.Count - 1;
                float yMin = currentPath[0].y;

                if (yLast == yMin || float.IsNaN(yLast))
                { 
                    yMinLast = yMin;
                    yLast = yMin;
                    continue;
                }
                else if(yMin != yMinLast)
                {
                    yMinLast = yMin;
                }

                List<Vector2> path;
                bool appliedNavCollider = false;
                int loopCount = 10;
                for (int k = i - 1; k >= 0; k--)
                {
                    path = navColliders[k];
                    Vector2 pos1 = path[1];
                    Vector2 pos2 = path[2];
                    Vector2 cur0 = currentPath[0];
                    Vector2 curN = currentPath[lastIndex];

                    // Shared vertical edge. Example: earlier (0,0),(1,0),(1,1),(0,1) and current
                    // (1,0),(2,0),(2,1),(1,1): vertices 1 and 2 of the earlier path become (2,0)
                    // and (2,1), widening it to (0,0),(2,0),(2,1),(0,1).
                    if (pos1.x == cur0.x && pos1.y == cur0.y && pos2.x == currentPath[3].x && pos2.y == currentPath[3].y)
                    {
                        path[1] = currentPath[1];
                        path[2] = currentPath[2];
                        appliedNavCollider = true;
                        break;
                    }
                    else if (pos1.x == cur0.x && pos1.y == cur0.y)
                    {
                        if (pos2.x > curN.x || pos2.x < curN.x)
                        {
                            path[1] = currentPath[1];
                            for (int j = 2; j < currentPath.Count; j++)
                            {
                                path.Insert(j, currentPath[j]);
                            }
                            appliedNavCollider = true;
                            break;
                        }
                    }

                    loopCount--;
                    if (loopCount == 0) break;
                }

                if (appliedNavCollider)
                {
                    navColliders.RemoveAt(i);
                    i--;
                }
            }
            OptimizePolyColliders2();
        }

        /// <summary>
        /// Second merge pass, using the same skip rule and 10-path lookback as the first. Here an
        /// earlier path absorbs the current one when its vertices 1 and 2 lie on the current path's
        /// first and last y and any of the four x tests finds the spans overlapping. All current
        /// vertices are then inserted starting at index 2.
        /// </summary>
        private void OptimizePolyColliders2()
        {
            List<Vector2> currentPath;
            float yMinLast = float.NaN;
            float yLast = float.NaN;
            for (int i = 0; i < navColliders.Count; i++)
            {
                currentPath = navColliders[i];
                int lastIndex = currentPath.Count - 1;
                float yMin = currentPath[0].y;

                if (yLast == yMin || float.IsNaN(yLast))
                {
                    yMinLast = yMin;
                    yLast = yMin;
                    continue;
                }
                else if (yMin != yMinLast)
                {
                    yMinLast = yMin;
                }

                List<Vector2> path;
                bool appliedNavCollider = false;
                int loopCount = 10;
                for (int k = i - 1; k >= 0; k--)
                {
                    path = navColliders[k];
                    Vector2 pos1 = path[1];
                    Vector2 pos2 = path[2];
                    Vector2 cur0 = currentPath[0];
                    Vector2 curN = currentPath[lastIndex];

                    if (pos1.y == cur0.y && pos2.y == curN.y)
                    {
                        if(pos1.x < cur0.x && pos2.x > cur0.x || pos1.x < curN.x && pos2.x > cur0.x || pos1.x > cur0.x && pos1.x < curN.x || pos2.x < curN.x && pos2.x > cur0.x)
                        {
                            for (int j = 0; j < currentPath.Count; j++)
                            {
                                path.Insert(j + 2, currentPath[j]);
                            }
                            appliedNavCollider = true;
                            break;
                        }
                    }

                    loopCount--;
                    if (loopCount == 0) break;
                }

                if (appliedNavCollider)
                {
                    navColliders.RemoveAt(i);
                    i--;
                }
            }
            // remainingOptimizationPasses starts at 1 and is only ever decreased here. So the first
            // call ends without repeating the passes, and later calls drive it below zero and never
            // repeat either.
            remainingOptimizationPasses--;
            if (remainingOptimizationPasses > 0)
            {
                OptimizeNavColliders(this);
            }
        }

        int remainingOptimizationPasses = 1;

        /// <summary>
        /// Fills every cell of every depth slice with a fresh TileServer. The tiles array is
        /// indexed [z, y, x], unlike the masks, which are indexed [x, y].
        /// </summary>
        protected void InitPreGenerate()
        {
            for (int y = 0; y < MapManager.dimension; y++)
            {
                for (int x = 0; x < MapManager.dimension; x++)
                {
                    this.dekoMask[x, y] = false;

                    for (int z = 0; z < this.depth; z++)
                    {
                        this.tiles[z, y, x] = new TileServer(x, y, z, this);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces whatever tile was stored at that position and returns the new one.
        /// </summary>
        public override Tile CreateTile(int x, int y, int z)
        {
            Tile tile = new TileServer(x, y, z, this);
            this.tiles[z, y, x] = tile;
            return tile;
        }

        /// <summary>
        /// Matches players by guid, not by reference.
        /// </summary>
        public bool HasRegisteredPlayer(Player player)
        {
            return this.registeredPlayers.Find(p => p.guid == player.guid) != null;
        }

        /// <summary>
        /// Returns false without side effects for a player already registered. The chunk snapshot
        /// is sent before the spawn messages for its NPCs, and OnRegisterPlayer fires last, after
        /// both.
        /// </summary>
        public bool RegisterPlayer(Player player)
        {
            if (this.HasRegisteredPlayer(player))
                return false;

            this.registeredPlayers.Add(player);
            player.RegisterChunk(this, false);

            Message message = new Message(NeoOpCode.CHUNK_CREATE, this.SaveAsPacket());
            player.Send(message);

            foreach (var npc in this.registeredNPCs)
            {
                PlayerSpawn playerSpawnPacket = new PlayerSpawn(npc);
                Message playerSpawn = new Message(NeoOpCode.NPC_SPAWN, playerSpawnPacket);
                player.Send(playerSpawn);
            }
            OnRegisterPlayer?.Invoke(player);
            return true;
        }

        /// <summary>
        /// With sendFeedback false, the player gets no destroy or despawn messages but is still
        /// removed. If it was the last player, the chunk is destroyed, and that saves it to disk.
        /// </summary>
        public bool UnregisterPlayer(Player player, bool sendFeedback = true)
        {
            if (!this.HasRegisteredPlayer(player))
                return false;

            this.registeredPlayers.Remove(player);

            if (sendFeedback)
            {
                Message message = new Message(NeoOpCode.CHUNK_DESTROY, new ChunkDestroy(this));
                player.Send(message);

                foreach (var npc in this.registeredNPCs)
                {
                    PlayerDespawn playerDespawnPacket = new PlayerDespawn() { guid = npc.guid };
                    Message playerDespawn = new Message(NeoOpCode.NPC_DESPAWN, playerDespawnPacket);
                    player.Send(playerDespawn);
                }
            }

            if (this.registeredPlayers.Count == 0)
            {
                Destroy();
            }

            return true;
        }

        public Action<Player> OnRegisterPlayer;

        /// <summary>
        /// Runs in this order: unhook render-finish handlers if rendering is unfinished, save the
        /// current state, destroy the NPCs, then base cleanup.
        /// </summary>
        public override void Destroy()
        {
            Logger.Debug($"Destroyed Chunk {this.x}, {this.y}");
            if (!this.finishedRendering)
            {
                Debug.LogWarning($"Chunk {x}, {y} has not finished rendering. Removing from Queue.");
                OnRenderFinish -= this.OptimizeNavColliders;
                OnRenderFinish -= MapManager.Instance.OnChunkFinished;
                MapManager.Instance.chunksAwaiting--;
            }
            this.SaveToDisk();
            this.DestroyNPCs();
            base.Destroy();
        }

        private void DestroyNPCs()
        {
            for (int i = 0; i < registeredNPCs.Count; i--, i++)
            {
                registeredNPCs[i].Destroy();
            }
            registeredNPCs.Clear();
        }

        /// <summary>
        /// Serialises the chunk's current state through SaveAsPacket and writes it with Save.
        /// </summary>
        public void SaveToDisk()
        {
            ChunkData chunkData = this.SaveAsPacket();
            chunkData.ToBytes();
            this.Save(chunkData);
        }

        public void SaveToDisk(ChunkData data)
        {
            this.Save(data);
        }

        /// <summary>
        /// The file name comes from the chunk coordinates. For example, chunk (3, -2) writes
        /// "3_-2.dat". FileMode.Create truncates any existing file, so each save replaces the
        /// previous one completely.
        /// </summary>
        private void Save(ChunkData data)
        {
            string str = this.x + "_" + this.y + ".dat";
            string path = System.IO.Path.Combine(MapDataServer.mapFolder, MapDataServer.mapName, str);
            Logger.Info("Saving Chunk to disk: " + path);
            FileStream fileStream = File.Open(path, FileMode.Create);
            byte[] bytes = data.ToBytes();
            fileStream.Write(bytes, 0, bytes.Length);
            fileStream.Close();
            fileStream.Dispose();
        }

        /// <summary>
        /// Each layer samples noise over the chunk plus noisePadding on every side, so edge
        /// detection sees values past the border. With a dimension of 16 and a padding of 2, chunk
        /// x=1 samples world x 14 to 33 (20 values), and the placement loop only walks the inner
        /// 16. For each cell, elevations are tried in list order, and the first one whose range
        /// holds the noise value and whose asset fits is placed; then the loop moves to the next
        /// cell.
        /// </summary>
        public void Generate(List<MapLayer> layers)
        {
            Logger.Debug("Generating Chunk " + this.x + ", " + this.y);
            List<Edge> edges = new List<Edge>();
            TileCatalog tileCatalog = CatalogHolder.Instance.tileCatalog;
            for (int layer = 0; layer < layers.Count; layer++)
            {
                MapLayer mapLayer = layers[layer];
                float[,] noiseMap = NoiseMap.Generate((this.x * MapManager.dimension) - noisePadding, (this.y * MapManager.dimension) - noisePadding, MapManager.dimension + (noisePadding * 2), MapManager.dimension + (noisePadding * 2), mapLayer.scale, map.seed);
                int lengthY = noiseMap.GetLength(0) - noisePadding * 2, lengthX = noiseMap.GetLength(1) - noisePadding * 2;
                foreach (var elevation in mapLayer.elevations)
                {
                    elevation.InitializeElevation(this);
                    var _tileAsset = tileCatalog.GetAssetOfType(elevation.type);
                    if (_tileAsset == null)
                    {
                        Debug.LogError("_tilAsset is null");
                    }
                    else if (_tileAsset.hasEdges)
                    {
                        EdgeDetector edgeDetector = new EdgeDetector(elevation, noiseMap);
                        edges.AddRange(edgeDetector.detectEdges());
                    }
                }
                for (int y = 0; y < lengthY; y++)
                {
                    for (int x = 0; x < lengthX; x++)
                    {
                        // The padding offset maps chunk cell (x, y) to its sample in the padded
                        // noise map.
                        float noiseValue = noiseMap[x + noisePadding, y + noisePadding];
                        for (int e = 0; e < mapLayer.elevations.Count; e++)
                        {
                            Elevation elevation = mapLayer.elevations[e];
                            if (noiseValue >= elevation.min && noiseValue <= elevation.max)
                            {
                                TileServer tile = (TileServer)this.GetTileAt(x, y, layer);

                                TileAsset tileAsset = tileCatalog.GetAssetOfType(elevation.GetTileAssetType(x, y));

                                // check neighbours for space blockage (outer size + 1)
                                if (!this.blockingMask[x, y].IsPlacementAllowed(tileAsset)
                                     || x + tileAsset.colliderBlock.x >= MapManager.dimension + 1
                                     || y + tileAsset.colliderBlock.y >= MapManager.dimension + 1)
                                {
                                    continue;
                                }

                                // If any covered cell refuses the asset, the scan stops early and
                                // the next elevation for this cell is tried. The partly filled
                                // affectedTiles array is then discarded.
                                bool isPlacementAllowed = true;
                                int i = 0;
                                int colliderBlockLength = tileAsset.colliderBlock.x * tileAsset.colliderBlock.y;
                                BlockingMaskTile[] affectedTiles = new BlockingMaskTile[colliderBlockLength];


                                for (int yAdd = 0; yAdd < tileAsset.colliderBlock.y; yAdd++)
                                {

                                    for (int xAdd = 0; xAdd < tileAsset.colliderBlock.x; xAdd++)
                                    {
                                        if (!this.blockingMask[x + xAdd, y + yAdd].IsPlacementAllowed(tileAsset))
                                        {
                                            isPlacementAllowed = false;
                                            break;
                                        }

                                        // This temporary entry records the cell's coordinates and
                                        // chunk. On success, the real mask entry for that cell is
                                        // looked up from it.
                                        var blockingMask = new BlockingMaskTile(x + xAdd, y + yAdd, 0, this);
                                        affectedTiles[i] = blockingMask;
                                        blockingMask.AddBlockedState(tileAsset.FlaggedBlockedState);

                                        // Only one decoration is allowed per origin cell. The flag
                                        // is set once the decoration is placed, so later deko
                                        // candidates for that cell are refused.
                                        if (tileAsset.isDeko)
                                        {
                                            var dekoMask = this.dekoMask[x, y];
                                            if (dekoMask == false)
                                            {
                                                isPlacementAllowed = true;
                                            }
                                            else
                                            {
                                                isPlacementAllowed = false;
                                            }
                                        }

                                        i++;
                                    }
                                    if (!isPlacementAllowed)
                                    {
                                        break;
                                    }
                                }

                                // Commits the placement: the asset is set, the deko flag is
                                // recorded, and every covered mask cell registers the tile as
                                // blocking and is stored in tile.AffectedTiles.
                                if (isPlacementAllowed)
                                {
                                    // Found fitting Placement
                                    tile.SetAsset(tileAsset);
                                    this.dekoMask[x, y] |= tileAsset.isDeko;
                                    tile.AffectedTiles = new BlockingMaskTile[colliderBlockLength];

                                    int j = 0;
                                    foreach (var blockMask in affectedTiles)
                                    {
                                        Chunk overlapBlockMaskChunk = blockMask.chunk;
                                        var overlapMask = overlapBlockMaskChunk.blockingMask[blockMask.x, blockMask.y];
                                        overlapMask.AddBlockingTile(tile);
                                        tile.AffectedTiles[j] = overlapMask;
                                        j++;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Approximates noise maps from the existing tiles. For each tile in every depth slice,
        /// each layer containing its type gets that type's value at [x, y], and later slices
        /// overwrite earlier ones. Cells with no matching tile stay 0. Passing the same layer twice
        /// throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public Dictionary<MapLayer, float[,]> reverseGenerateNoiseMaps(List<MapLayer> layers)
        {
            Dictionary<MapLayer, float[,]> _noiseMaps = new Dictionary<MapLayer, float[,]>();
            foreach (MapLayer layer in layers)
            {
                _noiseMaps.Add(layer, new float[MapManager.dimension + (noisePadding * 2), MapManager.dimension + (noisePadding * 2)]);
            }

            for (int z = 0; z < this.depth; z++)
            {
                for (int y = 0; y < MapManager.dimension; y++)
                {
                    for (int x = 0; x < MapManager.dimension; x++)
                    {
                        var tile = this.tiles[z, y, x];
                        if (tile == null)
                            continue;

                        foreach (MapLayer layer in layers)
                        {
                            if (layer.ContainsTileType(tile.type))
                            {
                                _noiseMaps[layer][x, y] = layer.GetValueForTileType(tile.type);
                            }
                        }
                    }
                }
            }

            return _noiseMaps;
        }

        /// <summary>
        /// The item's position is stored relative to the chunk container. Its direction has random
        /// x and y in [-1, 1] and z of 0. Clients are told before the item is added locally.
        /// </summary>
        public void SpawnItem(ItemAsset itemAsset, int count, Vector3 position)
        {
            ItemData item = new ItemData((short)itemAsset.uniqueId, (short)count, position - container.position, GetNextItemId(), new Vector2Int(x, y));
            item.state = ItemData.State.WorldAppear;
            item.direction = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f));
            Message message = new Message(NeoOpCode.ITEM_UPDATE, item);
            this.Broadcast(message);

            this.AddItemFromItemUpdate(item);
        }
        /// <summary>
        /// Always assigns a fresh instance id, overwriting any id the incoming data carried.
        /// </summary>
        public void AddNewItemFromUpdate(ItemData itemData)
        {
            itemData.state = ItemData.State.WorldAppear;
            itemData.instanceId = GetNextItemId();
            Message message = new Message(NeoOpCode.ITEM_UPDATE, itemData);
            this.Broadcast(message);

            this.AddItemFromItemUpdate(itemData);
        }

        /// <summary>
        /// Order: broadcast the pickup with the picking actor's id, credit the player's inventory,
        /// drop the item from the chunk's list, then kill it.
        /// </summary>
        public void PickupItem(SerializedItem item, Player player)
        {
            item.itemData.state = ItemData.State.Pickup;
            item.itemData.ActorId = player.id;

            Message message = new Message(NeoOpCode.ITEM_UPDATE, item.itemData);
            this.Broadcast(message);

            InventoryUpdate update = InventoryUpdate.AddItem(player.inventory, item.itemWorld.collectableAsset, item.itemWorld.count);
            player.inventory.ApplyInventoryUpdate(update);

            this.droppedItems.Remove(item);

            item.Kill();
        }

        /// <summary>
        /// Same broadcast-then-remove order as PickupItem, but no inventory is touched.
        /// </summary>
        public void DeleteItem(SerializedItem item)
        {
            item.itemData.state = ItemData.State.Kill;
            Message message = new Message(NeoOpCode.ITEM_UPDATE, item.itemData);
            this.Broadcast(message);
            this.droppedItems.Remove(item);
            item.Kill();
        }

        protected override GameObject GetItemPrefab()
        {
            return PrefabManager.GetPrefabByType(PrefabManager.PrefabType.ItemWorld);
        }

        //Broadcasts
        public void Broadcast(NeoOpCode opCode, SerializablePacket packet)
        {
            Message message = new Message(opCode, packet);
            this.Broadcast(message);
        }

        /// <summary>
        /// Sends the same message instance to every registered player.
        /// </summary>
        public void Broadcast(Message message)
        {
            foreach (NetPlayer netPlayer in this.registeredPlayers)
            {
                ((Player)netPlayer).Send(message);
            }
        }

        /// <summary>
        /// The exclusion compares by reference, so only that exact player object is skipped.
        /// </summary>
        public void Broadcast(Message message, Player excludingPlayer)
        {
            foreach (Player player in this.registeredPlayers)
            {
                if (player != excludingPlayer)
                    player.Send(message);
            }
        }
    }
}
