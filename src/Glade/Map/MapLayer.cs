/*
 * A layer is a noise scale plus an ordered list of value bands, each mapping a min..max range to a
 * tile type. A band can carry a nested layer of its own as a DetailedElevation, stored in the same
 * list. The lookups scan bands in the order they were added and stop at the first match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map
{   
    [System.Serializable]
    public class MapLayer
    {
        public float scale;
        public List<Elevation> elevations;

        public MapLayer(float scale)
        {
            this.scale = scale;
            elevations = new List<Elevation>();
        }


        public void AddElevation(float min, float max, TileType type)
        {
            Elevation e = new Elevation(min, max, type);
            elevations.Add(e);
        }
        public void AddDetailedElevation(float min, float max, TileType type, MapLayer subTerrain)
        {
            DetailedElevation e = new DetailedElevation(min, max, type, subTerrain);
            elevations.Add(e);
        }

        public float GetValueForTileType(TileType type)
        {
            foreach (Elevation e in elevations)
            {
                if (type == e.type)
                {
                    // Returns the midpoint of the band: 0.4..0.8 gives 0.6. -2 means the type is
                    // not in this layer.
                    return (e.max + e.min) / 2;
                }
            }
            return -2;
        }
        /// <summary>
        /// Uses the same first-match scan as GetValueForTileType but only reports presence;
        /// GetNextLowerTileAsset uses it to locate a ground layer.
        /// </summary>
        public bool ContainsTileType(TileType type)
        {
            foreach (Elevation e in elevations)
            {
                if (type == e.type)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
