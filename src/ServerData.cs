/*
 * Packet carrying a server's name, time, time scale and friend code. Read must consume the four
 * fields in the same order that Write emits them.
 */
using Neo.Networking;
using UnityEngine;


public class ServerData : SerializablePacket
{
    public string name;
    public float time;
    public float timeScale;
    public string friendCode;

    public override void Read(BinaryReader reader)
    {
        name = reader.ReadString();
        time = reader.ReadFloat();
        timeScale = reader.ReadFloat();
        friendCode = reader.ReadString();
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(name);
        writer.Write(time);
        writer.Write(timeScale);
        writer.Write(friendCode);
    }

}
