using System;
using System.Net;

namespace Neo.Networking
{
    /// <summary>
    /// One connection as seen from the other end.
    /// </summary>
    public interface IPeer
    {
        Guid Id { get; }
        IPAddress IpAddress { get; }
        int Port { get; }
        void Send(IMessage message);
        void Send(NeoOpCode opCode, ISerializablePacket packet);
    }

    public interface IMessage
    {
        short OpCode { get; }
        byte[] Payload { get; }
        IPeer Peer { get; }
        T AsPacket<T>() where T : ISerializablePacket, new();
        void Respond(ISerializablePacket packet);
    }

    /// <summary>
    /// An opcode and the bytes of a packet's Write (taken when the message is made). A received
    /// message keeps both as they came, so it can be relayed unchanged.
    /// </summary>
    public class Message : IMessage
    {
        public short OpCode { get; private set; }
        public byte[] Payload { get; private set; }
        public IPeer Peer { get; set; }

        public Message(NeoOpCode opCode, ISerializablePacket packet) : this((short)opCode, SerializablePacket.ToBytes(packet))
        {
        }

        public Message(short opCode, byte[] payload)
        {
            OpCode = opCode;
            Payload = payload;
        }

        /// <summary>
        /// Reads the payload as T, with no check that it was written as one.
        /// </summary>
        public T AsPacket<T>() where T : ISerializablePacket, new()
        {
            var packet = new T();
            packet.Read(new BinaryReader(Payload));
            return packet;
        }

        /// <summary>
        /// Answers the sender on this message's own opcode.
        /// </summary>
        public void Respond(ISerializablePacket packet)
        {
            Peer.Send((NeoOpCode)OpCode, packet);
        }
    }
}
