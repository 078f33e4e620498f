/*
 * Chest-like tile holding an item inventory. The server loads it lazily from a per-tile file,
 * shares it with the players who have it open, and saves it after each change. Clients report the
 * start and end of an interaction to the server. The server records the interacting actors and
 * sends them the inventory. It then passes each validated InventoryUpdate to all of them before
 * applying and saving it. When the tile is killed on the server, DropAllContents spawns every
 * stored stack into the chunk and deletes the file. Save, load and delete all build the same file
 * name from the tile's world position and the map size.
 */
using System;
using System.Collections.Generic;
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
using Glade.UI;

using Physics = UnityEngine.Physics2D;
using Logger = Neo.Logging.Logger;
using Player = Glade.Actors.Server.Player;

namespace Glade.Map
{
    public class InventoryTile : TileWorld, IInteractable
    {
        /// <summary>
        /// Null until the server first needs it. Interact and DropAllContents load it through
        /// LoadInventoryFromDisk, which subclasses can override.
        /// </summary>
        public Inventory inventory { get; protected set; }
        /// <summary>
        /// These sizes are used only when no saved file exists and a fresh inventory is built; they
        /// are passed in the order height, width.
        /// </summary>
        public int width;
        public int height;
        /// <summary>
        /// Server-side list of actors that have this inventory open. It is created on the first
        /// Interact and holds the recipients of every update broadcast.
        /// </summary>
        protected List<Actor> interactingActors;

        public override void SetTile(Tile tile)
        {
            base.SetTile(tile);

            if (Glade.Server.NetworkManager.Instance != null)
            {
                // Only the server drops the contents when the tile is killed; OnDestroy removes
                // this handler under the same condition.
                tile.OnKill += DropAllContents;
            }
        }

        public void Interact(Actor actor, bool packetInduced)
        {
            // Client
            if (Glade.Client.NetworkManager.Instance != null)
            {
                // Only interactions started on this client are reported, so a call replayed from a
                // packet sends nothing back.
                if (!packetInduced)
                {
                    // Inform server, that this actor interacted with this tile
                    InteractData interactData = new InteractData
                    {
                        playerId = actor.id,
                        interactionType = InteractData.InteractionType.Chest,
                        chunkx = (short)tile.chunk.x,
                        chunky = (short)tile.chunk.y,
                        x = (byte)tile.x,
                        y = (byte)tile.y,
                        z = (byte)tile.z,
                        start = true
                    };
                    Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, interactData);
                }
            }

            Debug.Log("Interact with chest");
            // Server
            if (Glade.Server.NetworkManager.Instance != null)
            {
                
                Debug.Log("Interact with chest SERVER");

                // load the inventory from disk if not available
                if (inventory == null)
                {
                    // The first interaction on the server reads the file, or builds an empty
                    // inventory of the configured size, and then keeps it in memory.
                    inventory = LoadInventoryFromDisk();
                }
                // store interacting Actors
                if (interactingActors == null)
                {
                    interactingActors = new List<Actor>();
                }
                // An actor is listed once, however often it interacts, so one stop removes it.
                if (!interactingActors.Contains(actor))
                    interactingActors.Add(actor);
                // Send Chest Inventory to newly interacting actor
                InventoryData inventoryData = new InventoryData(inventory);
                // The actorId field of the payload carries the tile id, not the id of an actor.
                inventoryData.actorId = tile.id;
                if (actor is Player)
                {
                    Debug.Log("Echo Inventory to newly interacting player");
                    Player player = (Player)actor;
                    // Marks this tile as the player's current interactable before the inventory is
                    // sent.
                    player.currentInteractable = this;
                    Message message = new Message(NeoOpCode.OpenInventory, inventoryData);
                    player.Send(message);
                }
            }
        }
        public void StopInteract(Actor actor, bool packetInduced)
        {
            // Client
            if (Glade.Client.NetworkManager.Instance != null)
            {
                if (!packetInduced)
                {
                    // Inform server, that this actor interacted with this tile
                    InteractData interactData = new InteractData
                    {
                        playerId = actor.id,
                        interactionType = InteractData.InteractionType.Chest,
                        chunkx = (short)tile.chunk.x,
                        chunky = (short)tile.chunk.y,
                        x = (byte)tile.x,
                        y = (byte)tile.y,
                        z = (byte)tile.z,
                        start = false
                    };
                    Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, interactData);
                }
                // Closes the external inventory panel only for the local player, and only when
                // that panel is the one showing.
                if(actor == Glade.Client.GameManager.Instance.player)
                {
                      if (IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory)
                        {
                            IngameUIManager.Instance.CloseExternalInventory();
                        }
                }
            }

