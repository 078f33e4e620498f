using Neo.Networking;
using UnityEngine;
public class InteractData : SerializablePacket
{
    /// <summary>
    /// True if this player started interacting and false if he's stopping now.
    /// </summary>
    public bool start;
    /// <summary>
    /// The id of the player that started interacting.
    /// </summary>
    public short playerId;
    /// <summary>
    /// The type of interaction, currently can be NPC, Crafting Station, Chest.
    /// </summary>
    public InteractionType interactionType;

    public short chunkx;
    public short chunky;
    public byte x;
    public byte y;
    public byte z;

    public string NPCguid;

    /// <summary>
    /// Sent as one byte, so the numeric values of existing members must stay the same on both ends.
    /// </summary>
    public enum InteractionType : byte
    {
        Chest,
        NPC,
        Door,
        CraftingStation
    }

    /// <summary>
    /// The first three fields are always present. The interaction type then decides which extra
    /// fields follow, and Write must use the same branching.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        playerId = reader.ReadInt16();
        interactionType = (InteractionType)reader.ReadByte();
        start = reader.ReadBool();

        // Chests and doors are world tiles, so they are addressed by chunk and in-chunk position.
        // NPC and CraftingStation send none of these bytes.
        if (interactionType == InteractionType.Chest || interactionType == InteractionType.Door)
        {
            chunkx = reader.ReadInt16();
            chunky = reader.ReadInt16();
            x = reader.ReadByte();
            y = reader.ReadByte();
            z = reader.ReadByte();
        }

        // Only NPC interactions carry the guid string. For other types NPCguid keeps whatever
        // value it already had.
        if (interactionType == InteractionType.NPC)
        {
            NPCguid = reader.ReadString();
        }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(playerId);
        writer.Write((byte)interactionType);
        writer.Write(start);

        if (interactionType == InteractionType.Chest || interactionType == InteractionType.Door)
        {
            writer.Write(chunkx);
            writer.Write(chunky);
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        if (interactionType == InteractionType.NPC)
        {
            writer.Write(NPCguid);
        }
    }
}
