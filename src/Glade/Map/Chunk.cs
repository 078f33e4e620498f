/*
 * Holds one 10 by 10 square of a layered tile map. It stores tiles as tiles[z, y, x], keeps
 * per-cell blocking, edge and wall masks and a list of dropped items, and owns the GameObject that
 * every rendered tile and item is parented to. A subclass allocates the arrays and lists and calls
 * Init. RenderInCoroutine then attaches a ChunkRenderer that runs LoadFromDisk, which gathers
 * overlap tasks, notifies the map and then runs RenderTiles, spreading tile rendering over several
 * frames before queuing wall-mask tasks. QueueOverlapTask, the handler Destroy detaches from the
 * map's OnChunkDataReady, passes a ready neighbour to the renderer, whose Update retries the
 * pending overlap tasks through ExecuteOverlapTask. Item ids come from a per-chunk counter that is
 * raised past every id loaded or received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Glade.Items;
using Neo.Logging;
using Neo.Packets;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
using Logger = Neo.Logging.Logger;

namespace Glade.Map
{
    /// <summary>
    /// CreateTile and GetItemPrefab return null here, so a subclass has to supply the tiles and the
    /// item prefab.
    /// </summary>
    public abstract class Chunk
    {
        public const int width = 10;
        public const int height = 10;
        /// <summary>
        /// Init uses size for both of its loops, which assumes a square chunk.
        /// </summary>
        public const int size = width;
        /// <summary>
        /// Gap in z between neighbouring layers, as used by GetWorldZForLayer.
        /// </summary>
        public const float LayerDistance = 0.0016f;

        public Biome.Type biome;

        protected Transform blockerParent;
        protected GameObject PlacementGridPlane;
        public bool placementMode;

        public int x { get; set; }
        public int y { get; set; }

        /// <summary>
        /// Rect takes (x, y, width, height): chunk (2,3) covers 20..30 by 30..40.
        /// </summary>
        public Rect bounds => new Rect(x * width, y * height, width, height);

        /// <summary>
        /// Indexed [z, y, x] with the layer first, so depth is the length of dimension 0; loading,
        /// rendering and the top-most lookup skip entries that are null or have no tileAsset.
        /// </summary>
        public Tile[,,] tiles { get; protected set; }
        public int depth => tiles.GetLength(0);
        public MapData map { get; protected set; }

        public Transform container { get; protected set; }
        /// <summary>
        /// The accessors index the masks as [x, y]; Init writes into every cell, so these arrays
        /// must already be allocated before Init runs.
        /// </summary>
        public BlockingMaskTile[,] blockingMask;
        public EdgeMaskTile[,] edgeMask;

        //unload stuff
        public float lifetimeUnseen = 0.0f;

        /// <summary>
        /// Tiles whose setup could not finish because they reach into another chunk; LoadFromDisk,
        /// SetTileAt and InitWallMask append to it, and ExecuteOverlapTask rebuilds it.
        /// </summary>
        public List<ChunkOverlapTask> overlapTasks;
        public static int noisePadding = 1;

        /// <summary>
        /// Raised only by the SetTileAt overload that stores a ready Tile.
        /// </summary>
        public Action OnChunkModified;

        /// <summary>
        /// Invoked once at the end of RenderTiles, after finishedRendering is set and before
        /// InitWallMask adds its tasks.
        /// </summary>
        public Action<Chunk> OnRenderFinish;
        // func triggered when finishd

        public List<SerializedItem> droppedItems;
        //the same as tiles, but for items

        private short highestItemId = 0;

        /// <summary>
        /// Stays null until RenderInCoroutine runs; QueueOverlapTask dereferences it.
        /// </summary>
        private ChunkRenderer chunkrenderer;
        public WallMaskTile[,] wallMask;

        public float getLifetimeUnseen()
        {
            return lifetimeUnseen;
        }

        /// <summary>
        /// Resets the timer that getLifetimeUnseen reports.
        /// </summary>
        public void setSeen()
        {
            lifetimeUnseen = 0.0f;
        }

        /// <summary>
        /// Set to true at the end of RenderTiles and never reset in this class.
        /// </summary>
        public bool finishedRendering { get; private set; }

        /// <summary>
        /// Names the container after the chunk coordinates and places it at the chunk origin in
        /// world units, so chunk (2,3) sits at (20,30,0), then creates a mask entry for every cell.
        /// </summary>
        protected virtual void Init()
        {
            //gameobject creation
            container = new GameObject("Chunk " + x + ", " + y).GetComponent<Transform>();
            container.position = new Vector3(x * width, y * height, 0);
            for (int ix = 0; ix < size; ix++)
                for (int iy = 0; iy < size; iy++)
                {
                    // The indices are [iy, ix], but both loops run over the full 0..size range, so
                    // every cell is still filled.
                    blockingMask[iy, ix] = new BlockingMaskTile(iy, ix, 0, this);
                    edgeMask[iy, ix] = new EdgeMaskTile(iy, ix, 0, this);
                    wallMask[iy, ix] = new WallMaskTile(iy, ix, 0, this);
                }
        }

        /// <summary>
        /// Coroutine that walks every layer, queues an overlap task for each tile whose setup needs
        /// a neighbour chunk, and registers each tile with its edge-mask cell.
        /// </summary>
        public IEnumerator LoadFromDisk()
        {
            Debug.Log($"Loading Chunk {x}, {y}");
            for (int z = 0; z < depth; ++z)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        Tile tile = tiles[z, y, x];
                        if (tile == null) continue;
                        if (tile.tileAsset == null) continue;

                        ChunkOverlapTask task;
                        // A non-null result is a tile that still depends on another chunk; it is
                        // kept so it can be retried when that chunk becomes ready.
                        task = tile.trySetupAffectedTiles();

                        if (task != null)
                        {
                            overlapTasks.Add(task);
                        }

                        // The edge mask is indexed [x, y], while tiles are indexed [z, y, x].
                        edgeMask[x, y].RegisterTileInitially(tile);
                    }
                }
                // Yields once per layer, so with depth d the scan spans d frames before the map is
                // notified.
                yield return null;
            }
            // The map is told only after every layer is scanned; yielding the nested coroutine
            // makes Unity run RenderTiles to completion before this coroutine ends.
            map.NotifyChunkDataIsReady(this);
            yield return RenderTiles();
        }

        /// <summary>
        /// Returns the container straight away, before any tile is loaded. The coroutine runs on
        /// the added ChunkRenderer, so destroying the container also stops loading.
        /// </summary>
        public Transform RenderInCoroutine()
        {
            chunkrenderer = container.gameObject.AddComponent<ChunkRenderer>();
            chunkrenderer.RenderChunkCoroutine(this);
            return container;
        }

        /// <summary>
        /// Renders every tile that has an asset and parents it to the container, pausing one frame
        /// after each 50 tiles, then marks the chunk rendered and sets up the wall mask.
        /// </summary>
        protected IEnumerator RenderTiles()
        {
            int yieldCounter = 0;
            int yieldReturnMax = 50;

            for (int z = 0; z < depth; z++)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        Tile tile = tiles[z, y, x];
                        if (tile == null) continue;
                        if (tile.tileAsset == null) continue;
                        GameObject instance = tile.Render();
                        // With worldPositionStays false, the instance keeps its position values as
                        // offsets from the container, that is, from the chunk origin.
                        if (instance != null) instance.transform.SetParent(container, false);
                        // Counts every tile that has an asset, even if Render returned null; a
                        // full layer of 100 tiles therefore yields twice.
                        yieldCounter++;
                        if (yieldCounter >= yieldReturnMax)
                        {
                            yield return null;
                            yieldCounter = 0;
                        }
                    }
                }
            }

            finishedRendering = true;

            // Subscribers run before InitWallMask adds the wall tasks.
            OnRenderFinish?.Invoke(this);

            InitWallMask();
        }

        /// <summary>
        /// render tiles, if it somehow should attach to this chunk
        /// </summary>
        public void ExecuteOverlapTask(Chunk loadedChunk)
        {
            // Retries the overlap tasks that target loadedChunk. The check lets through any chunk
            // within one step on both axes, diagonals and this chunk included: chunk (2,3) accepts
            // (3,4) but returns early for (4,3).
            if (
                Mathf.Abs(loadedChunk.x - x) > 1 || Mathf.Abs(loadedChunk.y - y) > 1 //too far away
            )
                return;

            List<ChunkOverlapTask> updatedTasks = new List<ChunkOverlapTask>();
            foreach (ChunkOverlapTask task in overlapTasks)
            {
                ChunkOverlapTask badtask = null;
                // Only tasks aimed at the loaded chunk are retried; a null retry result drops the
                // task, and a non-null one is kept for a later attempt.
                if (loadedChunk.x == task.overlappedChunkX && loadedChunk.y == task.overlappedChunkY)
                {
                    badtask = task.tile.trySetupAffectedTiles();
                }
                else
                {
                    // Tasks aimed at other chunks are carried over unchanged.
                    badtask = task;
                }

                if (badtask != null)
                {
                    updatedTasks.Add(badtask);
                }
            }

            // The old list is emptied and then replaced by the rebuilt one.
            overlapTasks.Clear();
            overlapTasks = updatedTasks;
        }

        public void QueueOverlapTask(Chunk loadedChunk)
        {
            // Defers the work to the renderer's next Update instead of running it now; this needs
            // RenderInCoroutine to have created chunkrenderer first.
            chunkrenderer.newlyLoadedChunks.Add(loadedChunk);
            chunkrenderer.updateOverlapTasks = true;
        }

        public float GetWorldZForLayer(int z)
        {
            // depth - (depth - z) reduces to z, so the result is 1 - (z - 5) * 0.0016: layer 0
            // gives 1.008, layer 5 gives 1.0 and layer 7 gives 0.9968, so higher layers get
            // smaller z.
            int layerOffset = depth - (depth - z);
            layerOffset -= 5;
            return 1f + (layerOffset * -LayerDistance);
        }

        public bool IsBlockedXY(int x, int y, TileAsset asset)
        {
            // Takes chunk-local cell coordinates; a cell is blocked when its mask refuses
            // placement of this asset.
            return !blockingMask[x, y].IsPlacementAllowed(asset);
        }

        public virtual Tile CreateTile(int x, int y, int z)
        {
            // SetTileAt with an asset calls SetAsset on this result, so a subclass that uses that
            // overload must return a real tile.
            return null;
        }

        public void SetTileAt(int x, int y, int z, Tile tile)
        {
            // Any exception, such as an index outside the [z, y, x] bounds, is caught and logged,
            // and OnChunkModified still fires afterwards.
            try
            {
                tiles[z, y, x] = tile;
            }
            catch
            {
                Debug.LogError(
                    $"x{x} y {y} z {z} Out Of Range. Max are x {width} height {height} depth {depth}");
            }

            OnChunkModified?.Invoke();
        }

        public virtual Tile SetTileAt(int x, int y, int z, TileAsset tileAsset,
            TileRotation tileRotation = TileRotation.Down)
        {
            // Reuses the tile already in the slot and only creates one when the slot is empty.
            // Unlike the other overload, this one does not raise OnChunkModified.
            Tile tile = tiles[z, y, x];
            if (tile == null)
            {
                tile = CreateTile(x, y, z);
            }

            tile.SetAsset(tileAsset);
            tile.rotation = tileRotation;

            Debug.Log("Rotation " + tile.rotation.ToString());

            // The task is queued so that edges crossing into a neighbour chunk can be completed
            // once that chunk is ready.
            Chunk.ChunkOverlapTask task = tile.trySetupAffectedTiles();
            if (task != null)
            {
                overlapTasks.Add(task);
            }

            bool shouldRender = true;
            TileAssetWall tileAssetWall = tileAsset as TileAssetWall;
            // Wall assets that have direction prefabs are not rendered here; the shown code
            // renders every other asset immediately.
            if (tileAssetWall != null && tileAssetWall.HasDirectionPrefabs)
            {
                shouldRender = false;
            }

            if (shouldRender)
            {
                var tileTransform = tile.Render().transform;
                
                // worldPositionStays true keeps the rendered position; the z value is then
                // replaced with this tile's layer depth.
                tileTransform.SetParent(container,
                    true);

                //set z by layer this is unnccesairy
                tileTransform.localPosition = new Vector3(tileTransform.position.x, tileTransform.position.y,
                    GetWorldZForLayer(tile.z));
            }

            return tile;
        }

        public Tile GetTileAt(int x, int y, int z)
        {
            // Any coordinate outside the chunk returns null instead of throwing; x = 10 is already
            // outside, since valid x runs 0..9.
            if (x >= width || x < 0 || y >= height || y < 0 ||
                z >= depth || z < 0)
                return null;
            return tiles[z, y, x];
        }

        /// <summary>
        /// get a tile from a chunk relativen grid position
        /// this only works with this chunks grid
        /// to get tiles for neighbour chunks, use map.getTileFromWorldPosition
        /// </summary>
        public Tile GetTileFromWorldPosition(int x, int y, int z)
        {
            // Converts to local cells first: in chunk (2,3), world (25,31) reads tiles[z, 1, 5]. A
            // position in another chunk gives an index outside 0..9, and the array access throws.
            Vector2Int tilepos = WorldPositionToTilePosition(x, y);
            return tiles[z, tilepos.y, tilepos.x];
        }



        public Vector2Int WorldPositionToTilePosition(int x, int y)
        {
            return WorldPositionToTilePosition(new Vector2Int(x, y));
        }

        public Vector2Int WorldPositionToTilePosition(Vector2Int worldPosition)
        {
            // Subtracts the chunk origin without clamping, so in chunk (2,3), (25,31) maps to
            // (5,1) and (15,31) maps to (-5,1).
            int tileX = worldPosition.x - this.x * Chunk.width;
            int tileY = worldPosition.y - this.y * Chunk.height;
            return new Vector2Int(tileX, tileY);
        }

        public Vector3Int WorldPositionToTilePosition(Vector3Int worldPosition)
        {
            // Same translation as the 2D form; z passes through unchanged.
            int tileX = worldPosition.x - this.x * Chunk.width;
            int tileY = worldPosition.y - this.y * Chunk.height;
            return new Vector3Int(tileX, tileY,worldPosition.z);
        }



        public virtual void DestroyTileAt(int x, int y, int z)
        {
            // Calls Kill on the tile; the slot in tiles is not cleared by this method.
            Tile tile = tiles[z, y, x];
            if (tile == null) return;
            tile.Kill();
        }

        public int GetPlaceableLayerForTileAsset(TileAsset tileAsset)
        {
            Debug.Log(depth);
            Debug.Log(BlockingMaskTile.blockedStateCount);
            Debug.Log((int) tileAsset.FlaggedBlockedState);
            Debug.Log(LowestSetBitPosition((int) tileAsset.FlaggedBlockedState));
            Debug.Log(tileAsset.FlaggedBlockedState.ToString());
            Debug.Log(depth - BlockingMaskTile.blockedStateCount + LowestSetBitPosition((int) tileAsset.FlaggedBlockedState) - 3);
            // Combines the mask's state count with the one-based lowest flag bit. For example,
            // with depth 8, blockedStateCount 7 and flags 6: 8 - 7 + 2 - 3 = 0.
            return depth - BlockingMaskTile.blockedStateCount + LowestSetBitPosition((int) tileAsset.FlaggedBlockedState) - 3;
        }

        private int LowestSetBitPosition(int n)
        {
            // n & -n isolates the lowest set bit, the Log10 ratio gives its bit index and +1 makes
            // it one-based, so n = 1 gives 1 and n = 6 gives 2 (6 & -6 = 2, whose log is 1).
            return Mathf.Max((int) (Math.Log10(n & -n) / Math.Log10(2)) + 1, 0);
        }

        public Tile GetTopMostShovableTile(Vector2Int pos)
        {
            // Scans from the top layer down and returns the first tile that has an asset; it logs
            // a warning and returns null when the column is empty.
            for (int i = depth - 1; i >= 0; i--)
            {
                Tile t = tiles[i, pos.y, pos.x];
                if (t == null) continue;
                if (t.tileAsset == null) continue;
                return t;
            }

            Debug.LogWarning($"No More Tiles at position {pos} in chunk {x} {y}");
            return null;
        }

        public Tile GetFloorTileAt(Vector2Int pos)
        {
            // Tries mask slots 0, 6 and 5 in that order and returns the first non-null tile, or
            // null if all three are empty.
            Tile probe = blockingMask[pos.x, pos.y].TileMaskMap[0];
            if (probe == null) probe = blockingMask[pos.x, pos.y].TileMaskMap[6];
            if (probe == null) probe = blockingMask[pos.x, pos.y].TileMaskMap[5];

            return probe;
        }

        public virtual void OnTileChanged(Tile tile)
        {
        }

        public ChunkData SaveAsPacket()
        {
            // Builds a ChunkData packet from this chunk's current state.
            return new ChunkData(this);
        }

        protected short GetNextItemId()
        {
            // Pre-increments, so a fresh counter hands out 1 first; loaded and received ids raise
            // the counter, so new ids exceed every id seen so far.
            highestItemId++;
            return highestItemId;
        }

        #region item dropping

        public virtual void DeleteItemByItemData(ItemData itemData)
        {
            // GetItemByInstanceId returns null when the id is unknown (an item already removed or
            // not in this chunk); there is nothing to remove then.
            SerializedItem serializedItem = GetItemByInstanceId(itemData.instanceId);
            if (serializedItem == null)
                return;
            // The stored item takes the incoming data before it leaves the list and is killed.
            serializedItem.itemData = itemData;
            this.droppedItems.Remove(serializedItem);
            serializedItem.Kill();
        }


        /// <summary>
        /// Keeps the incoming instanceId and raises the counter past it, so after receiving id 7
        /// the next GetNextItemId returns 8.
        /// </summary>
        public void AddItemFromItemUpdate(ItemData itemData)
        {
            SerializedItem serializedItem = new SerializedItem(itemData, this);
            this.droppedItems.Add(serializedItem);
            if (itemData.instanceId > this.highestItemId)
            {
                this.highestItemId = itemData.instanceId;
            }

            this.InstantiateItem(serializedItem);
        }

        protected SerializedItem GetItemByInstanceId(short id)
        {
            // Linear search over droppedItems; the first item with a matching id wins.
            foreach (SerializedItem item in this.droppedItems)
            {
                if (item.itemData.instanceId == id)
                {
                    return item;
                }
            }

            Debug.LogError(
                $"Could not find Item with id in chunk at x {this.x} y {this.y} with instanceId {id}. Are chunks out of sync?");
            return null;
        }

        public void RemoveItemWithoutDestroy(SerializedItem serializedItem)
        {
            // Removes the item from this chunk's list only; its game object and its chunk
            // reference are left as they are.
            this.droppedItems.Remove(serializedItem);
        }

        public void AddExistingItem(SerializedItem serializedItem)
        {
            // Overwrites the item's old id with a new one from this chunk's counter and points the
            // item at this chunk, without creating a game object.
            this.droppedItems.Add(serializedItem);
            serializedItem.itemData.instanceId = this.GetNextItemId();
            serializedItem.chunk = this;
        }

        protected virtual GameObject GetItemPrefab()
        {
            // Object.Instantiate throws on a null original, so a subclass that instantiates items
            // must override this.
            return null;
        }

        protected virtual void InstantiateItem(SerializedItem serializedItem)
        {
            // The instance is first placed at relativePosition with z = 0.98. SetParent with
            // worldPositionStays false then keeps those values as offsets from the container, and
            // 0.98 is below the layer z of layers 0..17.
            ItemAsset asset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(serializedItem.itemData.id);
            Vector3 position = serializedItem.itemData.relativePosition;
            position.z = 0.98f;
            GameObject item = Object.Instantiate(GetItemPrefab(), position, Quaternion.identity);
            item.name = "Item " + asset.type.ToString() + " " + serializedItem.itemData.count;
            item.transform.SetParent(this.container, false);
            item.GetComponent<ItemWorld>().Setup(asset, serializedItem);
        }

        protected virtual void InitItems(List<ItemData> data)
        {
            // Null entries are logged and skipped; each kept item raises the id counter and is
            // instantiated before it is added to the list.
            foreach (ItemData itemData in data)
            {
                if (itemData == null)
                {
                    Logger.Error("ITEM IS NULL");
                    continue;
                }

                var serializedItem = new SerializedItem(itemData, this);
                if (serializedItem.itemData.instanceId > this.highestItemId)
                {
                    this.highestItemId = serializedItem.itemData.instanceId;
                }

                this.InstantiateItem(serializedItem);
                this.droppedItems.Add(serializedItem);
            }
        }


        /// <summary>
        /// the block cannot render itself and every method to
        /// trigger a rerender is inside chunk
        /// which is why we trigger its rendering instead
        /// </summary>
        private void InitWallMask()
        {
            for (int ix = 0; ix < width; ix++)
                for (int iy = 0; iy < height; iy++)
                {
                    // Tries to set up every wall-mask cell; cells that still depend on a neighbour
                    // chunk join overlapTasks, so ExecuteOverlapTask can retry them later.
                    Chunk.ChunkOverlapTask task = wallMask[ix, iy].trySetupAffectedTiles();
                    if (task != null)
                    {
                        overlapTasks.Add(task);
                    }
                }
        }

        #endregion

        public virtual void Destroy()
        {
            // Without a map the chunk cannot unsubscribe or unregister itself, so it logs and
            // returns without destroying anything.
            if (this.map == null)
            {
                Logger.Error("Chunk::Destroy() Failed: map is null");
                return;
            }

            // Detached first so that the map stops queuing overlap work onto this chunk.
            this.map.OnChunkDataReady -= QueueOverlapTask;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int z = 0; z < this.depth; z++)
                    {
                        Tile tile = this.tiles[z, y, x];
                        if (tile == null)
                        {
                            continue;
                        }

                        tile.Destroy();
                    }
                }
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Both the blocking mask and the wall mask are destroyed cell by cell.
                    this.blockingMask[x, y].Destroy();
                    this.wallMask[x, y].Destroy();
                }
            }

            foreach (SerializedItem item in this.droppedItems)
            {
                item.Destroy();
            }

            // The chunk is dropped from the map's list before its container goes; destroying the
            // container also destroys the ChunkRenderer, whose OnDestroy stops its coroutines.
            this.map.chunks.Remove(this);
            Object.Destroy(this.container.gameObject);
            Debug.Log("Destroyed Chunk.");
        }

        //a tile can hange depending on its
        //neighbour (overlapping)tiles
        //usually just handling tile clnges
        public class ChunkOverlapTask
        {
            /// <summary>
            /// Pairs a tile with the chunk coordinates it reaches into; ExecuteOverlapTask retries
            /// the tile only when that chunk becomes ready.
            /// </summary>
            public Tile tile;
            public int overlappedChunkX, overlappedChunkY;

            public ChunkOverlapTask(Tile tile, int chunkX, int chunkY)
            {
                overlappedChunkX = chunkX;
                overlappedChunkY = chunkY;
                this.tile = tile;
            }
            
            public ChunkOverlapTask(Tile tile)
            {
                // Leaves overlappedChunkX and overlappedChunkY at 0, so this task only matches
                // chunk (0,0).
                this.tile = tile;
            }
        }
    }

    /// <summary>
    /// renders everything at the start of
    /// the next frame
    /// to ensure concurrency
    /// </summary>
    public class ChunkRenderer : MonoBehaviour
    {
        /// <summary>
        /// Set by RenderChunkCoroutine; Update applies the queued overlap work to this chunk.
        /// </summary>
        private Chunk chunk;

        public List<Chunk> newlyLoadedChunks;
        public bool updateOverlapTasks = false;
        // tiles busy updating their overlaptile edgng state

        private void Update()
        {
            // Runs at most once per frame while flagged: every chunk queued since the last frame
            // is processed, then the queue and the flag are cleared.
            if (updateOverlapTasks)
            {
                foreach (Chunk newlyLoadedChunk in this.newlyLoadedChunks)
                {
                    this.chunk.ExecuteOverlapTask(newlyLoadedChunk);
                }

                newlyLoadedChunks.Clear();
                updateOverlapTasks = false;
            }
        }

        public void Awake()
        {
            // Awake runs inside AddComponent on the active container, so the list exists before
            // QueueOverlapTask can add to it.
            this.newlyLoadedChunks = new List<Chunk>();
        }

        public void RenderChunkCoroutine(Chunk chunk)
        {
            this.chunk = chunk;
            // The coroutine runs on this component, so its lifetime is bound to the chunk's
            // container.
            StartCoroutine(chunk.LoadFromDisk());
        }


        private void OnDestroy()
        {
            // Stops any load or render still in progress when the container is destroyed.
            StopAllCoroutines();
        }
    }
}
