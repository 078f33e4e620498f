/*
 * Base component linking a scene object to its map Tile. Subclasses call the base SetTile first,
 * so the tile property is set before they use it.
 */
using UnityEngine;

using Physics = UnityEngine.Physics2D;

namespace Glade.Map
{
    public class TileWorld : MonoBehaviour
    {
        public Tile tile { get; private set; }
        public virtual void SetTile(Tile tile)
        {
            this.tile = tile;
        }

        public void Destroy()
        {

        }
    }
} // namespace Glade.Map
