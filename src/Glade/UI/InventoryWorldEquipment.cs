/*
 * Shows the equipped armor of an inventory as items placed on fixed slot backgrounds. Only filled
 * slots other than hair, face, naked chest and NONE get item UI. Later changes arrive through the
 * inventory's events; SetInventory subscribes to them and ResetInventory removes them.
 */
using System.Collections.Generic;
using Glade.Items;
using Glade.Items.Armor;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class InventoryWorldEquipment : InventoryWorld
    {
        public List<Image> PredefinedSlotBgs;

        /// <summary>
        /// The panel is visible while the inventory or an external inventory is open and hidden
        /// when closed. Any other state leaves it as it is.
        /// </summary>
        public override void SetVisibleState(IngameUIManager.InventoryState state)
        {
            if (state == IngameUIManager.InventoryState.Inventory
                || state == IngameUIManager.InventoryState.ExternalInventory)
            {
                canvas.enabled = true;
            }

            if (state == IngameUIManager.InventoryState.Closed)
            {
                canvas.enabled = false;
            }
        }


        /// <summary>
        /// Returns the index of the first non-null background whose rect contains the screen point,
        /// or -1 when none does.
        /// </summary>
        public override int GetGridCellAtPosition(Vector2 position)
        {
            int cell = -1;
            for (var i = 0; i < SlotBackgrounds.Count; i++)
            {
                if (SlotBackgrounds[i] != null &&
                    RectTransformUtility.RectangleContainsScreenPoint(SlotBackgrounds[i].rectTransform, position))
                {
                    return i;
                }
            }

            return cell;
        }

        public override void ResetInventory()
        {
            if (inventory != null)
            {
                // Listeners are removed before the inventory is dropped, so its events stop
                // reaching this view.
                inventory.OnItemCountChanged.RemoveListener(OnItemCountChanged);
                inventory.OnItemRemoved.RemoveListener(OnItemRemoved);
                inventory.OnItemIndexChanged.RemoveListener(OnItemIndexChanged);
                inventory.OnItemPickedUp.RemoveListener(OnItemPickedUp);

                if (itemUiDict == null) 
                    return;

                foreach (var item in itemUiDict)
                {
                    if (item.Value.gameObject != null) Destroy(item.Value.gameObject);
                }

                itemUiDict.Clear();
            }

            inventory = null;
        }

        public override void SetInventory(Inventory p_inventory)
        {
            // Setting the same inventory again returns early, which keeps the listeners from being
            // added twice.
            if (inventory != null && inventory == p_inventory) return;
            if (itemUiDict == null)
            {
                itemUiDict = new Dictionary<InventorySlot, InventorySlotWorld>();
            }

            inventory = p_inventory;

            Resources.Load<GameObject>("UI/Inventory/Item-Inventory");

            for (var index = 0; index < inventory.inventorySlots.Length; index++)
            {
                // Face, NONE, hair and naked chest slots, and any empty slot, get no item UI.
                if (index != (int) ArmorSlot.Face &&
                    index != (int) ArmorSlot.NONE &&
                    index != (int) ArmorSlot.Hair &&
                    index != (int) ArmorSlot.NakedChest &&
                    !inventory.inventorySlots[index].isEmpty)
                {
                    AddItem(inventory.inventorySlots[index]);
                    Debug.Log("Added Item " + inventory.inventorySlots[index].itemAsset.type + " " + index);
                }
            }

            inventory.OnItemCountChanged.AddListener(OnItemCountChanged);
            inventory.OnItemRemoved.AddListener(OnItemRemoved);
            inventory.OnItemIndexChanged.AddListener(OnItemIndexChanged);
            inventory.OnItemPickedUp.AddListener(OnItemPickedUp);
            // Rebuilds the layout at once so slot positions are current for the newly added items.
            LayoutRebuilder.ForceRebuildLayoutImmediate(InventoryRect);
        }

        public override Transform GetParentForIndex(int index)
        {
            // Backgrounds start at the Head slot: the Head index maps to background 0, and each
            // following armor index maps to the next background.
            return SlotBackgrounds[index - (int) ArmorSlot.Head].transform;
        }
    }
}
