/*
 * A ranged variant of NPC that repeats its attack and hate logic with line of sight added. An
 * attack only winds up while LOS to the target holds, and the NPC halts only when the target is
 * both within attackRange and in sight; otherwise it keeps pathing toward it. LOS comes from the
 * base FixedUpdate check. The wind-up is also shorter.
 */
using UnityEngine;

namespace Glade.Actors.Server
{
    public class NPCRanged : NPC
    {
        // Start is called before the first frame update
        void Start()
        {
            // Halves the base wind-up to 0.25 s, so a ranged strike follows its Anticipation
            // broadcast sooner.
            anticipationTime = 0.25f;
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
        }

        protected override void UpdateAttack()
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

                // Unlike the base, the attack timer does not advance while sight is blocked, so
                // the interval counts only time with a clear shot.
                if (!this.LOS) return; // if source NPC has no clear line of sight to target don't attack

                attackTick += Time.deltaTime;

                if (attackTick < attackInterval)
                    return;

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

                // Same hit point as the base attack: aim (0, 1) gives position + (0, 0.75).
                Vector2 damagePosition = position + (aimDirection + new Vector2(0f, 0.5f)) * 0.5f;
                defaultMainHand.OnActionServer(this, aimDirection, damagePosition);
                SendAction(defaultMainHand, damagePosition, aimDirection);
            }
        }

        /// <summary>
        /// Same leash rules as the base, checked every 0.1 s on the top entry.
        /// </summary>
        protected override void UpdateHateList()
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

            // A target in range but out of sight does not stop the NPC: it keeps setting its
            // destination to the target's pathfinding position.
            if (distanceBetweenTarget < attackRange && this.LOS)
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

    }
}
