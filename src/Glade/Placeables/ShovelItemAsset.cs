using Glade.Client;
using Glade.Items;
using Glade.Map;
using Glade.Map.Client;
using Glade.UI;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;

namespace Glade.Placeables
{
    /// <summary>
    /// Shovel item that digs terrain, with a client feedback path and a server path that changes
    /// the map. Equip and unequip call the base item first, then toggle the client's shovel mode
    /// for the local player. OnAction refuses in the forest dungeon and only spawns a success or
    /// failure particle after checking the client map. OnActionServer checks the server map, then
    /// either damages the topmost shovable tile or, at layer 0, swaps it for the next lower asset
    /// and broadcasts the change.
    /// </summary>
    [CreateAssetMenu(fileName = "New Shovel", menuName = "Glade/Items/Shovels", order = 1)]
    public class ShovelItemAsset : ItemAsset
    {
        public GameObject ParticleFail;
        public GameObject ParticleSuccess;

        public Vector2Int ShovelSize = new Vector2Int(1, 1);

        public override void OnEquip(Actors.Actor owner)
        {
            base.OnEquip(owner);
            
            if (owner == GameManager.Instance.player)
            {
                MapManager.Instance.EnterShovelMode(this);
            }
        }

        public override void OnUnEquip(Actors.Actor owner)
        {
            base.OnUnEquip(owner);
            
            if (owner == GameManager.Instance.player)
            {
                MapManager.Instance.ExitShovelMode();
            }
        }

        public override bool OnAction(Actors.Actor owner, Vector2 aimVector, Vector3 position)
        {
            if (owner.tile.chunk.biome == Biome.Type.ForestDungeon)
            {
                IngameUIManager.Instance.ChatlogUI.Log("Cannot Shovel in Dungeon");
                return false;
                 
            }
            
            var inPosition = new Vector2Int((int) position.x, (int) position.y);
            if (CheckShovelable(inPosition))
            {
                // Nothing on the map changes here. The particle is offset half a unit on x and y
                // from the raw, untruncated position.
                Instantiate(ParticleSuccess, position + new Vector3(0.5f,0.5f,0), Quaternion.identity);
                return true;
            }

            Instantiate(ParticleFail, position + new Vector3(0.5f,0.5f,0), Quaternion.identity);
            return false;
        }

        public override void OnActionServer(Actors.Actor owner, Vector2 aimVector, Vector3 position)
        {
            Debug.Log("Shovel Server");
            var inPosition = new Vector2Int((int) position.x, (int) position.y);
            // The check covers the whole ShovelSize footprint, but only the tile at the anchor
            // cell is dug.
            if (CheckShovelableServer(inPosition))
            {
                Debug.Log("Shovel Succesfull");
                var tile = GetTopmostTile(inPosition);
                if (tile != null)
                {
                    Debug.Log("Tile Not Null "+tile.tileAsset.type.ToString());
                    // Tiles with z of 1 or more get 10000 damage. Layer-0 tiles are instead
                    // swapped for a lower asset, so they are never damaged here.
                    if (tile.z >= 1)
                    {
                        Debug.Log("Tile Not lowest layer ");
                        tile.DamageApply(10000, owner,true);
                    }
                    else
                    {
                        Debug.Log("Tile lowest layer, getting new Tile ...");
                        // Resources drop before the asset changes, trySetupAffectedTiles runs
                        // after it, and then the chunk broadcasts the new tile data. A null next
                        // asset means the lowest depth is reached and nothing changes. The cast
                        // needs a server tile.
                        var newTileAsset = MapData.GetNextLowerTileAsset(tile);
                        if (newTileAsset != null)
                        {
                            Debug.Log("... new Tile is "+newTileAsset.type.ToString() );
                            var tileServer = (Map.Server.TileServer)tile;
                            tileServer.DropResources();
                            
                            tile.SetAsset(newTileAsset);
                            tile.trySetupAffectedTiles();
                            
                            ((Map.Server.ChunkServer)tile.chunk).Broadcast(NeoOpCode.C2WTileDataChanged, new TileDataUpdate((short)tile.chunk.x,(short)tile.chunk.y,tile.tileData));
                        }
                        else
                        {
                            Debug.Log("Shovel Max Reached, cant go deeper");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans ShovelSize cells from pos in +x and +y against the client map, so size (2, 2) at
        /// (5, 5) checks (5,5), (5,6), (6,5) and (6,6). Cells without a mask tile count as
        /// diggable. The mask is asked with Wall|WallDeko, an empty state and Water. A refusal
        /// breaks only the inner y loop, so later x columns are still scanned, but the result stays
        /// false.
        /// </summary>
        public bool CheckShovelable(Vector2Int pos)
        {
            var isShovelable = true;

            for (int x = 0; x < ShovelSize.x; x++)
            {
                for (int y = 0; y < ShovelSize.y; y++)
                {
                    var colliderPosition = pos;
                    colliderPosition.x += x;
                    colliderPosition.y += y;

                    var blockingMaskTile = Map.Client.MapManager.Instance.map.GetBlockingMaskTile(colliderPosition);
                    if (blockingMaskTile != null)
                    {
                        if (!blockingMaskTile.IsPlacementAllowed(BlockingMaskTile.BlockedState.Wall | BlockingMaskTile.BlockedState.WallDeko,
                                (BlockingMaskTile.BlockedState)0, BlockingMaskTile.BlockedState.Water))
                        {
                            isShovelable = false;
                            break;
                        }
                    }
                }
            }

            return isShovelable;
        }

        /// <summary>
        /// Same test against the server map. This one gates the server's map change, while the
        /// client version only drives the particle feedback.
        /// </summary>
        private bool CheckShovelableServer(Vector2Int pos)
        {
            var isShovelable = true;

            for (int x = 0; x < ShovelSize.x; x++)
            {
                for (int y = 0; y < ShovelSize.y; y++)
                {
                    var colliderPosition = pos;
                    colliderPosition.x += x;
                    colliderPosition.y += y;

                    var blockingMaskTile = Map.Server.MapManager.Instance.map.GetBlockingMaskTile(colliderPosition);
                    if (blockingMaskTile != null)
                    {
                        if (!blockingMaskTile.IsPlacementAllowed(
                                BlockingMaskTile.BlockedState.Wall | BlockingMaskTile.BlockedState.WallDeko,
                                (BlockingMaskTile.BlockedState)0, BlockingMaskTile.BlockedState.Water))
                        {
                            isShovelable = false;
                            break;
                        }
                    }
                }
            }

            return isShovelable;
        }
        

        /// <summary>
        /// Converts the world position to its chunk and chunk-local cell, and lets the chunk choose
        /// the topmost shovable tile. The caller handles a null result.
        /// </summary>
        private Tile GetTopmostTile(Vector2Int position)
        {
            Chunk chunk = Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(position);
            Vector2Int tilePositionInChunk = chunk.WorldPositionToTilePosition(position);
            return chunk.GetTopMostShovableTile(tilePositionInChunk);
        }
    }
}
