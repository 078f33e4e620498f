/*
 * Network packet for one item instance, keyed by id, instanceId and chunk position, whose State
 * decides which other fields are sent. Write emits a fixed header of id, instanceId, chunk x and y
 * and state, then a tail that depends on the state. Read takes the same header and must mirror
 * each tail in the same order, or later fields are read from the wrong bytes. Inventory has no
 * tail, so a packet in that state sends only the header.
 */
using UnityEngine;
using Neo.Networking;
using UnityEngine.SceneManagement;

[System.Serializable]
public class ItemData : SerializablePacket
{
    /// <summary>
    /// Defaults to 0 here, but the data constructor sets -1; it is sent only in the WorldAppear and
    /// Pickup tails.
    /// </summary>
    public short ActorId;

    public short id;
    public short instanceId;
    public Vector2Int chunkPos;
    public State state;

    public short count;
    public Vector2 direction;
    public float speed;
    public Vector2 relativePosition;

    /// <summary>
    /// Sent only in the Kill and Pickup tails; in other states a newly created reader keeps
    /// Collected.
    /// </summary>
    public KillReason killReason = KillReason.Collected;

    public enum KillReason : byte
    {
        Collected,
        WaterDrown,
    }

    public enum State : short
    {
        /// In the world and waiting for pickup
        World,
        /// Is in the player inventory
        Inventory,
        /// Playing the "to the inventory" animation
        WorldAppear,
        /// Despawn effect, play despawn audio
        Kill,
        /// When an item was picked up by the player
        Pickup
    }

    public ItemData() { }
    public ItemData(short id, short count, Vector2 relativePosition, short instanceId, Vector2Int chunkPos)
    {
        this.id = id;
        this.count = count;
        this.relativePosition = relativePosition;
        this.instanceId = instanceId;
        this.chunkPos = chunkPos;

        ActorId = -1;
    }

    public override void Read(BinaryReader reader)
    {
        id = reader.ReadInt16();
        instanceId = reader.ReadInt16();
        chunkPos = new Vector2Int();
        chunkPos.x = reader.ReadInt32();
        chunkPos.y = reader.ReadInt32();

        // The enum is backed by short, matching the (short) cast in Write, so a number outside the
        // enum matches no case and no tail is read.
        state = (State)reader.ReadInt16();

        // Fields missing from a state's tail keep whatever the object already held; for example, a
        // Kill packet leaves count and relativePosition untouched.
        switch (state)
        {
            case State.World:
                count = reader.ReadInt16();
                relativePosition = new Vector2();
                relativePosition.x = reader.ReadFloat();
                relativePosition.y = reader.ReadFloat();

                break;

            case State.WorldAppear:
                count = reader.ReadInt16();
                relativePosition = new Vector2();
                relativePosition.x = reader.ReadFloat();
                relativePosition.y = reader.ReadFloat();
                direction = new Vector2();
                direction.x = reader.ReadFloat();
                direction.y = reader.ReadFloat();
                ActorId = reader.ReadInt16();
                break;

            case State.Kill:
                killReason = (KillReason)reader.ReadByte();
                break;

            case State.Pickup:
                ActorId = reader.ReadInt16();
                count = reader.ReadInt16();
                killReason = (KillReason)reader.ReadByte();
                break;
        }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(id);
        writer.Write(instanceId);
        writer.Write(chunkPos.x);
        writer.Write(chunkPos.y);
        writer.Write((short)state);

        switch (state)
        {
            case State.World:
                writer.Write(count);
                writer.Write(relativePosition.x);
                writer.Write(relativePosition.y);
                break;

            case State.WorldAppear:
                writer.Write(count);
                writer.Write(relativePosition.x);
                writer.Write(relativePosition.y);
                writer.Write(direction.x);
                writer.Write(direction.y);
                writer.Write(ActorId);

                break;

            case State.Kill:
                writer.Write((byte)killReason);
                break;

            case State.Pickup:
                writer.Write(ActorId);
                writer.Write(count);
                writer.Write((byte)killReason);
                break;
        }


    }
}
