/*
 * Twelve damage kinds, from physical and tool hits to elemental ones; Melee is 0.
 */
namespace Glade
{
    public enum DamageType
    {
        Melee,
        Pickaxe,
        Axe,
        Slashing,
        Piercing,
        Crushing,
        Fire,
        Ice,
        Water,
        Earth,
        Lightning,
        Shadow,
    }
}
