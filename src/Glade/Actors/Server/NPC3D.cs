/*
 * Runs a server-side NPC with a 3D model that turns toward its target, chases it through
 * polyNavAgent and fights with animation-driven combo attacks. Each Update first looks for players
 * in aggro range. If no combo is running, it turns toward Target and may start a combo when the
 * NPC faces the target and is within attackRange. During a combo it blocks movement and times the
 * combo out. The front of HateList then drives navigation, and every movement, animation and
 * rotation change is broadcast to the chunk. currentAttack (-1 when idle) is the state shared by
 * all of this. StartCombo subscribes to the animator interface's finish event, and EndCombo
 * removes the subscription and starts the attack's cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using Neo;
using Neo.Networking;
using UnityEngine;
using Glade.Projectiles;
using Neo.Packets;
using Glade.Server;
namespace Glade.Actors.Server
{
    public class NPC3D : NPC,IDamageable
    {
        [Header("Animation Settings")]
        public AnimatorNPC3DInterface animatorInterface;
        private Animator animator;
        /// <summary>
        /// Update compares this with the absolute difference between destinationAngle and
        /// current_angle. Below it, the NPC may attack; above it, the NPC turns in place.
        /// </summary>
        public float walkingAngleThreshold = 10.0f;
        [Header("Movement Settings")]
        private bool allowMovement = false;
        [Header("Attack Settings")]
        public Projectile leftFist;
        public Projectile rightFist;
        public Projectile body;
        public ProjectileAsset leftFistAsset;
        public ProjectileAsset rightFistAsset;
        public ProjectileAsset bodyAsset;
        public Collider2D BodyCollider;
        /// <summary>
        /// Counts animation-finish events during the current combo; it is reset to 0 by both
        /// StartCombo and EndCombo.
        /// </summary>
        private int comboCounter;
        /// <summary>
        /// Seconds since StartCombo. Once it passes maxComboTime (10 s), Update calls EndCombo, so
        /// a combo still ends if finish events stop arriving.
        /// </summary>
        private float combotime;
        
        public AttackInfo[] attackInfos;
        /// <summary>
        /// Index into attackInfos of the running combo, or -1 when idle. It gates turning, movement
        /// and which cooldowns tick down.
        /// </summary>
        private int currentAttack = -1;
        private float maxComboTime = 10f;

        [Header("Rotation Settings")]
        public Transform turnTransform;
        public float turnRate = 90f;
        /// <summary>
        /// Update broadcasts the facing angle every 0.8 s.
        /// </summary>
        private float RotationUpdateTimeDelta = 0.8f;
        /// <summary>
        /// The tooltip attribute attaches to axis, which is the vector UpdateRotation passes to
        /// turnTransform.Rotate.
        /// </summary>
        [Tooltip("degree per second")]
        public Vector3 axis;
        private float rot_z;
        /// <summary>
        /// Signed angle between the target direction and the model's forward after the last turn
        /// step; UpdateRotation uses it to choose the turn direction.
        /// </summary>
        private float lastAngle = 0;

        private float destinationAngle = 0;
        /// <summary>
        /// Holds the previous aimingAllowed value, so Update can send an extra rotation broadcast
        /// on the frame it changes.
        /// </summary>
        private bool rotationAllowedLastFrame = false;
        private float currentRotationUpdateTimer = 0;
        /// <summary>
        /// Subtracted from the Atan2 result in GetAngleToTarget.
        /// </summary>
        public float rotfix;

        [Header("ItemDrop Settings")]
        public float itemDropDelay;
        /// <summary>
        /// Set by Kill. It stops all Update work while the delayed drop and destroy are pending.
        /// </summary>
        private bool dying = false;
        protected override void Awake()
        {
            // base.Awake runs first. Then the NPC wires its fists and body projectiles to itself
            // with their assets.
            base.Awake();
            
            animator = model.GetComponent<Animator>();
            // This child lookup replaces the first result. GetComponentInChildren also checks the
            // model object itself.
            animator = model.GetComponentInChildren<Animator>();
            // Setup Fist Projectiles
            leftFist.SetOwner(this);
            leftFist.SetAsset(leftFistAsset);
            rightFist.SetOwner(this);
            rightFist.SetAsset(rightFistAsset);
            body.SetOwner(this);
            body.SetAsset(bodyAsset);
        }
        protected override void Update()
        {
            if (dying) return;
            AggroRangeCheck2();
            // Idle branch: movement is allowed, and the NPC turns toward the target and may start
            // an attack.
            if (currentAttack == -1)
            {
                allowMovement = true;
                if (Target != null)
                {
                    // Compute location difference relative to target
                    destinationAngle = GetAngleToTarget(Target.transform);
                    Vector3 diff = Target.transform.position - turnTransform.position;
                    diff.Normalize();
                    // Compute signed angle in relation to 3D world.
                    float current_angle = Vector2.SignedAngle(diff, ((Vector2)turnTransform.forward).normalized); 
                    // When the facing difference is within the threshold, the NPC aims and, if it
                    // is within attackRange, tries an attack. Otherwise it only turns, with
                    // movement blocked until it faces the target.
                    if (Mathf.Abs(destinationAngle - current_angle) < walkingAngleThreshold)
                    {
                        allowMovement = true;
                        // Update Aim
                        UpdateRotation();
                        // update attack if target close enough
                        if (GetDistanceTo(Target) <= attackRange)
                        {
                            UpdateAttack();
                        }
                    }
                    else
                    {
                        allowMovement = false;
                        UpdateRotation();
                    }
                }
            }                
            else
            {
                // While a combo runs the NPC stands still, and it re-aims only when the animator
                // interface allows aiming.
                allowMovement = false;
                combotime += Time.deltaTime;
                if (combotime > maxComboTime)
                {
                    EndCombo();
                }
                if (animatorInterface.aimingAllowed && Target != null)
                {
                    UpdateRotation();
                }
            }
            // The hate list is processed in both branches, so a combo still updates targets and
            // broadcasts the stop.
            UpdateHateList();

            // update Attack cooldowns
            for (int i = 0; i < attackInfos.Length; i++)
            {
                // The running attack's cooldown is frozen. EndCombo restarts it at the full
                // cooldown, and UpdateAttack accepts it again once it reaches zero or below. For
                // example, with a cooldown of 3, the attack is usable about 3 s after its combo
                // ends.
                if (currentAttack != i)
                {
                    attackInfos[i].updateCooldown();
                }
            }

            // update for other clients

            currentRotationUpdateTimer += Time.deltaTime;
            // The broadcast angle is measured from Vector2.down to the model's forward projected
            // onto XY.
            if (currentRotationUpdateTimer >= RotationUpdateTimeDelta)
            {
                currentRotationUpdateTimer = 0;
                SendRotationUpdate(Vector2.SignedAngle(Vector2.down, ((Vector2)turnTransform.forward).normalized), turnRate);
            }
            // When aimingAllowed changes, the current facing is sent at once. The timer is set to
            // 0.56 s (0.8 × 0.7), so the next periodic send follows about 0.24 s later.
            if (rotationAllowedLastFrame != animatorInterface.aimingAllowed)
            {
                currentRotationUpdateTimer = RotationUpdateTimeDelta*0.7f;
                rotationAllowedLastFrame = animatorInterface.aimingAllowed;
                SendRotationUpdate(Vector2.SignedAngle(Vector2.down, ((Vector2)turnTransform.forward).normalized), turnRate);
            }
        }
        /// <summary>
        /// Runs only when aggroRange is nonzero and HateList is empty, and only once per
        /// aggroCheckInterval. Subtracting the interval keeps leftover time for the next check. The
        /// first qualifying player, in GameManager order, gets 1 hate and ends the scan. Dead,
        /// loading and no-clip players are skipped.
        /// </summary>
        protected void AggroRangeCheck2()
        {
            if (aggroRange == 0) return;
            if (HateList.Count > 0) return;
            // Check in regular intervals
            aggroCheckTick += Time.deltaTime;
            if (aggroCheckTick < aggroCheckInterval) return;
            aggroCheckTick -= aggroCheckInterval;
            
            foreach (Player player in GameManager.Instance.Players)
            {
                if (player.HasState(State.Death) || player.HasState(State.Loading) || player.HasState(State.NoClip))
                {
                    continue;
                }
                if (GetDistanceTo(player) > aggroRange) continue;
                
                Debug.DrawLine(Position, player.Position, Color.green);
                Debug.Log("Player was seen by " + displayName);
                AddHate(player, 1);
                return;
            }
        }
        /// <summary>
        /// Works only on HateList[0], once per hateUpdateInterval. The entry is dropped if its
        /// actor is gone, dead or more than 50 units away. The NPC stops when the actor is inside
        /// attackRange and otherwise paths toward it. The resulting direction is then applied and
        /// broadcast.
        /// </summary>
        protected override void UpdateHateList()
        {
            if (HateList.Count == 0) return;
            
            hateUpdateTick += Time.deltaTime;
            if (hateUpdateTick < hateUpdateInterval) return;
            
            hateUpdateTick -= hateUpdateInterval;
            Hate hate = HateList[0];
            Actor actor = hate.actor;
                
            float distance = 0;
            Vector2 dir = Vector2.zero;
                
            // check if target is still valid
            if (actor == null || actor.HasState(State.Death))
            {
                // When this removal empties the list, the NPC calls Reset after logging its spawn
                // point.
                HateList.Remove(hate);
                if (HateList.Count == 0)
                {
                    Debug.Log(displayName + " returning to Spawn Point at " + spawnPoint);
                    Reset();
                }
            }
            else
            {
                // Update Target 
                distance = GetDistanceTo(actor);
                // A target farther than 50 units is dropped; the next tick then works on the
                // following entry, if there is one.
                if (distance > 50)
                {
                    dir = Vector2.zero;
                    polyNavAgent.Stop();
                    HateList.Remove(hate);
                }
                else
                {
                    if (distance < attackRange)
                    {
                        dir = Vector2.zero;
                        polyNavAgent.Stop();
                    }
                    else
                    {
                        // polyNavAgent's movingDirection is used as the movement direction.
                        polyNavAgent.SetDestination(actor.Position);
                        dir = polyNavAgent.movingDirection;
                    }
                }
            }
            if (!allowMovement)
            {
                // Blocked movement overrides any chase direction, so during a combo or a turn in
                // place the NPC stands still.
                dir = Vector2.zero;
            }
            // The body collider follows movementDirection before UpdateMovement(dir) runs, so it
            // reflects the direction set on the previous hate tick.
            if (movementDirection != Vector2.zero)
            {
                BodyCollider.enabled = true;
            }
            else
            {
                BodyCollider.enabled = false;
            }
            UpdateMovement(dir);
            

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
                // An axis that drops to zero also sends its current coordinate; a change between
                // nonzero directions sends only mx and my.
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
                lastMovementDirection = movementDirection;
            }
        }
        /// <summary>
        /// Applies and broadcasts a direction outside the hate-tick interval. StartCombo uses it to
        /// stop at once instead of waiting for the next hate tick.
        /// </summary>
        private void ForceUpdateMovement(Vector2 dir)
        {
            UpdateMovement(dir);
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
                lastMovementDirection = movementDirection;
            }
        }
        /// <summary>
        /// Turns turnTransform toward Target by at most turnRate × frame time per call. For
        /// example, with turnRate 90 and a 0.02 s frame, a 10° gap closes by 1.8° and a 1° gap
        /// closes fully. Every caller in this class checks Target for null first.
        /// </summary>
        private void UpdateRotation()
        {

            // If attacking and not aiming allowed, do not update aim
            if (currentAttack != -1 && animatorInterface.aimingAllowed == false)
            {
                // During a combo the model keeps its facing unless the animation allows aiming.
                return;
            }
            // Update aim and attack rotations
            
            // compute current target angle
            rot_z = GetAngleToTarget(Target.transform);
            // Translate angle if out of bounds
            if (rot_z < -180)
            {
                // A single ±360 step folds rot_z back into -180..180.
                rot_z += 360;
            }
            else if (rot_z > 180)
            {
                rot_z -= 360;
            }

            // Use last value of model angle to find out left or right rotation
            float deg = lastAngle - rot_z;

            // use rotation speed with regard to delta time
            float actual_angle = Mathf.Min(Mathf.Abs(deg), turnRate * Time.deltaTime);

            // Negative angle if anticlockwise
            if (deg < 0)
            {
                // A negative deg flips the step so the turn follows the sign of the gap.
                actual_angle *= -1;
            }
            // Update model angle
            turnTransform.Rotate(axis, actual_angle);

            // Update last angle
            Vector3 diff = Target.transform.position - turnTransform.position;
            diff.Normalize();
            // lastAngle is re-read from the actual facing after the turn, not taken from the step,
            // so the next call starts from the real orientation.
            lastAngle = Vector2.SignedAngle(diff, ((Vector2)turnTransform.forward).normalized);
        }
        /// <summary>
        /// Broadcasts the current facing with twice the turn rate.
        /// </summary>
        public void ForceUpdateRotation()
        {
            SendRotationUpdate(Vector2.SignedAngle(Vector2.down, ((Vector2)turnTransform.forward).normalized), turnRate*2);
        }
        protected override float GetAngleToTarget(Transform p_target)
        {
            Vector3 diff = p_target.position - turnTransform.position;
            diff.Normalize();

            // Mathf.Atan2 returns radians in -π..π, and rotfix is subtracted from that value.
            return Mathf.Atan2(diff.y, diff.x) - rotfix;
        }

        protected override void UpdateAttack()
        {
            if (currentAttack == -1)
            {
                // Range with int bounds excludes the upper bound, so with three attacks this picks
                // 0, 1 or 2. If the picked attack is still cooling down, nothing starts this frame
                // and Update tries again on the next one.
                int attackIndex = UnityEngine.Random.Range(0, attackInfos.Length);
                if (attackInfos[attackIndex].currentCooldown <= 0)
                {
                    StartCombo(attackIndex);
                }
            }
        }
        /// <summary>
        /// Stops and broadcasts the stop first, then subscribes to finish events. It sets the
        /// trigger locally and sends it to clients. StartCombo runs only while currentAttack is -1,
        /// so the handler is added once per combo.
        /// </summary>
        private void StartCombo(int attackIndex)
        {
            allowMovement = false;
            ForceUpdateMovement(Vector2.zero);
            animatorInterface.OnAnimationFinished += AddAttackComboCounter;
            comboCounter = 0;
            currentAttack = attackIndex;
            animator.SetTrigger(attackInfos[currentAttack].animationTriggerName);
            SendAnimationTrigger(Animator.StringToHash(attackInfos[currentAttack].animationTriggerName),false);
            combotime = 0;
        }
        /// <summary>
        /// Each finished animation step raises comboCounter and resets the trigger locally and on
        /// clients. With comboLength 3, the third finish ends the combo.
        /// </summary>
        private void AddAttackComboCounter(int counter)
        {
            comboCounter++;
            animator.ResetTrigger(attackInfos[currentAttack].animationTriggerName);
            SendAnimationTrigger(Animator.StringToHash(attackInfos[currentAttack].animationTriggerName),true);
            if (attackInfos[currentAttack].comboLength <= comboCounter)
            {
                EndCombo();
            }
        }
        /// <summary>
        /// Also called from Update's timeout. It removes the handler added in StartCombo and puts
        /// the finished attack on cooldown before returning to idle.
        /// </summary>
        private void EndCombo()
        {
            animatorInterface.OnAnimationFinished -= AddAttackComboCounter;
            attackInfos[currentAttack].startCooldown();
            currentAttack = -1;
            comboCounter = 0;
        }
        /// <summary>
        /// Applies a trigger received by hash: it sets the trigger when reset is false and clears
        /// it when reset is true.
        /// </summary>
        public override void SetAnimationTrigger(int AnimationTriggerID,bool reset)
        {
            if (!reset)
            {
                animator.SetTrigger(AnimationTriggerID);
            }
            else
            {
                animator.ResetTrigger(AnimationTriggerID);
            }

        }
        /// <summary>
        /// Sends the trigger or reset to the chunk's clients tagged with this actor's id; the local
        /// animator is not touched here.
        /// </summary>
        private void SendAnimationTrigger(int AnimatorTriggerId, bool reset)
        {
            AnimationTriggerPacket packet = new AnimationTriggerPacket()
            {
                actorID = id,
                triggerId = AnimatorTriggerId,
                reset = reset,
            };
            Message message = new Message(NeoOpCode.AnimationTrigger, packet);
            chunk.Broadcast(message);
        }
        private void SendRotationUpdate(float Angle, float p_turnRate)
        {
            RotationPacket packet = new RotationPacket()
            {
                actorId = id,
                angle = Angle,
                turnRate = p_turnRate
            };
            Message message = new Message(NeoOpCode.Rotation, packet);
            chunk.Broadcast(message);
        }
        /// <summary>
        /// Marks the NPC as dying and sends a rotation to 0 at turn rate 300 plus the "Die"
        /// trigger. The drop and removal wait in DelayedKill.
        /// </summary>
        protected override void Kill()
        {
            dying = true;
            SendRotationUpdate(0, 300);
            SendAnimationTrigger(Animator.StringToHash("Die"), false);
            StartCoroutine(DelayedKill());
            
        }

        private IEnumerator DelayedKill()
        {
            // Resources drop only after itemDropDelay seconds, and Destroy follows the drop.
            yield return new WaitForSeconds(itemDropDelay);
            DropResources();
            Destroy();
        }
        public override short DamageApply(int damage, Actor damagingActor)
        {
            short ret = base.DamageApply(damage, damagingActor);
            // isHit is cleared right after base handling, so the hit flag does not persist on this
            // NPC.
            isHit = false;
            return ret;
        }
        /// <summary>
        /// Per-attack settings edited in the inspector, plus the cooldown that runs down at
        /// runtime.
        /// </summary>
        [System.Serializable]
        public class AttackInfo
        {
            public int comboLength;
            public float cooldown;
            public float instantCooldown;
            
            /// <summary>
            /// At zero or below the attack can be picked. updateCooldown keeps subtracting, so the
            /// value can go well below zero.
            /// </summary>
            public float currentCooldown;
            public string animationTriggerName;
            public AttackInfo(int comboLength, float cooldown, float instantCooldown, float currentCooldown, string animationTriggerName)
            {
                this.comboLength = comboLength;
                this.cooldown = cooldown;
                this.instantCooldown = instantCooldown;
                this.currentCooldown = currentCooldown;
                this.animationTriggerName = animationTriggerName;
            }

            public void updateCooldown()
            {
                currentCooldown -= Time.deltaTime;
            }

            public void startCooldown()
            {
                // Resets the countdown to the full cooldown; EndCombo calls it when a combo ends.
                currentCooldown = cooldown;
            }

        }
    }
}
