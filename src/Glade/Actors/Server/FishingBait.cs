using UnityEngine;

namespace Glade.Actors.Server
{
    /// <summary>
    /// Holds the actor that owns this bait.
    /// </summary>
    public class FishingBait : MonoBehaviour
    {
        Glade.Actors.Actor owner;
        bool bitten;
        public void SetOwner(Glade.Actors.Actor owner)
        {
            this.owner = owner;
        }
        public void FishBite()
        {
            bitten = true;
        }

        /// <summary>
        /// Pulled in: with a fish biting, its owner gets a fish. The bait goes either way.
        /// </summary>
        public void PlayerHit()
        {
            if (bitten)
                ((Glade.Map.Server.ChunkServer)owner.chunk).SpawnItem(CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.Fish), 1, owner.Position);
            Destroy(gameObject);
        }
    }
}
