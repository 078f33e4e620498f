using Glade.Map;
using Glade.Projectiles;
using UnityEngine;

namespace Glade
{
    public static class DamageCalculator
    {
        /// <summary>
        /// A random value in damageMin..damageMax (both inclusive). A projectile of a lower material
        /// tier than the target does no damage. Each of the target's modifiers for the projectile's
        /// damage type then scales the result.
        /// </summary>
        public static int CalculateDamage(ProjectileAsset asset, IDamageable target)
        {
            if (asset.materialTier < target.MaterialTier)
                return 0;

            float damage = Random.Range(asset.damageMin, asset.damageMax + 1);
            if (target.DamageModifiers != null)
            {
                foreach (DamageModifier modifier in target.DamageModifiers)
                {
                    if (modifier.damageType == asset.damageType)
                        damage *= modifier.multiplier;
                }
            }
            return Mathf.Max(0, Mathf.RoundToInt(damage));
        }
    }
}
