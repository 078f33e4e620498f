/*
 * An armor item asset that adds one extra texture, a small sprite sheet.
 */
using Glade.Items.Armor;
using UnityEngine;

public class FaceItemAsset : ArmorItemAsset
{
    public Texture2D smallSpriteSheet;
}
