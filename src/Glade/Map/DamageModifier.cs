using System;

namespace Glade.Map
{
    /// <summary>
    /// Scales the damage a target takes from one damage type, e.g. 2 for double, 0 for immune.
    /// </summary>
    [Serializable]
    public class DamageModifier
    {
        public DamageType damageType;
        public float multiplier = 1f;
    }
}
