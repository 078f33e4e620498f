/*
 * Runs a server-side fish that swims in short random hops inside water tiles and reports direction
 * and state changes to the clients of its chunk. Each frame, Update adds frame time to two timers.
 * Once per SwimInterval a new hop is rolled and checked against the tile mask, and on those ticks
 * a dive roll may toggle the Aggro state. Move then moves the transform straight away in the same
 * frame. A trigger contact marks any FishingBait it touches as bitten.
 */
using Neo.Networking;
using Neo.Packets;
using UnityEngine;

namespace Glade.Actors.Server
{
    public class Fish : NPC
    {
        /// <summary>
        /// SwimInterval and DiveInterval are in seconds: a new hop is rolled every 1 s, and a dive
        /// roll is allowed once 5 s have passed since the last successful toggle.
        /// </summary>
        private float SwimInterval = 1f;
        private float DiveInterval = 5f;
        /// <summary>
        /// Swimrange scales the random probe in RollNextTarget, so the probe reaches at most 1.5
        /// units on each axis.
        /// </summary>
        private float Swimrange = 3f;
        private float MaxTurnangle = 15f;
        private float SwimTick = 0f;
        private float DiveTick = 0f;
        
        
        /// <summary>
        /// Both timers start at a random phase, so fish spawned together do not hop or roll for a
        /// dive on the same frame.
        /// </summary>
        void Start()
        {
            SwimTick = Random.value*SwimInterval;
            DiveTick = Random.value*DiveInterval;
        }

        protected override void Update()
        {
            UpdateMovement();
            Move();
        }

        /// <summary>
        /// This override is empty, so no base FixedUpdate work runs for a fish; it moves from
        /// Update instead.
        /// </summary>
        protected override void FixedUpdate()
        {
        }

        protected override void UpdateMovement()
        {
            SwimTick += Time.deltaTime;
            DiveTick += Time.deltaTime;
            // Between hops nothing else here runs, including the dive roll and the movement
            // broadcast.
            if (SwimTick < SwimInterval)
            {
                return;
            }

            SwimTick = 0;
            UpdateMovement(RollNextTarget());
            // A dive roll happens only on a hop tick whose new direction is not zero. With Aggro
            // set, a roll above 0.6 (about 40%) clears it; without Aggro, a roll above 0.7 (about
            // 30%) sets it. Only a successful toggle resets DiveTick, so a failed roll is tried
            // again on the next hop.
            if (DiveTick >= DiveInterval&& movementDirection != Vector2.zero)
            {
                if (HasState(State.Aggro))
                {
                    if (Random.value > 0.6f)
                    {
                        DiveTick = 0;
                        RemoveState(State.Aggro);
                        PlayerUpdate update = new PlayerUpdate()
                        {
                            updateType = PlayerUpdate.UpdateType.State,
                            guid = guid
                        };
                        // The broadcast state is Silenced here and Stunned in the branch below,
                        // while the state toggled locally is Aggro.
                        update.state = Actor.State.Silenced;
                        chunk.Broadcast(NeoOpCode.PlayerUpdate, update);
                    }
                }
                else if (Random.value > 0.7f)
                {
                    DiveTick = 0;
                    AddState(Actor.State.Aggro);
                    PlayerUpdate update = new PlayerUpdate()
                    {
                        updateType = PlayerUpdate.UpdateType.State,
                        guid = guid
                    };
                    update.state = Actor.State.Stunned;
                    chunk.Broadcast(NeoOpCode.PlayerUpdate, update);
                }
            }

            // Update If Movement changed
            if (movementDirection.x != lastMovementDirection.x || movementDirection.y != lastMovementDirection.y)
            {
                PlayerUpdate update = new PlayerUpdate()
                {
                    updateType = PlayerUpdate.UpdateType.Movement,
                    guid = guid,
                    mx = movementDirection.x,
                    my = movementDirection.y
                };
                // When an axis drops to zero, the update also carries the current coordinate on
                // that axis. A change between two nonzero directions sends only mx and my.
                if (movementDirection.x == 0 && lastMovementDirection.x != 0)
                {
                    update.updateX = true;
                    update.x = transform.position.x;
                }

                if (movementDirection.y == 0 && lastMovementDirection.y != 0)
                {
                    update.updateY = true;
                    update.y = transform.position.y;
                }


                chunk.Broadcast(NeoOpCode.PlayerUpdate, update);
                // The sent direction is stored, so a later hop with exactly the same direction is
                // not broadcast again.
                lastMovementDirection = movementDirection;
            }
        }

        /// <summary>
        /// Picks a random offset of up to ±1.5 per axis. It returns 0.3 of that offset only if the
        /// probed point is water, else zero, which holds the fish still until the next hop. For
        /// random values 0.9 and 0.1 the offset is (1.2, -1.2) and the result is (0.36, -0.36).
        /// </summary>
        public Vector2 RollNextTarget()
        {
            Vector2 dir= new Vector2(Random.value-0.5f,Random.value-0.5f);
            dir *= Swimrange;
            Vector2 target = (Vector2)transform.position + dir;
            if (checkWaterTile(target))
            {
                return dir * 0.3f;
            }
            return Vector2.zero;
        }
        
        
        /// <summary>
        /// The local chunk is the one under Worldpos and hides the fish's own chunk field inside
        /// this method. The point is floored to whole units before it is turned into tile
        /// coordinates. A missing chunk or mask tile counts as not water.
        /// </summary>
        public bool checkWaterTile(Vector2 Worldpos)
        {
            Glade.Map.Chunk chunk = Glade.Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(Worldpos);
            if (chunk == null)
            {
                return false;
            }
            Vector2Int tilepos = chunk.WorldPositionToTilePosition(new Vector2Int(Mathf.FloorToInt(Worldpos.x), Mathf.FloorToInt(Worldpos.y)));
            Glade.Map.BlockingMaskTile bmt = chunk.blockingMask[tilepos.x, tilepos.y];
            if (bmt==null)
            {
                return false;
            }
            // Other bits may also be set; only the Water bit decides the result.
            return ((bmt.blockedState & Glade.Map.BlockingMaskTile.BlockedState.Water) == Glade.Map.BlockingMaskTile.BlockedState.Water);
        }
        /// <summary>
        /// Moves by direction times current speed times frame time and writes the transform with z
        /// fixed at 1.
        /// </summary>
        protected override void Move()
        {
            // Calculate Movement
            positionLast = position;

            Vector2 deltaPosition = movementDirection * movementSpeedCurrent * Time.deltaTime;
            Vector2 nextPosition = new Vector2(
                transform.position.x + deltaPosition.x,
                transform.position.y + deltaPosition.y);

            transform.position = new Vector3(nextPosition.x, nextPosition.y,1);
            position = nextPosition;

            // Position Updates
            if (position != positionLast)
            {
                // This runs only on frames where the fish actually moved; a zero direction or zero
                // speed skips it.
                OnPositionUpdate();
            }

            // Tile cells are floored world coordinates, so the coroutine starts once per cell
            // crossed, for example when x goes from 2.9 to 3.1.
            if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y))
            {
                tileOnLast.x = Mathf.FloorToInt(position.x);
                tileOnLast.y = Mathf.FloorToInt(position.y);
                StartCoroutine(OnTileOnChanged());
            }
        }

        /// <summary>
        /// Any collider entering the fish's trigger is checked for FishingBait. The bait is only
        /// flagged here; the catch is decided later, when PlayerHit is called on it.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            FishingBait bait = collision.GetComponent<FishingBait>();
            if (bait != null)
                bait.FishBite();
        }
    }
}
