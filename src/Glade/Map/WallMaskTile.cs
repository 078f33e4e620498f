/*
 * WallMaskTile is one cell of a chunk's wall mask. It records the tile, if any, that occupies the
 * cell as a wall, and links the four neighbouring cells, also across chunk borders.
 * trySetupAffectedTiles must link all four neighbours before fullySetup becomes true, and only
 * then do RegisterTile and UnRegisterTile refresh this cell and its neighbours. A refresh builds a
 * five-entry area from the neighbours, asks the map's edge detection helper for a direction, and
 * replaces the wall tile's GameObject with the matching direction prefab or the plain prefab.
 * Destroy on a border cell tells the neighbour across the border to queue a new overlap task.
 */
using UnityEngine;
namespace Glade.Map
{
    public class WallMaskTile : Tile
    {
        public EdgeDirection wallDirection;
        /// <summary>
        /// The tile currently placed here as a wall; null means no wall.
        /// </summary>
        public Tile wallTile;
        /// <summary>
        /// Neighbours, indexed by the constants top, right, bot and left.
        /// </summary>
        public WallMaskTile[] surroundingTiles;
        public float[] currentArea;
        /// <summary>
        /// Returns 1 or 0 so it can go straight into the float area array.
        /// </summary>
        public int isWall
        {
            get { 
                if(wallTile == null)
                {
                    return 0; 
                }
                return 1;
            }
        }

        const int top = 0;
        const int right = 1;
        const int bot = 2;
        const int left = 3;

        public bool fullySetup;

        public WallMaskTile(int x, int y, int z, Chunk chunk) : base(x,y,z,chunk)
        {
            fullySetup = false;
        }
        /// <summary>
        /// Lays out a plus shape as top, left, centre, right, bottom, with the centre always 0;
        /// walls above and to the right give {1, 0, 0, 1, 0}. All four neighbours must be linked.
        /// </summary>
        float[] BuildOriginalAreaFromSurroundingTiles()
        {
            float[] area = new float[]
            {
                surroundingTiles[top].isWall, surroundingTiles[left].isWall, 0, surroundingTiles[right].isWall, surroundingTiles[bot].isWall
            };
            return area;
            
        }

        /// <summary>
        /// Refreshes only when the cell is linked; otherwise it logs an error and does nothing.
        /// </summary>
        public void BruteForceUpdateEdgesFromSurroundingTiles()
        {
            if (fullySetup)
            {
                UpdateFromSurroundingTiles();
                return;
            }
            else
                Debug.LogError("NOT SETUP");
        }
        /// <summary>
        /// Replaces the wall's GameObject with the directional prefab or the plain prefab. It keeps
        /// the same offset as Tile.Render and parents the result to the wall tile's chunk.
        /// </summary>
        public void UpdateFromSurroundingTiles()
        {
            if (wallTile == null)
            {
                return;
            }

            TileAssetWall assetWall = wallTile.tileAsset as TileAssetWall;

            // Nothing is rebuilt for non-wall assets or for walls without direction prefabs.
            if (assetWall == null || !assetWall.HasDirectionPrefabs)
            {
                return;
            }

            this.currentArea = BuildOriginalAreaFromSurroundingTiles();


            // The edge detection result decides between a direction prefab and the plain prefab.
            EdgeDetectionHelper.EdgeHit hit = chunk.map.edgeDetectionHelper.detectEdge(currentArea);

            GameObject detectedEdge = null;
            if (hit.hit)
            {
                detectedEdge = GameObject.Instantiate(assetWall.getDirectionPrefab(hit.direction));
            }
            else
            {
                detectedEdge = GameObject.Instantiate(assetWall.prefab);
            }
            // The old GameObject is destroyed before the new one is wired to the same tile.
            GameObject.Destroy(this.wallTile.gameObject);
            
            var worldScripts = detectedEdge.GetComponents<TileWorld>();
            if (worldScripts != null)
            {
                foreach (TileWorld worldScript in worldScripts)
                {
                    worldScript.SetTile(this.wallTile);
                }
            }

            float assetOffsetX = (this.wallTile.GetCenter().x * 2f - (this.wallTile.tileAsset.colliderBlock.x)) * 0.5f;
            float assetOffsetY = this.wallTile.GetCenter().y- this.wallTile.tileAsset.colliderBlock.y / 2;
            detectedEdge.transform.position = new Vector3(wallTile.x - (assetOffsetX), wallTile.y, wallTile.chunk.GetWorldZForLayer(wallTile.z));
            // worldPositionStays is false, so the chunk-local position set above becomes the local
            // position under the chunk container.
            detectedEdge.transform.SetParent(this.wallTile.chunk.container, false);
            this.wallTile.gameObject = detectedEdge;
        }

