/*
 * These classes lay out tiles and chunks both for the wire and for chunk files. ChunkData copies a
 * live Chunk's tile data and dropped items. It serializes them as three dimension bytes, then one
 * presence flag per cell, then the items. From that data it can rebuild a full grid of Tile
 * objects for a given chunk, looking up assets in the tile catalog. TileData is the per-cell
 * record inside ChunkData; TileDataUpdate and TileDestroy carry single-tile changes, and
 * ChunkDestroy names a chunk by its coordinates.
 */
using System.Collections.Generic;
using Glade.Map;
using Glade.Map.Client;
using Glade.Map.Server;
using Neo.Networking;

namespace Neo.Packets
{
    /// <summary>
    /// What a tile stores: its place in the chunk, health, asset id, rotation and one byte of
    /// tile state (memoryA: a door's open state).
    /// </summary>
    public class TileData : SerializablePacket
    {
        /// <summary>
        /// Cell coordinates inside a chunk are single bytes, matching ChunkData's byte-sized grid
        /// dimensions.
        /// </summary>
        public byte x;
        public byte y;
        public byte z;
        public short health;
        public short tileAssetId;
        public TileRotation rotation;
        public byte memoryA;

        /// <summary>
        /// A fixed 9 bytes: three coordinate bytes, health and asset id as Int16s, then rotation
        /// and memoryA as a byte each.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            x = reader.ReadByte();
            y = reader.ReadByte();
            z = reader.ReadByte();
            health = reader.ReadInt16();
            tileAssetId = reader.ReadInt16();
            rotation = (TileRotation)reader.ReadByte();
            memoryA = reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(health);
            writer.Write(tileAssetId);
            writer.Write((byte)rotation);
            writer.Write(memoryA);
        }
    }

    /// <summary>
    /// A tile placed at (x, y, z) in chunk (chunkX, chunkY).
    /// </summary>
    public class TileDataUpdate : SerializablePacket
    {
        public short chunkX;
        public short chunkY;
        public byte x;
        public byte y;
        public byte z;
        public short tileAssetId;
        public TileRotation rotation;

        public TileDataUpdate()
        {
        }

        /// <summary>
        /// Copies position, asset and rotation only; the source's health and memoryA are not
        /// carried by this message.
        /// </summary>
        public TileDataUpdate(short chunkX, short chunkY, TileData tileData)
        {
            this.chunkX = chunkX;
            this.chunkY = chunkY;
            x = tileData.x;
            y = tileData.y;
            z = tileData.z;
            tileAssetId = tileData.tileAssetId;
            rotation = tileData.rotation;
        }

        /// <summary>
        /// A fixed 10 bytes: two Int16 chunk coordinates, three cell bytes, the Int16 asset id and
        /// a rotation byte.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            chunkX = reader.ReadInt16();
            chunkY = reader.ReadInt16();
            x = reader.ReadByte();
            y = reader.ReadByte();
            z = reader.ReadByte();
            tileAssetId = reader.ReadInt16();
            rotation = (TileRotation)reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(chunkX);
            writer.Write(chunkY);
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(tileAssetId);
            writer.Write((byte)rotation);
        }
    }

    /// <summary>
    /// A tile destroyed at world position (x, y) on layer z.
    /// </summary>
    public class TileDestroy : SerializablePacket
    {
        /// <summary>
        /// Unlike TileDataUpdate, the position here is three Int32s (12 bytes) with no chunk
        /// coordinates.
        /// </summary>
        public int x;
        public int y;
        public int z;

        public override void Read(BinaryReader reader)
        {
            x = reader.ReadInt32();
            y = reader.ReadInt32();
            z = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }
    }

    public class ChunkDestroy : SerializablePacket
    {
        public short x;
        public short y;

        public ChunkDestroy()
        {
        }

        public ChunkDestroy(Chunk chunk)
        {
            // Narrowed to Int16, the same width ChunkData uses for chunk coordinates.
            x = (short)chunk.x;
            y = (short)chunk.y;
        }

        public override void Read(BinaryReader reader)
        {
            x = reader.ReadInt16();
            y = reader.ReadInt16();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
        }
    }

    /// <summary>
    /// A whole chunk, sent to players and saved as a chunk file: position, biome, the data of every
    /// tile that has an asset (indexed [z, y, x]) and the dropped items.
    /// </summary>
    public class ChunkData : SerializablePacket
    {
        public short x;
        public short y;
        public Biome.Type biome;
        /// <summary>
        /// Starts as a 0x0x0 array, so Write on an unfilled packet emits three zero dimension bytes
        /// and no cells instead of failing on null.
        /// </summary>
        public TileData[,,] tiles = new TileData[0, 0, 0];
        /// <summary>
        /// Starts empty, so an unfilled packet writes an item count of 0.
        /// </summary>
        public List<ItemData> itemDataList = new List<ItemData>();

        public ChunkData()
        {
        }

        public ChunkData(Chunk chunk)
        {
            x = (short)chunk.x;
            y = (short)chunk.y;
            biome = chunk.biome;
            var source = chunk.tiles;
            // The grid has the same shape as the chunk's own; a cell whose tile is null or has no
            // asset stays null and is later written as one false byte.
            tiles = new TileData[source.GetLength(0), source.GetLength(1), source.GetLength(2)];
            for (int z = 0; z < source.GetLength(0); z++)
                for (int ty = 0; ty < source.GetLength(1); ty++)
                    for (int tx = 0; tx < source.GetLength(2); tx++)
                        if (source[z, ty, tx] != null && source[z, ty, tx].HasAsset)
                            tiles[z, ty, tx] = source[z, ty, tx].tileData;
            // Only each dropped item's itemData is kept. They are appended to the list, which is
            // still empty here in a newly built packet.
            foreach (var item in chunk.droppedItems)
                itemDataList.Add(item.itemData);
        }

        /// <summary>
        /// New tile objects for the chunk (TileServer or TileClient, by the chunk's kind), one in
        /// every cell, holding this packet's tile data and assets.
        /// </summary>
        public Tile[,,] getTiles(Chunk chunk)
        {
            // The grid size comes from this packet's tiles, not from the chunk passed in.
            var result = new Tile[tiles.GetLength(0), tiles.GetLength(1), tiles.GetLength(2)];
            for (int z = 0; z < result.GetLength(0); z++)
                for (int ty = 0; ty < result.GetLength(1); ty++)
                    for (int tx = 0; tx < result.GetLength(2); tx++)
                    {
                        // Any chunk that is not a ChunkServer gets TileClient objects.
                        Tile tile = chunk is ChunkServer ? new TileServer(tx, ty, z, chunk) : (Tile)new TileClient(tx, ty, z, chunk);
                        TileData data = tiles[z, ty, tx];
                        // A cell sent as empty keeps whatever data and asset the Tile constructor
                        // gave it.
                        if (data != null)
                        {
                            tile.tileData = data;
                            // Only the asset id travels, and the receiving side resolves it to an
                            // asset here.
                            tile.tileAsset = global::CatalogHolder.Instance.tileCatalog.GetAssetOfId(data.tileAssetId);
                        }
                        result[z, ty, tx] = tile;
                    }
            return result;
        }

        /// <summary>
        /// Writes &lt;mapFolder&gt;/&lt;mapName&gt;/&lt;x&gt;_&lt;y&gt;.dat.
        /// </summary>
        public void SaveToDisk(string mapFolder, string mapName)
        {
            // For example, folder "maps", name "world" and chunk (3, -2) give maps/world/3_-2.dat.
            // The mapName folder is not created here, so WriteAllBytes throws if it is missing.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(mapFolder, mapName, x + "_" + y + ".dat"), ToBytes());
        }

        public override void Read(BinaryReader reader)
        {
            x = reader.ReadInt16();
            y = reader.ReadInt16();
            biome = (Biome.Type)reader.ReadByte();
            // C# evaluates the three ReadByte calls left to right, which keeps them in Write's z,
            // y, x order and limits each side to 255.
            tiles = new TileData[reader.ReadByte(), reader.ReadByte(), reader.ReadByte()];
            // A false flag leaves the cell null; a true flag is followed by a TileData's 9 bytes.
            for (int z = 0; z < tiles.GetLength(0); z++)
                for (int ty = 0; ty < tiles.GetLength(1); ty++)
                    for (int tx = 0; tx < tiles.GetLength(2); tx++)
                        if (reader.ReadBool())
                        {
                            tiles[z, ty, tx] = new TileData();
                            tiles[z, ty, tx].Read(reader);
                        }
            itemDataList = new List<ItemData>();
            // The count is the Int16 written by ToBytes(list). Items follow with no length of
            // their own, so an ItemData Read that consumes a different number of bytes than its
            // Write misaligns every later item.
            for (int count = reader.ReadInt16(); count > 0; count--)
            {
                var item = new ItemData();
                item.Read(reader);
                itemDataList.Add(item);
            }
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write((byte)biome);
            // A 2x16x16 grid, for example, writes 2, 16 and 16, then 512 cells, each one flag byte
            // plus nine bytes when present.
            writer.Write((byte)tiles.GetLength(0));
            writer.Write((byte)tiles.GetLength(1));
            writer.Write((byte)tiles.GetLength(2));
            // foreach over a multi-dimensional array runs with the last index fastest, which is
            // the same z, then y, then x order as Read's nested loops.
            foreach (var data in tiles)
            {
                writer.Write(data != null);
                if (data != null)
                    data.Write(writer);
            }
            // Writing a byte[] puts its bytes raw with no length, so the count and items sit
            // inline where Read expects them.
            writer.Write(ToBytes(itemDataList));
        }
    }
}
