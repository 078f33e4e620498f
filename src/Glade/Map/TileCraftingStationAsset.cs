/*
 * A crafting-station asset lists its recipes. When its prefab is built, it adds an interaction
 * collider and a TileCraftingStationWorld script that receives this asset.
 */
using Glade.Actors;
using Glade.Crafting;
using Glade.Items;
using Glade.Map.Client;
using SubjectNerd.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map
{
    [CreateAssetMenu(fileName = "New Crafting Station Tile", menuName = "Glade/Tile/Crafting Station Tile", order = 1)]
    public class TileCraftingStationAsset : TileAsset
    {
        [Reorderable]
        public List<RecipeAsset> recipes;

        public float triggerRadius;


        public override void AddTileSpecificComponents(GameObject gameObject)
        {
            base.AddTileSpecificComponents(gameObject);
            GameObject child = new GameObject("InteractableCollider");
            child.transform.SetParent(gameObject.transform);
            child.transform.position = Vector3.zero;
            child.layer = LayerMask.NameToLayer("Interactable");
            // The box takes the first frame's size and is offset by half of it, so it spans up and
            // to the right from the object's origin, like the tile quad.
            BoxCollider2D childBox = child.AddComponent<BoxCollider2D>();
            childBox.size = this.frames[0].size;
            childBox.offset = this.frames[0].size / 2f;
            TileCraftingStationWorld worldScript = gameObject.GetComponent<TileCraftingStationWorld>();
            // An existing TileCraftingStationWorld on the prefab is reused instead of adding a
            // second one.
            if (worldScript == null)
                worldScript = gameObject.AddComponent<TileCraftingStationWorld>();

            worldScript.SetAsset(this);


        }

    }
}
