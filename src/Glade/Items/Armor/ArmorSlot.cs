/*
 * Armor equipment slots, with NONE first as the default value 0.
 */
namespace Glade.Items.Armor
{
    public enum ArmorSlot
    {
        NONE,
        Face,
        Hair,
        Head,
        Chest,
        Arms,
        Legs,
        Shield,
        NakedChest
    }
}
