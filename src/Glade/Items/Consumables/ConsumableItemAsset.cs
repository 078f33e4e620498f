/*
 * Consumable items that apply a list of buffs when used. The client path only plays the use sound.
 * The server path checks that the owner still holds the item and applies each buff in order. It
 * then removes one unit from the inventory and sends that inventory update to the owner if the
 * owner is a server Player.
 */
using Glade.Buffs;
using UnityEngine;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Map;
using Neo.Networking;
using System.Collections.Generic;
using Neo.Extensions;

namespace Glade.Items.Consumables
{
    /// <summary>
    /// One buff, paired with the amount passed to its ApplyBuff call.
    /// </summary>
    [System.Serializable]
    public class BuffElement
    {
        public BuffAsset buff;
        public float amount;
    }

    [CreateAssetMenu(fileName = "New Consumable", menuName = "Glade/Items/Consumables", order = 1)]
    public class ConsumableItemAsset : ItemAsset
    {
        public List<BuffElement> buffs; // holds a list of buffs given on consumption
        public GameObject visualEffect = null; // visual effect that might be played

        public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
        {
			if (sfx != null)
				sfx.PlayOneShot(owner.gameObject);

            return true;
        }

        public override void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
        {   
            bool success = true;

            // A count of zero stops the use before any buff is applied.
            if(owner.inventory.GetItemCount(this) == 0){
                return;
            }

            // With an empty buffs list the loop does nothing, success stays true, and one item is
            // still consumed.
            foreach (var buffElement in buffs)
            {
                if (!buffElement.buff.ApplyBuff(owner, buffElement.amount))
                {
                    // Only a failing first buff keeps the item; once a buff applied, it is used up.
                    success = buffElement != buffs[0];
                    break;
                }
            }

            if (!success)
            {
                return;
            }

            // Builds the removal of one unit and applies it locally; the same update object is
            // what gets sent to the client.
            var inventoryUpdate = InventoryUpdate.RemoveItem(owner.inventory, this, 1, -1);
            owner.inventory.ApplyInventoryUpdate(inventoryUpdate);

            if (owner is Glade.Actors.Server.Player)
                ((Glade.Actors.Server.Player)owner).Send(new Message(NeoOpCode.InventoryUpdate, inventoryUpdate));
        }

        public override void OnEquip(Actor owner)
        {
            base.OnEquip(owner);
        }

        public override void OnUnEquip(Actor owner)
        {
            base.OnUnEquip(owner);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
