/*
 * Equipment inventory where each armor slot type owns exactly one slot, at the index given by its
 * ArmorSlot enum value. Adding items, capacity lookups and validation all map an armor item to its
 * slot through GetSlotOfArmorType, and non-armor items are turned away. ValidateInventoryUpdate is
 * the gate for incoming inventory updates. It returns the update, sometimes with an index
 * rewritten to the armor slot so both sides place the item in the same slot, or null to reject it.
 * A parallel disabledSlots array marks slots using the same indices.
 */
using System;
using UnityEngine;
using Glade;
using Glade.Actors;
using Glade.Items.Armor;
using Glade.Client;

namespace Glade.Items
{
    public class InventoryEquipment : Inventory
    {
        /// <summary>
        /// Same length and indexing as inventorySlots; entries start as false, meaning enabled.
        /// </summary>
        private bool[] disabledSlots;

        /// <summary>
        /// Builds the inventory from saved data, using the width and height stored in it. Each
        /// saved entry writes its asset and count straight into the slot at its index.
        /// </summary>
        public InventoryEquipment(Actor actor, InventoryData inventoryData) : base(actor, inventoryData)
        {
            this.actor = actor;
            width = inventoryData.width;
            height = inventoryData.height;
            // Called before any slots are created, because each new InventorySlot invokes
            // inventory.OnItemPickedUp in its constructor.
            SetupEvents();

            // initialize slots / items in inventory
            inventorySlots = new InventorySlot[width * height];
            for (int i = 0; i < width * height; i++)
            {
                // Every slot starts empty with count 0 before the saved entries fill some of them
                // in.
                inventorySlots[i] = new InventorySlot(null, 0, i, this);
            }

            // These direct field writes bypass SetAsset, so no pickup or count events fire for
            // loaded items.
            foreach (InventoryItemData entry in inventoryData.items)
            {
                inventorySlots[entry.index].itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(entry.itemAssetId);
                inventorySlots[entry.index].count = entry.count;
            }

            disabledSlots = new bool[inventorySlots.Length];

            // A missing NetworkManager instance is taken to mean this code runs on the server.
            IsServer = NetworkManager.Instance == null;
        }

        /// <summary>
        /// Ignores the passed height and width and sizes the grid as one row with one column per
        /// ArmorSlot value; five enum values would give width 5 and height 1. Passed slots are used
        /// as they are.
        /// </summary>
        public InventoryEquipment(Actor actor, int height, int width, InventorySlot[] p_inventorySlots = null) : base(actor, height, width, p_inventorySlots)
        {
            this.actor = actor;
            int armorSlotsCount = Enum.GetValues(typeof(ArmorSlot)).Length;

            this.width = armorSlotsCount;
            this.height = 1;
            SetupEvents();

            // initialize slots / items in inventory
            if (p_inventorySlots == null)
            {
                inventorySlots = new InventorySlot[armorSlotsCount];
                for (int i = 0; i < armorSlotsCount; i++)
                {
                    inventorySlots[i] = new InventorySlot(null, 0, i, this);
                }
            }
            else
            {
                inventorySlots = p_inventorySlots;
            }

            // Sized to whichever slot array is in use, including one passed in by the caller.
            disabledSlots = new bool[inventorySlots.Length];

            IsServer = NetworkManager.Instance == null;
        }

        public bool IsSlotDisabled(InventorySlot slot)
        {
            // slot.index must lie within the bounds of disabledSlots.
            return disabledSlots[slot.index];
        }

        public void SetSlotDisabledByArmorType(ArmorSlot type, bool disabled)
        {
            int index = GetSlotOfArmorType(type).index;
            disabledSlots[index] = disabled;
        }

        /// <summary>
        /// Returns the armor slot only when it already holds this same asset below maxStacks. An
        /// empty slot, a full slot or a non-armor item gives null.
        /// </summary>
        public override InventorySlot GetUnfilledSlotOfType(ItemAsset itemAsset)
        {
            if (!(itemAsset is ArmorItemAsset))
                return null;

            var armorItem = (ArmorItemAsset)itemAsset;

            var correctSlot = GetSlotOfArmorType(armorItem.armorSlot);
            if (!correctSlot.isEmpty && correctSlot.itemAsset == itemAsset && correctSlot.count < itemAsset.maxStacks)
            {
                return correctSlot;
            }

            return null;
        }

