/*
 * Checks game rules that need no network: the shape of friend codes, seeded noise maps, and how a
 * map layer maps a tile type back to a value.
 */
using System.Linq;
using Glade.Helper;
using Glade.Map;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class RulesTests
    {
        [Fact]
        public void FriendCodesAreSixCharactersFromTheAllowedSet()
        {
            for (int i = 0; i < 50; i++)
            {
                var code = FriendCodeGenerator.Generate();
                Assert.Equal(6, code.Length);
                // Every character of each of the 50 sampled codes must come from the listed set.
                Assert.All(code, c => Assert.Contains(c, "123456789ABCDEFGHKLMNPQRTUVXY"));
            }
        }

        [Fact]
        public void NoiseMapRepeatsForASeedAndStaysInRange()
        {
            var a = NoiseMap.Generate(-20, 7, 10, 10, 25f, 4242);
            var b = NoiseMap.Generate(-20, 7, 10, 10, 25f, 4242);
            var c = NoiseMap.Generate(-20, 7, 10, 10, 25f, 4243);
            // The same seed must give identical maps and the next seed a different one, with every
            // value between 0 and 1.
            Assert.Equal(a.Cast<float>(), b.Cast<float>());
            Assert.NotEqual(a.Cast<float>(), c.Cast<float>());
            Assert.All(a.Cast<float>(), v => Assert.InRange(v, 0f, 1f));
        }

        [Fact]
        public void ALayerMapsATileTypeBackToTheMiddleOfItsBand()
        {
            var layer = new MapLayer(10f);
            layer.AddElevation(0f, 0.45f, TileType.SandDesert);
            layer.AddElevation(0.45f, 1f, TileType.SandCloseToWater);
            // The band from 0.45 to 1 has its middle at (0.45 + 1) / 2 = 0.725, compared to 4
            // decimals.
            Assert.Equal(0.725f, layer.GetValueForTileType(TileType.SandCloseToWater), 4);
        }
    }
}
