/*
 * Carries one actor's animation trigger over the network. Read consumes the fields in the same
 * order Write emits them: the Int16 actor id, the Int32 trigger id, then the reset flag.
 */
using Neo.Networking;
using UnityEngine;

public class AnimationTriggerPacket: SerializablePacket
{
    public int triggerId;
    public short actorID;
    public bool reset;
    public override void Read(BinaryReader reader)
    {
        actorID = reader.ReadInt16();
        triggerId = reader.ReadInt32();
        reset = reader.ReadBool();
    }
    public override void Write(BinaryWriter writer)
    {
        writer.Write(actorID);
        writer.Write(triggerId);
        writer.Write(reset);
    }
}
