/*
 * Buff that treats the target as a server-side Player and sends it to its base, always reporting
 * success.
 */
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Client;
using UnityEngine;

namespace Glade.Buffs
{
    public class TeleportHomeBuff : BuffAsset
    {
        public override bool ApplyBuff(IBuffable buffable, float amount)
        {
            (buffable as Glade.Actors.Server.Player).TeleportToBase();
            return true;
        }
    }
}
