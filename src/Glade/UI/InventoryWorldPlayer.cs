/*
 * Shows the player's inventory either in full or as a hotbar only, and marks the owner's selected
 * slot by swapping slot background sprites. SetOwner ties the view to an actor and subscribes to
 * its selection events. OnDestroy and any later SetOwner call unsubscribe them. The hotbar is
 * shown exactly when the full inventory is closed.
 */
using Glade.Actors;
using Glade.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class InventoryWorldPlayer : InventoryWorld
    {
        Actor owner;

        [HideInInspector]
        public bool HotbarOnly;

        [Header("Visual Style Settings")]
        public Color defaultColor;

        public Color selectedColor;
        public Sprite defaultSlot;
        public Sprite selectedSlot;

        public override void SetInventory(Inventory p_inventory)
        {
            base.SetInventory(p_inventory);
            if (!HotbarOnly) return;
            // Labels hotbar slots with (i + 1) % 10, so slot 0 reads 1, slot 8 reads 9 and slot 9
            // reads 0. This relies on owner, which SetOwner assigns before calling this method.
            for (int i = 0; i < owner.hotbarSlots; i++)
            {
                SlotBackgrounds[i].gameObject.GetComponentInChildren<TMP_Text>()
                    .SetText(((i + 1) % 10).ToString());
            }
        }

        void SetDefaultColor(int slotIndex)
        {
            SlotBackgrounds[slotIndex].sprite = defaultSlot;
        }

        void SetSelectedColor(int slotIndex)
        {
            SlotBackgrounds[slotIndex].sprite = selectedSlot;
        }

        public void SetOwner(Actor newOwner)
        {
            // Staying subscribed to the old owner's events would keep updating this view for an
            // actor it no longer shows.
            if (owner != null)
            {
                owner.SelectedItemSlotWillChange -= SetDefaultColor;
                owner.SelectedItemSlotChanged -= SetSelectedColor;
            }

            owner = newOwner;
            SetInventory(owner.inventory);

            // Marks the slot that is selected right now, because the subscribed events only cover
            // later changes.
            SetSelectedColor(owner.inventoryIndex);

            owner.SelectedItemSlotWillChange += SetDefaultColor;
            owner.SelectedItemSlotChanged += SetSelectedColor;

            // A hotbar can't be interacted with, is constrained to hotbarSlots in its grid, and
            // hides every background past that count.
            if (HotbarOnly)
            {
                interactable = false;
                gridLayout.constraintCount = owner.hotbarSlots;
                for (int i = owner.hotbarSlots; i < SlotBackgrounds.Count; i++)
                {
                    SlotBackgrounds[i].gameObject.SetActive(false);
                }
            }
        }

        void OnDestroy()
        {
            if (owner != null)
            {
                owner.SelectedItemSlotWillChange -= SetDefaultColor;
                owner.SelectedItemSlotChanged -= SetSelectedColor;
            }
        }

        public override void SetVisibleState(IngameUIManager.InventoryState state)
        {
            // Hotbar visibility is the reverse of the full inventory's: it is hidden while any
            // inventory is open and shown when closed.
            if (HotbarOnly)
            {
                if (state == IngameUIManager.InventoryState.Inventory
                    || state == IngameUIManager.InventoryState.ExternalInventory)
                {
                    canvas.enabled = false;
                }

                if (state == IngameUIManager.InventoryState.Closed)
                {
                    canvas.enabled = true;
                }
            }
            else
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
        }
    }
}
