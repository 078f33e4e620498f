/*
 * Holds a grid of item slots for an actor or an inventory tile, stored as one flat row-major array
 * of width * height InventorySlot objects, and answers queries on it about stacking, free room and
 * crafting recipes. Changes travel as InventoryUpdate messages. On the client, the *Client methods
 * and the user-driven SwapPlaces and SplitInventorySlot build an update, check it, send it over
 * the socket and raise OnUpdateRequested, leaving the slots as they are. ApplyInventoryUpdate
 * later changes the slots according to the update's state, through AddItemToInventory, ReduceItem,
 * DeleteItem and SwapPlaces, and then raises OnUpdateApplied. ValidateInventoryUpdate throws on
 * updates that would break the slot rules, and ApplyRecipe is the server crafting path, which
 * removes the ingredients, adds the product and drops into the world whatever does not fit.
 */
using System.Collections.Generic;
using System.Linq;
using Glade.Crafting;
using UnityEngine;
using UnityEngine.Events;
using Neo.Networking;
using Glade.Client;
using Glade.Actors.Client;
using Glade.Server;
using Random = UnityEngine.Random;
using NetworkManager = Glade.Client.NetworkManager;
using UnityEngine.Analytics;
using Glade.Actors.Server;
using Glade.Map;
using Glade.Actors;
using Glade.Map.Server;
using Glade.UI;

namespace Glade.Items
{


/// <summary>
/// Wrapper for the InventoryItems
/// </summary>
[System.Serializable]
public class Inventory
{
    
    /// <summary>
    /// Owner when the inventory belongs to an actor; the actor constructors set it and leave tile
    /// null. ApplyRecipe only acts when this is a server Player.
    /// </summary>
    public Actor actor; 
    /// <summary>
    /// Owner when the inventory sits on a map tile; only the tile constructors set it.
    /// </summary>
    public InventoryTile tile; 
    /// <summary>
    /// Rows of the grid. Together with width it sets how many slots the loops scan (width *
    /// height), so inventorySlots must be at least that long.
    /// </summary>
    public int height;
    public int width;
    /// <summary>
    /// Row-major layout: slot (x, y) lives at y * width + x. Each slot's index is kept equal to its
    /// array position, and SwapPlaces restores this with SetIndex after moving entries.
    /// </summary>
    public InventorySlot[] inventorySlots;

    public ItemInventoryEvent OnItemPickedUp;
    public ItemInventoryEvent OnItemRemoved;
    public ItemInventoryEvent OnItemCountChanged;
    public ItemInventoryEvent OnItemIndexChanged;
    public ItemInventoryEvent OnItemIndexWillChange;
    /// <summary>
    /// Raised at the end of every ApplyInventoryUpdate call, whatever the update's state or target.
    /// </summary>
    public UnityEvent OnUpdateApplied;
    /// <summary>
    /// Raised after a client request has been sent, before any slot has changed.
    /// </summary>
    public UnityEvent OnUpdateRequested;

    /// <summary>
    /// True when the client NetworkManager singleton was absent when the constructor ran; every
    /// constructor sets it. It gates the client request path in SwapPlaces and SplitInventorySlot
    /// and the ingredient removal in ApplyRecipe.
    /// </summary>
    protected bool IsServer;
    /// <summary>
    /// The tile constructors set this to false; the actor constructors leave it at its default.
    /// </summary>
    public bool IsPrivate;

    /// <summary>
    /// Names the kind of inventory a target is. The base GetInventoryType reports Inventory, and an
    /// override may report Equipment.
    /// </summary>
    public enum TargetInventoryType : byte
    {
        Inventory,
        Equipment

    }

    /// <summary>
    /// Builds an actor-owned inventory of the given size. Without p_inventorySlots, every cell gets
    /// an empty slot whose index is its position. A supplied array is taken as it is, so its length
    /// must be at least width * height and its slots' indices must match their positions for the
    /// index lookups to hold.
    /// </summary>
    public Inventory(Actor actor, int height, int width, InventorySlot[] p_inventorySlots = null)
    {
        this.actor = actor;
        this.height = height;
        this.width = width;
        // Runs before any slot is built, so the events exist from the start.
        SetupEvents();

        if(p_inventorySlots == null)
        { 
            inventorySlots = new InventorySlot[width * height];

            for (int i = 0; i < width * height; i++)
            {
                inventorySlots[i] = new InventorySlot(null, 0, i, this);
            }
        }
        else
        {
            inventorySlots = p_inventorySlots;
        }

        // A missing client NetworkManager singleton is taken to mean this code runs on the server.
        IsServer = (NetworkManager.Instance == null);
    }

    /// <summary>
    /// Rebuilds an actor-owned inventory from InventoryData. All slots start empty, then each
    /// stored entry is written straight into its slot without going through AddItemToInventory, so
    /// no stacking or merging happens and a repeated index keeps the last entry.
    /// </summary>
    public Inventory(Actor actor, InventoryData inventoryData)
    {
        this.actor = actor;
        width = inventoryData.width;
        height = inventoryData.height;
        SetupEvents();


        inventorySlots = new InventorySlot[width * height];

        for (int i = 0; i < width * height; i++)
        {
            inventorySlots[i] = new InventorySlot(null, 0, i, this);

        }

        // Saved items are written into their stored index, so every entry.index must be below width
        // * height. Assets are resolved through the catalog by id.
        foreach(InventoryItemData entry in inventoryData.items)
        {
            // Sets fields on the existing empty slot instead of creating a new one, which keeps
            // the index and the inventory back-reference set by the loop above.
            inventorySlots[entry.index].itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(entry.itemAssetId);
            inventorySlots[entry.index].count = entry.count;
        }

        IsServer = (NetworkManager.Instance == null);
    }

