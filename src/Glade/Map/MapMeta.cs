/*
 * Describes one map area: overworld, dungeon or custom. Its shape, entrance, title, biome, type
 * and rarity are sent as a packet. Read and Write use the same fixed field order and must change
 * together. CurrentWorldPosition, players and ExitPoint are never serialized and are filled at
 * runtime on each side.
 */
using System.Collections.Generic;
using Glade.Actors.Server;
using Neo;
using Neo.Networking;
using UnityEngine;
using UnityEngine.Events;

namespace Glade.Map
{
	public class MapMeta : SerializablePacket
	{
		/// <summary>
		/// Byte-backed, matching the single byte Write emits, so the values must stay within 0 to
		/// 255.
		/// </summary>
		public enum MapType : byte
		{
			Overworld = 0,
			Dungeon   = 1,
			Custom    = 2
		}

		public enum Rarity : byte
		{
			Once      = 0,
			Rare      = 1,
			Uncommon  = 2,
			Common    = 3,
			Custom    = 4
		}

		public Vector2    boundingBox;
		public Vector2Int EntrancePoint;	
		public string     title;
		public Biome.Type biome;
		public MapType    type;
		public Rarity     rarity;
		
		public Vector2 CurrentWorldPosition;
		
		/// <summary>
		/// Player.Respawn and TeleportToBase remove a player from this list when they leave the
		/// dungeon.
		/// </summary>
		public List<Player> players;
		public Vector2      ExitPoint;

		public override void Read(BinaryReader reader)
		{
			boundingBox   = new Vector2(reader.ReadFloat(), reader.ReadFloat());
			EntrancePoint = new Vector2Int(reader.ReadInt32(), reader.ReadInt32());
			title         = reader.ReadString();
			biome         = (Biome.Type) reader.ReadByte();
			type          = (MapType)    reader.ReadByte();
			rarity        = (Rarity)     reader.ReadByte();
		}

		public override void Write(BinaryWriter writer)
		{
			writer.Write(boundingBox.x);
			writer.Write(boundingBox.y);
			writer.Write(EntrancePoint.x);
			writer.Write(EntrancePoint.y);
			writer.Write(title);
			writer.Write((byte) biome);
			writer.Write((byte) type);
			writer.Write((byte) rarity);
		}

		/// <summary>
		/// The entrance is stored relative to the map's placement. For example,
		/// CurrentWorldPosition (100, 40) plus EntrancePoint (3, 7) gives (103, 47).
		/// </summary>
		public Vector2 GetEntranceWorldPosition()
		{
			Debug.Log(EntrancePoint.ToString());
			return CurrentWorldPosition + (Vector2)EntrancePoint;
		}
	}
}