        /// <summary>
        /// Places armor only in its own slot and ignores preferredIndex. An empty slot gets a new
        /// InventorySlot holding the item. An occupied slot grows when the combined count fits:
        /// with maxStacks 5, holding 3 and adding 2 succeeds, while holding 3 and adding 3 returns
        /// false.
        /// </summary>
        protected override bool AddItemToInventory(ItemAsset item, int count, int preferredIndex = -1)
        {
            if (!(item is ArmorItemAsset))
                return false;

            var armorItem = (ArmorItemAsset)item;
            int correctIndex = GetSlotOfArmorType(armorItem.armorSlot).index;

            if (inventorySlots[correctIndex].isEmpty)
            {
                Debug.Log("filling spare spot at pos " + correctIndex);
                var newSlot = new InventorySlot(item, count, correctIndex, this);
                inventorySlots[correctIndex] = newSlot;
                return true;
            }
            else
            {
                var currentSlot = inventorySlots[correctIndex];
                if (currentSlot.count + count <= item.maxStacks)
                {
                    Debug.Log("filling unfilled slot of same type at pos " + correctIndex);
                    currentSlot.SetCount(currentSlot.count + count);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates whose target is neither Tile nor Actor, and states not listed below, fall
        /// through and are returned unchanged at the end.
        /// </summary>
        public override InventoryUpdate ValidateInventoryUpdate(InventoryUpdate inventoryUpdate)
        {
            Debug.Log($"Validating Inventory Update{inventoryUpdate.target} EquipmentSpecific");
            switch (inventoryUpdate.state)
            {
                case InventoryUpdate.State.Add:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        ItemAsset itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);

                        if (!(itemAsset is ArmorItemAsset))
                            return null;

                        var armorItemAsset = (itemAsset as ArmorItemAsset);
                        var armorCorrespondingSlot = GetSlotOfArmorType(armorItemAsset.armorSlot);

                        // setting incoming index to the one the item is actually placed in the equipment inventory
                        // so we don't lose data between server and client
                        if (IsValidSlotIndex(inventoryUpdate.index) && inventorySlots[inventoryUpdate.index] == armorCorrespondingSlot)
                        {
                            // When the incoming index already names the armor slot, the whole
                            // count must fit. For example, maxStacks 1 with the slot already
                            // filled gives capacity 0 and rejects the update.
                            if (getMaximumRemainingCapacity(itemAsset) >= inventoryUpdate.count)
                            {
                                return inventoryUpdate;
                            }
                            else
                                return null;
                        }


                        // Otherwise an occupied slot must have room for the count. An empty slot
                        // passes here without that check, and the index is then rewritten to the
                        // armor slot.
                        if (!armorCorrespondingSlot.isEmpty && getMaximumRemainingCapacity(itemAsset) < inventoryUpdate.count)
                        {
                            Debug.Log("Validation failed");
                            return null;
                        }

                        inventoryUpdate.index = (short)armorCorrespondingSlot.index;
                        return inventoryUpdate;
                    }
                    break;
                case InventoryUpdate.State.Remove:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);

                        if (!(itemAsset is ArmorItemAsset))
                            return null;

                        // Rejects the update if GetSlotOfType finds no slot for the item or that
                        // slot holds fewer than the count to remove.
                        var targetSlot = GetSlotOfType(itemAsset);

                        if (targetSlot == null || targetSlot.count < inventoryUpdate.count)
                            return null;

                        return inventoryUpdate;
                    }
                    break;
                case InventoryUpdate.State.Replace:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                        // Only the source index is range-checked. The destination is always
                        // rewritten to the armor slot of the incoming item named by itemId_2.
                        if (!IsValidSlotIndex(inventoryUpdate.index))
                            return null;
                        var currentSlot = inventorySlots[inventoryUpdate.index];
                        var newItemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId_2);

                        if (!(newItemAsset is ArmorItemAsset))
                            return null;

                        var armorItemAsset = (newItemAsset as ArmorItemAsset);
                        var armorCorrespondingSlot = GetSlotOfArmorType(armorItemAsset.armorSlot);

