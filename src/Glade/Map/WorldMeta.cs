/*
 * Plain data holder for a world's name and integer seed.
 */
using UnityEngine;

namespace Glade.Map
{
    public class WorldMeta
    {
        public string name;
        public int seed;
    }
}
