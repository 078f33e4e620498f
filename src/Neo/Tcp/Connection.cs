using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Neo.Networking;

namespace Neo.Tcp
{
    /// <summary>
    /// One TCP connection carrying messages framed as an Int32 length, then the Int16 opcode and
    /// the payload (the length counts both).
    /// </summary>
    public class Connection : IPeer
    {
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();

        public Guid Id { get; private set; }
        public IPAddress IpAddress { get; private set; }
        public int Port { get; private set; }

        public Connection(Socket socket)
        {
            this.socket = socket;
            socket.NoDelay = true;
            stream = new NetworkStream(socket, true);
            var remote = (IPEndPoint)socket.RemoteEndPoint;
            Id = Guid.NewGuid();
            IpAddress = remote.Address;
            Port = remote.Port;
        }

        /// <summary>
        /// Reads frames on a background thread and passes each on; onClosed runs once when the
        /// connection ends, from either side.
        /// </summary>
        public void Start(Action<Connection, short, byte[]> onMessage, Action<Connection> onClosed)
        {
            new Thread(() =>
            {
                try
                {
                    var header = new byte[4];
                    while (true)
                    {
                        stream.ReadExactly(header, 0, 4);
                        var frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                        stream.ReadExactly(frame, 0, frame.Length);
                        onMessage(this, BinaryPrimitives.ReadInt16LittleEndian(frame), frame[2..]);
                    }
                }
                catch (Exception)
                {
                }
                Close();
                onClosed(this);
            }) { IsBackground = true }.Start();
        }

        public void Send(NeoOpCode opCode, ISerializablePacket packet)
        {
            Send(new Message(opCode, packet));
        }

        public void Send(IMessage message)
        {
            var frame = new byte[6 + message.Payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, message.Payload.Length + 2);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(4), message.OpCode);
            message.Payload.CopyTo(frame, 6);
            lock (sendLock)
            {
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    // A broken connection is closed; its reader reports the end.
                    Close();
                }
            }
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
