/*
 * Snapshots an inventory for sending: its width and height, where it lives (an actor id or a
 * tile's chunk and x, y, z), and one item id, count and slot index per occupied slot. The
 * Inventory constructor builds the snapshot, Write sends it, and Read rebuilds it on the other
 * end, choosing the location fields by the target byte.
 */
using Neo.Networking;
using System.Collections.Generic;
using UnityEngine;

public class InventoryData : SerializablePacket
{
    public short actorId;

    public short chunkx;
    public short chunky;
    public byte x;
    public byte y;
    public byte z;

    public byte width;
    public byte height;
    public List<InventoryItemData> items;
    public InventoryUpdate.Target target;

    /// <summary>
    /// Fields are read in the same order Write puts them: size, target, location, then items.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        width = reader.ReadByte();
        height = reader.ReadByte();

        target = (InventoryUpdate.Target)reader.ReadByte();

        switch (target)
        {
            case InventoryUpdate.Target.Tile:
                chunkx = reader.ReadInt16();
                chunky = reader.ReadInt16();
                x = reader.ReadByte();
                y = reader.ReadByte();
                z = reader.ReadByte();
                // -1 marks a tile snapshot, the same value the Inventory constructor sets.
                actorId = -1;
                break;
            case InventoryUpdate.Target.Actor:
                actorId = reader.ReadInt16();
                break;
            // Any other target byte reads no location, so actorId and the coordinates keep their
            // previous values.
            default:
                break;
        }

        items = new List<InventoryItemData>();

        // Items arrive as a 16-bit count followed by 5 bytes each (item id 2, count 2, index 1,
        // the order InventoryItemData reads). A count of 0 leaves the list empty.
        int itemCount = reader.ReadInt16();
        for (int i = 0; i < itemCount; i++)
        {
            InventoryItemData item = new InventoryItemData();
            item.FromBytes(reader.ReadBytes(5), item);

            items.Add(item);
        }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(width);
        writer.Write(height);

        writer.Write((byte)target);

        switch (target)
        {
            case InventoryUpdate.Target.Tile:
                writer.Write(chunkx);
                writer.Write(chunky);
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
                break;
            case InventoryUpdate.Target.Actor:
                writer.Write(actorId);
                break;
            default:
                break;
        }

        // The bytes from ToBytes(items) have to match what Read expects: a 16-bit count, then 5
        // bytes per item.
        writer.Write(ToBytes(items));
    }

    public InventoryData()
    {
    }

    /// <summary>
    /// The byte casts wrap, so a width of 300 is sent as 44. Widths, heights and slot indices have
    /// to stay below 256.
    /// </summary>
    public InventoryData(Glade.Items.Inventory inventory)
    {
        width = (byte)inventory.width;
        height = (byte)inventory.height;

        items = new List<InventoryItemData>();

        if (inventory.actor != null)
        {
            actorId = inventory.actor.id;
            target = InventoryUpdate.Target.Actor;
        }
        else
        {
            chunkx = (short)inventory.tile.tile.chunk.x;
            chunky = (short)inventory.tile.tile.chunk.y;
            x = (byte)inventory.tile.tile.x;
            y = (byte)inventory.tile.tile.y;
            z = (byte)inventory.tile.tile.z;
            target = InventoryUpdate.Target.Tile;
            actorId = -1;
        }

        foreach(Glade.Items.InventorySlot slot in inventory.inventorySlots)
        {
            // Empty slots are skipped, so each record carries its own slot index instead of
            // relying on its position in the list.
            if (!slot.isEmpty)
            {
                InventoryItemData itemData = new InventoryItemData()
                {
                    index = (byte)slot.index,
                    itemAssetId = (short)slot.itemAsset.uniqueId,
                    count = (short)slot.count
                };
                items.Add(itemData);
            }

        }
    }
}

/// <summary>
/// The field order here fixes the 5-byte record that InventoryData.Read cuts out with ReadBytes(5).
/// </summary>
public class InventoryItemData : SerializablePacket
{
    public short itemAssetId;
    public short count;
    public byte index;

    public override void Read(BinaryReader reader)
    {
        itemAssetId = reader.ReadInt16();
        count = reader.ReadInt16();
        index = reader.ReadByte();
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(itemAssetId);
        writer.Write(count);
        writer.Write(index);
    }
}
