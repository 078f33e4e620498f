/*
 * Ordered material tiers from None, which is 0, up to Diamond, which is 8.
 */
namespace Glade
{
    public enum MaterialTier
    {
        None,
        Wood,
        Stone,
        Copper,
        Iron,
        Silver,
        Gold,
        Platin,
        Diamond
    }
}
