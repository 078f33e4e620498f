/*
 * Holds six integer attributes and combines two sets field by field into a new set. The operands
 * are left unchanged.
 */
using System;

namespace Glade
{
    /// <summary>
    /// Actor and armor attributes. A value type: Add and Remove return a new set.
    /// </summary>
    [Serializable]
    public struct Stats
    {
        public int Health;
        public int Mana;
        public int ArmorClass;
        public int Strength;
        public int Agility;
        public int Speed;

        public Stats Add(Stats other)
        {
            return Combine(other, 1);
        }

        public Stats Remove(Stats other)
        {
            return Combine(other, -1);
        }

        /// <summary>
        /// With sign 1 each field adds and with -1 each subtracts, with no clamping. For example,
        /// Health 10 Remove Health 3 gives 7, and Health 2 Remove 5 gives -3. Remove after Add of
        /// the same set restores the start.
        /// </summary>
        private Stats Combine(Stats o, int sign)
        {
            return new Stats
            {
                Health = Health + sign * o.Health,
                Mana = Mana + sign * o.Mana,
                ArmorClass = ArmorClass + sign * o.ArmorClass,
                Strength = Strength + sign * o.Strength,
                Agility = Agility + sign * o.Agility,
                Speed = Speed + sign * o.Speed
            };
        }
    }
}
