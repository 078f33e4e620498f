/*
 * These are the packets of the connection handshake and of the master's host list. Each Write has
 * a matching Read in the same field order. ClientData extends Response by writing the base fields
 * first, so a reader expecting only a Response can take the start of a ClientData payload.
 */
using Neo.Networking;

namespace Neo.Packets
{
    /// <summary>
    /// The first message of every connection.
    /// </summary>
    public class ClientHandshake : SerializablePacket
    {
        public string WelcomeMessage;
        public int Version;
        public string puid;

        public override void Read(BinaryReader reader)
        {
            WelcomeMessage = reader.ReadString();
            Version = reader.ReadInt32();
            puid = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            // A null WelcomeMessage or puid goes out as an empty string, with the 4-byte Version
            // between them.
            writer.Write(WelcomeMessage);
            writer.Write(Version);
            writer.Write(puid);
        }
    }

    public class Response : SerializablePacket
    {
        public ResponseCode Code;
        public string Message;

        public override void Read(BinaryReader reader)
        {
            // The byte is cast with no check: 0 is Failure, 1 is Success (also named Ok), and any
            // other value becomes an undefined ResponseCode.
            Code = (ResponseCode)reader.ReadByte();
            Message = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((byte)Code);
            writer.Write(Message);
        }
    }

    /// <summary>
    /// The game server's handshake answer (and the client's player request): a Response with the
    /// client's id and player id.
    /// </summary>
    public class ClientData : Response
    {
        public short ClientId;
        public string puid;

        public override void Read(BinaryReader reader)
        {
            // The base fields come first on the wire, so base.Read must run before the extra
            // fields; reordering only one of Read or Write shifts every later field.
            base.Read(reader);
            ClientId = reader.ReadInt16();
            puid = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(ClientId);
            writer.Write(puid);
        }
    }

    /// <summary>
    /// A game host as the master knows it: who it is and its public (Remote) and LAN endpoints.
    /// </summary>
    public class HostPacket : SerializablePacket
    {
        public string FriendCode;
        public string SteamID;
        public string DisplayName;
        public string RemoteIp;
        public int RemotePort;
        public string LanIp;
        public int LanPort;
        public int PlayerCountMax;

        /// <summary>
        /// The order is three identity strings, then the remote endpoint and the LAN endpoint as a
        /// string and an Int32 each, then PlayerCountMax. Addresses stay as text, in whatever form
        /// the sender gave them.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            FriendCode = reader.ReadString();
            SteamID = reader.ReadString();
            DisplayName = reader.ReadString();
            RemoteIp = reader.ReadString();
            RemotePort = reader.ReadInt32();
            LanIp = reader.ReadString();
            LanPort = reader.ReadInt32();
            PlayerCountMax = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(FriendCode);
            writer.Write(SteamID);
            writer.Write(DisplayName);
            writer.Write(RemoteIp);
            writer.Write(RemotePort);
            writer.Write(LanIp);
            writer.Write(LanPort);
            writer.Write(PlayerCountMax);
        }
    }
}