                        inventoryUpdate.newIndex = (short)armorCorrespondingSlot.index;
                        return inventoryUpdate;
                    }
                    break;
                case InventoryUpdate.State.ChangeIndex:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        ItemAsset itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);

                        if (!(itemAsset is ArmorItemAsset))
                            return null;

                        var armorItemAsset = (itemAsset as ArmorItemAsset);
                        var armorCorrespondingSlot = GetSlotOfArmorType(armorItemAsset.armorSlot);

                        // A move is accepted only when it targets the item's own armor slot.
                        if (IsValidSlotIndex(inventoryUpdate.newIndex) && inventorySlots[inventoryUpdate.newIndex] == armorCorrespondingSlot)
                        {
                            return inventoryUpdate;
                        }
                        else
                            return null;
                    }
                    break;
                case InventoryUpdate.State.SwapIndex:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                        var otherItemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId_2);

                        if (!(itemAsset is ArmorItemAsset) || !(otherItemAsset is ArmorItemAsset))
                            return null;

                        var armorItemAsset = (itemAsset as ArmorItemAsset);
                        var thisCorrespondingSlot = GetSlotOfArmorType(armorItemAsset.armorSlot);

                        var otherArmorItemAsset = (otherItemAsset as ArmorItemAsset);
                        var otherCorrespondingSlot = GetSlotOfArmorType(otherArmorItemAsset.armorSlot);

                        // A swap must leave each item in its own armor slot. The other item must
                        // currently sit in this item's slot, and this item in the other's.
                        if ((GetSlotOfType(otherItemAsset) == thisCorrespondingSlot) && (GetSlotOfType(itemAsset) == otherCorrespondingSlot))
                        {
                            return inventoryUpdate;
                        }
                        else
                            return null;
                    }
                    break;
                case InventoryUpdate.State.SplitStack:
                    if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        ItemAsset targetItemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                        // Both indices are checked first so the array reads below stay in range.
                        if (!IsValidSlotIndex(inventoryUpdate.index) || !IsValidSlotIndex(inventoryUpdate.newIndex))
                            return null;
                        var targetItemInventorySlot = inventorySlots[inventoryUpdate.index];
                        var targetNewInventorySlot = inventorySlots[inventoryUpdate.newIndex];

                        // if force server updating is enabled we need this to not get irregularities
                        // because of the fact we are not working on a copy of the inventory on the client
                        if (GetCorrectSlotForItem(targetItemInventorySlot) != targetNewInventorySlot)
                            return null;

                        // A null source slot, or one holding fewer items than the split count,
                        // rejects the split.
                        if (targetItemInventorySlot == null || targetItemInventorySlot.count < inventoryUpdate.count)
                            return null;

                        // The destination must be empty or already hold the same asset as itemId.
                        if (targetNewInventorySlot != null)
                        {
                            if (!targetNewInventorySlot.isEmpty)
                            {
                                if (targetNewInventorySlot.itemAsset != targetItemAsset)
                                    return null;
                            }
                        }

                        return inventoryUpdate;
                    }
                    break;
            }
            return inventoryUpdate;
        }

        private bool IsValidSlotIndex(int index)
        {
            return index >= 0 && index < inventorySlots.Length;
        }

        public override Inventory.TargetInventoryType GetInventoryType()
        {
            return Inventory.TargetInventoryType.Equipment;
        }

        public InventorySlot GetSlotOfArmorType(ArmorSlot armorSlot)
        {
            // Relies on slot order matching the enum, since the armor slot value is used directly
            // as the array index.
            return inventorySlots[(int)armorSlot];
        }

        public override InventorySlot GetCorrectSlotForItem(InventorySlot originalSlot)
        {
            // Non-armor items have no equipment slot and give null.
            if (originalSlot.itemAsset is ArmorItemAsset)
            {
                ArmorItemAsset itemAsset = originalSlot.itemAsset as ArmorItemAsset;
                return GetSlotOfArmorType(itemAsset.armorSlot);
            }
            else
                return null;
        }

        /// <summary>
        /// Capacity comes from the single armor slot. With maxStacks 5, a slot holding 3 of the
        /// same item gives 2 and an empty slot gives 5. A different item, or a non-armor asset,
        /// gives 0.
        /// </summary>
        public override int getMaximumRemainingCapacity(ItemAsset itemAsset)
        {
            if (!(itemAsset is ArmorItemAsset))
                return 0;

            var armorItemAsset = (ArmorItemAsset)itemAsset;

            int capacity = 0;

            var slot = GetSlotOfArmorType(armorItemAsset.armorSlot);
            if (slot.itemAsset == itemAsset)
            {
                capacity += itemAsset.maxStacks - slot.count;
            }
            else if (slot.isEmpty)
            {
                capacity += itemAsset.maxStacks;
            }

            return capacity;
        }
    }
}
