/*
 * Holds the server-side state shared by networked players: damage intake with armor and attacker
 * strength, timed health regeneration, jumps and equipping by asset id. Update advances any
 * running jump and, while regeneration is allowed, adds health on a fixed interval. A hit in
 * DamageApply sets the regeneration timer back to zero. OnTileOnChanged finds the floor tile under
 * the actor and turns ice sliding on or off. Teleport moves the actor and returns the movement
 * packet without sending it, so a subclass decides who receives it.
 */
using System.Collections;
using System.Collections.Generic;
using Glade.Items;
using Glade.Map;
using Glade.Map.Server;
using Neo.Packets;
using UnityEngine;

namespace Glade.Actors.Server
{
	public class NetPlayer : Actor
	{
		/// <summary>
		/// False when healthRegenAmount is zero or negative, so Update skips HandleHealthRegen
		/// entirely.
		/// </summary>
		public bool HealthRegen
		{
			get { return healthRegenAmount > 0; }
		}

		/// <summary>
		/// While already hit or in no-clip, the hit passes zero damage to the base. Example: damage
		/// 4, attacker Strength 25, ArmorClass 15 gives strength ceil(2.5*4)=10, armor ceil(1.5)=2,
		/// extra 4+10-2=12.
		/// </summary>
		public override short DamageApply(int damage, Actor damagingActor)
		{
			if (isHit || state == State.NoClip) return base.DamageApply(0, damagingActor);
			isHit = true;

			// A hit restarts the regeneration interval, so healing waits a full
			// healthRegenInterval after each hit.
			healthRegenTick = 0;
			short strength = (short) Mathf.CeilToInt(damagingActor.stats.Strength / 10f * damage);
			short armor    = (short) Mathf.CeilToInt(stats.ArmorClass / 10f);
			// The minimum of 1 means any hit that gets past the guard deals at least one point,
			// however high the armor.
			short extra    = (short) Mathf.Max(1, damage + strength - armor);

			short real = base.DamageApply(extra, damagingActor);
			real -= extra;
			SetHealth(real);

			return real;
		}

		protected virtual void Drown()
		{
		}

		[HeaderAttribute("Jumping")] 
		protected bool                   isJumping;
		protected float                  jumpStart;
		protected float                  jumpDelay       = 0.35f;
		protected float                  jumpDuration    = 0.4f;
		protected float                  healthRegenTick = 0;
		protected UnityEngine.Vector2    aimDirection    = UnityEngine.Vector2.zero;
		protected Tile                   lastLandTile;
		public    float                  jumpHeightMax   = 1f;

		[HeaderAttribute("Health Regen")] 
		public short healthRegenAmount = 1;
		public float healthRegenInterval = 5f;

		/// <summary>
		/// The returned packet carries zero motion and sets both axes, so receivers snap to the
		/// position instead of interpolating; this method sends nothing itself.
		/// </summary>
		public virtual PlayerUpdate Teleport(Vector2 position)
		{
			var update = new PlayerUpdate();

			update.guid       = guid;
			update.updateType = PlayerUpdate.UpdateType.Movement;
			update.x          = position.x;
			update.y          = position.y;
			update.updateX    = true;
			update.updateY    = true;
			update.mx         = 0;
			update.my         = 0;
			// The model is hidden while velocity and position are reset and shown again
			// afterwards.
			model.gameObject.SetActive(false);
			
			UpdateMovement(Vector2.zero);
			UpdatePosition(true, true, position);

			model.gameObject.SetActive(true);
			return update;
		}

		protected void Jump()
		{
			isJumping = true;
			jumpStart = Time.time;
		}

		private void JumpProgress()
		{
			// The finish test is the same as elapsed >= jumpDuration, so with 0.4 a jump ends on
			// the first Update at least 0.4 s after Jump.
			float elapsed = (Time.time - jumpStart);
			if (1f / jumpDuration * elapsed >= 1f)
			{
				isJumping = false;
				OnJumpFinish?.Invoke();
				// Handlers are cleared after they run, so each subscriber fires once for one
				// landing.
				OnJumpFinish = null;
			}
		}

