/*
 * Fishing rod that alternates between casting and reeling in on the server. The baits dictionary
 * tracks one live bait per actor. An actor's first use casts a bait onto water, and their next use
 * removes that bait from the dictionary and calls PlayerHit on it.
 */
using System.Collections.Generic;
using UnityEngine;
using Glade.Projectiles;
using Glade.Actors;
using Glade.Actors.Server;

namespace Glade.Items
{
    [CreateAssetMenu(fileName = "New Item", menuName = "Glade/Items/Item", order = 1)]
    public class FishingRodItemAsset : ItemAsset
    {
        public GameObject BaitPrefab;
        /// <summary>
        /// Held on the asset, so every actor using this rod asset shares one dictionary, keyed by
        /// actor.
        /// </summary>
        private Dictionary<Actor, FishingBait> baits = new Dictionary<Actor, FishingBait>();
        public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
        {
            return true;
        }

        public override void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
        {
            // The next use after a cast pulls the bait in.
            if (baits.Remove(owner, out FishingBait bait))
            {
                bait.PlayerHit();
                return;
            }
            // Floors the target position to its tile cell, e.g. (3.7, -0.2) gives (3, -1). A cast
            // needs a tile that has the Water state.
            var blockingMaskTile = Map.Server.MapManager.Instance.map.GetBlockingMaskTile(new Vector2Int(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y)));
            if (blockingMaskTile == null || !blockingMaskTile.HasState(Map.BlockingMaskTile.BlockedState.Water))
                return;
            bait = Instantiate(BaitPrefab, position, Quaternion.identity).GetComponent<FishingBait>();
            bait.SetOwner(owner);
            baits[owner] = bait;
        }

        public override void OnEquip(Actor owner)
        {
            base.OnEquip(owner);
        }

        public override void OnUnEquip(Actor owner)
        {
            base.OnUnEquip(owner);
        }
    }
}
