using System.IO;
using System.Linq;
using Glade.Map;
using Neo.Packets;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Test helper that writes a desert map to disk in the server's chunk format.
    /// </summary>
    public static class Arena
    {
        /// <summary>
        /// Saves chunks 0..4 by -4..0 as the server saves them: sand on layer 0 and the given tiles, in
        /// world cells, on layer 1 (water replaces the sand).
        /// </summary>
        public static void Save(string folder, string mapName, params (int x, int y, TileType type)[] tiles)
        {
            Directory.CreateDirectory(Path.Combine(folder, mapName));
            // All 25 chunks are written, including those with no given tiles, so every chunk in
            // the area has a file.
            for (int cx = 0; cx <= 4; cx++)
                for (int cy = -4; cy <= 0; cy++)
                {
                    // The tiles array is indexed [layer, y, x] with 10 of each. The sand loop
                    // below fills only layer 0.
                    var data = new ChunkData { x = (short)cx, y = (short)cy, biome = Biome.Type.Desert, tiles = new TileData[10, 10, 10] };
                    for (int x = 0; x < 10; x++)
                        for (int y = 0; y < 10; y++)
                            data.tiles[0, y, x] = Cell(x, y, 0, TileType.DesertSand1);
                    // Floor division puts negative cells in the right chunk. For y = -3, -0.3
                    // floors to chunk -1, and the local y is -3 - (-10) = 7.
                    foreach (var t in tiles.Where(t => Mathf.FloorToInt(t.x / 10f) == cx && Mathf.FloorToInt(t.y / 10f) == cy))
                    {
                        // SandSeaFish goes on layer 0 and overwrites the sand cell there. Every
                        // other tile type goes on layer 1.
                        int z = t.type == TileType.SandSeaFish ? 0 : 1;
                        data.tiles[z, t.y - cy * 10, t.x - cx * 10] = Cell(t.x - cx * 10, t.y - cy * 10, z, t.type);
                    }
                    data.SaveToDisk(folder, mapName);
                }
        }

        /// <summary>
        /// Cells hold chunk-local coordinates. Health comes from the resource "Tiles/&lt;type
        /// name&gt;", so each type passed in needs a TileAsset at that path.
        /// </summary>
        static TileData Cell(int x, int y, int z, TileType type) =>
            new TileData { x = (byte)x, y = (byte)y, z = (byte)z, tileAssetId = (short)type, health = (short)Resources.Load<TileAsset>("Tiles/" + type).health };
    }
}
