/*
 * Extends the networked player with the link to its client: it applies client update packets,
 * tracks the dungeon it is in and the chunks it is registered with, and sends changes out.
 * Broadcasts go to every client; replies such as inventory drops and load notifications go only to
 * this player's peer. A dungeon switch runs NotifyClientTeleport, which sets Loading. While
 * Loading is set, client updates and tile changes are ignored until FinishedLoading clears it.
 * Death drops part of the inventory, and after a delay the player is returned to the saved spawn
 * point. The save object receives spawn point and position changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Glade.Crafting;
using Glade.Items;
using Glade.Map;
using Glade.Map.Server;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using UnityEngine.Events;

namespace Glade.Actors.Server
{
	public class Player : NetPlayer
	{
		public IPeer peer;

		/// <summary>
		/// Developer is the only role that may toggle no-clip through a State update.
		/// </summary>
		public enum Role : int
		{
			Player    = 0,
			Developer = 1
		}

		public Role PlayerRole { get; set; }
		/// <summary>
		/// Created lazily by the first RegisterChunk call; it stays null until then.
		/// </summary>
		public List<ChunkServer> registeredChunks { get; private set; }
		
		public bool IsInDungeon
		{
			get { return currentDungeon != null; }
		}

		private bool                    inventoryIsSetup;
		private bool                    armorInventoryIsSetup;
		public  IInteractable           currentInteractable;
		public  MapMeta                 currentDungeon;
		public  Glade.Server.PlayerSave playerSave;
		
		public void SetPeer(IPeer peer)
		{
			this.peer = peer;
		}

		public void Send(Message message)
		{
			peer.Send(message);
		}	
		
		public override void SetSpawnPoint(UnityEngine.Vector2 spawnPoint)
		{
			base.SetSpawnPoint(spawnPoint);
			playerSave.SetSpawnPoint(spawnPoint);
		}
		
		/// <summary>
		/// Inside a dungeon the dungeon's ExitPoint is saved instead of the current position, so a
		/// later load puts the player outside the dungeon.
		/// </summary>
		public void SavePosition()
		{
			var position = Position;
			if (IsInDungeon)
				position = currentDungeon.ExitPoint;
			playerSave.SetPosition(position);
		}
		
		/// <summary>
		/// Health starts at HealthMax whatever the packet holds. The spawn point is set before the
		/// position, and because SetSpawnPoint is overridden it is also written to playerSave.
		/// </summary>
		public virtual void SetupFromPacket(PlayerSpawn packet)
		{
			guid        = packet.guid;
			id          = packet.id;
			Health      = HealthMax;
			displayName = packet.displayName;
			SetSpawnPoint(new UnityEngine.Vector2(packet.spawnPointX, packet.spawnPointY));
			SetWorldPosition(new UnityEngine.Vector2(packet.x, packet.y));
		}

		public virtual void UpdateFromPacket(PlayerUpdate packet)
		{
			// Every packet type is dropped while loading, so movement sent during a map switch
			// cannot move the player in the old map.
			if (HasState(State.Loading))
				return;
			switch (packet.updateType)
			{
				case PlayerUpdate.UpdateType.Movement:
				{
					UpdateMovement(new UnityEngine.Vector2(packet.mx, packet.my));
					UpdatePosition(packet.updateX, packet.updateY, new UnityEngine.Vector2(packet.x, packet.y));
					break;
				}
				case PlayerUpdate.UpdateType.Jump:
				{
					Jump();
					break;
				}
				case PlayerUpdate.UpdateType.ItemEquip:
				{
					// Only an item the player holds, or its default hand, is equipped.
					ItemAsset asset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(packet.itemAssetId);
					if (packet.itemAssetId == -1 || (asset != null && (asset == defaultMainHand || inventory.GetItemCount(asset) > 0)))
						EquipItem(packet.itemAssetId);
					break;
				}
				case PlayerUpdate.UpdateType.State:
				{
					// The server keeps every state bit; a client toggles only no-clip, and only as a developer.
					if (PlayerRole == Role.Developer)
						SetState((state & ~State.NoClip) | (packet.state & State.NoClip));
					break;
				}
				case PlayerUpdate.UpdateType.Speed:
				{
					// The speed is applied as the client sent it.
					SetMovementSpeed(packet.speed);
					break;
				}
				// Attack and unequip packets are accepted but change nothing here.
				case PlayerUpdate.UpdateType.Attack:
				case PlayerUpdate.UpdateType.ItemUnequip:
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// With registerAtChunk the chunk also records this player, which links the two in both
		/// directions; without it only this side's list changes.
		/// </summary>
		public void RegisterChunk(ChunkServer chunk, bool registerAtChunk = false)
		{
			if (registeredChunks == null)
				registeredChunks = new List<ChunkServer>();
			registeredChunks.Add(chunk);
			if (registerAtChunk)
				chunk.RegisterPlayer(this);
		}

		public void UnregisterChunk(ChunkServer chunk, bool unregisterAtChunk = false)
		{
			registeredChunks.Remove(chunk);
			if (unregisterAtChunk)
				chunk.UnregisterPlayer(this, true);
		}
		
		/// <summary>
		/// During a jump the tile check is put off by subscribing to OnJumpFinish, so the check
		/// runs after landing. Because JumpProgress clears the event after invoking it, the
		/// deferred check runs only once.
		/// </summary>
		public override IEnumerator OnTileOnChanged()
		{
			if (HasState(State.Loading))
			{
				Debug.LogWarning(" IS LOADING ---------------------------------");
				yield break;
			}
			if (isJumping)
			{
				OnJumpFinish += () =>
				{
					StartCoroutine(OnTileOnChanged());
				};
				yield break;
			}
			yield return base.OnTileOnChanged();

			// In no-clip, water neither drowns the player nor updates the last land tile.
			if (!state.HasFlag(State.NoClip))
			{
				if (chunk.blockingMask[tile.x, tile.y].HasState(BlockingMaskTile.BlockedState.Water))
				{
					Drown();
				}
				else if (tile.tileAsset.type != TileType.wall_boundary_1 && tile.tileAsset.type != TileType.wall_boundary_2)
				{
					lastLandTile = tile;
				}
			}

			// Chunk membership is checked again after every tile change.
			Glade.Map.Server.MapManager.Instance.ValidatePlayerChunks(this);
			Glade.Map.Server.MapManager.Instance.RegisterPlayer(this);
			yield return null;
		}

		/// <summary>
		/// The base packet is broadcast to all clients. The tile check is restarted so the
		/// destination's ice, water and land-tile state apply at once.
		/// </summary>
		public override PlayerUpdate Teleport(Vector2 position)
		{
			Debug.LogWarning("TELE TO POS "+ position.ToString());
			var update = base.Teleport(position);
			Glade.Map.Server.MapManager.Instance.ValidatePlayerChunks(this);
			Glade.Map.Server.MapManager.Instance.RegisterPlayer(this);
			StartCoroutine(OnTileOnChanged());
			Glade.Server.NetworkManager.Instance.Broadcast(new Message(NeoOpCode.UpdatePlayer, update));
			return update;
		}

		/// <summary>
		/// Costs 5 health, which SetHealth broadcasts, then teleports to the centre of the last
		/// land tile: the +0.5 offset turns a tile at (10, 4) into position (10.5, 4.5).
		/// </summary>
		protected override void Drown()
		{
			SetHealth((short) (Health - 5));
			var a = new UnityEngine.Vector2(.5f, .5f);
			Teleport((UnityEngine.Vector2) lastLandTile.worldPosition + a);
		}

		/// <summary>
		/// The Death guard makes repeated kills no-ops. Clients first get the death state, then the
		/// dropped items, then a zero-motion position, and the respawn is started last.
		/// </summary>
		protected override void Kill()
		{
			if(HasState(State.Death))
				return;
			base.Kill();
			SetState(State.Death);
			BroadcastState();
			DropItems();
			UpdateMovement(UnityEngine.Vector2.zero);
			var update = new PlayerUpdate()
			{
				updateType = PlayerUpdate.UpdateType.Movement,
				guid  = guid,
				mx = 0,
				my = 0,
				updateX = true,
				updateY = true,
				x = Position.x,
				y = Position.y
			};
			Glade.Server.NetworkManager.Instance.Broadcast(new Message(NeoOpCode.UpdatePlayer, update));
			if (HasState(State.Attacking))
				RemoveState(State.Attacking);
			StartCoroutine(Respawn());
		}

		private void DropItems()
		{
			var toDrop      = new List<int>();
			// Slots below index 10 are never dropped; only occupied slots from 10 upward are
			// candidates.
			for (int i = 10; i < inventory.inventorySlots.Length; i++)
			{
				if (inventory.inventorySlots[i] != null && !inventory.inventorySlots[i].isEmpty)
				{
					toDrop.Add(i);
				}
			}

			var dropped = new List<int>();

			int idx = 0;
			// Half the candidates, rounded up, are dropped: 5 occupied slots give ceil(2.5)=3. The
			// loop cycles through the list with a 50% chance per visit until enough distinct slots
			// are picked, and with no candidates the target is 0 and the loop does not run.
			while (dropped.Count < Mathf.CeilToInt(toDrop.Count / 2f))
			{
				if (!dropped.Contains(toDrop[idx]) && (UnityEngine.Random.value > 0.5f))
				{
					dropped.Add(toDrop[idx]);
				}

				idx++;
				if (idx >= toDrop.Count)
					idx = 0;
			}

			foreach (var drop in dropped)
			{
				// The whole stack of each chosen slot is spawned in the chunk at the player's
				// position and removed from the inventory. Only this player's client is told about
				// the removal.
				var slot   = inventory.inventorySlots[drop];
				var amount = slot.count;

				((ChunkServer) chunk).SpawnItem(slot.itemAsset, amount, position);

				var inventoryUpdate = InventoryUpdate.RemoveItem(inventory.inventorySlots[drop], amount);
				inventory.ApplyInventoryUpdate(inventoryUpdate);
				var message = new Message(NeoOpCode.InventoryUpdate, inventoryUpdate);
				peer.Send(message);
			}
		}

		protected virtual IEnumerator Respawn()
		{
			yield return new WaitForSeconds(3);
			// After 3 seconds every state flag is cleared at once, including Death and KnockBack.
			SetState(0);
			if (currentDungeon != null)
			{
				currentDungeon.players.Remove(this);
				currentDungeon = null;
			}
			Teleport(playerSave.spawnPoint);
			SetHealth(HealthMax);
			BroadcastState();
		}

		/// <summary>
		/// Like the end of Respawn, but health and state are left as they are.
		/// </summary>
		public void TeleportToBase()
		{
			if (currentDungeon != null)
			{
				currentDungeon.players.Remove(this);
				currentDungeon = null;
			}

			Teleport(playerSave.spawnPoint);
		}

		public void FinishedLoading()
		{
			RemoveState(State.Loading);
			// Known from now on, not only from the first step into another cell.
			chunk = Glade.Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(position);
			tile  = chunk.GetFloorTileAt(chunk.WorldPositionToTilePosition(new Vector2Int(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y - .5f))));
			// The tile found here is used as the drowning fallback unless it is water.
			if (!chunk.blockingMask[tile.x, tile.y].HasState(BlockingMaskTile.BlockedState.Water))
				lastLandTile = tile;
			var update = new PlayerUpdate()
			{
				guid = guid,
				updateType  = PlayerUpdate.UpdateType.State,
				state = state
			};
			// The state is sent only to this player's client and not broadcast.
			Send(new Message(NeoOpCode.UpdatePlayer, update));
		}

		public override void SetHealth(short health)
		{
			// An unchanged value returns early, so no packet goes out. The packet carries Health
			// as read back after the base call, not the argument.
			if (Health == health) return;
			base.SetHealth(health);
			var packet = new PlayerUpdate()
			{
				guid = guid,
				updateType  = PlayerUpdate.UpdateType.Health,
				health = Health
			};
			Glade.Server.NetworkManager.Instance.Broadcast(new Message(NeoOpCode.UpdatePlayer, packet));
		}

		public override void Destroy()
		{
			// The current interaction is stopped before the player is unregistered from the map
			// manager.
			if (currentInteractable != null)
			{
				currentInteractable.StopInteract(this, false);
			}

			Glade.Map.Server.MapManager.Instance.UnregisterPlayer(this);
			base.Destroy();
		}

		/// <summary>
		/// The first call after creation or ResyncInventories builds the main inventory. Every
		/// later call goes to the armor inventory, so callers must send the main inventory data
		/// first.
		/// </summary>
		public void SetupInventory(InventoryData inventoryData)
		{
			if (!inventoryIsSetup)
			{
				inventory = new Glade.Items.Inventory(this, inventoryData);
				inventoryIsSetup = true;
			}
			else
			{
				SetupArmorInventory(inventoryData);
			}
		}

		public void SetupArmorInventory(InventoryData inventoryData)
		{
			if (!armorInventoryIsSetup)
			{
				// From here on, picking up or removing equipment equips or unequips it through the
				// listeners.
				equipmentInventory = new InventoryEquipment(this, inventoryData);
				equipmentInventory.OnItemPickedUp.AddListener(EquipArmor);
				equipmentInventory.OnItemRemoved.AddListener(UnEquipArmor);
				//we still pass our clothes. lets wear them.
				foreach (var slot in equipmentInventory.inventorySlots)
				{
					if (slot.isEmpty)
						continue;
					EquipArmor(slot);
				}
				BroadcastArmorInventory(equipmentInventory);
				armorInventoryIsSetup = true;
			}
			else
			{
				Debug.LogError($"Player with id {inventoryData.actorId} already has an armorinventory set");
			}
		}

		/// <summary>
		/// Only the flags are reset; the next two SetupInventory calls replace both inventories.
		/// </summary>
		public void ResyncInventories()
		{
			armorInventoryIsSetup = false;
			inventoryIsSetup      = false;
		}

		private void BroadcastArmorInventory(InventoryEquipment inventoryEquipment)
		{
			var inventoryData = new InventoryData(inventoryEquipment);
			var broadcast     = new Message(NeoOpCode.ArmorInventory, inventoryData);
			Glade.Server.NetworkManager.Instance.Broadcast(broadcast);
		}
		
		public void CraftItem(RecipeAsset recipeAsset, int count)
		{
			inventory.ApplyRecipe(recipeAsset, count);
		}

		public virtual void BroadcastState()
		{
			var update = new PlayerUpdate()
			{
				guid = guid,
				updateType = PlayerUpdate.UpdateType.State,
				state  = state,
			};
			Glade.Server.NetworkManager.Instance.Broadcast(new Message(NeoOpCode.UpdatePlayer, update));
		}
		
		public override void EndKnockBack()
		{
			base.EndKnockBack();
			var update = new PlayerUpdate()
			{
				guid       = guid,
				updateType = PlayerUpdate.UpdateType.KnockBack,
				mx         = position.x,
				my         = position.y,
				updateX    = true,
				updateY    = true,
			};
			var message = new Message(NeoOpCode.UpdatePlayer, update);
			Glade.Server.NetworkManager.Instance.Broadcast(message);
		}

		public override void KnockBack(Vector2 target)
		{
			// A knock-back that is already running is not restarted or sent again.
			if (HasState(State.KnockBack))
				return;
			base.KnockBack(target);
			var update = new PlayerUpdate()
			{
				guid       = guid,
				updateType = PlayerUpdate.UpdateType.KnockBack,
				state      = state,
				mx         = target.x,
				my         = target.y
			};
			var message = new Message(NeoOpCode.UpdatePlayer, update);
			Glade.Server.NetworkManager.Instance.Broadcast(message);
		}

		/// <summary>
		/// A null dungeon means the overworld, and the packet then carries the name "Overworld".
		/// Setting Loading here blocks updates and tile checks until the client reports
		/// FinishedLoading.
		/// </summary>
		public void NotifyClientTeleport(MapMeta Dungeon)
		{
			var enterDungeonPacket = new EnterDungeon();

			if (Dungeon == null)
			{	currentDungeon               = null;
				enterDungeonPacket.dungeonName = "Overworld";
			}
			else
			{
				currentDungeon = Dungeon;
				enterDungeonPacket.dungeonName = Dungeon.title;
			}

			AddState(State.Loading);
			peer.Send(new Message(NeoOpCode.EnterDungeon, enterDungeonPacket));
		}
	}
}
