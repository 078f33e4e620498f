/*
 * Describes one inventory change as a network packet and builds such changes from inventories and
 * slots. The static factories fill a new instance: an actor id and inventory type when the
 * inventory has an actor, otherwise the tile's chunk and x, y, z, then item ids, counts, slot
 * indices and the state. The slot-based factories route the location through setupTargetValues,
 * which also picks a two-inventory target. SplitInventoryUpdate turns a two-inventory Move or
 * SwapIndex into one update per inventory, and Read and Write share one layout: state, OperatorId,
 * state payload, then target and location.
 */
using System;
using Glade.Items;
using Neo.Networking;
using UnityEngine;
/// <summary>
/// [Serializable] lets general serializers include the public fields. The network format is the one
/// Read and Write produce.
/// </summary>
[Serializable]
public class InventoryUpdate : SerializablePacket
{
    /// <summary>
    /// If this update obbjekt is from the server or the client. Only important for networking.
    /// </summary>
    public short OperatorId;
    /// <summary>
    /// Index of the first Item that gets changed/swapped with the second.
    /// </summary>
    public short index = -1;
    /// <summary>
    /// Index of the second Item that gets changed/swapped with the firts.
    /// Only two are needed since this updata format can handle it all.
    /// </summary>
    public short newIndex = -1;
    /// <summary>
    /// Initiator of this update. Can be an actor or a tile.
    /// </summary>
    public short actorId;
    /// <summary>
    /// Inventory type of the first inventory. The factories set it only for actor inventories, yet
    /// Read and Write carry it for every known target, so tile updates send its default value.
    /// </summary>
    public Inventory.TargetInventoryType targetInventoryType;
    public short chunkx;
    public short chunky;
    public byte x;
    public byte y;
    public byte z;
    /// <summary>
    /// Target of this update. Can be actor or tile again.
    /// </summary>
    public short actorId_2;
    /// <summary>
    /// The second location is filled only by setupTargetValues, when the two slots belong to
    /// different inventories, and only the XToY targets send it.
    /// </summary>
    public Inventory.TargetInventoryType targetInventoryType_2;
    public short chunkx_2;
    public short chunky_2;
    public byte x_2;
    public byte y_2;
    public byte z_2;
    /// <summary>
    /// Selects which payload fields Read and Write carry. A fresh instance holds 0, which is
    /// ChangeIndex.
    /// </summary>
    public State state;
    /// <summary>
    /// Selects which location fields Read and Write carry. A fresh instance holds 0, which is Tile.
    /// </summary>
    public Target target;
    /// <summary>
    /// The amount of items that gets removed/swapped/added or just changed.
    /// </summary>
    public short count;
    /// <summary>
    /// In SwapIndex this is the second slot's stack size. In Replace it is the size of the stack
    /// that comes in.
    /// </summary>
    public short count_2;
    /// <summary>
    /// Id of the item that is added here or removed or changed to something else.
    /// </summary>
    public short itemId;
    /// <summary>
    /// In SwapIndex this is the second slot's item. In Replace it is the item that takes the place
    /// of itemId.
    /// </summary>
    public short itemId_2;
    /// <summary>
    /// Positon of the change orgin.
    /// </summary>
    public Vector2 relativePosition;

    /// <summary>
    /// These byte values are written to the wire, so renumbering them changes what both ends read.
    /// </summary>
    public enum State : byte
    {
        /// <summary>
        /// Changes the postions of an item.
        /// </summary>
        ChangeIndex = 0,
        /// <summary>
        /// Swaps two items.
        /// </summary>
        SwapIndex = 1,
        /// <summary>
        /// Removes this item from the inventory.
        /// </summary>
        Remove = 2,
        /// <summary>
        /// Adds this item to the inventory.
        /// </summary>
        Add = 3,
        /// <summary>
        /// This items is beeing moved into another Inventory and out of one.
        /// </summary>
        Move = 4,
        /// <summary>
        /// Just replaces an item on its index.
        /// </summary>
        Replace = 5,
        /// <summary>
        /// Splits up a stack of items
        /// </summary>
        SplitStack = 6,
    }

    /// <summary>
    /// The single-inventory values carry one location; each XToY value carries the first location
    /// followed by the second.
    /// </summary>
    public enum Target : byte
    {
        Tile,
        Actor,
        TileToTile,
        ActorToTile,
        TileToActor,
        ActorToActor
    }

