/*
 * Defines an NPC spawner tile asset, adding only a flag for being blocked by light.
 */
using Glade.Actors;
using UnityEngine;

namespace Glade.Map
{
    [CreateAssetMenu(fileName = "New NPC Spawner Tile", menuName = "Glade/Tile/NPC Spawner Tile", order = 1)]
    public class TileNpcSpawnerAsset : TileAsset
    {
        public bool BlockedByLight;
    }
}
