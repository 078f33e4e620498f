/*
 * Carries a craft request as three 16-bit values: actor id, recipe id and count. Read must take
 * them in the same order Write emits them, six bytes in all.
 */
using UnityEngine;
using Neo.Networking;

namespace Glade.Items
{
    public class CraftItemPacket : SerializablePacket
    {
        public override void Read(BinaryReader reader)
        {
            ActorId = reader.ReadInt16();
            RecipeId = reader.ReadInt16();
            Count = reader.ReadInt16();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(ActorId);
            writer.Write(RecipeId);
            writer.Write(Count);
        }

        public short ActorId;
        public short RecipeId;
        public short Count;
    }
}
