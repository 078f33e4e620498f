/*
 * Runs a server-side enemy: it roams near its spawn point, keeps a hate list of actors that hurt
 * it, touch it or come into sight, chases the top entry with PolyNav and attacks it with its
 * default main-hand item. Update runs these steps each frame in order: idle roaming or hate
 * upkeep, throttled movement, the aggro scan, then attacks. FixedUpdate refreshes line of sight to
 * the target. State changes go to clients through the chunk the NPC is registered in, so Setup
 * must assign that chunk before anything broadcasts, and OnTileOnChanged moves the registration
 * when the NPC crosses chunks.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Glade.Map.Server;
using Glade.Server;
using PolyNav;
using Glade.Map;

namespace Glade.Actors.Server
{
	public class NPC : NetPlayer
	{
		/// <summary>
		/// Factions this NPC may hate; AddHate only accepts an actor whose faction bits all lie
		/// inside this mask.
		/// </summary>
		[EnumFlags]
		public Actor.Faction aggroFactions;

		/// <summary>
		/// Last movement direction sent to clients; UpdateMovement compares against it so only
		/// changes are broadcast.
		/// </summary>
		protected Vector2 lastMovementDirection = Vector2.zero;
		/// <summary>
		/// Set at the end of Setup; until then Move does nothing.
		/// </summary>
		protected bool SetupComplete;

		/// <summary>
		/// Home position taken in Awake; roaming, the aggro leash and Reset all measure from it.
		/// </summary>
		protected Vector2 spawnPoint;
		/// <summary>
		/// Hate upkeep and aggro scans run on these intervals in seconds rather than every frame;
		/// the ticks accumulate Time.deltaTime.
		/// </summary>
		protected float hateUpdateInterval = 0.1f;
		protected float hateUpdateTick;
		protected float aggroCheckInterval = 0.5f;
		protected float aggroCheckTick;

		[Header("Aggro")]
		public float aggroRange;
		public bool damageOnContact;

		[Header("Behaviour")]
		public bool RoamingWhenIdle = true;
		/// <summary>
		/// Leash distance: a target farther than this from the NPC is dropped, and so is every
		/// target once the NPC is more than twice this from its spawn point.
		/// </summary>
		public float resetRange = 5f;
		public float attackRange = 1.2f;
		/// <summary>
		/// Anticipation is the wind-up between deciding to attack and striking; the timer counts up
		/// to anticipationTime.
		/// </summary>
		protected bool anticipation;
		protected float anticipationTimer;
		protected float anticipationTime = 0.5f;
		protected float attackTick;
		public float attackIntervalMultiplier = 1.75f;
		/// <summary>
		/// Seconds between attacks, scaled from the weapon's delay; for example a delay of 0.8
		/// gives 0.8 × 1.75 = 1.4.
		/// </summary>
		protected float attackInterval
		{
			get { return defaultMainHand.delay * attackIntervalMultiplier; }
		}
		protected PolyNavAgent polyNavAgent;
		protected bool usesNavMesh = true;
		private Vector2 destination;
		private Vector2 direction;

		/// <summary>
		/// The path direction is resampled every 0.25 s when calm and every 0.1 s in aggro, chosen
		/// through MovementInterval.
		/// </summary>
		private float movementInterval = 0.25f;
		private float movementIntervalAggro = 0.1f;
		private float movementTick;
		private float MovementInterval
		{
			get
			{
				if (!HasState(Actor.State.Aggro))
					return movementInterval;

				return movementIntervalAggro;
			}
		}
		/// <summary>
		/// Idle roaming alternates between a pause and a walk, each lasting a random 2 to 5
		/// seconds.
		/// </summary>
		private float idleWaypointTimer;
		private float idleWaypointTime;
		private float idleWaypointTimeMin = 2f;
		private float idleWaypointTimeMax = 5;
		private bool idlePause;

		/// <summary>
		/// Players currently overlapping the trigger collider; each one takes contact damage on the
		/// interval below.
		/// </summary>
		protected List<Actor> contactList = new List<Actor>();
		protected float damageOnContactInterval = 0.6f;
		protected float damageOnContactTick;

		/// <summary>
		/// Whether both side rays from CheckLineOfSight reached the current target, refreshed in
		/// FixedUpdate.
		/// </summary>
		protected bool LOS;

		public short spawnerId { get; private set; }
		public ChunkServer chunk { get; set; }
		public NpcSpawner spawner { get; private set; }

		public List<Hate> HateList
		{
			get; protected set;
		}
		private bool moveToSpawn;
		public List<Items.LootTable> lootTable;

		public Action<Actor> TargetOutOfRange;
		public Action<Actor> TargetInRange;

		/// <summary>
		/// The actor with the most hate, since the list is kept sorted in descending order; null
		/// when the list is empty.
		/// </summary>
		public Actor Target
		{
			get
			{
				if (HateList.Count == 0)
					return null;

				return HateList[0].actor;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Each NPC gets a fresh guid, which every packet below uses to address it on clients.
			guid = System.Guid.NewGuid().ToString();
			id = NetworkManager.Instance.ClaimActorId;
			position = transform.position;
			spawnPoint = position;
			HateList = new List<Hate>();
			polyNavAgent = GetComponent<PolyNavAgent>();
			// A random start offset spreads path sampling across frames for NPCs that spawn
			// together.
			movementTick = UnityEngine.Random.Range(0, movementInterval);
		}

		/// <summary>
		/// Casts two parallel rays toward the player, one on each side of the collider, starting
		/// 0.2 beyond its radius so each cast begins outside the NPC's own collider. Sight holds
		/// only if both rays first hit something with a Player component within aggroRange; a miss
		/// or any other first hit clears it. Debug lines show misses in yellow, blocks in red and
		/// the direct line in green.
		/// </summary>
		public bool CheckLineOfSight(Actor player)
		{
			int layerMask = 5120;

			Vector2 dir = GetDirectionTo(player).normalized;
			Vector2 origin = Position + collider.offset + (collider.radius + 0.2f) * dir;

			Vector2 temp = origin + new Vector2(-dir.y, dir.x).normalized * collider.radius;
			RaycastHit2D hit = Physics2D.Raycast(temp, dir, aggroRange, layerMask);
			bool los = true;

			if (hit.collider == null)
			{
				Debug.DrawLine(temp, temp + dir * aggroRange, Color.yellow);
				los = false;
			}
			else if (hit.collider.GetComponent<Player>() == null)
			{
				Debug.DrawLine(temp, temp + dir * aggroRange, Color.red);
				los = false;
			}

			temp = origin + new Vector2(dir.y, -dir.x).normalized * collider.radius;
			hit = Physics2D.Raycast(temp, dir, aggroRange, layerMask);

			if (hit.collider == null)
			{
				Debug.DrawLine(temp, temp + dir * aggroRange, Color.yellow);
				los = false;
			}
			else if (hit.collider.GetComponent<Player>() == null)
			{
				Debug.DrawLine(temp, temp + dir * aggroRange, Color.red);
				los = false;
			}

			Debug.DrawLine(Position, player.Position, Color.green);

			return los;
		}

		/// <summary>
		/// Binds the NPC to the chunk of its spawner tile and announces it; chunk must be set here
		/// before any broadcasting method runs. Health is filled, and every later change is pushed
		/// to clients through BroadcastHp.
		/// </summary>
		public void Setup(Glade.Map.Tile tile)
		{
			spawnerId = tile.id;
			chunk = (ChunkServer)tile.chunk;
			chunk.registeredNPCs.Add(this);
			Health = HealthMax;
			OnHpChange += BroadcastHp;

			var playerSpawn = new Neo.Packets.PlayerSpawn(this);
			var message = new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerSpawn, playerSpawn);
			chunk.Broadcast(message);

			GameManager.Instance.Npcs.Add(this);
			SetupComplete = true;
		}

		private void BroadcastHp(IDamageable damageable, short health)
		{
			Neo.Packets.PlayerUpdate update = new Neo.Packets.PlayerUpdate
			{
				guid = guid,
				updateType = Neo.Packets.PlayerUpdate.UpdateType.Health,
				health = Health
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, update));
		}

		public void SetSpawner(NpcSpawner spawner)
		{
			this.spawner = spawner;
		}

		/// <summary>
		/// Only damage that actually applied adds hate, so a hit that applies nothing does not
		/// aggro the NPC.
		/// </summary>
		public override short DamageApply(int damage, Actor damagingActor)
		{
			short applied = base.DamageApply(damage, damagingActor);

			if (applied > 0)
			{
				AddHate(damagingActor, 1);
			}

			return applied;
		}

		/// <summary>
		/// Hate from actors outside aggroFactions is ignored. The first entry switches the NPC to
		/// run speed and aggro. After the amount is added the list is re-sorted, and clients hear
		/// of a new target only when the top entry changes: with A at 3 and B at 2, B gaining 2
		/// reaches 4, moves to the top and is broadcast.
		/// </summary>
		protected void AddHate(Actor actor, byte amount)
		{
			if ((actor.faction & aggroFactions) != actor.faction)
				return;

			if (HateList.Count == 0)
			{
				SetMovementSpeed(movementSpeedRun);
				AddState(Actor.State.Aggro);
				BroadcastAggro(actor);
			}

			Hate currentHate = HateList.Find(h => h.actor == actor);

			if (currentHate == null)
			{
				currentHate = new Hate()
				{
					actor = actor,
					amount = amount
				};

				HateList.Add(currentHate);
			}
			else
			{
				currentHate.amount += amount;
			}

			var oldTarget = Target;
			// The descending sort keeps the highest hate at index 0, which Target reads.
			HateList.Sort((a, b) => b.amount.CompareTo(a.amount));

			if (Target != oldTarget)
			{
				BroadcastAggro(Target);
			}
		}

		private void BroadcastAggro(Actor target)
		{
			Neo.Packets.NpcAggro aggro = new Neo.Packets.NpcAggro
			{
				guid = guid,
				targetType = target is NPC ? Neo.Packets.NpcAggro.TargetType.NPC : Neo.Packets.NpcAggro.TargetType.Player,
				target = target.guid
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.NpcAggro, aggro));
		}

		protected void RemoveHate(Hate hate)
		{
			HateList.Remove(hate);

			// A wind-up aimed at the removed target is called off.
			if (anticipation)
			{
				anticipation = false;
				anticipationTimer = 0f;
				RemoveState(Actor.State.Anticipation);
				BroadcastState();
			}

			// Emptying the list ends aggro and walks the NPC home. Otherwise the path is cleared,
			// so the next hate update paths toward the new top entry, which clients are told of.
			if (HateList.Count == 0)
			{
				RemoveState(Actor.State.Aggro);
				Reset();
			}
			else
			{
				ClearDestination();
				BroadcastAggro(Target);
			}
		}

		protected override void SetMovementSpeed(float speed)
		{
			base.SetMovementSpeed(speed);
			Neo.Packets.PlayerUpdate speedUpdate = new Neo.Packets.PlayerUpdate
			{
				guid = guid,
				updateType = Neo.Packets.PlayerUpdate.UpdateType.Speed,
				speed = speed
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, speedUpdate));
		}

		/// <summary>
		/// Removal without loot; clients get the Death state before the despawn packet. Kill drops
		/// loot instead.
		/// </summary>
		public void Despawn()
		{
			SetState(Actor.State.Death);
			BroadcastState();
			Destroy();
		}

		protected override void Kill()
		{
			base.Kill();
			DropResources();
			Destroy();
		}

		/// <summary>
		/// Each table entry is rolled on its own: a number from 1 to 100 at or under probability
		/// succeeds, so 25 succeeds on 1 to 25. A success spawns between minAmount and maxAmount
		/// items inclusive, as single stacks of 1, at the NPC's position.
		/// </summary>
		public override void DropResources()
		{
			base.DropResources();

			if (lootTable.Count == 0)
				return;

			System.Random r = new System.Random();

			foreach (var entry in lootTable)
			{
				int seed = r.Next(1, 101);

				if (seed <= entry.probability)
				{
					int amount = r.Next(entry.minAmount, entry.maxAmount + 1);

					for (int i = 0; i < amount; i++)
						chunk.SpawnItem(entry.collectable, 1, position);
				}
			}
		}

		/// <summary>
		/// Unregisters the NPC from its chunk and from the global NPC list, and tells the chunk's
		/// clients, before the base teardown runs.
		/// </summary>
		public override void Destroy()
		{
			chunk.registeredNPCs.Remove(this);
			var despawn = new Neo.Packets.PlayerDespawn
			{
				guid = guid
			};

			var message = new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerDespawn, despawn);
			chunk.Broadcast(message);
			GameManager.Instance.Npcs.Remove(this);
			base.Destroy();
		}

		protected override void Update()
		{
			base.Update();

			// With roaming on and no hate the NPC wanders; otherwise hate upkeep runs, which
			// returns at once on an empty list.
			if (RoamingWhenIdle && HateList.Count == 0)
				UpdateIdle();
			else
				UpdateHateList();

			UpdateMovement();
			AggroRangeCheck();

			if (IsActionAllowed(Actor.ActionType.Attack))
			{
				UpdateAttack();
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Physics-rate refresh of LOS, for the current target only.
			if (Target != null)
			{
				LOS = CheckLineOfSight(Target);
			}
		}

		/// <summary>
		/// idleWaypointTime starts at 0, so the first call only sets a pause; each later expiry
		/// flips between pausing and choosing a new waypoint. Subtracting the elapsed time keeps
		/// any leftover.
		/// </summary>
		private void UpdateIdle()
		{
			idleWaypointTimer += Time.deltaTime;

			if (idleWaypointTimer < idleWaypointTime)
				return;

			idleWaypointTimer -= idleWaypointTime;
			idleWaypointTime = UnityEngine.Random.Range(idleWaypointTimeMin, idleWaypointTimeMax);

			if (idlePause == false)
			{
				idlePause = true;
				return;
			}

			idlePause = false;

			// The waypoint lies within 5 units of the spawn point on each axis, not of the current
			// position.
			float randomX = spawnPoint.x + UnityEngine.Random.Range(5f, -5f);
			float randomY = spawnPoint.y + UnityEngine.Random.Range(5f, -5f);
			Vector2 randomPosition = new Vector2(randomX, randomY);

			SetDestination(randomPosition);
		}

		/// <summary>
		/// Without a nav mesh, destinations are ignored and the NPC does not path.
		/// </summary>
		protected void SetDestination(Vector2 destination)
		{
			if (!usesNavMesh)
				return;

			this.destination = destination;
			polyNavAgent.SetDestination(destination);
            this.direction = polyNavAgent.movingDirection;
		}

		protected void ClearDestination()
		{
			if (!usesNavMesh)
				return;

			polyNavAgent.Stop();
			destination = Vector2.zero;
			direction = Vector2.zero;
		}

		/// <summary>
		/// Throttled to MovementInterval, this reads the agent's current heading and applies it. A
		/// packet is sent only when the heading changes. When an axis falls to zero, the real
		/// coordinate on that axis is included so clients can correct drift; for example, going
		/// from (0.7, 0) to (0, 0) sends updateX with the transform's x.
		/// </summary>
		protected virtual void UpdateMovement()
		{
			movementTick += Time.deltaTime;

			if (movementTick < MovementInterval)
				return;

			movementTick = 0f;
            this.direction = polyNavAgent.movingDirection;
			// Each axis is passed through Extensions.Truncate with 1 before use.
			direction.x = Extensions.Truncate(direction.x, 1);
			direction.y = Extensions.Truncate(direction.y, 1);
			UpdateMovement(direction);

			if (movementDirection.x != lastMovementDirection.x || movementDirection.y != lastMovementDirection.y)
			{
				Neo.Packets.PlayerUpdate move = new Neo.Packets.PlayerUpdate
				{
					updateType = Neo.Packets.PlayerUpdate.UpdateType.Movement,
					guid = guid,
					mx = movementDirection.x,
					my = movementDirection.y
				};

				if (movementDirection.x == 0 && lastMovementDirection.x != 0)
				{
					move.updateX = true;
					move.x = transform.position.x;
				}

				if (movementDirection.y == 0 && lastMovementDirection.y != 0)
				{
					move.updateY = true;
					move.y = transform.position.y;
				}

				chunk.Broadcast(Neo.Networking.NeoOpCode.PlayerUpdate, move);
				lastMovementDirection = movementDirection;
			}
		}

		/// <summary>
		/// Scans for a player to aggro every 0.5 s, only while the NPC hates no one and is within 2
		/// × resetRange of its spawn point. UpdateHateList enforces the same leash, so a new target
		/// is not dropped at once. Dead, loading and no-clip players are skipped.
		/// </summary>
		protected void AggroRangeCheck()
		{
			if (aggroRange == 0)
				return;

			if (HateList.Count > 0)
				return;

			if (Vector2.Distance(Position, spawnPoint) > resetRange * 2)
				return;
			aggroCheckTick += Time.deltaTime;

			if (aggroCheckTick < aggroCheckInterval)
				return;

			aggroCheckTick -= aggroCheckInterval;

			foreach (Player player in GameManager.Instance.Players)
			{
				if (player.HasState(Actor.State.Death))
					continue;

				if (player.HasState(Actor.State.Loading))
					continue;

				if (player.HasState(Actor.State.NoClip))
					continue;

				if (GetDistanceTo(player) > aggroRange)
					continue;

				// The first player in range ends the scan: if that player is not in sight, no
				// other player is tried until the next scan.
				if (!CheckLineOfSight(player))
					return;

				AddHate(player, 1);
				return;
			}
		}

		protected virtual void BroadcastState()
		{
			Neo.Packets.PlayerUpdate update = new Neo.Packets.PlayerUpdate()
			{
				guid = guid,
				updateType = Neo.Packets.PlayerUpdate.UpdateType.State,
				state = state
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, update));
		}

		/// <summary>
		/// A knock-back already in progress is not restarted; the push target travels in mx and my.
		/// </summary>
		public override void KnockBack(Vector2 target)
		{
			if (HasState(Actor.State.KnockBack))
				return;

			base.KnockBack(target);

			Neo.Packets.PlayerUpdate update = new Neo.Packets.PlayerUpdate()
			{
				guid = guid,
				updateType = Neo.Packets.PlayerUpdate.UpdateType.KnockBack,
				state = state,
				mx = target.x,
				my = target.y
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, update));
		}

		/// <summary>
		/// Sends the final position with both update flags so clients place the NPC exactly.
		/// </summary>
		public override void EndKnockBack()
		{
			base.EndKnockBack();

			Neo.Packets.PlayerUpdate update = new Neo.Packets.PlayerUpdate()
			{
				guid = guid,
				updateType = Neo.Packets.PlayerUpdate.UpdateType.KnockBack,
				mx = position.x,
				my = position.y,
				updateX = true,
				updateY = true
			};

			chunk.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, update));
		}

		/// <summary>
		/// A player entering the trigger is hit once right away and gains hate. Its place in
		/// contactList stops re-entry from hitting again until OnTriggerExit2D removes it, while
		/// UpdateAttack keeps hitting it on the contact interval.
		/// </summary>
		protected virtual void OnTriggerEnter2D(Collider2D collision)
		{
			if (!damageOnContact)
				return;

			Player player = collision.GetComponent<Player>();

			if (player == null)
				return;

			if (contactList.Contains(player))
				return;

			if (player.HasState(Actor.State.Death))
				return;

			contactList.Add(player);
			AddHate(player, 1);
			Vector2 movementDir = GetDirectionTo(player);
			Vector2 damagePosition = position + movementDir * 0.5f;
			defaultMainHand.OnActionServer(this, movementDir, damagePosition);
			SendAction(defaultMainHand, damagePosition, movementDir);
		}

		protected virtual void OnTriggerExit2D(Collider2D collision)
		{
			if (!damageOnContact)
				return;

			Player player = collision.GetComponent<Player>();
			contactList.Remove(player);
		}

		/// <summary>
		/// Works in two phases. When calm, it deals contact damage every 0.6 s, and while the
		/// target is closer than attackRange, attackTick grows until attackInterval; then the aim
		/// is fixed and the Anticipation state is broadcast. During the wind-up, the strike lands
		/// along the fixed aim once anticipationTime has passed, so a moving target can step out of
		/// it.
		/// </summary>
		protected virtual void UpdateAttack()
		{
			if (Target == null)
				return;

			if (!anticipation)
			{
				if (damageOnContact && contactList.Count > 0)
				{
					damageOnContactTick += Time.deltaTime;

					if (damageOnContactTick >= damageOnContactInterval)
					{
						damageOnContactTick -= damageOnContactInterval;

						foreach (Actor actor in contactList)
						{
							Vector2 movementDir = GetDirectionTo(actor);
							Vector2 damagePosition = position + movementDir * 0.5f;
							defaultMainHand.OnActionServer(this, movementDir, damagePosition);
							SendAction(defaultMainHand, damagePosition, movementDir);
						}
					}
				}

				if (GetDistanceTo(Target) >= attackRange)
					return;

				attackTick += Time.deltaTime;

				if (attackTick < attackInterval)
					return;

				// Subtracting rather than zeroing carries surplus time into the next attack.
				attackTick -= attackInterval;
				AddState(Actor.State.Anticipation);
				BroadcastState();
				aimDirection = GetDirectionTo(Target);
				anticipation = true;
			}
			else
			{
				anticipationTimer += Time.deltaTime;

				if (anticipationTimer < anticipationTime)
					return;

				anticipation = false;
				anticipationTimer = 0f;
				RemoveState(Actor.State.Anticipation);

				// The hit point is half a unit along the aim, raised by a quarter unit; aim (1, 0)
				// gives position + (0.5, 0.25).
				Vector2 damagePosition = position + (aimDirection + new Vector2(0f, 0.5f)) * 0.5f;
				defaultMainHand.OnActionServer(this, aimDirection, damagePosition);
				SendAction(defaultMainHand, damagePosition, aimDirection);
			}
		}

		/// <summary>
		/// Tells the chunk's clients that the NPC used the item, with the hit position and
		/// direction.
		/// </summary>
		protected void SendAction(Items.ItemAsset item, Vector2 position, Vector2 direction)
		{
			Neo.Packets.ItemAction action = new Neo.Packets.ItemAction
			{
				id = 0,
				ownerId = this.id,
				itemId = (short)item.uniqueId,
				x = position.x,
				y = position.y,
				mx = direction.x,
				my = direction.y
			};

			chunk.Broadcast(Neo.Networking.NeoOpCode.PlayerAction, action);
		}

		/// <summary>
		/// Sets walk speed and a path back to spawn after all hate is lost.
		/// </summary>
		protected void Reset()
		{
			SetMovementSpeed(movementSpeedWalk);
			SetDestination(spawnPoint);
			Debug.Log(displayName + " returning to Spawn Point at " + spawnPoint.ToString());
		}

		/// <summary>
		/// Every 0.1 s, checks only the top entry. It is dropped if gone or dead, if the NPC is
		/// more than 2 × resetRange from spawn, or if the target is more than resetRange away; with
		/// resetRange 5 those limits are 10 and 5 units. Inside attackRange the NPC stops;
		/// otherwise TargetOutOfRange is raised and the path is renewed.
		/// </summary>
		protected virtual void UpdateHateList()
		{
			if (HateList.Count == 0)
				return;

			hateUpdateTick += Time.deltaTime;

			if (hateUpdateTick < hateUpdateInterval)
				return;

			hateUpdateTick -= hateUpdateInterval;
			Hate hate = HateList[0];
			Actor target = hate.actor;

			if (target == null || target.HasState(Actor.State.Death))
			{
				RemoveHate(hate);
				return;
			}

			float distanceFromSpawn = Vector2.Distance(Position, spawnPoint);
            float distanceBetweenTarget = GetDistanceTo(target);

			if (distanceFromSpawn > 2 * resetRange)
			{
				RemoveHate(hate);
				return;
			}

			if (distanceBetweenTarget > resetRange)
			{
				RemoveHate(hate);
				return;
			}

			if (distanceBetweenTarget < attackRange)
			{
				ClearDestination();
				return;
			}

			if (TargetOutOfRange != null)
				TargetOutOfRange(Target);

            // a little bit of jitter NPCs should not be updating pathfinding if they are about to attack
			if (!HasState(Actor.State.Anticipation))
                        SetDestination(target.PathfindingPosition);
		}

		protected override void Move()
		{
			if (!SetupComplete)
				return;

			base.Move();
		}

		/// <summary>
		/// Returns the angle in radians of the current movement direction, from Mathf.Atan2.
		/// </summary>
		protected virtual float GetAngleToTarget(Transform p_target)
		{
            return Mathf.Atan2(movementDirection.y, movementDirection.x);
        }

		/// <summary>
		/// Re-registers the NPC with the chunk under its position and looks up its floor tile,
		/// using x floored and y minus 0.5 rounded. When no chunk exists there, the lookup is
		/// retried once per frame until one does. A failed tile lookup is logged and the previous
		/// tile is kept.
		/// </summary>
		public override IEnumerator OnTileOnChanged()
		{
			ChunkServer chunkTo = (ChunkServer)MapManager.Instance.map.GetChunkFromWorldPosition(position);

			if (chunkTo != null && chunkTo != chunk)
			{
				chunk.registeredNPCs.Remove(this);
				chunkTo.registeredNPCs.Add(this);
				chunk = chunkTo;
			}

			if (chunkTo != null)
			{
				Vector2Int tilePosition = new Vector2Int(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y - 0.5f));
				tilePosition = chunk.WorldPositionToTilePosition(tilePosition);

				try
				{
					tile = chunk.GetFloorTileAt(tilePosition);
				}

				catch (Exception e)
				{
					Debug.LogWarning(displayName);
					Debug.LogWarning(e.Message);
				}
			}
			else
			{
				do
				{
					chunkTo = (ChunkServer)MapManager.Instance.map.GetChunkFromWorldPosition(position);

					if (chunkTo != null && chunkTo != chunk)
					{
						chunk.registeredNPCs.Remove(this);
						chunkTo.registeredNPCs.Add(this);
						chunk = chunkTo;
					}

					if (chunkTo != null)
					{
						Vector2Int tilePosition = new Vector2Int(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y - 0.5f));
						tilePosition = chunk.WorldPositionToTilePosition(tilePosition);

						try
						{
							tile = chunk.GetFloorTileAt(tilePosition);
						}

						catch (Exception e)
						{
							Debug.LogWarning(displayName);
							Debug.LogWarning(e.Message);
						}
					}

					yield return null;
				}
				while (chunkTo == null);
			}

			yield return null;
		}

		public override Neo.Packets.PlayerUpdate Teleport(Vector2 position)
		{
			var update = base.Teleport(position);

			// Chunk and tile are refreshed for the new position; the update goes out through
			// NetworkManager rather than the chunk.
			StartCoroutine(OnTileOnChanged());

			NetworkManager.Instance.Broadcast(new Neo.Networking.Message(Neo.Networking.NeoOpCode.PlayerUpdate, update));
			return update;
		}

		/// <summary>
		/// Drowning is fatal outright, by setting health to 0.
		/// </summary>
		protected override void Drown()
		{
			SetHealth(0);
		}
	}
}
