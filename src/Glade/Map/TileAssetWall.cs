/*
 * TileAssetWall is a TileAsset whose tiles also register in the chunk wall mask, and its
 * DirectionPrefabs give WallMaskTile a prefab for each detected edge direction.
 */
using UnityEngine;

namespace Glade.Map
{
    [CreateAssetMenu(fileName = "New Tile", menuName = "Glade/Tile/Wall", order = 1)]
    public class TileAssetWall : TileAsset
    {
        public GameObject[] DirectionPrefabs;
        [Tooltip("Doors are essentially walls, but they need different handling when it comes to prefab building and mesh setup")]
        public bool isDoor;
        public GameObject getDirectionPrefab(EdgeDirection direction)
        {
            // Indexed by the EdgeDirection value, so the array order must follow that enum.
            return DirectionPrefabs[(int)direction];
        }
        /// <summary>
        /// When false, WallMaskTile leaves the rendered prefab unchanged.
        /// </summary>
        public bool HasDirectionPrefabs = true;

    }
}
