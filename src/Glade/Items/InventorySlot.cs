/*
 * One inventory cell holding an item asset, a count, and its index and grid position in the owning
 * inventory. Changes go through methods that raise the owning inventory's events. The slot
 * therefore needs a non-null inventory whose events already exist when it is constructed.
 */
using System;
using Glade.Items;
using UnityEngine;

namespace Glade.Items
{
    [Serializable]
    public class InventorySlot
    {
        public ItemAsset itemAsset;
        public int count;
        /// <summary>
        /// Emptiness depends only on itemAsset. SetEmpty leaves count as it was, so an empty slot
        /// can still report a non-zero or negative count.
        /// </summary>
        public bool isEmpty {  get { return itemAsset == null; } private set { } }
        public Vector2Int inventoryGridPos;
        public int index;

        [NonSerialized]
        public Inventory inventory;
        public bool active = true;

        public InventorySlot(ItemAsset itemAsset, int count, int index, Inventory inventory)
        {
            this.inventory = inventory;
            this.index = index;
            this.inventoryGridPos = inventory.TransformChildIndexToInventorySpot(index);

            this.SetAsset(itemAsset, count);
        }

        public void SetAsset(ItemAsset itemAsset, int count)
        {
            this.itemAsset = itemAsset;

            this.count = count;
            inventory.OnItemPickedUp.Invoke(this);
        }

        public void DeleteFromInventory()
        {
            this.SetEmpty();
        }

        public void SetCount(int count)
        {
            this.count = count;

            if (count == 0)
            {
                this.DeleteFromInventory();
                return;
            }

			inventory.OnItemCountChanged.Invoke(this);
        }

		public void AddCount(int amount)
		{
			count += amount;

            // Any result at or below zero empties the slot; for example, 2 plus -3 leaves count at
            // -1 and removes the item.
            if (count <= 0)
			{
				this.DeleteFromInventory();
				return;
			}

			inventory.OnItemCountChanged.Invoke(this);
		}

		public void SetEmpty()
        {
            // The removal event fires before the asset is cleared, so handlers can still see which
            // item left.
            inventory.OnItemRemoved.Invoke(this);
            itemAsset = null;
        }

        public void SetIndex(int index)
        {
            // The will-change event fires only for occupied slots and before the index moves, so
            // handlers see the old index.
            if (!isEmpty)
                inventory.OnItemIndexWillChange.Invoke(this);

            this.index = index;
            this.inventoryGridPos = inventory.TransformChildIndexToInventorySpot(index);
            inventory.OnItemIndexChanged.Invoke(this);
        }

        public override string ToString()
        {
            return $"Slot at: {index} Item: {itemAsset?.name} count: {count}";
        }
    }
}
