/*
 * Shows an external inventory's panel only while the ExternalInventory state is active, and hides
 * it when closed or while only the player's inventory is open.
 */
using Glade.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class InventoryWorldExternal : InventoryWorld
    {
        public override void SetVisibleState(IngameUIManager.InventoryState state)
        {
            if (state == IngameUIManager.InventoryState.ExternalInventory)
            {
                canvas.enabled = true;
            }

            if (state == IngameUIManager.InventoryState.Closed || state == IngameUIManager.InventoryState.Inventory)
            {
                canvas.enabled = false;
            }
        }
    }
}
