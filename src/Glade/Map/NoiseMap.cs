/*
 * Fills a width-by-height grid, indexed [column, row], with Perlin noise sampled at (x + column) /
 * scale and (y + row) / scale, shifted by seed on both axes and clamped to 0..1.
 */
using UnityEngine;


namespace Glade.Map
{
    public class NoiseMap
    {
        public static float[,] Generate(int x, int y, int width, int height, float scale, int seed)
        {
            float[,] noise = new float[width, height];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    float sampleX = (x + j) / scale;
                    float sampleY = (y + i) / scale;
                    float pointNoise = Mathf.PerlinNoise(sampleX + seed, sampleY + seed);
                    noise[j, i] = Mathf.Clamp01(pointNoise);
                }
            }

            return noise;

        }
    }
}
