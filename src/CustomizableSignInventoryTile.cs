/*
 * Shows the item in a sign tile's first inventory slot on a sprite. On the server, detected by the
 * missing client NetworkManager, Start loads the inventory from disk. It sends that inventory to
 * each player already registered on the chunk and to every player who registers later. It drops
 * that handler when the tile is destroyed. SetInventory refreshes the sprite at once and again
 * after each applied inventory update.
 */
using TMPro;
using UnityEngine;
using Glade.Actors.Server;
using Glade.Client;
using Glade.Items;
using Glade.Map;
using Glade.Map.Server;
using Glade.Server;
using Neo;
using Neo.Networking;

public class CustomizableSignInventoryTile : InventoryTile
{
    private bool isServer = false;
    public SpriteRenderer itemDisplay;

    void Start()
    {
        // Tiles that are absent or do not affect the world skip all setup, on client and server
        // alike.
        if (tile == null || !tile.AffectsWorld)
        {
            return;
        }

        isServer = Glade.Client.NetworkManager.Instance == null;
        if (isServer)
        {
            inventory = LoadInventoryFromDisk();

            ChunkServer c = tile.chunk as ChunkServer;
            foreach (Player player in c.registeredPlayers)
            {
                SendInventoryToPlayer(player);
            }

            c.OnRegisterPlayer += SendInventoryToPlayer;

            // Unsubscribing here stops the chunk from calling into a sign whose tile is gone.
            tile.OnDestroy += delegate { c.OnRegisterPlayer -= SendInventoryToPlayer; };
        }
    }

    void SendInventoryToPlayer(Player player)
    {
        var idata = new InventoryData(inventory);
        idata.actorId = tile.id;

        Debug.Log("Echo Inventory to player");
        
        Message m = new Message(NeoOpCode.ACTORINVENTORY, idata);
        player.Send(m);
    }

    void DisplayItem()
    {
        itemDisplay.enabled = true;
        itemDisplay.sprite = inventory.inventorySlots[0].itemAsset.sprite;
    }

    void ClearDisplay()
    {
        itemDisplay.enabled = false;
    }
    
    void updateDisplay()
    {
        // Only slot 0 is shown; an empty slot hides the sprite.
        if(!inventory.inventorySlots[0].isEmpty)
        {
            DisplayItem();
            return;
        }

        ClearDisplay();
    }

    public override void SetInventory(Inventory inventory)
    {
        base.SetInventory(inventory);
        updateDisplay();
        inventory.OnUpdateApplied.AddListener(updateDisplay);
    }
}
