/*
 * Handles world items on the server: pickups are detected through a 2D trigger, and items that
 * land on water are removed. Setup adds physics components before the shared setup. Items in the
 * WorldAppear state start uncollectable with a disabled collider, until OnCollectPossible turns
 * both on. A valid trigger overlap hands the pickup to the item's server chunk.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using Glade.Actors;
using Glade.Actors.Server;
using Glade.Map.Server;
using Glade.Map;

namespace Glade.Items.Server
{
    public class ItemWorldServer : ItemWorld
    {
        public override void Setup(ItemAsset item, SerializedItem serializedItem)
        {
            // The body has no gravity and is fully frozen, so it never moves under physics but
            // still gives the trigger a rigidbody to report overlaps with.
            Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0.0f;
            rb.constraints = RigidbodyConstraints2D.FreezeAll;

            BoxCollider2D boxColliderItem = gameObject.AddComponent<BoxCollider2D>();
            boxColliderItem.isTrigger = true;
            // Offsetting by half the size puts the box's corner on the origin: a collider of (1,
            // 2) gets offset (0.5, 1) and spans 0..1 by 0..2.
            boxColliderItem.offset = 0.5f * item.collider;
            boxColliderItem.size = item.collider;
            if (serializedItem.itemData.state == ItemData.State.WorldAppear)
            {
                boxColliderItem.enabled = false;
            }
            else
            {
                boxColliderItem.enabled = true;
                collectable = true;
            }

            collider = boxColliderItem;
            
            base.Setup(item, serializedItem);
        }

        protected void OnTriggerEnter2D(Collider2D collision)
        {
            if (!collectable) return;

            Player player = collision.GetComponent<Player>(); 
            if (player == null) return;

            // Dead players are ignored, and so are players whose inventory can't take the whole
            // count; no partial pickup happens here.
            if (((!player.HasState(Actor.State.Death)) && player.inventory.getMaximumRemainingCapacity(collectableAsset) >= count))
            {
                if (jumpAnimate)
                {
                    // While jumpAnimate is set, the actor stored in ActorId is refused; an ActorId
                    // of -1 lets every player through.
                    if (serializedItem.itemData.ActorId != -1)
                    {
                        if (player.id == serializedItem.itemData.ActorId)
                        {
                            return;
                        }
                    }
                }
                (serializedItem.chunk as ChunkServer).PickupItem(serializedItem, player);
                // Clearing collectable keeps a second overlap from picking the item up again.
                collectable = false;
            }
        }

        protected override void OnCollectPossible()
        {
            base.OnCollectPossible();
            collectable = true;
            collider.enabled = true;
        }

        protected override void OnJumpDone()
        {
            base.OnJumpDone();
        }

        protected override void CheckTileOn()
        {
            // The start position's x is rounded and its y floored to choose the tile. If that tile
            // falls outside the item's own chunk, the chunk is looked up from the map and the tile
            // is recomputed there.
            Vector2Int tilePos = serializedItem.chunk.WorldPositionToTilePosition(Mathf.RoundToInt(startPos.x), Mathf.FloorToInt(startPos.y));
            Chunk chunkToBlock = serializedItem.chunk;
            if (tilePos.x >= Chunk.width || tilePos.x < 0 || tilePos.y >= Chunk.height || tilePos.y < 0)
            {
                chunkToBlock = MapManager.Instance.map.GetChunkFromWorldPosition(Mathf.RoundToInt(startPos.x), Mathf.FloorToInt(startPos.y));
                tilePos = chunkToBlock.WorldPositionToTilePosition(Mathf.RoundToInt(startPos.x), Mathf.FloorToInt(startPos.y));
            }

            if ((chunkToBlock.blockingMask[tilePos.x, tilePos.y].blockedState & BlockingMaskTile.BlockedState.Water) == BlockingMaskTile.BlockedState.Water)
            {
                // The kill reason is written before DeleteItem runs, and the item is deleted
                // through its own chunk even when the water tile lies in another.
                serializedItem.itemData.killReason = ItemData.KillReason.WaterDrown;
                (serializedItem.chunk as ChunkServer).DeleteItem(serializedItem);

            }

        }
    }
}
