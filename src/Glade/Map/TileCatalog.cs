/*
 * TileCatalog resolves TileAssets in two ways: by TileType, used as a direct index into Tiles, or
 * by a short id that uniqueIds first maps to a TileType.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map
{
    public class TileCatalog : ScriptableObject
    {
        public List<TileAsset> Tiles;
        public List<TileAsset> AnimatedTiles;

        public List<TileType> uniqueIds;
        public int maxId;

        public TileAsset GetAssetOfType(TileType type)
        {
            // Tiles must be ordered by TileType value.
            return Tiles[(int)type];
        }
        public TileAsset GetAssetOfId(short id)
        {
            return Tiles[(int)uniqueIds[id]];
        }
    }
}