    /// <summary>
    /// Tile-owned counterpart of the InventoryData constructor. It fills the slots the same way and
    /// sets IsPrivate to false.
    /// </summary>
    public Inventory(InventoryTile tile, InventoryData inventoryData)
    {
        this.tile = tile;
        width = inventoryData.width;
        height = inventoryData.height;
        SetupEvents();
   
        inventorySlots = new InventorySlot[width * height];

        for (int i = 0; i < width * height; i++)
        {
            inventorySlots[i] = new InventorySlot(null, 0, i, this);

        }

        foreach (InventoryItemData entry in inventoryData.items)
        {
            inventorySlots[entry.index].itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(entry.itemAssetId);
            inventorySlots[entry.index].count = entry.count;
        }

        IsServer = (NetworkManager.Instance == null);

        IsPrivate = false;
    }

    /// <summary>
    /// Tile-owned counterpart of the size-based constructor, with the same rules for a supplied
    /// slot array.
    /// </summary>
    public Inventory(InventoryTile tile, int height, int width, InventorySlot[] p_inventorySlots = null)
    {
        this.tile = tile;
        this.height = height;
        this.width = width;
        SetupEvents();

        if (p_inventorySlots == null)
        {
            inventorySlots = new InventorySlot[width * height];

            for (int i = 0; i < width * height; i++)
            {
                inventorySlots[i] = new InventorySlot(null, 0, i, this);
            }
        }
        else
        {
            inventorySlots = p_inventorySlots;
        }

        IsServer = (NetworkManager.Instance == null);

        IsPrivate = false;
    }   

    /// <summary>
    /// Creates each event only while it is still null, so an event that is already assigned keeps
    /// its listeners.
    /// </summary>
    protected void SetupEvents()
    {
        if (OnItemPickedUp == null)
        {
            OnItemPickedUp = new ItemInventoryEvent();
        }
        if (OnItemRemoved == null)
        {
            OnItemRemoved = new ItemInventoryEvent();
        }

        if (OnItemCountChanged == null)
        {
            OnItemCountChanged = new ItemInventoryEvent();
        }

        if (OnItemIndexChanged == null)
        {
            OnItemIndexChanged = new ItemInventoryEvent();
        }

        if (OnItemIndexWillChange == null)
        {
            OnItemIndexWillChange = new ItemInventoryEvent();
        }

        if (OnUpdateApplied == null)
        {
            OnUpdateApplied = new UnityEvent();
        }

        if (OnUpdateRequested == null)
        {
            OnUpdateRequested = new UnityEvent(); 
        }
    }

