/*
 * Base buff asset whose ApplyBuff does nothing and reports success unless overridden.
 */
using UnityEngine;

namespace Glade.Buffs
{
    public class BuffAsset : ScriptableObject
    {
        public virtual bool ApplyBuff(IBuffable buffable, float amount)
        {
            return true;
        }
    }
}
