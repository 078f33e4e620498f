/*
 * These are the wire layouts of actor messages. Each Write emits its fields in a fixed order and
 * the matching Read takes them back in that order, with no type tag or length, so the two must
 * change together and both ends must agree. PlayerSpawn can also be filled from a live Actor; the
 * others are filled field by field. Enums travel as one byte, except Actor.State, which goes as an
 * Int16.
 */
using Glade.Actors;
using Neo.Networking;

namespace Neo.Packets
{
    /// <summary>
    /// A player or NPC appearing: identity, health, position, spawn point, prefab and the item in
    /// its main hand (-1 for none).
    /// </summary>
    public class PlayerSpawn : SerializablePacket
    {
        public string guid;
        public short id;
        public string displayName;
        public short health;
        public float x;
        public float y;
        public float spawnPointX;
        public float spawnPointY;
        public short prefabId;
        /// <summary>
        /// Because -1 is also the field's default, a PlayerSpawn built with the empty constructor
        /// and never filled reports no item.
        /// </summary>
        public short equippedItem = -1;

        public PlayerSpawn()
        {
        }

        public PlayerSpawn(Actor actor)
        {
            guid = actor.guid;
            id = actor.id;
            displayName = actor.displayName;
            health = actor.Health;
            x = actor.Position.x;
            y = actor.Position.y;
            spawnPointX = actor.SpawnPoint.x;
            spawnPointY = actor.SpawnPoint.y;
            prefabId = actor.prefabId;
            // A held item is sent as its uniqueId narrowed to Int16; an empty main hand is sent as
            // -1.
            equippedItem = actor.MainHand != null ? (short)actor.MainHand.uniqueId : (short)-1;
        }

        public override void Read(BinaryReader reader)
        {
            // A null guid or name was written as an empty string, so it reads back as empty, not
            // null.
            guid = reader.ReadString();
            id = reader.ReadInt16();
            displayName = reader.ReadString();
            health = reader.ReadInt16();
            x = reader.ReadFloat();
            y = reader.ReadFloat();
            spawnPointX = reader.ReadFloat();
            spawnPointY = reader.ReadFloat();
            prefabId = reader.ReadInt16();
            equippedItem = reader.ReadInt16();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(guid);
            writer.Write(id);
            writer.Write(displayName);
            writer.Write(health);
            writer.Write(x);
            writer.Write(y);
            writer.Write(spawnPointX);
            writer.Write(spawnPointY);
            writer.Write(prefabId);
            writer.Write(equippedItem);
        }
    }

    /// <summary>
    /// One change to a player or NPC; updateType says which fields matter. All fields are sent.
    /// </summary>
    public class PlayerUpdate : SerializablePacket
    {
        public enum UpdateType : byte
        {
            /// <summary>
            /// Sent as one byte, so declaration order is the wire value: Movement is 0 and
            /// NPCAction is 9, and inserting a member renumbers every one after it.
            /// </summary>
            Movement,
            Jump,
            ItemEquip,
            ItemUnequip,
            State,
            Speed,
            Attack,
            Health,
            KnockBack,
            NPCAction,
        }

        public string guid;
        public UpdateType updateType;
        public float mx;
        public float my;
        public float x;
        public float y;
        public bool updateX;
        public bool updateY;
        public short itemAssetId;
        public Actor.State state;
        public float speed;
        public short health;
        public bool isAttacking;

        public override void Read(BinaryReader reader)
        {
            guid = reader.ReadString();
            updateType = (UpdateType)reader.ReadByte();
            mx = reader.ReadFloat();
            my = reader.ReadFloat();
            x = reader.ReadFloat();
            y = reader.ReadFloat();
            updateX = reader.ReadBool();
            updateY = reader.ReadBool();
            itemAssetId = reader.ReadInt16();
            // Read as Int16 to match Write, then cast with no check that the number is a defined
            // State.
            state = (Actor.State)reader.ReadInt16();
            speed = reader.ReadFloat();
            health = reader.ReadInt16();
            isAttacking = reader.ReadBool();
        }

        /// <summary>
        /// After the guid, every update takes 30 bytes whatever its updateType: 1 type byte, 16 for
        /// four floats, 2 for two flags, 2 for the item id, 2 for state, 4 for speed, 2 for health
        /// and 1 for isAttacking.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(guid);
            writer.Write((byte)updateType);
            writer.Write(mx);
            writer.Write(my);
            writer.Write(x);
            writer.Write(y);
            writer.Write(updateX);
            writer.Write(updateY);
            writer.Write(itemAssetId);
            writer.Write((short)state);
            writer.Write(speed);
            writer.Write(health);
            writer.Write(isAttacking);
        }
    }

    public class PlayerDespawn : SerializablePacket
    {
        public string guid;

        public override void Read(BinaryReader reader)
        {
            guid = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(guid);
        }
    }

    /// <summary>
    /// An NPC (guid) turning on a target, which is an NPC or a player.
    /// </summary>
    public class NpcAggro : SerializablePacket
    {
        /// <summary>
        /// Travels as one byte: NPC is 0 and Player is 1.
        /// </summary>
        public enum TargetType : byte
        {
            NPC,
            Player,
        }

        public string guid;
        public string target;
        public TargetType targetType;

        public override void Read(BinaryReader reader)
        {
            guid = reader.ReadString();
            target = reader.ReadString();
            // targetType is not checked on read, so a byte other than 0 or 1 becomes an undefined
            // TargetType.
            targetType = (TargetType)reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(guid);
            writer.Write(target);
            writer.Write((byte)targetType);
        }
    }

    /// <summary>
    /// An actor (ownerId) using an item at a position (x, y) in a direction (mx, my).
    /// </summary>
    public class ItemAction : SerializablePacket
    {
        public short id;
        public short ownerId;
        public short itemId;
        public float x;
        public float y;
        public float mx;
        public float my;
        public bool stop;

        /// <summary>
        /// A fixed 23 bytes: three Int16s (6), four floats (16) and one flag byte.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            id = reader.ReadInt16();
            ownerId = reader.ReadInt16();
            itemId = reader.ReadInt16();
            x = reader.ReadFloat();
            y = reader.ReadFloat();
            mx = reader.ReadFloat();
            my = reader.ReadFloat();
            stop = reader.ReadBool();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(id);
            writer.Write(ownerId);
            writer.Write(itemId);
            writer.Write(x);
            writer.Write(y);
            writer.Write(mx);
            writer.Write(my);
            writer.Write(stop);
        }
    }

    public class ChatMessage : SerializablePacket
    {
        public string guid;
        public string Message;

        /// <summary>
        /// Both strings carry a length prefix, and a null Message was sent as empty text.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            guid = reader.ReadString();
            Message = reader.ReadString();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(guid);
            writer.Write(Message);
        }
    }
}