        /// <summary>
        /// Links the four neighbours. Neighbours past a chunk edge are looked up through world
        /// coordinates. The first unloaded neighbour returns an overlap task, and fullySetup stays
        /// false until all four are linked.
        /// </summary>
        public override Chunk.ChunkOverlapTask trySetupAffectedTiles()
        {
            // The flag is reset and the array rebuilt first, so a failed attempt leaves the cell
            // marked unlinked even if some neighbours were found.
            fullySetup = false;
            surroundingTiles = new WallMaskTile[4];
            if (this.y +1 < Chunk.size)
            {
                surroundingTiles[top] = this.chunk.wallMask[x, y + 1];
            }
            else
            {
                // Past the top border, the neighbour is looked up by world position one cell up;
                // if its chunk is missing, setup stops with a task naming the chunk above.
                WallMaskTile wall = chunk.map.GetWallMaskTile(new Vector2Int((int)this.worldPosition.x, (int)this.worldPosition.y + 1));
                if (wall != null)
                {
                    surroundingTiles[top] = wall;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x, chunk.y + 1);
                }
            }

            if (x + 1 < Chunk.size)
            {
                surroundingTiles[right] = this.chunk.wallMask[x + 1, y];
            }
            else
            {
                WallMaskTile wall = chunk.map.GetWallMaskTile(new Vector2Int((int)this.worldPosition.x + 1, (int)this.worldPosition.y));
                if (wall != null)
                {
                    surroundingTiles[right] = wall;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x + 1, chunk.y);
                }
            }

            if (this.y - 1 >= 0)
            {
                surroundingTiles[bot] = this.chunk.wallMask[x, y - 1];
            }
            else
            {
                WallMaskTile wall = chunk.map.GetWallMaskTile(new Vector2Int((int)this.worldPosition.x, (int)this.worldPosition.y - 1));
                if (wall != null)
                {
                    surroundingTiles[bot] = wall;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x, chunk.y - 1);
                }
            }

            if (this.x - 1 >= 0)
            {
                surroundingTiles[left] = this.chunk.wallMask[x - 1, y];
            }
            else
            {
                WallMaskTile wall = chunk.map.GetWallMaskTile(new Vector2Int((int)this.worldPosition.x - 1, (int)this.worldPosition.y));
                if (wall != null)
                {
                    surroundingTiles[left] = wall;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x - 1, chunk.y);
                }
            }

            // All four neighbours are linked, so the cell can render its wall right away.
            fullySetup = true;
            UpdateFromSurroundingTiles();
            return null;
        }

        /// <summary>
        /// Sets the wall, then refreshes the four neighbours and this cell when the cell is linked
        /// and updateSurroundingEdges is true, since a new wall changes each neighbour's area too.
        /// Each neighbour refreshes only if it is itself fully set up.
        /// </summary>
        public void RegisterTile(Tile tile, bool updateSurroundingEdges = true)
        {
            this.wallTile = tile;
            if (updateSurroundingEdges && fullySetup)
            {
                this.surroundingTiles[top].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[right].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[left].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[bot].BruteForceUpdateEdgesFromSurroundingTiles();
                this.BruteForceUpdateEdgesFromSurroundingTiles();
            }

        }
        public void RegisterTileInitially(Tile tile)
        {
            //Pure brute force initialization with no cascading updated and from a tile that is not wall!!! 
            this.wallTile = tile;
        }
        public void UnRegisterTile(Tile tile)
        {
            //Check if the unregister is from a tileasset that's relevant
            if (this.wallTile != tile)
                return;

            // Clearing the wall changes the neighbours' areas, so the same five-cell refresh runs
            // when the cell is linked.
            this.wallTile = null;
            if (fullySetup)
            {
                this.surroundingTiles[top].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[right].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[left].BruteForceUpdateEdgesFromSurroundingTiles();
                this.surroundingTiles[bot].BruteForceUpdateEdgesFromSurroundingTiles();
                this.BruteForceUpdateEdgesFromSurroundingTiles();
            }
        }

        /// <summary>
        /// Marks this cell as unlinked and queues an overlap task on its chunk naming the chunk of
        /// the removed neighbour.
        /// </summary>
        public void NotifyMissingNeighbour(Tile missingTile)
        {
            this.fullySetup = false;
            chunk.overlapTasks.Add(new Chunk.ChunkOverlapTask(this, missingTile.chunk.x, missingTile.chunk.y));
        }
        /// <summary>
        /// Only cells on a chunk border notify the neighbour on the other side, because only those
        /// links cross chunks; base.Destroy then removes the GameObject.
        /// </summary>
        public override void Destroy()
        {
            if (surroundingTiles != null)
            {
                if (x == Chunk.size - 1 && surroundingTiles[right] != null)
                {
                    surroundingTiles[right].NotifyMissingNeighbour(this);
                }
                if (y == Chunk.size - 1 && surroundingTiles[top] != null)
                {
                    surroundingTiles[top].NotifyMissingNeighbour(this);
                }
                if (y == 0 && surroundingTiles[bot] != null)
                {
                    surroundingTiles[bot].NotifyMissingNeighbour(this);
                }
                if (x == 0 && surroundingTiles[left] != null)
                {
                    surroundingTiles[left].NotifyMissingNeighbour(this);
                }
            }
            base.Destroy();
        }

    }
}
