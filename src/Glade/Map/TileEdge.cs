using System;
using UnityEngine;

namespace Glade.Map
{
    /// <summary>
    /// stores which asset is used for an edge and the edge direction
    /// </summary>
    [Serializable]
    public class TileEdge
    {
        /// <summary>
        /// edge asset for that certain tile
        /// </summary>
        public TileEdgeAsset edgeTileAsset;
        /// <summary>
        /// in game direction
        /// </summary>
        public EdgeDirection direction;

    }
}
