/*
 * Keeps, for one grid cell, the tiles whose assets have edges, treats the highest by z as the
 * cell's top tile, and spawns edge prefabs where a neighbouring cell's top asset should show an
 * edge against it. trySetupAffectedTiles first resolves the four neighbour cells, reaching into
 * adjacent chunks through the map. Only when all four exist does it set fullySetup; until then it
 * returns a ChunkOverlapTask. After setup, registering or unregistering a tile reruns
 * BruteForceUpdateEdgesFromSurroundingTiles on the four neighbours and on this cell, rebuilding
 * the sorted neighbour assets and then the edge objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Glade.Map
{
    public class EdgeMaskTile : Tile
    {
        /// <summary>
        /// Values are distinct powers of two, and the edge rules compare them with == and &gt;, so
        /// a larger value ranks higher in the edge hierarchy.
        /// </summary>
        [System.Flags]
        public enum EdgedStatus
        {
            PlayerPlaceable = 1,
            PlayerPlaceableDeko = 2,
            LowestFloor = 4,
            Water = 8,
            Floor = 16,
            FloorDeko = 32
        }

        /// <summary>
        /// Counts the enum's names, so six with the values above, and it follows any change to
        /// EdgedStatus.
        /// </summary>
        public static int EdgedStateCount = System.Enum.GetNames(typeof(EdgedStatus)).Length;

        /// <summary>
        /// Holds each registered tile whose asset has edges; UnRegisterTile rescans it to find the
        /// next top tile.
        /// </summary>
        List<Tile> edgedTiles = new List<Tile>();//alle Tiles die Edges haben

        Tile TopMostEdgedTile = null;//das oberste Edged Tile, gibt an welches TileAsset Edges Prefabs haben darf

        /// <summary>
        /// Null when the cell has no edged tile; neighbours read this to fill their cross area and
        /// their neighbour asset list.
        /// </summary>
        TileAsset TopMostEdgedTileAsset { get { if (TopMostEdgedTile == null) return null; return TopMostEdgedTile.tileAsset; } }

        /// <summary>
        /// Mirrors the top tile's EdgeHirachyFlag and drops to 0 when the cell has no edged tile;
        /// applyRulesToArea measures neighbour cells against it.
        /// </summary>
        public EdgedStatus edgeState = 0;//wichtig für Flow Controll

        /// <summary>
        /// Indexed by the top, right, bot and left constants and filled by trySetupAffectedTiles;
        /// entries stay null if that setup returned early.
        /// </summary>
        public EdgeMaskTile[] surroundingTiles;
        /// <summary>
        /// Distinct top assets of the four neighbours, kept ascending by EdgeHirachyFlag, so their
        /// loop order fixes each edge's depth offset.
        /// </summary>
        List<TileAsset> presentNeighbourAssets;

        //Edge Detecrion Helper
        const int top = 0;
        const int right = 1;
        const int bot = 2;
        const int left = 3;
        List<GameObject> edgeGameObjects = new List<GameObject>();
        /// <summary>
        /// Five cells in a cross: top, left, centre, right, bottom, with this cell's top asset at
        /// index 2.
        /// </summary>
        TileAsset[] currentArea;

        public bool fullySetup = false;//true wenn alle nachbarn gesetzt wurden

        public EdgeMaskTile(int x, int y, int z, Chunk chunk) : base(x, y, z, chunk)
        {

        }

        /// <summary>
        /// wird aufgerufen wenn ein neues Tile mit Edges getzt wurde
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="updateSurroundingEdges"></param>
        public void RegisterTile(Tile tile,bool updateSurroundingEdges = true)
        {
            // Tiles whose asset has no edges never enter the list and never change edgeState.
            if (!tile.tileAsset.hasEdges) return;
            if (!edgedTiles.Contains(tile))
                edgedTiles.Add(tile);

            // Both register methods compare with >=, so on equal z the most recently registered
            // tile becomes the top.
            if (TopMostEdgedTile == null || tile.z >= TopMostEdgedTile.z)//wenn es höher als irgendein anderes Tile mit Edges liegst
            {
                TopMostEdgedTile = tile;
                edgeState = TopMostEdgedTile.tileAsset.EdgeHirachyFlag;

                // Neighbours are refreshed because their own edges depend on this cell's top
                // asset; before fullySetup, surroundingTiles may still hold nulls.
                if (updateSurroundingEdges && fullySetup)
                {
                    surroundingTiles[top].BruteForceUpdateEdgesFromSurroundingTiles();
                    surroundingTiles[right].BruteForceUpdateEdgesFromSurroundingTiles();
                    surroundingTiles[left].BruteForceUpdateEdgesFromSurroundingTiles();
                    surroundingTiles[bot].BruteForceUpdateEdgesFromSurroundingTiles();
                    BruteForceUpdateEdgesFromSurroundingTiles();
                }
            }
        }

        /// <summary>
        /// Adds the tile and updates the top tile like RegisterTile, but skips the Contains check
        /// and never refreshes neighbours, so it does not depend on fullySetup.
        /// </summary>
        public void RegisterTileInitially(Tile tile)
        {
            if (!tile.tileAsset.hasEdges) return;
            edgedTiles.Add(tile);

            if (TopMostEdgedTile == null || tile.z >= TopMostEdgedTile.z)//wenn es höher als irgendein anderes Tile mit Edges liegst
            {
                TopMostEdgedTile = tile;
                edgeState = TopMostEdgedTile.tileAsset.EdgeHirachyFlag;
            }
        }

        /// <summary>
        /// wird aufgerufen wenn ein Tile mit Edges gelöscht wurde
        /// </summary>
        /// <param name="tile"></param>
        public void UnRegisterTile(Tile tile)
        {
            if (!tile.tileAsset.hasEdges) return;
            edgedTiles.Remove(tile);

            //find new TopMost edged Tile
            Tile newTopMost = null;
            // Rescans every remaining tile, since the removed one may have been the top; on equal
            // z the later one in the list wins.
            foreach (var t in edgedTiles)
            {
                if (newTopMost == null || t.z >= newTopMost.z)
                    newTopMost = t;
            }

            TopMostEdgedTile = newTopMost;
            if (newTopMost != null)
                edgeState = newTopMost.tileAsset.EdgeHirachyFlag;
            else
                edgeState = 0;

            if (fullySetup)
            {
                surroundingTiles[top].BruteForceUpdateEdgesFromSurroundingTiles();
                surroundingTiles[right].BruteForceUpdateEdgesFromSurroundingTiles();
                surroundingTiles[left].BruteForceUpdateEdgesFromSurroundingTiles();
                surroundingTiles[bot].BruteForceUpdateEdgesFromSurroundingTiles();
                BruteForceUpdateEdgesFromSurroundingTiles();
            }
        }

        public override void Destroy()
        {
            // surroundingTiles is null until trySetupAffectedTiles runs, and single entries stay
            // null if it stopped at a missing neighbour chunk.
            if(surroundingTiles != null)
            {
                // Only cells on a chunk border notify, and only the neighbour across that border,
                // which lives in another chunk; for example, x == Chunk.size - 1 means the right
                // neighbour came from the map lookup.
                if (x == Chunk.size - 1 && surroundingTiles[right] != null)//right
                    surroundingTiles[right].NotifyMissingNeighbour(this);
                if (y == Chunk.size - 1 && surroundingTiles[top] != null)//top
                    surroundingTiles[top].NotifyMissingNeighbour(this);
                if (y == 0 && surroundingTiles[bot] != null)//bot
                    surroundingTiles[bot].NotifyMissingNeighbour(this);
                if (x == 0 && surroundingTiles[left] != null)//left
                    surroundingTiles[left].NotifyMissingNeighbour(this);
            }

            base.Destroy();
        }

        /// <summary>
        /// collects the distinct top most edged assets of the neighbours, sorted by their edge hirachy
        /// </summary>
        public void RefreshNeighbourAssets()
        {
            // Repeats the collection trySetupAffectedTiles does inline, because after setup the
            // neighbours' top assets may have changed.
            presentNeighbourAssets = new List<TileAsset>();
            foreach (EdgeMaskTile t in surroundingTiles)
            {
                TileAsset topAsset = t.TopMostEdgedTileAsset;
                if (topAsset == null) continue;
                if(!presentNeighbourAssets.Contains(topAsset))
                    presentNeighbourAssets.Add(topAsset);
            }
            presentNeighbourAssets.Sort(new EdgeHierarchyComparer());

        }

        /// <summary>
        /// builds the physical edges
        /// also builds the currentArea since its required for the edge detection
        /// </summary>
        public void UpdateFromSurroundingTiles()
        {
            //clear edges
            foreach (var ge in edgeGameObjects)
                Object.Destroy(ge);
            edgeGameObjects.Clear();

            // Old edge objects are removed first, so a cell that lost its last edged tile ends
            // with no edges.
            if (TopMostEdgedTile == null)
            {
                return;
            }

            //build the current area
            currentArea = BuildOriginalAreaFromSurroundingTiles();


            // Each edge's depth is the layer's world z minus 0.0008 / count times index. With two
            // neighbour assets the edges sit 0.0004 and 0.0008 below it, so each gets its own
            // depth. index grows only when a prefab is spawned.
            int index = 1;
            float indexF = presentNeighbourAssets.Count;
            foreach (TileAsset neighbour in presentNeighbourAssets)
            {
                // The rule mask turns the cross into 1s and 0s for this one neighbour asset, and
                // the helper reports whether there is an edge and which EdgeDirection it has.
                var hit = chunk.map.edgeDetectionHelper.detectEdge(applyRulesToArea(currentArea, neighbour));
                if (hit.hit)//edge found
                {
                    float z = chunk.GetWorldZForLayer(TopMostEdgedTile.z) - (0.0008f / indexF) * index;


                    TileEdgeAsset neighbourEdge = neighbour.GetEdgeTileAsset(hit.direction);
                    // A neighbour asset with no edge asset for that direction spawns nothing and
                    // does not use up an index.
                    if (neighbourEdge != null)
                    {
                        GameObject g = Object.Instantiate(neighbourEdge.prefab,new Vector3(worldPosition.x,worldPosition.y, z),Quaternion.identity,chunk.container);
                        edgeGameObjects.Add(g);
                        index++;
                    }
                    
                }

            }

        }

        /// <summary>
        /// Null cells give 1. A cell gives 1 when it holds the asset and its flag exceeds this
        /// cell's edgeState, or when edgeState equals the asset's DominatedEdgeHirachys. The last
        /// rule forces 0 for the asset's flag when the top asset dominates it. Example, with
        /// neither dominance rule matching: centre Water (8), top neighbour a Floor asset (16),
        /// other neighbours empty gives top 1, centre 0 and the three empty cells 1.
        /// </summary>
        private float[] applyRulesToArea(TileAsset[] originalArea, TileAsset asset)
        {
            float[] changedArea = new float[originalArea.Length];
            for (int i = 0; i < originalArea.Length; i++)
            {
                if(originalArea[i] == null)
                {
                    changedArea[i] = 1;
                }
                else
                {
                    if (originalArea[i].EdgeHirachyFlag == asset.EdgeHirachyFlag && originalArea[i].EdgeHirachyFlag > edgeState && originalArea[i] == asset)
                        changedArea[i] = 1;
                    else
                        changedArea[i] = 0;

                    if (edgeState == asset.DominatedEdgeHirachys && originalArea[i].EdgeHirachyFlag == asset.EdgeHirachyFlag && originalArea[i] == asset)
                        changedArea[i] = 1;

                    //Ausnahme Mid, bzw wenn der hoechste Asset the Neighbour ist, dann dominiert der Asset = der Edge zum Mid darf nicht gezeichnet werden
                    if(TopMostEdgedTile.tileAsset.DominatedEdgeHirachys == asset.EdgeHirachyFlag && originalArea[i].EdgeHirachyFlag == asset.EdgeHirachyFlag)
                        changedArea[i] = 0;
                }
            }
            return changedArea;
        }

        /// <summary>
        /// needs TopMostEdgedTile != null
        /// </summary>
        /// <returns></returns>
        private TileAsset[] BuildOriginalAreaFromSurroundingTiles()
        {
            // The detection helper receives this array as built, so the order top, left, centre,
            // right, bottom must stay as it is.
            return new TileAsset[] {
                surroundingTiles[top].TopMostEdgedTileAsset,
                surroundingTiles[left].TopMostEdgedTileAsset,
                TopMostEdgedTile.tileAsset,
                surroundingTiles[right].TopMostEdgedTileAsset,
                surroundingTiles[bot].TopMostEdgedTileAsset};
        }



        /// <summary>
        /// refresh all neightbours and then update this Chunk
        /// </summary>
        public void BruteForceUpdateEdgesFromSurroundingTiles()
        {
            // Calling this before setup only logs an error, because surroundingTiles would not be
            // complete.
            if (!fullySetup)
            {
                Debug.LogError("NOT SETUP");
                return;
            }
            RefreshNeighbourAssets();
            UpdateFromSurroundingTiles();

        }



        #region neighbour resolving
        /// <summary>
        /// Called by a border tile in another chunk that is being destroyed; queues a task on this
        /// chunk naming that tile's chunk, so the link can be resolved again.
        /// </summary>
        public void NotifyMissingNeighbour(Tile missingTile)
        {
            fullySetup = false;
            chunk.overlapTasks.Add(new Chunk.ChunkOverlapTask(this, missingTile.chunk.x, missingTile.chunk.y));
        }

        /// <summary>
        /// Resolves neighbours in the order top, right, bottom, left: inside the chunk from
        /// chunk.edgeMask, past its edge from the map by world position. The first neighbour that
        /// cannot be found stops setup and returns a task for the adjacent chunk, e.g. chunk.y + 1
        /// for a missing top. Returns null once all four are set and the edges are built.
        /// </summary>
        public override Chunk.ChunkOverlapTask trySetupAffectedTiles()
        {
            fullySetup = false;
            surroundingTiles = new EdgeMaskTile[4];
            presentNeighbourAssets = new List<TileAsset>();


            //top
            TileAsset nAsset;
            if (y + 1 < Chunk.size)
            {
                surroundingTiles[top] = chunk.edgeMask[x, y + 1];
            }
            else
            {
                var n = chunk.map.GetEdgeMaskTile(new Vector2Int((int)worldPosition.x, (int)worldPosition.y + 1));
                if (n != null)
                {
                    surroundingTiles[top] = n;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x, chunk.y + 1);
                }
            }
            //set neighbour Asset
            nAsset = surroundingTiles[top].TopMostEdgedTileAsset;
            if (nAsset != null && !presentNeighbourAssets.Contains(nAsset))
                presentNeighbourAssets.Add(nAsset);

            //right
            if (x + 1 < Chunk.size)
            {
                surroundingTiles[right] = chunk.edgeMask[x + 1, y];
            }
            else
            {
                var n = chunk.map.GetEdgeMaskTile(new Vector2Int((int)worldPosition.x + 1, (int)worldPosition.y));
                if (n != null)
                {
                    surroundingTiles[right] = n;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x + 1, chunk.y);
                }
            }
            //set neighbour Asset
            nAsset = surroundingTiles[right].TopMostEdgedTileAsset;
            if (nAsset != null && !presentNeighbourAssets.Contains(nAsset))
                presentNeighbourAssets.Add(nAsset);

            //bot
            if (y - 1 >= 0)
            {
                surroundingTiles[bot] = chunk.edgeMask[x, y - 1];
            }
            else
            {
                var n = chunk.map.GetEdgeMaskTile(new Vector2Int((int)worldPosition.x, (int)worldPosition.y - 1));
                if (n != null)
                {
                    surroundingTiles[bot] = n;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x, chunk.y - 1);
                }
            }

            //set neighbour Asset
            nAsset = surroundingTiles[bot].TopMostEdgedTileAsset;
            if (nAsset != null && !presentNeighbourAssets.Contains(nAsset))
                presentNeighbourAssets.Add(nAsset);

            //left
            if (x - 1 >= 0)
            {
                surroundingTiles[left] = chunk.edgeMask[x - 1, y];
            }
            else
            {
                var n = chunk.map.GetEdgeMaskTile(new Vector2Int((int)worldPosition.x - 1, (int)worldPosition.y));
                if (n != null)
                {
                    surroundingTiles[left] = n;
                }
                else
                {
                    return new Chunk.ChunkOverlapTask(this, chunk.x - 1, chunk.y);
                }
            }

            //set neighbour Asset
            nAsset = surroundingTiles[left].TopMostEdgedTileAsset;
            if (nAsset != null && !presentNeighbourAssets.Contains(nAsset))
                presentNeighbourAssets.Add(nAsset);



            // Reached only when all four neighbours exist.
            fullySetup = true;
            presentNeighbourAssets.Sort(new EdgeHierarchyComparer());

            UpdateFromSurroundingTiles();
            return null;
        }
        class EdgeHierarchyComparer : IComparer<TileAsset>
        {
            public int Compare(TileAsset x, TileAsset y)
            {
                // An asset with flag 0 compares equal to everything; otherwise the order is
                // ascending by flag, e.g. Water (8) before Floor (16).
                if (x.EdgeHirachyFlag == 0 || y.EdgeHirachyFlag == 0)
                    return 0;

                if (x.EdgeHirachyFlag > y.EdgeHirachyFlag) return 1;
                else if (x.EdgeHirachyFlag < y.EdgeHirachyFlag) return -1;

                return 0;
            }
        }
        #endregion

    }
}
