/*
 * Plain value record of an edge at integer coordinates x, y, with its side combination and
 * dominant elevation.
 */
namespace Glade.Map.Server
{
    public struct Edge
    {
        public Elevation dominantElevation;
        public int x;
        public int y;
        public EdgeDirection direction;
    }
}