            // Server
            if (Glade.Server.NetworkManager.Instance != null)
            {
                Debug.Log("Stopped Interacting " + actor.id);
                // Guards against stop messages from actors that never opened the chest, also
                // before anyone interacted, while the list is still null.
                if (interactingActors != null && interactingActors.Contains(actor))
                {
                    interactingActors.Remove(actor);
                    Debug.Log("Succesfully Removed actor");
                    if (actor is Player)
                    {
                        Player player = (Player)actor;
                        player.currentInteractable = null;

                        // Only stops started on the server itself, such as the kick in
                        // OfferingInventoryTile, are sent to the player; packet-induced stops get
                        // no reply.
                        if (!packetInduced)
                        {
                            // Inform actor about interaction END
                            InteractData interactData = new InteractData
                            {
                                playerId = actor.id,
                                interactionType = InteractData.InteractionType.Chest,
                                chunkx = (short)tile.chunk.x,
                                chunky = (short)tile.chunk.y,
                                x = (byte)tile.x,
                                y = (byte)tile.y,
                                z = (byte)tile.z,
                                start = false
                            };
                            Message message2 = new Message(NeoOpCode.Interact, interactData);
                            player.Send(message2);
                        }
                    }
                }
            }
        }

        public InventoryUpdate ApplyInventoryUpdate(InventoryUpdate inventoryUpdate)
        {
            // The update first passes through the inventory's validation. The returned update,
            // which may have changed, is the one that is broadcast, applied and returned.
            inventoryUpdate = inventory.ValidateInventoryUpdate(inventoryUpdate);
            // Broadcast Inventory Update
            Debug.Log("Broadcasting inventoryUpdate");
            // Each listed player receives the update before the server's own copy applies it;
            // actors that are not players are skipped.
            foreach (Actor actor in interactingActors)
            {
                Debug.Log("Broadcasting to " + actor.id);
                if (actor is Player)
                {
                    Debug.Log(actor.id + " is indeed a player");
                    ((Player)actor).Send(new Message(NeoOpCode.InventoryUpdate, inventoryUpdate));
                }
            }
            inventory.ApplyInventoryUpdate(inventoryUpdate);

            // serverside only
            if (Glade.Server.NetworkManager.Instance != null)
            {
                // Each applied update is written to disk at once, so the file follows every change
                // made on the server.
                SaveInventoryToDisk();
            }
            return inventoryUpdate;
        }

        public virtual void SetInventory(Inventory inventory)
        {
            this.inventory = inventory;
        }
        public void SaveInventoryToDisk()
        {
            // serialize inventory to file
            Vector3 worldPosition = tile.worldPosition;
            int Mapsize = Server.MapManager.Instance.Mapsize;
            // Builds the name from the shifted x and y, then the raw y and x. Example: Mapsize 64
            // gives an offset of (64/2)*10 = 320, so a tile at (3, 5) yields "323" + "325" + "5" +
            // "3" + "inventory.dat" = "32332553inventory.dat". Integer division rounds odd sizes
            // down, so 65 also gives 320.
            string filename = (worldPosition.x + ((Mapsize / 2) * 10)).ToString() + (worldPosition.y + (Mapsize / 2 * 10)).ToString();
            filename = filename + worldPosition.y.ToString() + worldPosition.x.ToString() + "inventory.dat";
            // The file sits in the map folder, inside a subfolder named after the current map.
            string path = System.IO.Path.Combine(MapDataServer.mapFolder, MapDataServer.mapName, filename);
            Logger.Info("Saving Inventory to disk: " + path);

            // FileMode.Create overwrites any earlier save of this tile.
            FileStream file = new FileStream(path, FileMode.Create);

            // The file holds the same bytes as the inventory's network packet, which
            // LoadInventoryFromDisk decodes with InventoryData.FromBytes.
            byte[] data = inventory.AsPacket().ToBytes();
            file.Write(data, 0, data.Length);
            file.Close();
            file.Dispose();
        }
        protected virtual Inventory LoadInventoryFromDisk()
        {
            // create path to file
            Vector3 worldPosition = tile.worldPosition;
            int Mapsize = Server.MapManager.Instance.Mapsize;
            string filename = (worldPosition.x + ((Mapsize / 2) * 10)).ToString() + (worldPosition.y + (Mapsize / 2 * 10)).ToString();
            filename = filename + worldPosition.y.ToString() + worldPosition.x.ToString() + "inventory.dat";
            string path = System.IO.Path.Combine(MapDataServer.mapFolder, MapDataServer.mapName, filename);

            // decode data from file if it exists
            if (System.IO.File.Exists(path))
            {
                Logger.Info("Loading Inventory from disk: " + path);
                byte[] data = System.IO.File.ReadAllBytes(path);
                InventoryData inventoryData = new InventoryData();
                inventoryData.FromBytes(data, inventoryData);
                return new Inventory(this, inventoryData);
            }
            // create inventory of default size instead
            return new Inventory(this, height, width);
        }
        public void DeleteInventoryFromDisk()
        {
        // create path to file
            Vector3 worldPosition = tile.worldPosition;
            int Mapsize = Server.MapManager.Instance.Mapsize;
            string filename = (worldPosition.x + ((Mapsize / 2) * 10)).ToString() + (worldPosition.y + (Mapsize / 2 * 10)).ToString();
            filename = filename + worldPosition.y.ToString() + worldPosition.x.ToString() + "inventory.dat";
            string path = System.IO.Path.Combine(MapDataServer.mapFolder, MapDataServer.mapName, filename);

            // delete file if it exists
            if (System.IO.File.Exists(path))
            {
                Logger.Info("Deleting Inventory from disk: " + path);
                System.IO.File.Delete(path);
                return;
            }
        }


        public bool NeedsStopInteract()
        {
            // Returns true, marking this tile as one that expects a StopInteract call when the
            // player leaves the inventory.
            return true;
        }

        public global::InteractionType GetInteractionType()
        {
            return global::InteractionType.UI;
        }

        public float MinDistance()
        {
            return 3f;
        }

        public Vector2 GetPosition()
        {
            return transform.position;
        }
        void OnDestroy()
    {
        if (Glade.Server.NetworkManager.Instance != null)
        {
            tile.OnKill -= DropAllContents;
        }
    }

        public bool Destroyed()
        {
            return this.Equals(null);
        }

        /// <summary>
        /// Runs through the tile's OnKill on the server. It loads the contents if no one has opened
        /// the chest yet, and spawns each non-empty slot as one stack of its count at this object's
        /// position. It then deletes the save so the items are not kept for this spot.
        /// </summary>
        public void DropAllContents()
        {
            // load inventory
            if(inventory == null)
            {
                inventory = LoadInventoryFromDisk();
            }
            // Spawn items
            ChunkServer chunkServer = (ChunkServer)tile.chunk;
            foreach (InventorySlot currentSlot in inventory.inventorySlots)
            {
                if (!currentSlot.isEmpty)
                {
                    chunkServer.SpawnItem(currentSlot.itemAsset, currentSlot.count, transform.position);
                }
            }
            DeleteInventoryFromDisk();
            
        }
    }
} // namespace Glade.Map
