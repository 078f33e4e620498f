/*
 * Offering altar built on the chest inventory. When the required item is picked up from its
 * inventory on the server, every interacting player is made to stop, and a reward item is spawned
 * above the tile after a delay. The check is attached in the overridden loader, so it exists only
 * for inventories created through LoadInventoryFromDisk.
 */
using UnityEngine;

using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Server;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Map.Server;
using Glade.Items;
using Glade.Server;

using Physics = UnityEngine.Physics2D;
using Player = Glade.Actors.Server.Player;

namespace Glade.Map
{
    using UnityEngine.Events;
    
    public class OfferingInventoryTile : InventoryTile
    {
        public ItemAsset requiredOffering;
        public ItemAsset grantedItem;
        public float delay = 3;
        public Vector3 offset = new Vector3(0,2,0);
        private bool isServer = false;
        void Start()
        {
            // Treats a process that has no client NetworkManager as the server.
            isServer = Glade.Client.NetworkManager.Instance == null;
        }
        private void CheckOffering(InventorySlot slot)
        {
            Debug.LogError("CHECKING OFFERING");
            
            if(slot.itemAsset == requiredOffering)
            {
                Debug.Log("Correct offering");

                if(isServer)
                {
                    // Iterates over a copy, because StopInteract removes each actor from
                    // interactingActors.
                    foreach(Player player in interactingActors.ToArray())
                    {
                        // With packetInduced false, the server sends each player an interaction
                        // end message.
                        StopInteract(player,false);
                        Debug.Log("kicking player");
                    }


                Debug.Log("Drop Item in some seconds");
                // Schedules DropItem by name after delay seconds, which is 3 by default.
                Invoke("DropItem", delay);
                }            
            }
            else
            {
                Debug.LogError(slot.itemAsset.name);
            }
        }
        void DropItem()
        {
            Debug.Log("Dropping item");
            ChunkServer chunkServer = (ChunkServer)tile.chunk;
                // Spawns one granted item at the tile position plus offset, which is two units up
                // by default.
                chunkServer.SpawnItem(grantedItem, 1, transform.position + offset);
        }

        protected override Inventory LoadInventoryFromDisk()
        {   
            Inventory inventory = base.LoadInventoryFromDisk();
            inventory.OnItemPickedUp.AddListener(CheckOffering);
            return inventory;
                
        }


       
    }
} // namespace Glade.Map
