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
    /// Item asset that places its tileAsset, with a client prediction path and a server path. Equip
    /// and unequip toggle the client's placement mode, for the local player only. OnAction refuses
    /// in the forest dungeon, checks the client map and spends one of the local player's items.
    /// OnActionServer checks the server map, then either places the tile, spends one item and
    /// broadcasts the change, or sends the owner one item back.
    /// </summary>
    [CreateAssetMenu(fileName = "New Placeable", menuName = "Glade/Items/Placeables", order = 1)]
    public class PlaceableItemAsset : ItemAsset
    {
        public TileAsset tileAsset;

        public override void OnEquip(Actors.Actor owner)
        {
            if (owner == GameManager.Instance.player)
            {
                MapManager.Instance.EnterPlacementMode(tileAsset);
            }
        }

        public override void OnUnEquip(Actors.Actor owner)
        {
            if (owner == GameManager.Instance.player)
            {
                MapManager.Instance.ExitPlacementMode();
            }
        }

        public override bool OnAction(Actors.Actor owner, Vector2 aimVector, Vector3 position)
        {
            var inPosition = new Vector2Int((int) position.x, (int) position.y);
            // aimVector.x carries a rotation code matched exactly: 1 is Left, 2 Up, 3 Right, and
            // anything else Down. Positions truncate toward zero, so (3.7, -0.4) becomes cell (3,
            // 0).
            var rotation = TileRotation.Down;
            if (aimVector.x == 1f)
                rotation = TileRotation.Left;
            else if (aimVector.x == 2f)
                rotation = TileRotation.Up;
            else if (aimVector.x == 3f)
                rotation = TileRotation.Right;

            if (owner.tile.chunk.biome == Biome.Type.ForestDungeon)
            {
                IngameUIManager.Instance.ChatlogUI.Log("Cannot place in Dungeon");
                return false;
            }
            
            if (CheckPlaceable(inPosition, rotation))
            {
                if (owner == GameManager.Instance.player)
                {
                    // Other owners get true without any inventory change. The local player leaves
                    // placement mode once the slot is empty.
                    var slot = owner.inventory.GetSlotOfType(this);
                    var inventoryUpdate = InventoryUpdate.RemoveItem(slot, 1);
                    owner.inventory.ApplyInventoryUpdate(inventoryUpdate);

                    if (slot.isEmpty)
                    {
                        MapManager.Instance.ExitPlacementMode();
                    }
                }

                return true;
            }

            return false;
        }

        public override void OnActionServer(Actors.Actor owner, Vector2 aimVector, Vector3 position)
        {
            var inPosition = new Vector2Int((int) position.x, (int) position.y);
            var rotation = TileRotation.Down;
            if (aimVector.x == 1f)
                rotation = TileRotation.Left;
            else if (aimVector.x == 2f)
                rotation = TileRotation.Up;
            else if (aimVector.x == 3f)
                rotation = TileRotation.Right;
            
            // Without a non-empty slot of this item the server does nothing and sends no item back
            // either.
            var ownedSlot = owner.inventory.GetSlotOfType(this);
            if (ownedSlot == null || ownedSlot.isEmpty)
                return;
            
            if (CheckPlaceableServer(inPosition,rotation))
            {
                // On success the order is: write the tile, remove one unit, then broadcast. The
                // casts require a server chunk.
                var newTile = SetUpAndPlaceTile(inPosition, rotation);
                var inventoryUpdate = InventoryUpdate.RemoveItem(ownedSlot, 1);
                owner.inventory.ApplyInventoryUpdate(inventoryUpdate);
                
                ((Map.Server.ChunkServer)newTile.chunk).Broadcast(NeoOpCode.C2WTileDataChanged, new TileDataUpdate((short)newTile.chunk.x,(short)newTile.chunk.y,newTile.tileData));
            }
            else
            {
                // The one-unit AddItem matches the unit OnAction removed locally after its own
                // check passed. The as-cast expects the owner to be a server Player.
                var inventoryUpdate = InventoryUpdate.AddItem(owner.inventory, this, 1);
                
                var message = new Neo.Networking.Message(NeoOpCode.W2CRemoveItemRequest, inventoryUpdate);
                (owner as Actors.Server.Player).Send(message);
            }
        }

        /// <summary>
        /// Scans the rotated collider footprint from pos in +x and +y, so size (2, 1) at (4, 7)
        /// checks (4, 7) and (5, 7). Cells without a blocking mask tile count as free. Any refusal
        /// makes the result false without stopping the scan, and a footprint of zero size returns
        /// true.
        /// </summary>
        private bool CheckPlaceable(Vector2Int pos, TileRotation rotation)
        {
            var isPlaceable = true;
            var size = tileAsset.GetRotatedColliderBlock(rotation);

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var colliderPosition = pos;
                    colliderPosition.x += x;
                    colliderPosition.y += y;

                    var blockingMaskTile = MapManager.Instance.map.GetBlockingMaskTile(colliderPosition);
                    if (blockingMaskTile != null)
                    {
                        if (!blockingMaskTile.IsPlacementAllowed(tileAsset))
                            isPlaceable = false;
                    }
                }
            }

            return isPlaceable;
        }
        
        
        /// <summary>
        /// Same scan as CheckPlaceable, but against the server map, so client and server can
        /// disagree when their maps differ.
        /// </summary>
        private bool CheckPlaceableServer(Vector2Int pos, TileRotation rotation)
        {
            var isPlaceable = true;
            var size = tileAsset.GetRotatedColliderBlock(rotation);

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var colliderPosition = pos;
                    colliderPosition.x += x;
                    colliderPosition.y += y;

                    var blockingMaskTile = Map.Server.MapManager.Instance.map.GetBlockingMaskTile(colliderPosition);
                    if (blockingMaskTile != null)
                    {
                        if (!blockingMaskTile.IsPlacementAllowed(tileAsset))
                            isPlaceable = false;
                    }
                }
            }

            return isPlaceable;
        }


        /// <summary>
        /// Maps the world position to its chunk and chunk-local cell and lets the chunk pick the
        /// layer for this tile asset. It returns the tile that SetTileAt creates so the caller can
        /// broadcast its data.
        /// </summary>
        private Map.Tile SetUpAndPlaceTile(Vector2Int position, TileRotation tileRotation)
        {
            Chunk chunk = Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(position);
            Vector2Int tilePositionInChunk = chunk.WorldPositionToTilePosition(position);
            return chunk.SetTileAt(tilePositionInChunk.x, tilePositionInChunk.y,
                chunk.GetPlaceableLayerForTileAsset(tileAsset), tileAsset, tileRotation);
        }
    }
}
