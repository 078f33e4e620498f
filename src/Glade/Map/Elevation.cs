/*
 * Maps a height range to a TileType. The plain Elevation returns its own type everywhere.
 * DetailedElevation builds a per-chunk noise map in InitializeElevation, which must run before
 * GetTileAssetType. It then returns the type of the first sub-terrain elevation whose inclusive
 * min..max range holds the cell's noise, falling back to its own type.
 */
namespace Glade.Map
{
    /// <summary>
    /// used to define values for elevation & typeing to a tile
    /// </summary>
    [System.Serializable]
    public class Elevation
    {
        public float min;
        public float max;
        public TileType type;
        public Elevation(float min, float max, TileType type)
        {
            this.min = min;
            this.max = max;
            this.type = type;
        }

        public virtual void InitializeElevation(Chunk chunk)
        {
        }

        public virtual TileType GetTileAssetType(int x, int y)
        {
            return type;
        }
    }

    [System.Serializable]
    public class DetailedElevation : Elevation
    {
        MapLayer subTerrain;
        float[,] noiseMap;
        public DetailedElevation(float min, float max, TileType type, MapLayer subTerrain) : base(min, max, type)
        {
            this.subTerrain = subTerrain;
        }
        public override void InitializeElevation(Chunk chunk)
        {
            noiseMap = NoiseMap.Generate(chunk.x * Chunk.width, chunk.y * Chunk.height, Chunk.width, Chunk.height, subTerrain.scale, chunk.map.seed);
        }

        public override TileType GetTileAssetType(int x, int y)
        {
            // The noise map is indexed row first, so y comes before x.
            float noise = noiseMap[y, x];
            for (int i = 0; i < subTerrain.elevations.Count; i++)
            {
                Elevation elevation = subTerrain.elevations[i];

                if (noise >= elevation.min && noise <= elevation.max)
                    return elevation.type;
            }
            return type;
        }
    }
}
