/*
 * Tileset holds the texture, its pixels per unit and the material for a set of tiles, and on
 * enable it assigns the texture to the material when both are set.
 */
using UnityEngine;

namespace Glade.Map
{
    [CreateAssetMenu(fileName = "New Tileset", menuName = "Glade/Tileset", order = 1)]
    public class Tileset : ScriptableObject
    {
        public Texture2D Texture;
        public int pixelsPerUnit = 16;
        public Material material;
        public bool Dirty;

        public TileCatalog tileCatalog;

        public Vector2 tiles
        {
            // Tile counts per axis via integer division; a 256 by 128 texture at 16 pixels per
            // unit gives (16, 8).
            get { return new Vector2(Texture.width / pixelsPerUnit, Texture.height / pixelsPerUnit); }
        }

        void OnEnable()
        {
            if (material != null && Texture != null)
                material.mainTexture = Texture;
        }
    }

}
