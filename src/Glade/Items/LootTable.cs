/*
 * One loot entry: an item, a probability value, and a minimum and maximum amount.
 */
using System;
using UnityEngine;
using Glade;

namespace Glade.Items
{
    [Serializable]
    public class LootTable
    {
        public ItemAsset collectable;
        public int probability = 100;
        public int minAmount = 1;
        public int maxAmount = 1;
    }
}
