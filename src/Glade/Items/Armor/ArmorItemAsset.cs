/*
 * An item asset created from the editor menu that adds an armor slot, a sprite sheet, stats and a
 * hidesHair flag, which defaults to true.
 */
using UnityEngine;
using Glade.Actors;

namespace Glade.Items.Armor
{
    [CreateAssetMenu(fileName = "New Armor", menuName = "Glade/Items/Armor", order = 1)]
    public class ArmorItemAsset : ItemAsset
    {
        public ArmorSlot armorSlot;
        public Texture2D spriteSheet;
        public Stats stats;
        public bool hidesHair = true;
    }
}