		protected override void Update()
		{
			base.Update();
			if (isJumping)
				JumpProgress();

			if (HealthRegen && IsActionAllowed(ActionType.HealthRegen))
				HandleHealthRegen();
		}

		/// <summary>
		/// An id of -1 unequips the current main hand and falls back to defaultMainHand; any other
		/// id is looked up in the item catalog.
		/// </summary>
		protected void EquipItem(short itemAssetId)
		{
			if (itemAssetId != -1)
			{
				ItemAsset asset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(itemAssetId);
				EquipItem(asset);
				SetMainHand(asset);
			}
			else
			{
				UnEquipItem(MainHand);
				EquipItem(defaultMainHand);
				SetMainHand(defaultMainHand);
			}
		}

		protected virtual void EquipItem(ItemAsset item)
		{
			item.OnEquipServer(this);
		}

		protected virtual void UnEquipItem(ItemAsset item)
		{
			item.OnUnEquipServer(this);
		}
		
		public override IEnumerator OnTileOnChanged()
		{
			yield return base.OnTileOnChanged();
			chunk = Glade.Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(position);
			if (chunk != null)
			{
				// The tile cell is floor(x) and round(y - 0.5); for example position (3.7, 5.2)
				// maps to world cell (3, 5) before conversion to chunk-local coordinates.
				var tilePos = new Vector2Int(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y - .5f));
				tilePos = chunk.WorldPositionToTilePosition(tilePos);
				var t = chunk.GetFloorTileAt(tilePos);
				if (t != null && t != tile)
				{
					tile = t;
					if (tile != null &&
					    (tile.type == TileType.floor_ice ||
					     tile.type == TileType.floor_ice_internal ||
					     tile.type == TileType.wall_ice ||
					     tile.type == TileType.wall_ice_internal))
					{
						if (!slittering)
						{
							slitteringDirection = movementDirection;
							slittering          = true;
							Debug.LogWarning("Stepped on ice!");
						}
					}
					else if (slittering)
					{
						slittering = false;
						Debug.LogWarning("left ice!");
					}
				}
				yield return null;
				yield break;
			}

			// Reached only when no chunk exists at the position yet; it polls once per frame until
			// one does.
			do
			{
				chunk = Glade.Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(position);
				if (chunk != null)
				{
					var tilePos = new Vector2Int(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y - .5f));
					tilePos = chunk.WorldPositionToTilePosition(tilePos);
					var t = chunk.GetFloorTileAt(tilePos);
					if (t != null && t != tile)
					{
						tile = t;
						if (tile != null &&
						    (tile.type == TileType.floor_ice ||
						     tile.type == TileType.floor_ice_internal ||
						     tile.type == TileType.wall_ice ||
						     tile.type == TileType.wall_ice_internal))
						{
							slittering = true;
							Debug.LogWarning("Stepped on ice!");
						}
						else if (slittering)
						{
							slittering = false;
							Debug.LogWarning("left ice!");
						}
					}
				}
				yield return null;
			} while (chunk == null);
		}

		protected virtual void HandleHealthRegen()
		{
			healthRegenTick += Time.deltaTime;
			if (healthRegenTick < healthRegenInterval)
				return;

			// Subtracting the interval instead of zeroing keeps the overshoot: with interval 5 and
			// tick 5.02, 0.02 s carries into the next cycle.
			healthRegenTick -= healthRegenInterval;
			short newHealth = (short) (Health + healthRegenAmount);
			// The sum is checked as int before the short cast, and the result is clamped so
			// regeneration never goes above HealthMax.
			if (Health + healthRegenAmount > HealthMax)
				newHealth = HealthMax;
			SetHealth(newHealth);
		}

		protected void UpdatePosition(bool updateX, bool updateY, UnityEngine.Vector2 pos)
		{
			if (updateX)
				SetWorldPositionX(pos.x);

			if (updateY)
				SetWorldPositionY(pos.y);
		}
	}
}
