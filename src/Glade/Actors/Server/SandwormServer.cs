/*
 * Runs a sandworm that travels hidden under sand in straight segments of Swimrange toward
 * jumpTarget, then leaps out and re-burrows at the end of the leap. While burrowed, UpdateMovement
 * rolls a new segment each time the current one is reached, overshot or stopped. After one plain
 * segment, a later roll with a Target present turns into a jump that is announced to clients as an
 * NPCAction. While the worm is out, Update measures progress along the leap, lifts the head by
 * jumpCurve and calls Burrow at the end. FixedUpdate moves the rigidbody, sand is any tile with no
 * Water, Floor or Wall bit, and players touching the trigger take damage.
 */
using Neo.Networking;
using Neo.Packets;
using UnityEngine;

namespace Glade.Actors.Server
{
    public class SandwormServer: NPC
    {
        /// <summary>
        /// Distance to jumpTarget at the previous check. A larger distance now means the worm
        /// passed the target.
        /// </summary>
        private float lastDist;
        /// <summary>
        /// Length of each segment and of each leap.
        /// </summary>
        private float Swimrange = 4f;
        private Vector2 jumpTarget;
        private bool burrowed = true;
        public AnimationCurve jumpCurve;
        public SandWormBodyPart[] SandWormBodyParts;
        public SandWormBodyPart HeadPart;
        private Transform HeadTransform;
        private Vector3 WormJumpStart;
        /// <summary>
        /// JumpOut sets this to -2, so the first progress value of a leap never looks like a
        /// decrease.
        /// </summary>
        private float lastProgress = 0;
        public Collider2D damagableTrigger;
        /// <summary>
        /// Burrow clears this and the next segment roll sets it, so at least one underground
        /// segment passes between leaps.
        /// </summary>
        private bool canJump = false;
        /// <summary>
        /// jumpTarget starts at the worm's own position, so the first check finds a distance under
        /// 0.1 and rolls a segment at once.
        /// </summary>
        void Start()
        {
            jumpTarget  = transform.position;
            lastDist = float.MaxValue;
            HeadTransform = HeadPart.transform;
            usesNavMesh = false;
        }

        protected override void Update()
        {
            UpdateMovement();
            
            if (!burrowed)
            {
                // The leap starts exactly Swimrange from its target, so for 4 units with 1 unit
                // left, progress is 0.75.
                float totalDist = Vector2.Distance(WormJumpStart, jumpTarget);
                float progress = 1 - (Vector2.Distance(transform.position, jumpTarget) / totalDist);
                float height = jumpCurve.Evaluate(progress);
                // At the start point progress is exactly 0, so the head keeps its position until
                // the worm has moved.
                if (progress != 0)
                {
                    HeadTransform.position = transform.position + new Vector3(0,jumpCurve.Evaluate(progress),0);
                }
                // && binds before ||, so the worm burrows once past the halfway point with the
                // curve at or below zero, or as soon as progress shrinks because it has moved past
                // the target.
                if (progress > 0.5f && height <= 0 || lastProgress > progress)
                {
                    Burrow();
                }
                lastProgress = progress;
            }

            AggroRangeCheck();
            UpdateHateList();
        }
        /// <summary>
        /// Hides the worm again: the damageable trigger is turned off, the head hides where it is,
        /// speed drops to walking speed and contactList is emptied.
        /// </summary>
        private void Burrow()
        {
            damagableTrigger.enabled = false;
            HeadPart.Hide(HeadTransform.position);
            burrowed = true;
            canJump = false;
            movementSpeedCurrent = movementSpeedWalk;
            contactList.Clear();
        }
        /// <summary>
        /// Starts a leap from the current position: the damageable trigger is turned on, the head
        /// is shown and the worm moves at running speed.
        /// </summary>
        private void JumpOut()
        {
            damagableTrigger.enabled = true;
            HeadPart.Show(HeadTransform.position);
            WormJumpStart = transform.position;
            burrowed = false;
            lastProgress = -2;
            movementSpeedCurrent = movementSpeedRun;
        }
        /// <summary>
        /// Time.deltaTime inside FixedUpdate gives the fixed step, so Move advances one physics
        /// step per call.
        /// </summary>
        protected override void FixedUpdate()
        {
            Move();
        }

        public override short DamageApply(int damage, Actor damagingActor)
        {
            short ret = base.DamageApply(damage, damagingActor);
            // isHit is cleared right after base handling, as in NPC3D.
            isHit = false;
            return ret;
        }
        protected override void UpdateMovement()
        {
            // While the worm is out, its direction stays fixed for the whole leap.
            if (!burrowed)
            {
                return;
            }
            
            float distance = Vector2.Distance(transform.position, jumpTarget);
            // A new segment is rolled when the worm is within 0.1 of jumpTarget, has moved past
            // it, or is standing still. Otherwise only the distance is stored.
            if (distance < 0.1f || lastDist < distance ||  movementDirection == Vector2.zero)
            {
                lastDist = float.MaxValue;
                UpdateMovement(RollNextTarget());
            }
            else
            {
                lastDist = distance;
                return;
            }
            // The jump happens only on a segment roll with a nonzero direction, a Target and
            // canJump already set by an earlier roll.
            if (canJump && burrowed && movementDirection != Vector2.zero && Target != null)
            {
                burrowed = false;
                // The NPCAction update tells clients where the leap lands through x and y.
                PlayerUpdate update = new PlayerUpdate()
                {
                    updateType = PlayerUpdate.UpdateType.NPCAction,
                    guid = guid,
                    x = jumpTarget.x,
                    y = jumpTarget.y
                };
                chunk.Broadcast(NeoOpCode.PlayerUpdate, update);
                JumpOut();
            }
            else
            {
                canJump = true;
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
                // Unlike the other NPCs, every direction change here carries both current
                // coordinates.
                update.updateX = true;
                update.x = transform.position.x;
                update.updateY = true;
                update.y = transform.position.y;
                
                chunk.Broadcast(NeoOpCode.PlayerUpdate, update);
                lastMovementDirection = movementDirection;
            }
        }