    /// <summary>
    /// Leaves index and newIndex at -1 and every other field at its default. Read overwrites only
    /// the fields that the received state and target carry.
    /// </summary>
    public InventoryUpdate()
    {

    }

    /// <summary>
    /// Builds a SwapIndex inside one inventory: index and newIndex are the two slots, and itemId
    /// and itemId_2 are their items. Both slots must hold an item, since their itemAsset is read,
    /// and the counts are left at 0.
    /// </summary>
    public static InventoryUpdate SwapItems(Inventory inventory, InventorySlot first, InventorySlot second)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        if (inventory.actor != null)
        {
            inventoryUpdate.actorId = inventory.actor.id;
            inventoryUpdate.target = Target.Actor;
            inventoryUpdate.targetInventoryType = inventory.GetInventoryType();
        }
        else
        {
            // The narrowing casts wrap: a tile x of 260 is sent as byte 4.
            inventoryUpdate.chunkx = (short)inventory.tile.tile.chunk.x;
            inventoryUpdate.chunky = (short)inventory.tile.tile.chunk.y;
            inventoryUpdate.x = (byte)inventory.tile.tile.x;
            inventoryUpdate.y = (byte)inventory.tile.tile.y;
            inventoryUpdate.z = (byte)inventory.tile.tile.z;
            inventoryUpdate.target = Target.Tile;
        }

        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = (short)second.index;

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;

        inventoryUpdate.itemId_2 = (short)second.itemAsset.uniqueId;

        inventoryUpdate.state = State.SwapIndex;

