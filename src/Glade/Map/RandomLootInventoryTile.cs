/*
 * Chest that fills itself with random loot the first time the server loads it and no save file
 * exists. Each loot table entry is rolled on its own and added only if the inventory has room. The
 * result is saved at once, and later loads read the saved file like a plain chest.
 */
using System;
using System.IO;
using UnityEngine;

using Glade.Map;
using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Map.Server;
using Glade.Items;
using Glade.Server;


using Physics = UnityEngine.Physics2D;

namespace Glade.Map
{
    public class RandomLootInventoryTile : InventoryTile
    {
        private bool isServer = false;
        public LootTable[] lootTable;
        void Start()
        {
            isServer = Glade.Client.NetworkManager.Instance == null;
        }
        protected override Inventory LoadInventoryFromDisk()
        {
            // create path to file
            Vector3 worldPosition = tile.worldPosition;
            int Mapsize = Server.MapManager.Instance.Mapsize;
            string filename = (worldPosition.x + ((Mapsize / 2) * 10)).ToString() + (worldPosition.y + (Mapsize / 2 * 10)).ToString();
            filename = filename + worldPosition.y.ToString() + worldPosition.x.ToString() + "inventory.dat";
            // Same file name as InventoryTile uses, so the base class's save and delete work on
            // this file.
            string path = System.IO.Path.Combine(MapDataServer.mapFolder, MapDataServer.mapName, filename);

            // decode data from file if it exists
            if (System.IO.File.Exists(path))
            {
                byte[] data = System.IO.File.ReadAllBytes(path);
                InventoryData inventoryData = new InventoryData();
                inventoryData.FromBytes(data, inventoryData);
                return new Inventory(this, inventoryData);
            }


            Inventory inventory = new Inventory(this, height, width);
            // Created with the default constructor, so each load gets a separately seeded
            // generator.
            System.Random random = new System.Random();

            
            for (int i = 0; i < lootTable.Length; i++)
            {
                LootTable currentLoot = lootTable[i];
                // Next(1, 101) yields 1 to 100, so probability works as a percentage. A value of
                // 30 passes on rolls 1 to 30, 0 never passes, and 100 or more always does.
                if (random.Next(1,101) <= currentLoot.probability)
                {
                    
                    // The upper bound is exclusive, hence the +1: minAmount 2 and maxAmount 4 give
                    // 2, 3 or 4.
                    int amount = random.Next(currentLoot.minAmount, currentLoot.maxAmount+1);
                    // An entry that exactly fills the remaining space still fits.
                    if (inventory.getMaximumRemainingCapacity(currentLoot.collectable) >= amount) // enough space in inventory
                    {
                        // Adds straight to the new inventory, not through the tile's broadcasting
                        // ApplyInventoryUpdate.
                        inventory.ApplyInventoryUpdate(InventoryUpdate.AddItem(inventory, currentLoot.collectable, amount));
                    }
                }
                
            }

            // The rolled loot is saved at once, so that a reload does not roll it again.
            this.inventory = inventory;
            // The field is assigned first because SaveInventoryToDisk serializes this.inventory,
            // not the local variable.
            SaveInventoryToDisk();
            return inventory;
            
            
        }

       
    }
} // namespace Glade.Map
