/*
 * Stationary area effect whose box hitbox extends outward, holds at full length and then shrinks
 * from its near end, while the server damages each actor inside at a fixed interval. On the
 * server, trigger enter and exit maintain the list of actors inside; tiles are never added. Update
 * resizes the box on both client and server, runs the timed damage pass on the server, and removes
 * the object when lifetime reaches the asset's duration. Movement and the base kill handling are
 * overridden with empty bodies.
 */
using Glade.Actors;
using Glade.Map;
using Glade.Server;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Projectiles
{
    public class GrowingAOEBoxProjectile : Projectile
    {
        public float growTime;
        public float fullSizeTime = 1.5f;
        public float maxColliderLength;
        public BoxCollider2D hitbox;

        private float tick;
        
        private bool client;

        private List<Actor> affectedActors;
        public float damageInterval = 0.3f;
        float damageTick;

        protected override void Awake()
        {
            // No server NetworkManager means client; only the server enables the hitbox and
            // creates the actor list.
            client = NetworkManager.Instance == null;

            // The collider is looked up in children and must be a BoxCollider2D for the resizing
            // below; the base Awake is not called, so no Rigidbody2D is cached.
            collider = GetComponentInChildren<Collider2D>();
            hitbox = collider as BoxCollider2D;

            if (!client)
            {
                hitbox.enabled = true;
                affectedActors = new List<Actor>();
            }

            tick = float.Epsilon;
        }

        public override void SetAsset(ProjectileAsset asset)
        {
            projectileAsset = asset;
        }

        protected override void Update()
        {
            if (tick < growTime)
            {
                tick += Time.deltaTime;
                // In the grow phase with growTime 0.5 and maxColliderLength 4, tick 0.25 gives
                // length 2 and offset 1.5, so the box spans 0.5 to 2.5 from the pivot.
                float length = Mathf.Clamp01(tick / growTime) * maxColliderLength;
                hitbox.size = new Vector2(length, 1.5f);
                hitbox.offset = new Vector2(length / 2 + 0.5f, 0);
            }
            else
            {
                tick += Time.deltaTime;
                // After growing, the ratio clamps to 0 for fullSizeTime seconds, keeping full
                // length, then rises over another growTime; the offset pins the far edge at
                // maxColliderLength, e.g. length 2 gives offset 3 and a span of 2 to 4.
                float length = (1-Mathf.Clamp01((tick - growTime - fullSizeTime) / growTime)) * maxColliderLength;
                hitbox.size = new Vector2(length, 1.5f);
                hitbox.offset = new Vector2(maxColliderLength - length / 2, 0);
            }

            if (!client)
            {
                // damageTick starts at 0, so the first pass lands one damageInterval after spawn
                // and then repeats every damageInterval; dead actors stay listed but are skipped.
                if (damageTick >= damageInterval)
                {
                    for (int i = 0; i < affectedActors.Count; i++)
                    {
                        Actor actor = affectedActors[i];

                        if (actor.Health <= 0)
                        {
                            continue;
                        }

                        int damage = DamageCalculator.CalculateDamage(projectileAsset, actor);
                        short health = actor.DamageApply(damage, Owner);
                        if (health <= 0)
                            OnTargetDeath();
                    }
                    damageTick = 0;
                }
            }
            damageTick += Time.deltaTime;

            lifetime += Time.deltaTime;
            if (lifetime >= projectileAsset.duration)
            {
                Destroy();
                return;
            }
        }

        protected override void FixedUpdate() { }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            if (Owner == null)
                return;

            // Make sure the target is damageable first
            IDamageable other = collision.GetComponent<IDamageable>();
            if (other == null)
            {
                if (collision.attachedRigidbody == null)
                {
                    Debug.LogWarning("Collision target does not implement IDamageable.");
                    return;
                }

                other = collision.attachedRigidbody.GetComponent<IDamageable>();
                if (other == null)
                {
                    Debug.LogWarning("Collision target does not implement IDamageable.");
                    return;
                }
            }

            // Don't let it hit the projectile owner
            if (other == Owner.GetComponent<IDamageable>())
                return;

            if (other.Health <= 0)
                return;

            // Only server-side actors reach the list; tiles return here, and on the client nothing
            // else happens.
            if (!client || other is TileWorld)
            {
                if (other as TileWorld != null)
                    return;

                if(other is Actor)
                    affectedActors.Add(other as Actor);

            }
        }

        protected void OnTriggerExit2D(Collider2D collision)
        {
            // Make sure the target is damageable first
            IDamageable other = collision.GetComponent<IDamageable>();
            if (other == null)
            {
                if (collision.attachedRigidbody == null)
                {
                    Debug.LogWarning("Collision target does not implement IDamageable.");
                    return;
                }

                other = collision.attachedRigidbody.GetComponent<IDamageable>();
                if (other == null)
                {
                    Debug.LogWarning("Collision target does not implement IDamageable.");
                    return;
                }
            }

            if(other is Actor)
                affectedActors.Remove(other as Actor);
        }

        protected override void OnTargetDeath()
        {
            
        }

        protected override void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