        /// <summary>
        /// With a Target closer than Swimrange the worm aims straight at it. Farther away, up to
        /// ±0.1 per axis is added before normalizing. Without a Target the direction is random.
        /// jumpTarget is moved one Swimrange along the result even when that point is not sand, and
        /// then zero is returned.
        /// </summary>
        public Vector2 RollNextTarget()
        {
            Vector2 dir;
            if (Target != null)
            {
                if (Vector2.Distance(Position, Target.Position) < Swimrange)
                {
                    dir = Target.Position - Position;
                }
                else
                {
                    dir = Target.Position - Position+ (new Vector2(Random.value*0.2f-0.1f, Random.value*0.2f-0.1f));
                }
            }
            else
            {
                dir = new Vector2(Random.value-0.5f,Random.value-0.5f);
            }
            dir = dir.normalized;
            jumpTarget = transform.position + (Vector3)dir * Swimrange;
            if (checkSandTile(jumpTarget))
            {
                return dir.normalized;
            }
            return Vector2.zero;
        }


        /// <summary>
        /// Floors the point to whole units, finds its chunk and tile, and treats a missing chunk as
        /// not sand.
        /// </summary>
        public bool checkSandTile(Vector2 Worldpos)
        {
            Glade.Map.Chunk chunk = Glade.Map.Server.MapManager.Instance.map.GetChunkFromWorldPosition(Worldpos);
            if (chunk == null)
            {
                return false;
            }
            Vector2Int tilepos = chunk.WorldPositionToTilePosition(new Vector2Int(Mathf.FloorToInt(Worldpos.x),Mathf.FloorToInt(Worldpos.y)));
            return checkSandTile(chunk, tilepos);
        }
        public bool checkSandTile(Glade.Map.Chunk _chunk, Vector2Int _tilepos)
        {
            Glade.Map.BlockingMaskTile bmt = _chunk.blockingMask[_tilepos.x, _tilepos.y];
            // A missing mask tile counts as not sand.
            if (bmt==null)
            {
                return false;
            }
            // A tile counts as sand only when its Water, Floor and Wall bits are all clear.
            bool noWater = ((bmt.blockedState & Glade.Map.BlockingMaskTile.BlockedState.Water) != Glade.Map.BlockingMaskTile.BlockedState.Water);
            bool noFloor = ((bmt.blockedState & Glade.Map.BlockingMaskTile.BlockedState.Floor) != Glade.Map.BlockingMaskTile.BlockedState.Floor);
            bool noWall = ((bmt.blockedState & Glade.Map.BlockingMaskTile.BlockedState.Wall) != Glade.Map.BlockingMaskTile.BlockedState.Wall);
            return noWater && noFloor && noWall;
        }

        /// <summary>
        /// Moves the rigidbody with MovePosition instead of the transform, by direction × speed ×
        /// step.
        /// </summary>
        protected override void Move()
        {
            // Calculate Movement
            positionLast = position;

            Vector2 deltaPosition = movementDirection * movementSpeedCurrent * Time.deltaTime;
            Vector2 nextPosition = new Vector2(
                transform.position.x + deltaPosition.x,
                transform.position.y + deltaPosition.y);

            rigidBody.MovePosition(new Vector2(nextPosition.x, nextPosition.y));
            position = nextPosition;

            // Position Updates
            if (position != positionLast)
            {
                OnPositionUpdate();
            }

            // The tile coroutine starts only when the floored cell changes.
            if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y))
            {
                tileOnLast.x = Mathf.FloorToInt(position.x);
                tileOnLast.y = Mathf.FloorToInt(position.y);
                StartCoroutine(OnTileOnChanged());
            }
        }
        /// <summary>
        /// Hit, Busy and KnockBack are dropped before reaching the base. Gaining Aggro while
        /// burrowed sets walking speed.
        /// </summary>
        public override void AddState(Actor.State state)
        {
            if (state == State.Hit) return;
            if (state == State.Busy) return;
            if (state == State.KnockBack) return;
            base.AddState(state);
            if (state == State.Aggro)
            {
                if (burrowed)
                {
                    movementSpeedCurrent = movementSpeedWalk;
                }
            }
        }
        /// <summary>
        /// Any Player entering the trigger takes the maximum damage of the default main-hand
        /// projectile. No burrow check is made here.
        /// </summary>
        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            Player player = collision.GetComponent<Player>();
            if (player == null) return;
            player.DamageApply(defaultMainHand.projectileAsset.damageMax, this);
        }

        protected virtual void OnTriggerExit2D(Collider2D collision)
        {
        }

        /// <summary>
        /// Empty overrides, so knockback never moves the sandworm.
        /// </summary>
        public override void KnockBack(Vector2 target)
        {
            
        }
        public override void EndKnockBack()
        {
        }
    }
}
