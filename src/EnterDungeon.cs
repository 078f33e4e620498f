/*
 * Packet carrying one dungeon name: Write sends it as a single string, and Read reads it back.
 */
using UnityEngine;

public class EnterDungeon : Neo.Networking.SerializablePacket
{
    public string dungeonName;

    public override void Read(Neo.Networking.BinaryReader reader)
    {
        dungeonName = reader.ReadString();
    }

    public override void Write(Neo.Networking.BinaryWriter writer)
    {
        writer.Write(dungeonName);
    }
}
