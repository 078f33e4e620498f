using UnityEngine;
using Glade.Projectiles;
using Glade.Actors;

namespace Glade.Items
{
    [CreateAssetMenu(fileName = "New Item", menuName = "Glade/Items/Item", order = 1)]
    public class FishingRodItemAsset : ItemAsset
    {
        public GameObject BaitPrefab;
        public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
        {
            bool result = true;

            return result;
        }

        public override void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
        {
            return;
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
