/*
 * Two-point rope renderer driven by a small state machine: it trails a flying projectile from an
 * actor, ties an actor to a fixed tile point, or ties a hooked actor to a saved owner position.
 * Update redraws both points each frame according to the state and removes the object after
 * maxLifeTime seconds. The actor events OnDestroy and OnEndKnockBack are wired to DestroyMe, which
 * unsubscribes them according to the state before destroying.
 */
using UnityEngine;
using Glade.Actors;

namespace Glade.Projectiles
{
    public class ChainHookLine : MonoBehaviour
    {
        public LineRenderer lineRenderer;
        private Actor actor;
        private Transform projectile;
        private Vector3 tileTarget;

        /// <summary>
        /// Added to every actor-anchored end of the rope.
        /// </summary>
        public Vector3 actorOffset = new Vector3(0.125f, 0.125f, -0.05f);

        public enum State
        {
            inactive = 0,
            FollowProjectile,
            HookOwnerToTile,
            HookActorToOwner
        }
        private State state = State.inactive;

        private Vector3 ownerPosition;

        private float maxLifeTime = 2f;
        private float lifeTimeStamp;
        
        // Start is called before the first frame update
        void Start()
        {
            // Lifetime counts from Start, so the 2-second limit applies in every state, including
            // inactive.
            lifeTimeStamp = Time.time;
        }

        // Update is called once per frame
        void Update()
        {
            switch (state)
            {
                case State.FollowProjectile:
                    // The far end sits 0.8 units behind the projectile's position along its
                    // facing.
                    lineRenderer.SetPositions(new Vector3[] { actor.transform.position + actorOffset,
                    projectile.position - projectile.up * 0.8f });
                    break;
                case State.HookOwnerToTile:
                    lineRenderer.SetPositions(new Vector3[] { actor.transform.position + actorOffset, tileTarget });
                    break;
                case State.HookActorToOwner:
                    // ownerPosition is a snapshot taken at the hit, so this end does not follow
                    // the owner afterwards.
                    lineRenderer.SetPositions(new Vector3[] { ownerPosition + actorOffset, actor.transform.position + actorOffset });
                    break;
            }

            if (Time.time - lifeTimeStamp > maxLifeTime)
                DestroyMe();
        }

        /// <summary>
        /// This overload, which takes an Actor, destroys the rope without unsubscribing from any
        /// events.
        /// </summary>
        public void DestroyMe(Actor Owner)
        {
            Destroy(gameObject);
        }

        public void DestroyMe()
        {
            // Removes the handlers added by the current state's setup; in the tile state, the
            // owner's OnDestroy handler comes from FollowProjectile.
            if (state == State.FollowProjectile)
                actor.OnDestroy -= DestroyMe;

            if (state == State.HookActorToOwner)
            {
                actor.OnDestroy -= DestroyMe;
                actor.OnEndKnockBack -= DestroyMe;
            }

            if (state == State.HookOwnerToTile)
            {
                actor.OnDestroy -= DestroyMe;
                actor.OnEndKnockBack -= DestroyMe;
            }

            Destroy(gameObject);
        }

        public void FollowProjectile(Actor owner, Transform projectile)
        {
            owner.OnDestroy += DestroyMe;
            this.projectile = projectile;
            actor = owner;
            state = State.FollowProjectile;
        }

        public void HookOwnerToTile(Actor owner, Vector3 pos)
        {
            tileTarget = pos;
            actor = owner;
            owner.OnEndKnockBack += DestroyMe;
            state = State.HookOwnerToTile;
        }
        public void HookActorToOwner(Actor target, Vector3 pos)
        {
            // FollowProjectile must run first: this moves the OnDestroy handler from the previous
            // actor (the owner) to the target, and a null actor here would throw.
            actor.OnDestroy -= DestroyMe;
            actor = target;
            actor.OnDestroy += DestroyMe;
            actor.OnEndKnockBack += DestroyMe;
            ownerPosition = pos;
            state = State.HookActorToOwner;
        }
    }
}
