/*
 * Network packet carrying an actor's angle and turn rate. Read takes the angle, the Int16 actor id
 * and then the turn rate, the same order Write emits them.
 */
using Neo.Networking;
using UnityEngine;

public class RotationPacket : SerializablePacket
{
    public float angle;
    public short actorId;
    public float turnRate;
    
    public override void Read(BinaryReader reader)
    {
        angle = reader.ReadFloat();
        actorId = reader.ReadInt16();
        turnRate = reader.ReadFloat();
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(angle);
        writer.Write(actorId);
        writer.Write(turnRate);
    }
}