    /// <summary>
    /// Return -1 if inventory i full
    /// </summary>
    /// <returns></returns>
    public int GetFreeSpotInInventory()
    {
        // Row-major scan, so the lowest free index wins. In a 3x2 grid whose slots 0 and 1 hold
        // items, this returns 2.
        for(int i = 0; i < height * width; i ++)
        {
            if(inventorySlots[i].isEmpty)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Return null if no slot is present
    /// </summary>
    /// <param name="itemAsset"></param>
    /// <returns></returns>
    public InventorySlot GetSlotOfType(ItemAsset itemAsset)
    {
        // Returns the first non-empty slot holding the asset even when its stack is full;
        // GetUnfilledSlotOfType skips full stacks.
        for(int i = 0; i < width * height; i ++)
        {
            if(!inventorySlots[i].isEmpty)
            if(inventorySlots[i].itemAsset == itemAsset)
            {
                return inventorySlots[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Get unfilled slot
    /// </summary>
    /// <param name="itemAsset"></param>
    /// <returns></returns>
    public virtual InventorySlot GetUnfilledSlotOfType(ItemAsset itemAsset)
    {
        // Same scan as GetSlotOfType, but full stacks are passed over: with maxStacks 10, a slot
        // holding 10 is skipped and one holding 7 is returned.
        for (int i = 0; i < width * height; i++)
        {
            if (!inventorySlots[i].isEmpty)
                if (inventorySlots[i].itemAsset == itemAsset)
                    if(inventorySlots[i].count < itemAsset.maxStacks)
                {
                    return inventorySlots[i];
                }
        }
        return null;
    }

    public virtual int getMaximumRemainingCapacity(ItemAsset itemAsset)
    {
        // Counts how many units of the asset could still be added. Each slot of that asset
        // contributes maxStacks - count, each empty slot a full maxStacks, and any other slot 0.
        // With maxStacks 10 and slots holding 7 of the asset, nothing, and another item, the
        // result is 3 + 10 + 0 = 13.
        return inventorySlots.Aggregate(0, (sum, next) => sum + ((next.itemAsset == itemAsset) ? itemAsset.maxStacks - next.count : ((next.isEmpty) ? itemAsset.maxStacks:0)));
   }

    /// <summary>
    /// Get the item totalcount for all slots
    /// </summary>
    /// <param name="itemAsset"></param>
    /// <returns></returns>
    public int GetItemCount(ItemAsset itemAsset)
    {
        // Adds up the counts of every stack of the asset, so two slots holding 6 and 4 give 10.
        int count = 0;
        for(int i = 0; i < width * height; i ++)
        {
            if (!inventorySlots[i].isEmpty)
            if(inventorySlots[i].itemAsset == itemAsset)
            {
                count += inventorySlots[i].count;
            }
        }

        return count;
    }

    public List<Ingredient> GetMissingIngredientsForRecipe(RecipeAsset recipe)
    {
        // Each ingredient is compared with the count of the first slot holding it, not with the
        // total over all slots as CheckRecipeSimple does. If 5 are needed and the first matching
        // slot holds 3, the entry lists 2 as missing; an ingredient with no slot at all is listed
        // with its full count.
        List<Ingredient> missingIngredients = new List<Ingredient>();

        foreach (Ingredient ingredient in recipe.ingredients)
        {
            InventorySlot slot = GetSlotOfType(ingredient.item);
            if (slot != null)
            {
                int itemCount = slot.count;
                if (itemCount < ingredient.count)
                {
                    missingIngredients.Add(new Ingredient(ingredient.item, (ingredient.count - itemCount)));
                }
            }
            else
            {
                missingIngredients.Add(new Ingredient(ingredient.item, ingredient.count));
            }

        }

        return missingIngredients;
    }

    public bool CheckAnyIngredientForRecipe(RecipeAsset recipeAsset)
    {
        // True as soon as one ingredient is present in any amount; counts are not compared.
        foreach (var ingredient in recipeAsset.ingredients)
        {
            if (GetSlotOfType(ingredient.item) != null)
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckRecipeSimple(RecipeAsset recipe)
    {
        // Passes only when every ingredient's total across all slots reaches its required count.
        // The loop stops at the first shortfall, and a recipe with no ingredients passes.
        bool recipeValid = true;
        foreach (var ingredient in recipe.ingredients)
        {
            if(GetItemCount(ingredient.item) < ingredient.count)
            {
                recipeValid = false;
                break;
            }
        }

        return recipeValid;
    }

    public bool CheckRecipeWithCount(RecipeAsset recipe, int multiply)
    {
        // Checks a batch of multiply crafts at once: an ingredient needing 2 with multiply 3 needs
        // 6 in total.
        bool recipeValid = true;
        foreach(var ingredient in recipe.ingredients)
        {
            if(GetItemCount(ingredient.item) < ingredient.count * multiply)
            {
                recipeValid = false;
                break;
            }
        }

        return recipeValid;
    }

    /// <summary>
    /// Transform from children to the right x and y
    /// </summary>
    /// <returns></returns>
    public Vector2Int TransformChildIndexToInventorySpot(int index)
    {
        // Zero width returns the origin instead of dividing by zero.
        if(index == 0 || width == 0)
        {
            return new Vector2Int(0, 0);
        }

        // Integer division already floors non-negative indices. With width 4, index 9 gives row 9
        // / 4 = 2 and column 9 % 4 = 1, so the result is (1, 2).
        int posY = Mathf.FloorToInt((index / width));
        return new Vector2Int( index % width, posY);
    }

    /// <summary>
    /// Transform to transform children
    /// </summary>
    /// <returns></returns>
    public int InventorySpotToTransformChildIndex(int x, int y)
    {
        // Inverse of TransformChildIndexToInventorySpot: with width 4, (1, 2) gives 9. x is not
        // checked against width, so an x beyond the row lands in the next row.
        return y * width + x;
    }

    public InventorySlot GetSlotByIndex(int index)
    {
        // No range check is made; an index outside the array throws.
        return inventorySlots[index];
    }

    public InventoryData AsPacket()
    {
        // Packs the current slots into InventoryData, the same type the data constructors read
        // back.
        return new InventoryData(this);
    }
    public virtual TargetInventoryType GetInventoryType()
    {
        // Base inventories report Inventory; overrides can report another type.
        return TargetInventoryType.Inventory;
    }
    public virtual InventorySlot GetCorrectSlotForItem(InventorySlot originalSlot)
    {
        // Hook for derived inventories to redirect an item to another slot. The base keeps the
        // slot chosen by GetPossibleSlotForItem.
        return originalSlot;
    }

    public InventorySlot GetPossibleSlotForItem(ItemAsset itemAsset)
    {
        // Order of preference: a stack of the same asset with room, then the first empty slot,
        // else null when the grid is full.
        var itemSlot = GetUnfilledSlotOfType(itemAsset);
        if (itemSlot == null)
        {
            int indexOfFreeSlot = GetFreeSpotInInventory();
            if (indexOfFreeSlot == -1)
            {
                return null;
            }
            else
                itemSlot = GetSlotByIndex(indexOfFreeSlot);


        }

        return GetCorrectSlotForItem(itemSlot);

    }

    //This is the actual server application of a recipe, I encapsulated it here for better overview
    public void ApplyRecipe(Glade.Crafting.RecipeAsset recipe, int count)
    {
        // A client Player owner only logs an error. An owner that is neither a client nor a server
        // Player fails both checks, and nothing happens.
        if (actor is Glade.Actors.Client.Player)
        {
            Debug.LogError("This is an AUTHORATIVE FUNCTION! call on server only");
            return;
        }

        if (actor is Glade.Actors.Server.Player)
        {
            
            Glade.Actors.Server.Player player = actor as Glade.Actors.Server.Player;

            //remove items first
            foreach (Ingredient ingredient in recipe.ingredients)
            {
                // Ingredients are taken out only in a server process. Each is removed as
                // ingredient.count * count from any slot (index -1): 3 per craft times 4 crafts
                // removes 12.
                if (IsServer)
                {
                    //get a inventory update to remove item
                    InventoryUpdate removeItemPacket = InventoryUpdate.RemoveItem(this, ingredient.item, (ingredient.count * count), -1);
                    removeItemPacket.OperatorId = actor.id;
                    //send inventory update to client for the player
                    player.Send(new Neo.Networking.Message(NeoOpCode.InventoryUpdate, removeItemPacket));
                    // The owning player is sent the same packet that is applied here, so both
                    // sides reduce the same items.
                    ApplyInventoryUpdate(removeItemPacket);
                }
            }


            //Add the amound of space the inventory has for the item to the spaceAvailable variable
            int spaceAvailable = this.getMaximumRemainingCapacity(recipe.drop.item);

            // Records the crafted item's name and the craft count before any product is added.
            Analytics.CustomEvent("Craft Item", new Dictionary<string, object>
            {
                { "Item", recipe.drop.item.name },
                { "count", count },
            });
            //if we actually have enough space send the inventory update

            if (spaceAvailable >= recipe.drop.count * count)
            {
                //add item
                Debug.LogError("ALL OK " + spaceAvailable);
                // Everything fits. With a drop count of 2 and count 3, the player gets 6, and the
                // add is routed through the server GameManager instead of being applied here
                // directly.
                var packet = InventoryUpdate.AddItem(this, recipe.drop.item, (recipe.drop.count * count));
                packet.OperatorId = actor.id;
                Glade.Server.GameManager.Instance.ForwardInventoryUpdateToActor(packet, true);
            }
            else //else we have to drop the difference if there is any
            {
                // Only the part that fits is added: if 6 are wanted and 4 units of room exist, 4
                // are added and 2 are dropped. spaceAvailable is measured after the ingredients
                // were removed, so the room they freed counts.
                int diff = (recipe.drop.count * count) - spaceAvailable;
                Debug.LogError("dropping diff " + diff + " " + spaceAvailable);
                InventoryUpdate packet = InventoryUpdate.AddItem(this, recipe.drop.item, spaceAvailable);
                packet.OperatorId = actor.id;
                Glade.Server.GameManager.Instance.ForwardInventoryUpdateToActor(packet, true);

                if (diff == 0)
                {
                    return;
                }

                // The drop spawns at the actor's position made relative to its chunk's container
                // and shifted half a unit along negative x, and it is tagged with the chunk's
                // coordinates. The asset id and count are narrowed to short.
                ItemData itemData = new ItemData((short)recipe.drop.item.uniqueId, (short)diff, actor.Position - (Vector2)actor.chunk.container.position- new Vector2(0.5f,0), 0, new Vector2Int(actor.chunk.x, actor.chunk.y));
                itemData.state = ItemData.State.WorldAppear;
                // Gives the drop a random small push, with x in [-0.2, 0.2] and y in [0.2, 0.3].
                itemData.direction = new Vector2(Random.Range(-0.2f, 0.2f), Random.Range(0.2f,0.3f));
                Glade.Map.Server.MapManager.Instance.UpdateItems(itemData);

            }
        }

    }

    /// <summary>
    /// The slot's count is not changed here; this method only runs the local player's drop and
    /// sends a RemoveItem request for the slot and count.
    /// </summary>
    public void DropItemFromInventoryClient(InventorySlot slot, int count)
    {
        //local arrangement
        Glade.Client.GameManager.Instance.player.DropItem(slot.itemAsset, count);

        //wait for server ack before removing the item
        InventoryUpdate update = InventoryUpdate.RemoveItem(slot, count);
        NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);
    }

    public void SwapPlaces(int pos1, int pos2, bool userOperation = true)
    {
       
        // Both slots are read first, so out-of-range positions throw before any request is sent or
        // any swap happens.
        InventorySlot first = inventorySlots[pos1];
        InventorySlot second = inventorySlots[pos2];

        //local repairs
        if (!IsServer && userOperation)
        {    
            InventoryUpdate update = null;

            // The request type follows the target slot. An empty target makes it a move
            // (ChangeIndex), a different asset makes it a swap, and the same asset makes it a
            // SplitStack of the whole source stack, which merges it into the target.
            if (second.isEmpty)
            {
                update = InventoryUpdate.ChangeIndex(this, first, second);
            }
            else {


                if (second.itemAsset != first.itemAsset)
                {
                    update = InventoryUpdate.SwapItems(this, first, second);
                }
                else
                {
                    update = InventoryUpdate.SplitStackSingleInventory(this, first, second, first.count);
                }
            }
     

            // Marks the local player as the one who asked for the change.
            update.OperatorId = Glade.Client.GameManager.Instance.player.id;
            // The base validator throws on an invalid update instead of returning null; both
            // count as an impossible move here.
            InventoryUpdate validatedUpdate = null;
            // An update that fails validation resets the dragged slot in the UI, and nothing is
            // sent.
            try { validatedUpdate = ValidateInventoryUpdate(update); } catch (System.InvalidOperationException) { }
            if (validatedUpdate == null)
            {
                Debug.Log("Impossible move, do a ui user warning of some kind");
                IngameUIManager.Instance.ResetItemslot(first);
                return;
            }

            // The slots stay as they are on a user move; ApplyInventoryUpdate moves them later by
            // calling this method with userOperation false.
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);
            // Marks a request as pending until ApplyInventoryUpdate clears it.
            waitForPong = true;
            OnUpdateRequested.Invoke();
        }

        //arrange server
        if (!userOperation)
        {
            // Swaps the slot objects directly, then SetIndex makes each slot's index match its new
            // position. In a server process with userOperation true, neither branch runs and
            // nothing changes.
            inventorySlots[pos1] = second;
            inventorySlots[pos2] = first;

            first.SetIndex(pos2);
            second.SetIndex(pos1);
        }
    }

    public void SplitInventorySlot(int pos1, int pos2, int count, bool userOperation = true)
    {
        // Only a user operation in a client process does anything: it requests moving count items
        // from pos1 to pos2 as a SplitStack.
        InventorySlot first = inventorySlots[pos1];
        InventorySlot second = inventorySlots[pos2];

        //local repairs
        if (!IsServer && userOperation)
        {
            InventoryUpdate update = null;

            update = InventoryUpdate.SplitStackSingleInventory(this, first, second, count);

            update.OperatorId = Glade.Client.GameManager.Instance.player.id;
            InventoryUpdate validatedUpdate = null;
            // Same local check as in SwapPlaces: a thrown or null result resets the UI slot and
            // sends nothing.
            try { validatedUpdate = ValidateInventoryUpdate(update); } catch (System.InvalidOperationException) { }
            if (validatedUpdate == null)
            {
                Debug.Log("Impossible move, do a ui user warning of some kind");
                IngameUIManager.Instance.ResetItemslot(first);
                return;
            }



            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);
            waitForPong = true;
            OnUpdateRequested.Invoke();
        }
    }

    /// <summary>
    /// As this is Client code it should until implemented otherwise sending the Inventory Update first, and only if the act of moving is officialy allowed it should apply it
    /// </summary>
    /// <param name="this_first"></param>
    /// <param name="external_second"></param>
    public bool MoveItemFromThisToOtherInventoryClient(InventorySlot this_first, InventorySlot external_second)
    {
        
        // MoveItems describes the whole transfer, and SplitInventoryUpdate must produce one part
        // for each inventory; a null array or a missing part means the move is rejected. The parts
        // serve only as this check; the combined update is what gets sent.
        InventoryUpdate update = InventoryUpdate.MoveItems(this_first, external_second);
        InventoryUpdate[] splitUpdates =  InventoryUpdate.SplitInventoryUpdate(update, this_first.inventory, external_second.inventory);
        if(splitUpdates == null || splitUpdates[0] == null || splitUpdates[1] == null)
        {
            Debug.Log("Impossible move, do a ui user warning of some kind");
            // Resets the dragged slot's display and returns false, so the caller knows nothing was
            // sent.
            IngameUIManager.Instance.ResetItemslot(this_first);            
            return false;
        }
        NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);
            
        waitForPong = true;
        OnUpdateRequested.Invoke();
        return true;
    }

    /// <summary>
    /// Same flow as the slot-to-slot overload, but MoveItems picks the target slot in the external
    /// inventory.
    /// </summary>
    public bool MoveItemFromThisToOtherInventoryClient(InventorySlot this_first, Inventory external)
    {

        InventoryUpdate update = InventoryUpdate.MoveItems(this_first, external);
        InventoryUpdate[] splitUpdates = InventoryUpdate.SplitInventoryUpdate(update, this_first.inventory, external);
        if (splitUpdates == null || splitUpdates[0] == null || splitUpdates[1] == null)
        {
            Debug.Log("Impossible move, do a ui user warning of some kind");
            IngameUIManager.Instance.ResetItemslot(this_first);
            return false;
        }
        NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);

        waitForPong = true;
        OnUpdateRequested.Invoke();
        return true;
    }

    /// <summary>
    /// Moves only count items, narrowed to short, and returns no result to the caller.
    /// </summary>
    public void MoveItemFromThisToOtherInventoryClient(InventorySlot this_first, InventorySlot external_second, int count)
    {

        InventoryUpdate update = InventoryUpdate.MoveItems(this_first, external_second,(short)count);
        InventoryUpdate[] splitUpdates = InventoryUpdate.SplitInventoryUpdate(update, this_first.inventory, external_second.inventory);
        if (splitUpdates == null || splitUpdates[0] == null || splitUpdates[1] == null)
        {
            Debug.Log("Impossible move, do a ui user warning of some kind");
            IngameUIManager.Instance.ResetItemslot(this_first);
            return;
        }
        NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);

        waitForPong = true;
        OnUpdateRequested.Invoke();
        return;
    }
    
    /// <summary>
    /// Exchanges the contents of two slots in different inventories, using the same split check and
    /// send as the move methods.
    /// </summary>
    public void SwapItemsBetweenThisAndOtherInventoryClient(InventorySlot this_first, InventorySlot external_second)
    {

        InventoryUpdate update = InventoryUpdate.SwapItemsBetweenInventories(this_first, external_second);
        InventoryUpdate[] splitUpdates = InventoryUpdate.SplitInventoryUpdate(update, this_first.inventory, external_second.inventory);
        if (splitUpdates == null || splitUpdates[0] == null || splitUpdates[1] == null)
        {
            Debug.Log("Impossible move, do a ui user warning of some kind");
            IngameUIManager.Instance.ResetItemslot(this_first);
            return;
        }
        NetworkManager.Instance.Client.Socket.Send(NeoOpCode.InventoryUpdate, update);

        waitForPong = true;
        OnUpdateRequested.Invoke();
        return;
    }

    /// <summary>
    /// Only server side function
    /// </summary>
    /// <param name="item"></param>
    /// <param name="count"></param>
    /// <returns>Wether item amount was more than the free space or not</returns>
    protected virtual bool AddItemToInventory(ItemAsset item, int count, int preferredIndex = -1)
    {
        bool filledInventory = false;
        int posToFill = 0;
        // Picks the target index. Without a preference, it takes a same-asset stack with room,
        // else the first empty slot, which is -1 on a full grid. With a preference, it takes that
        // index unless the slot holds another asset, in which case it takes the first empty slot.
        // A preferred stack of the same asset is used even when full, and the overflow branch
        // spills the rest.
        if (preferredIndex < 0)
        {
            Debug.Log("prefered index smaller zero, looking for spare slot");
            InventorySlot slot = GetUnfilledSlotOfType(item);
            if (slot != null)
            {
                Debug.Log("unfilled slot exists");
                posToFill = slot.index;
            }
            else
            {
                Debug.Log("taking empty spot");
                posToFill = GetFreeSpotInInventory();
            }
        }
        else
        {
            posToFill = preferredIndex;
            Debug.Log("prefered index is " + posToFill);
            if (!inventorySlots[preferredIndex].isEmpty)
            {
                if (inventorySlots[preferredIndex].itemAsset != item)
                {
                    Debug.Log("prefered index slot is type of another itemasset, taking spare spot");
                    posToFill = GetFreeSpotInInventory();
                }
            }

        }

        if (posToFill >= 0)
        {
            // An empty or null slot is replaced by a new InventorySlot object holding the whole
            // count; the stack limit is not applied on this path.
            if (inventorySlots[posToFill] == null || inventorySlots[posToFill].isEmpty)
            {
                Debug.Log("filling spare spot at pos " + posToFill);
                InventorySlot newSlot = new InventorySlot(item, count, posToFill, this);
                inventorySlots[posToFill] = newSlot;

                filledInventory = true;
                return true;
            }
            else
            {
                InventorySlot existingSlot = inventorySlots[posToFill];
                // With maxStacks 10, a stack of 6 plus 3 becomes 9 here.
                if (existingSlot.count + count <= item.maxStacks)
                {
                    Debug.Log("filling unfilled slot of same type at pos " + posToFill);
                    existingSlot.SetCount(existingSlot.count + (count));

                    filledInventory = true;
                }
                else
                {
                    Debug.Log("filling unfilled slot of same type at pos " + posToFill + " values will overflow maxstacks");
                    // Overflow example: a stack of 8 plus 5 gives rest 3 and newAddition 2, so the
                    // stack reaches 10 and the 3 are added again without a preferred index, which
                    // finds another stack with room or an empty slot. The recursive call's result
                    // is not used, and this branch ends with filledInventory still false.
                    int rest = (existingSlot.count + count) - item.maxStacks;
                    int newAddition = count - rest;
                    existingSlot.AddCount(newAddition);
                    count = rest;
                    Debug.Log("adding " + newAddition + " to unfilled slot, looking to add additional " + rest + "to another slot");
                    AddItemToInventory(item, count);
                }
            }

            return filledInventory;
        }
        else
        {
            // No index was found: the grid is full and nothing is added.
            filledInventory = false;
            return false;
        }
    }

    /// <summary>
    /// Only server side function
    /// </summary>
    /// <param name="itemAsset"></param>
    /// <returns>The position where the item were reduced</returns>
    private int ReduceItem(ItemAsset itemAsset, int count, int preferredIndex = -1)
    {
        //1. find a slot with the prefered itemAsset
        InventorySlot slotToReduce = null;
        // Without a preferred index, the first non-empty stack of the asset is reduced, even when
        // other stacks also hold it.
        if (preferredIndex < 0)
        {
            Debug.Log("prefered index smaller zero, for a slot with same item");
            slotToReduce = GetSlotOfType(itemAsset);
        }
        else
        {
            Debug.Log("prefered index is " + preferredIndex);
            // The slot at a preferred index is used without comparing its asset here; the Remove
            // validation is where the asset is compared.
            slotToReduce = inventorySlots[preferredIndex];
        }

        // The difference can go negative. Example: the slot holds 3 and 5 are removed. The slot
        // is set to 0 and the recursion takes the other 2 from the first non-empty slot of the
        // same asset.
        if ((slotToReduce.count - count) < 0)
        {
            Debug.Log("reducing slot at pos " + slotToReduce.index + " values will go below zero");
            count = count - (slotToReduce.count);
            slotToReduce.SetCount(0);
            Debug.Log("removing " + (count) + " from another slot");
            ReduceItem(itemAsset, count);
        }
        else
        {
            Debug.Log("reducing slot at pos " + slotToReduce.index);
            // Removes part or all of the stack: 5 from a stack of 8 leaves 3, and removing all 8
            // sets the count to 0.
            slotToReduce.SetCount((slotToReduce.count - count));
        }

        // Returns the first slot touched, even when the recursion took the rest from other slots.
        return slotToReduce.index;

    }

    /// <summary>
    /// Only server side function
    /// </summary>
    /// <param name="index"></param>
    /// <returns>The position where the item were deleted</returns>
    private int DeleteItem(int index)
    {
        // The slot clears itself through DeleteFromInventory. Replace passes the returned index to
        // AddItemToInventory as the preferred slot.
        InventorySlot slotToDelete = inventorySlots[index];
        slotToDelete.DeleteFromInventory();
        return slotToDelete.index;
    }

    public void ApplyInventoryUpdate(InventoryUpdate inventoryUpdate)
    {
        // Applies the update without validating it; ValidateInventoryUpdate is a separate call.
        // States are matched by separate ifs, but an update carries one state, so at most one
        // branch runs.
        ItemCatalog catalog = CatalogHolder.Instance.itemCatalog;
        Debug.Log("Recieved Inventory update");
        if (inventoryUpdate.state == InventoryUpdate.State.SwapIndex)
        {
            // A Tile target is treated the same as Actor. Updates between two inventories are
            // ignored by every branch here.
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying swap");
                int index = inventoryUpdate.index;
                int newIndex = inventoryUpdate.newIndex;

                // With userOperation false, SwapPlaces swaps the slot objects directly instead of
                // sending a request.
                SwapPlaces(index, newIndex, false);
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.ChangeIndex)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying Change Index");
                int index = inventoryUpdate.index;
                int newIndex = inventoryUpdate.newIndex;

                // A move into an empty slot is applied as a swap with that empty slot object.
                SwapPlaces(index, newIndex, false);
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.Add)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying Add");
                // inventoryUpdate.index may be -1, which lets AddItemToInventory choose the slot.
                AddItemToInventory(catalog.GetAssetOfId(inventoryUpdate.itemId), inventoryUpdate.count, inventoryUpdate.index);
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.Remove)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying Remove");
                // An index of -1 lets ReduceItem take from the first stack of the asset.
                ReduceItem(catalog.GetAssetOfId(inventoryUpdate.itemId), inventoryUpdate.count, inventoryUpdate.index);
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.Replace)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying Replace");
                // Clears the slot, then fills the same index with the second item and its count.
                int index = DeleteItem(inventoryUpdate.index);
                AddItemToInventory(catalog.GetAssetOfId(inventoryUpdate.itemId_2), inventoryUpdate.count_2, index);
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.SplitStack)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("applying Split Stack");
                // Takes count from the source slot and adds the same asset and count at newIndex.
                // A source's full count therefore moves or merges the whole stack.
                ReduceItem(catalog.GetAssetOfId(inventoryUpdate.itemId), inventoryUpdate.count, inventoryUpdate.index);
                AddItemToInventory(catalog.GetAssetOfId(inventoryUpdate.itemId), inventoryUpdate.count, inventoryUpdate.newIndex);

            }
        }

        // The event is raised and the pending flag cleared for every update, including one whose
        // target matched no branch.
        OnUpdateApplied.Invoke();
        waitForPong = false;
    }

        /// <summary>
        /// Set after each client request is sent and cleared by ApplyInventoryUpdate.
        /// </summary>
        private bool waitForPong = false;

    private bool IsSlotIndexInRange(int index)
    {
        // Valid indices run from 0 to inventorySlots.Length - 1.
        return index >= 0 && index < inventorySlots.Length;
    }


    /// <summary>
    /// Checks wether this inventory update is valid, returns the inventory update if so, null otherwise;
    /// </summary>
    /// <param name="inventoryUpdate"></param>
    /// <returns></returns>
    public virtual InventoryUpdate ValidateInventoryUpdate(InventoryUpdate inventoryUpdate)
    {
        // For Tile and Actor targets, each handled state either returns the update or throws
        // InvalidOperationException. Any other target or state falls through to the end and is
        // returned unchanged.
        Debug.Log("Validating Inventory Update " + inventoryUpdate.target.ToString()) ;
        if (inventoryUpdate.state == InventoryUpdate.State.Add)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating Add");
                var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                // Negative counts and indices outside the array are rejected; -1 is the one
                // allowed out-of-range index and means any slot.
                if (inventoryUpdate.count < 0 || (inventoryUpdate.index != -1 && !IsSlotIndexInRange(inventoryUpdate.index)))
                {
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }
                if(inventoryUpdate.index == -1)
                {
                    // An add with no index only needs total room: with 13 free units, 13 is
                    // accepted and 14 rejected.
                    if(getMaximumRemainingCapacity(itemAsset) >= inventoryUpdate.count)
                    {
                        return inventoryUpdate;
                    }
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }

                var slot = inventorySlots[inventoryUpdate.index];
                // An add at an index needs total room and a target slot that is empty or holds the
                // same asset id with room: with maxStacks 10 and a slot holding 7, 3 is accepted
                // and 4 rejected.
                if (getMaximumRemainingCapacity(itemAsset) >= inventoryUpdate.count)
                {
                    if (slot.isEmpty || (slot.itemAsset.uniqueId == inventoryUpdate.itemId && (slot.count + inventoryUpdate.count) <= slot.itemAsset.maxStacks)){
                        //valid
                        return inventoryUpdate;
                    }
                }

              

                
                Debug.LogError("Validation failed");
                Debug.LogError(slot.ToString());
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }

        if (inventoryUpdate.state == InventoryUpdate.State.Remove)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating Remove");
                var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                if (inventoryUpdate.count < 0 || (inventoryUpdate.index != -1 && !IsSlotIndexInRange(inventoryUpdate.index)))
                {
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }

                if (inventoryUpdate.index == -1)
                {
                    // A remove with no index needs enough units across all stacks, which may be
                    // spread over several slots.
                    if (GetItemCount(itemAsset) >= inventoryUpdate.count)
                    {
                        return inventoryUpdate;
                    }
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }

                var slot = inventorySlots[inventoryUpdate.index];
                // A remove at an index needs that slot to hold the asset with at least count
                // units.
                if (slot.itemAsset == itemAsset && slot.count >= inventoryUpdate.count)
                {
                        return inventoryUpdate;
                }

               

                
                Debug.LogError("Validation failed");
                Debug.LogError(slot.ToString());
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }


        if (inventoryUpdate.state == InventoryUpdate.State.Replace)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating Replace");
                var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                // A Replace is accepted when the index is in range, the new count is not negative
                // and the slot holds the asset named by itemId; the replacing item itemId_2 is not
                // checked.
                if(IsSlotIndexInRange(inventoryUpdate.index) && inventoryUpdate.count_2 >= 0 && inventorySlots[inventoryUpdate.index].itemAsset == itemAsset)
                {
                    return inventoryUpdate;
                }

                Debug.LogError("Validation failed");
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }


        if (inventoryUpdate.state == InventoryUpdate.State.SplitStack)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating SplitStack");
                var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                // Both slot indices must be in range and the count must not be negative.
                if (inventoryUpdate.count < 0 || !IsSlotIndexInRange(inventoryUpdate.index) || !IsSlotIndexInRange(inventoryUpdate.newIndex))
                {
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }
                var slot1 = inventorySlots[inventoryUpdate.index];
                var slot2 = inventorySlots[inventoryUpdate.newIndex];
                if (slot1 != null)
                {
                    // The source must hold the named asset with enough count.
                    if(slot1.itemAsset == itemAsset && slot1.count >= inventoryUpdate.count)
                    {
                        // The target may be null, empty, or a stack of the same asset with room:
                        // with maxStacks 10 and a target holding 7, moving 3 is accepted and
                        // moving 4 rejected.
                        if (slot2 == null|| slot2.isEmpty || (slot2.itemAsset == itemAsset && (slot2.count + inventoryUpdate.count <= slot2.itemAsset.maxStacks)))
                        {
                            //valid
                            return inventoryUpdate;
                        }
                    }
                }

                Debug.LogError("Validation failed");
                Debug.LogError(slot1.ToString());
                Debug.LogError(slot2.ToString());
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }


        if (inventoryUpdate.state == InventoryUpdate.State.ChangeIndex)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating ChangeIndex");
               var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                // Both indices must be in range.
                if (!IsSlotIndexInRange(inventoryUpdate.index) || !IsSlotIndexInRange(inventoryUpdate.newIndex))
                {
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }
                var slot1 = inventorySlots[inventoryUpdate.index];
                var slot2 = inventorySlots[inventoryUpdate.newIndex];
                if(slot1 != null)
                {
                    // A ChangeIndex only moves into an empty slot, and its source must hold the
                    // item id carried by the update.
                    if(slot1.itemAsset.uniqueId == inventoryUpdate.itemId)
                    {
                        if (slot2.isEmpty) {
                            //valid
                            return inventoryUpdate;
                        }
                    }
                }
                Debug.LogError("Validation failed");
                Debug.LogError(slot1.ToString());
                Debug.LogError(slot2.ToString());
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }


        if (inventoryUpdate.state == InventoryUpdate.State.SwapIndex)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Tile || inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                Debug.Log("Validating Swap Index");
                var itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
                if (!IsSlotIndexInRange(inventoryUpdate.index) || !IsSlotIndexInRange(inventoryUpdate.newIndex))
                {
                    Debug.LogError("Validation failed");
                    Debug.LogError(inventoryUpdate.ToString());
                    throw new System.InvalidOperationException("Invalid Inventory Update");
                }
                var slot1 = inventorySlots[inventoryUpdate.index];
                var slot2 = inventorySlots[inventoryUpdate.newIndex];
                if (slot1 != null)
                {
                    // A swap names both sides: the slot at index must hold itemId and the slot at
                    // newIndex must hold itemId_2, so a request made against a different layout is
                    // rejected.
                    if (slot1.itemAsset.uniqueId == inventoryUpdate.itemId && slot2.itemAsset.uniqueId == inventoryUpdate.itemId_2)
                    {
                        //valid
                        return inventoryUpdate;

                    }
                }
                Debug.LogError("Validation failed");
                Debug.LogError(slot1.ToString());
                Debug.LogError(slot2.ToString());
                Debug.LogError(inventoryUpdate.ToString());
                throw new System.InvalidOperationException("Invalid Inventory Update");
            }
        }

        // Reached only by updates that the checks above do not inspect.
        return inventoryUpdate;
    }

}

/// <summary>
/// Concrete event type carrying the InventorySlot concerned, used by the per-slot events of
/// Inventory.
/// </summary>
[System.Serializable]
public class ItemInventoryEvent : UnityEvent<InventorySlot> { }
}
