using System.Collections.Generic;
using System.IO;

namespace Neo.Networking
{
    public interface ISerializablePacket
    {
        void Read(BinaryReader reader);
        void Write(BinaryWriter writer);
    }

    /// <summary>
    /// A packet is the bytes its Write produces; Read must take them back in the same order.
    /// </summary>
    public abstract class SerializablePacket : ISerializablePacket
    {
        public abstract void Read(BinaryReader reader);
        public abstract void Write(BinaryWriter writer);

        public byte[] ToBytes()
        {
            return ToBytes(this);
        }

        /// <summary>
        /// An Int16 count, then each element's Write bytes with no length of their own.
        /// </summary>
        public byte[] ToBytes<T>(List<T> list) where T : ISerializablePacket
        {
            var writer = new BinaryWriter();
            writer.Write((short)list.Count);
            foreach (var item in list)
                item.Write(writer);
            return writer.ToArray();
        }

        /// <summary>
        /// Fills this packet from data, and target too when it is another object.
        /// </summary>
        public ISerializablePacket FromBytes(byte[] data, ISerializablePacket target)
        {
            Read(new BinaryReader(data));
            if (target != null && target != this)
                target.Read(new BinaryReader(data));
            return target;
        }

        public static byte[] ToBytes(ISerializablePacket packet)
        {
            var writer = new BinaryWriter();
            packet.Write(writer);
            return writer.ToArray();
        }
    }

    public class BinaryReader : System.IO.BinaryReader
    {
        public BinaryReader(byte[] data) : base(new MemoryStream(data))
        {
        }

        public float ReadFloat() { return ReadSingle(); }
        public bool ReadBool() { return ReadBoolean(); }
    }

    /// <summary>
    /// Little-endian values, strings with a 7-bit length prefix (null written as empty), and byte
    /// arrays raw.
    /// </summary>
    public class BinaryWriter : System.IO.BinaryWriter
    {
        public BinaryWriter() : base(new MemoryStream())
        {
        }

        public override void Write(string value)
        {
            base.Write(value ?? string.Empty);
        }

        public byte[] ToArray()
        {
            Flush();
            return ((MemoryStream)BaseStream).ToArray();
        }
    }
}
