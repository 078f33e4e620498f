/*
 * Buff that adds amount to the target's health, capped at HealthMax.
 */
using Glade.Actors.Client;
using Glade.Client;
using UnityEngine;

namespace Glade.Buffs
{
    [CreateAssetMenu(fileName = "New HealBuff", menuName = "Glade/Buff", order = 1)]
    public class InstantHealBuff : BuffAsset
    {

        public override bool ApplyBuff(IBuffable buffable, float amount)
        {
            // Returns false only for a positive heal on a target already at full health; a
            // negative amount passes both checks and lowers health.
            if(amount > 0 && buffable.Health == buffable.HealthMax)
            {
                return false;
            }

            // Clamp example: Health 90, HealthMax 100 and amount 25 give amount 10 and health 100.
            if(buffable.Health + amount > buffable.HealthMax)
            {
                amount = buffable.HealthMax - buffable.Health;
            }

            // The short cast drops any fraction, so 90 + 2.5 stores 92.
            buffable.SetHealth((short)(buffable.Health + amount));

            return true;
        }
    }
}