        return inventoryUpdate;
    }

    /// <summary>
    /// Builds a swap across two inventories. setupTargetValues records both locations and an XToY
    /// target, and both stack counts are sent; SplitInventoryUpdate later clamps them when it
    /// builds its pair of Replace updates.
    /// </summary>
    public static InventoryUpdate SwapItemsBetweenInventories(InventorySlot first, InventorySlot second)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();

        setupTargetValues(inventoryUpdate, first, second);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;
        inventoryUpdate.itemId_2 = (short)second.itemAsset.uniqueId;

        // The counts are the full stacks of the two slots at the time of the call.
        inventoryUpdate.count = (short)first.count;
        inventoryUpdate.count_2 = (short)second.count;

        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = (short)second.index;

        inventoryUpdate.state = State.SwapIndex;

        return inventoryUpdate;
    }

    /// <summary>
    /// Builds an Add with no slot index: index stays at -1 and is written to the wire as -1.
    /// </summary>
    public static InventoryUpdate AddItem(Inventory inventory, ItemAsset itemAsset, int count)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        if (inventory.actor != null)
        {
            inventoryUpdate.actorId = inventory.actor.id;
            inventoryUpdate.target = Target.Actor;
            inventoryUpdate.targetInventoryType = inventory.GetInventoryType();
        }
        else
        {
            inventoryUpdate.chunkx = (short)inventory.tile.tile.chunk.x;
            inventoryUpdate.chunky = (short)inventory.tile.tile.chunk.y;
            inventoryUpdate.x = (byte)inventory.tile.tile.x;
            inventoryUpdate.y = (byte)inventory.tile.tile.y;
            inventoryUpdate.z = (byte)inventory.tile.tile.z;
            inventoryUpdate.target = Target.Tile;
        }

        inventoryUpdate.itemId = (short)itemAsset.uniqueId;
        inventoryUpdate.count = (short)count;

        inventoryUpdate.state = State.Add;

        return inventoryUpdate;
    }

    /// <summary>
    /// count items are to go from slotToSplit to targetSlot within one inventory. targetSlot
    /// supplies only its index, while slotToSplit also supplies the item id, so it must hold an
    /// item.
    /// </summary>
    public static InventoryUpdate SplitStackSingleInventory(Inventory inventory, InventorySlot slotToSplit, InventorySlot targetSlot, int count)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();

        if (inventory.actor != null)
        {
            inventoryUpdate.actorId = inventory.actor.id;
            inventoryUpdate.target = Target.Actor;
            inventoryUpdate.targetInventoryType = inventory.GetInventoryType();
        }
        else
        {
            inventoryUpdate.chunkx = (short)inventory.tile.tile.chunk.x;
            inventoryUpdate.chunky = (short)inventory.tile.tile.chunk.y;
            inventoryUpdate.x = (byte)inventory.tile.tile.x;
            inventoryUpdate.y = (byte)inventory.tile.tile.y;
            inventoryUpdate.z = (byte)inventory.tile.tile.z;
            inventoryUpdate.target = Target.Tile;
        }

        inventoryUpdate.itemId = (short)slotToSplit.itemAsset.uniqueId;
        inventoryUpdate.count = (short)count;
        inventoryUpdate.index = (short)slotToSplit.index;
        inventoryUpdate.newIndex = (short)targetSlot.index;

        inventoryUpdate.state = State.SplitStack;

        return inventoryUpdate;
    }

    /// <summary>
    /// preferredIndex is sent as index. The casts to short wrap: a count of 40000 becomes -25536.
    /// </summary>
    public static InventoryUpdate RemoveItem(Inventory inventory, ItemAsset itemAsset, int count, int preferredIndex)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        if (inventory.actor != null)
        {
            inventoryUpdate.actorId = inventory.actor.id;

            inventoryUpdate.targetInventoryType = inventory.GetInventoryType();

            inventoryUpdate.target = Target.Actor;
        }
        else
        {
            inventoryUpdate.chunkx = (short)inventory.tile.tile.chunk.x;
            inventoryUpdate.chunky = (short)inventory.tile.tile.chunk.y;
            inventoryUpdate.x = (byte)inventory.tile.tile.x;
            inventoryUpdate.y = (byte)inventory.tile.tile.y;
            inventoryUpdate.z = (byte)inventory.tile.tile.z;
            inventoryUpdate.target = Target.Tile;
        }

        inventoryUpdate.itemId = (short)itemAsset.uniqueId;
        inventoryUpdate.count = (short)count;

        inventoryUpdate.index = (short)preferredIndex;

        inventoryUpdate.state = State.Remove;

        return inventoryUpdate;
    }

    /// <summary>
    /// Slot-based Remove. Because second is null, setupTargetValues sets Actor or Tile from the
    /// slot's own inventory, and the slot's index is sent as index.
    /// </summary>
    public static InventoryUpdate RemoveItem(InventorySlot first, int count)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();

        setupTargetValues(inventoryUpdate, first, null);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;
        inventoryUpdate.count = (short)count;

        inventoryUpdate.index = (short)first.index;

        inventoryUpdate.state = State.Remove;

        return inventoryUpdate;
    }

    /// <summary>
    /// The location comes from the two slots through setupTargetValues. Only first's item is sent,
    /// so the payload is item, index and newIndex.
    /// </summary>
    public static InventoryUpdate ChangeIndex(Inventory inventory, InventorySlot first, InventorySlot second)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();

        setupTargetValues(inventoryUpdate, first, second);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;

        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = (short)second.index;

        inventoryUpdate.state = State.ChangeIndex;

        return inventoryUpdate;
    }

    /// <summary>
    /// Moves the whole stack of first to the slot second. The target is an XToY value when the
    /// slots are in different inventories, and Actor or Tile when they share one.
    /// </summary>
    public static InventoryUpdate MoveItems(InventorySlot first, InventorySlot second)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        setupTargetValues(inventoryUpdate, first, second);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;

        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = (short)second.index;
        inventoryUpdate.count = (short)first.count;

        inventoryUpdate.state = State.Move;

        return inventoryUpdate;
    }

    /// <summary>
    /// Second Inventory must be empty otherwise it is going to bug out. Will take all the belongings
    /// of the first slot and put it in the first slot of the second inventory.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static InventoryUpdate MoveItems(InventorySlot first, Inventory second)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        // The destination's slot 0 only tells setupTargetValues which inventory receives the
        // items, so second needs at least one slot. newIndex is then set to -1, and no destination
        // slot is named.
        setupTargetValues(inventoryUpdate, first, second.inventorySlots[0]);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;
        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = -1;
        inventoryUpdate.count = (short)first.count;

        inventoryUpdate.state = State.Move;

        return inventoryUpdate;
    }

    /// <summary>
    /// Same as the two-slot overload, but it moves count items instead of the whole stack. count is
    /// stored as given; SplitInventoryUpdate later clamps it to what the source holds.
    /// </summary>
    public static InventoryUpdate MoveItems(InventorySlot first, InventorySlot second, short count)
    {
        InventoryUpdate inventoryUpdate = new InventoryUpdate();
        setupTargetValues(inventoryUpdate, first, second);

        inventoryUpdate.itemId = (short)first.itemAsset.uniqueId;

        inventoryUpdate.index = (short)first.index;
        inventoryUpdate.newIndex = (short)second.index;
        inventoryUpdate.count = count;

        inventoryUpdate.state = State.Move;

        return inventoryUpdate;
    }

    /// <summary>
    /// Returns [update for firstInventory, update for secondInventory], or null when the item is
    /// missing or the destination has no room. The clamping changes count and count_2 on the passed
    /// update itself, so the caller's object changes as well.
    /// </summary>
    public static InventoryUpdate[] SplitInventoryUpdate
        (InventoryUpdate inventoryUpdate, Inventory firstInventory, Inventory secondInventory)
    {
        InventoryUpdate[] inventoryUpdates = new InventoryUpdate[2];
        InventoryUpdate firstInventoryUpdate = new InventoryUpdate();
        InventoryUpdate secondInventoryUpdate = new InventoryUpdate();

        if (inventoryUpdate.state == State.Move)
        {
            //Check if the itme exists in the first inventory.
            ItemAsset itemAsset
                = CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId);
            // If the source has no slot of this item, nothing can move, and the whole split is
            // dropped.
            if (firstInventory.GetSlotOfType(CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId)) == null)
                return null;

            int firstAvailableCount = firstInventory.GetItemCount(itemAsset);

            // Example: a request for 20 while GetItemCount reports 12 clamps count to 12, and both
            // parts then carry 12.
            if (inventoryUpdate.count > firstAvailableCount)
                inventoryUpdate.count = (short)firstAvailableCount;

            // The destination must have either an existing slot of the item or a free spot;
            // GetFreeSpotInInventory returns -1 when there is none.
            if (secondInventory.GetSlotOfType(itemAsset) == null &&
                secondInventory.GetFreeSpotInInventory() == -1)
                return null;

            // The source loses count at the original index, and the destination gains the same
            // count at newIndex. newIndex is -1 when the update came from the Inventory-taking
            // MoveItems.
            firstInventoryUpdate.state = State.Remove;

            firstInventoryUpdate.itemId = inventoryUpdate.itemId;
            firstInventoryUpdate.count = inventoryUpdate.count;
            firstInventoryUpdate.index = inventoryUpdate.index;

            secondInventoryUpdate.state = State.Add;

            secondInventoryUpdate.itemId = inventoryUpdate.itemId;
            secondInventoryUpdate.count = inventoryUpdate.count;
            secondInventoryUpdate.index = inventoryUpdate.newIndex;
        }

        if (inventoryUpdate.state == State.SwapIndex)
        {
            // GetSlotOfType returns one slot of the item, and that slot's count bounds count. The
            // same variable is then reused for the destination slot, which bounds count_2.
            InventorySlot firstSlot = firstInventory.
                    GetSlotOfType(CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId));
            if (firstSlot == null)
                return null;

            int count = firstSlot.count;

            if (inventoryUpdate.count > count)
                inventoryUpdate.count = (short)count;

            firstSlot = secondInventory.GetSlotOfType
                (CatalogHolder.Instance.itemCatalog.GetAssetOfId(inventoryUpdate.itemId_2));
            if (firstSlot == null)
                return null;

            count = firstSlot.count;

            if (inventoryUpdate.count_2 > count)
                inventoryUpdate.count_2 = (short)count;

            // Example: item 7 ×10 at index 2 swapped with item 9 ×4 at index 5 gives a first
            // Replace at index 2 (7 to 9, count_2 4) and a second Replace at index 5 (9 to 7,
            // count_2 10). Replace carries only the incoming count.
            firstInventoryUpdate.state = State.Replace;

            firstInventoryUpdate.itemId = inventoryUpdate.itemId;
            firstInventoryUpdate.itemId_2 = inventoryUpdate.itemId_2;
            firstInventoryUpdate.count_2 = inventoryUpdate.count_2;
            firstInventoryUpdate.index = inventoryUpdate.index;

            secondInventoryUpdate.state = State.Replace;

            secondInventoryUpdate.itemId = inventoryUpdate.itemId_2;
            secondInventoryUpdate.itemId_2 = inventoryUpdate.itemId;
            secondInventoryUpdate.count_2 = inventoryUpdate.count;
            secondInventoryUpdate.index = inventoryUpdate.newIndex;
        }

        // Each target block copies the first location into the first part and the second location
        // into the second part, each as a single Actor or Tile target. An input with a
        // single-inventory target matches no block, and both parts stay at Tile with zero
        // coordinates.
        if (inventoryUpdate.target == Target.ActorToActor)
        {
            firstInventoryUpdate.target = Target.Actor;
            firstInventoryUpdate.actorId = inventoryUpdate.actorId;

            secondInventoryUpdate.target = Target.Actor;
            secondInventoryUpdate.actorId = inventoryUpdate.actorId_2;
        }

        if (inventoryUpdate.target == Target.ActorToTile)
        {
            firstInventoryUpdate.target = Target.Actor;
            firstInventoryUpdate.actorId = inventoryUpdate.actorId;

            secondInventoryUpdate.target = Target.Tile;
            secondInventoryUpdate.chunkx = inventoryUpdate.chunkx_2;
            secondInventoryUpdate.chunky = inventoryUpdate.chunky_2;
            secondInventoryUpdate.x = inventoryUpdate.x_2;
            secondInventoryUpdate.y = inventoryUpdate.y_2;
            secondInventoryUpdate.z = inventoryUpdate.z_2;
        }

        if (inventoryUpdate.target == Target.TileToActor)
        {
            firstInventoryUpdate.target = Target.Tile;
            firstInventoryUpdate.chunkx = inventoryUpdate.chunkx;
            firstInventoryUpdate.chunky = inventoryUpdate.chunky;
            firstInventoryUpdate.x = inventoryUpdate.x;
            firstInventoryUpdate.y = inventoryUpdate.y;
            firstInventoryUpdate.z = inventoryUpdate.z;

            secondInventoryUpdate.target = Target.Actor;
            secondInventoryUpdate.actorId = inventoryUpdate.actorId_2;
        }

        if (inventoryUpdate.target == Target.TileToTile)
        {
            firstInventoryUpdate.target = Target.Tile;
            firstInventoryUpdate.chunkx = inventoryUpdate.chunkx;
            firstInventoryUpdate.chunky = inventoryUpdate.chunky;
            firstInventoryUpdate.x = inventoryUpdate.x;
            firstInventoryUpdate.y = inventoryUpdate.y;
            firstInventoryUpdate.z = inventoryUpdate.z;

            secondInventoryUpdate.target = Target.Tile;
            secondInventoryUpdate.chunkx = inventoryUpdate.chunkx_2;
            secondInventoryUpdate.chunky = inventoryUpdate.chunky_2;
            secondInventoryUpdate.x = inventoryUpdate.x_2;
            secondInventoryUpdate.y = inventoryUpdate.y_2;
            secondInventoryUpdate.z = inventoryUpdate.z_2;
        }

        // The inventory types come from the passed inventories, not from the input update.
        firstInventoryUpdate.targetInventoryType = firstInventory.GetInventoryType();
        secondInventoryUpdate.targetInventoryType = secondInventory.GetInventoryType();

        // Each part goes through its own inventory's ValidateInventoryUpdate, and whatever that
        // returns is stored: the first inventory's result, then the second's.
        inventoryUpdates[0] = firstInventory.ValidateInventoryUpdate(firstInventoryUpdate);
        inventoryUpdates[1] = secondInventory.ValidateInventoryUpdate(secondInventoryUpdate);

        return inventoryUpdates;
    }

    /// <summary>
    /// Fills first's location first. When the slots sit in different inventories it then adds the
    /// second location and a combined target; when they share one inventory, or second is null, it
    /// sets a single Actor or Tile target. targetInventoryType and targetInventoryType_2 are set
    /// only for actor inventories.
    /// </summary>
    private static void setupTargetValues(InventoryUpdate update, InventorySlot first, InventorySlot second)
    {
        if (first.inventory.actor != null)
        {
            update.actorId = first.inventory.actor.id;
            update.targetInventoryType = first.inventory.GetInventoryType();
        }
        else
        {
            update.chunkx = (short)first.inventory.tile.tile.chunk.x;
            update.chunky = (short)first.inventory.tile.tile.chunk.y;
            update.x = (byte)first.inventory.tile.tile.x;
            update.y = (byte)first.inventory.tile.tile.y;
            update.z = (byte)first.inventory.tile.tile.z;
        }

        // Example: first in a tile's inventory and second in an actor's gives TileToActor, with
        // the tile coordinates in the first fields and the actor id in actorId_2.
        if (first != null && second != null && first.inventory != second.inventory)
        {
            if (first.inventory.actor == null && second.inventory.actor == null)
                update.target = Target.TileToTile;
            if (first.inventory.actor != null && second.inventory.actor == null)
                update.target = Target.ActorToTile;
            if (first.inventory.actor != null && second.inventory.actor != null)
                update.target = Target.ActorToActor;
            if (first.inventory.actor == null && second.inventory.actor != null)
                update.target = Target.TileToActor;

            if (second.inventory.actor != null)
            {
                update.actorId_2 = second.inventory.actor.id;
                update.targetInventoryType_2 = second.inventory.GetInventoryType();
            }
            else
            {
                update.chunkx_2 = (short)second.inventory.tile.tile.chunk.x;
                update.chunky_2 = (short)second.inventory.tile.tile.chunk.y;
                update.x_2 = (byte)second.inventory.tile.tile.x;
                update.y_2 = (byte)second.inventory.tile.tile.y;
                update.z_2 = (byte)second.inventory.tile.tile.z;
            }
        }
        else if ((first != null && second != null && first.inventory == second.inventory) || second == null)
        {
            if (first.inventory.actor != null)
                update.target = Target.Actor;
            else
                update.target = Target.Tile;
        }
        else
        {
            // Any other combination only logs a warning and leaves target as it was.
            Debug.LogWarning("Seems like i forgot a case here!");
        }
    }

    /// <summary>
    /// Must read fields in exactly the order Write produces them. An unknown state byte reads no
    /// payload and goes straight on to the target byte; an unknown target reads no location.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        state = (State)reader.ReadByte();

        // OperatorId follows the state byte for every state, even those with no payload.
        OperatorId = reader.ReadInt16();

        switch (state)
        {
            case State.Add:
                itemId = reader.ReadInt16();
                count = reader.ReadInt16();
                index = reader.ReadInt16();
                break;
            case State.Remove:
                itemId = reader.ReadInt16();
                count = reader.ReadInt16();
                index = reader.ReadInt16();
                break;
            // SwapIndex places both counts before the item ids, unlike the other states.
            case State.SwapIndex:
                count = reader.ReadInt16();
                count_2 = reader.ReadInt16();
                itemId = reader.ReadInt16();
                itemId_2 = reader.ReadInt16();
                index = reader.ReadInt16();
                newIndex = reader.ReadInt16();
                break;
            case State.ChangeIndex:
                itemId = reader.ReadInt16();
                index = reader.ReadInt16();
                newIndex = reader.ReadInt16();
                break;
            case State.Move:
                itemId = reader.ReadInt16();
                count = reader.ReadInt16();
                index = reader.ReadInt16();
                newIndex = reader.ReadInt16();
                break;
            // Replace carries count_2 but not count.
            case State.Replace:
                itemId = reader.ReadInt16();
                itemId_2 = reader.ReadInt16();
                count_2 = reader.ReadInt16();
                index = reader.ReadInt16();
                newIndex = reader.ReadInt16();
                break;
            case State.SplitStack:
                itemId = reader.ReadInt16();
                count = reader.ReadInt16();
                index = reader.ReadInt16();
                newIndex = reader.ReadInt16();
                break;
            default:
                break;
        }


        // Location sizes: Tile is 8 bytes (two shorts, three coordinate bytes and the inventory
        // type) and Actor is 3. Each XToY target is the sum of its two halves, so TileToActor is
        // 11.
        target = (Target)reader.ReadByte();
        switch (target)
        {
            case Target.Tile:
                chunkx = reader.ReadInt16();
                chunky = reader.ReadInt16();
                x = reader.ReadByte();
                y = reader.ReadByte();
                z = reader.ReadByte();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            case Target.Actor:
                actorId = reader.ReadInt16();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            case Target.TileToTile:
                chunkx = reader.ReadInt16();
                chunky = reader.ReadInt16();
                x = reader.ReadByte();
                y = reader.ReadByte();
                z = reader.ReadByte();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                chunkx_2 = reader.ReadInt16();
                chunky_2 = reader.ReadInt16();
                x_2 = reader.ReadByte();
                y_2 = reader.ReadByte();
                z_2 = reader.ReadByte();
                targetInventoryType_2 = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            case Target.ActorToTile:
                actorId = reader.ReadInt16();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                chunkx_2 = reader.ReadInt16();
                chunky_2 = reader.ReadInt16();
                x_2 = reader.ReadByte();
                y_2 = reader.ReadByte();
                z_2 = reader.ReadByte();
                targetInventoryType_2 = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            case Target.TileToActor:
                chunkx = reader.ReadInt16();
                chunky = reader.ReadInt16();
                x = reader.ReadByte();
                y = reader.ReadByte();
                z = reader.ReadByte();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                actorId_2 = reader.ReadInt16();
                targetInventoryType_2 = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            case Target.ActorToActor:
                actorId = reader.ReadInt16();
                targetInventoryType = (Inventory.TargetInventoryType)reader.ReadByte();
                actorId_2 = reader.ReadInt16();
                targetInventoryType_2 = (Inventory.TargetInventoryType)reader.ReadByte();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Example: an Add on an actor takes state 1 + OperatorId 2 + item, count and index 6 + target
    /// 1 + actor id and type 3 = 13 bytes.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write((byte)state);

        // None of the factories here assign OperatorId, so it is written as 0 unless the caller
        // sets it.
        writer.Write(OperatorId);
        switch (state)
        {
            case State.Add:
                writer.Write(itemId);
                writer.Write(count);
                writer.Write(index);
                break;
            case State.Remove:
                writer.Write(itemId);
                writer.Write(count);
                writer.Write(index);
                break;
            // The order here must stay the same as in Read's SwapIndex case: counts first, then
            // ids, then indices.
            case State.SwapIndex:
                writer.Write(count);
                writer.Write(count_2);
                writer.Write(itemId);
                writer.Write(itemId_2);
                writer.Write(index);
                writer.Write(newIndex);
                break;
            case State.ChangeIndex:
                writer.Write(itemId);
                writer.Write(index);
                writer.Write(newIndex);
                break;
            case State.Move:
                writer.Write(itemId);
                writer.Write(count);
                writer.Write(index);
                writer.Write(newIndex);
                break;
            case State.Replace:
                writer.Write(itemId);
                writer.Write(itemId_2);
                writer.Write(count_2);
                writer.Write(index);
                writer.Write(newIndex);
                break;
            case State.SplitStack:
                writer.Write(itemId);
                writer.Write(count);
                writer.Write(index);
                writer.Write(newIndex);
                break;
            default:
                break;
        }

        // Tile updates built by the factories still write targetInventoryType, which holds its
        // default value.
        writer.Write((byte)target);
        switch (target)
        {
            case Target.Tile:
                writer.Write(chunkx);
                writer.Write(chunky);
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
                writer.Write((byte)targetInventoryType);
                break;
            case Target.Actor:
                writer.Write(actorId);
                writer.Write((byte)targetInventoryType);
                break;
            case Target.TileToTile:
                writer.Write(chunkx);
                writer.Write(chunky);
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
                writer.Write((byte)targetInventoryType);

                writer.Write(chunkx_2);
                writer.Write(chunky_2);
                writer.Write(x_2);
                writer.Write(y_2);
                writer.Write(z_2);
                writer.Write((byte)targetInventoryType_2);
                break;
            case Target.ActorToTile:
                writer.Write(actorId);
                writer.Write((byte)targetInventoryType);

                writer.Write(chunkx_2);
                writer.Write(chunky_2);
                writer.Write(x_2);
                writer.Write(y_2);
                writer.Write(z_2);
                writer.Write((byte)targetInventoryType_2);
                break;
            case Target.TileToActor:
                writer.Write(chunkx);
                writer.Write(chunky);
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
                writer.Write((byte)targetInventoryType);

                writer.Write(actorId_2);
                writer.Write((byte)targetInventoryType_2);
                break;
            case Target.ActorToActor:
                writer.Write(actorId);
                writer.Write((byte)targetInventoryType);

                writer.Write(actorId_2);
                writer.Write((byte)targetInventoryType_2);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Text for logging. It prints both item and count pairs for every state, including fields the
    /// state does not carry.
    /// </summary>
    public string ToString()
    {
        return "Inventory Update: " + state + " target: " + target
            + " itemid1: " + itemId + " count 1: " + count + " itemId 2: "
            + itemId_2 + " count 2: " + count_2;
    }
}
