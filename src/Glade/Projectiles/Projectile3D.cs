/*
 * Stationary damage area that neither moves nor expires by itself, because Update and FixedUpdate
 * are left empty. A dictionary of per-target timers drives repeated hits: an entering actor is hit
 * at once and tracked, staying inside hits it again every damageTickcd seconds, and leaving
 * removes it so that a fresh entry hits immediately. Resource tiles instead take a fixed hit on
 * each entry, and tileOnly limits damage to those tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using Glade.Actors;
using Glade.Map;
using Glade.Server;

namespace Glade.Projectiles
{
    public class Projectile3D : Projectile
    {
        public float damageTickcd = 0.2f;
        /// <summary>
        /// Holds the time since the last hit for each target; an existing key also blocks the
        /// immediate hit in OnTriggerEnter2D.
        /// </summary>
        private Dictionary<IDamageable, float> damagableCd;
        public bool tileOnly;

        protected override void Awake()
        {
            // The base Awake is not called, so no Rigidbody2D is cached; none is needed because
            // FixedUpdate does not move the object.
            damagableCd = new Dictionary<IDamageable, float>();
            collider = GetComponent<Collider2D>();
        }

        protected override void Destroy()
        {
            base.Destroy();
        }

        protected override void FixedUpdate()
        {
            //left empty so not to get overwritten by Projectiles fixedUpdate
        }

        protected override void OnTargetDeath()
        {
        }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            if (Owner == null || projectileAsset == null)
                return;
            if (!canCollide)
                return;

            // Only the collider's own object is searched, not its attached Rigidbody2D as in the
            // base class.
            IDamageable other = collision.transform.GetComponent<IDamageable>();
            
            if (other == null)
            {
                Debug.LogWarning("Collision target does not implement IDamageable.");
                return;
            }

            if (other == Owner.GetComponent<IDamageable>())
                return;

            if (other.Health <= 0)
                return;
            if (damagableCd.ContainsKey(other))
                return;
            
            //if it is an actor it hits multiple times
            if(other is Actor)
            {
                if (tileOnly)
                    return;

                // The timer starts at zero, so the next hit from OnTriggerStay2D comes a full
                // damageTickcd later.
                damagableCd.Add(other, 0f);
                int damage = DamageCalculator.CalculateDamage(projectileAsset, other);
                short health = other.DamageApply(damage, Owner);

                if(projectileAsset.knockBack)
                {
                    Actor actor = other as Actor;
                    // Unlike the base class, the direction is taken from the owner's transform
                    // position rather than Owner.Position.
                    Vector2 knockbackpos = (actor.Position - (Vector2)Owner.transform.position);
                    knockbackpos *= -1;
                    // Make sure to always push non-zero distance
                    knockbackpos = actor.Position - (knockbackpos.normalized * projectileAsset.knockBackAmount);
                    actor.KnockBack(knockbackpos);
                }

                if (health <= 0)
                {
                    OnTargetDeath();
                    return;
                }
            }
            else if(other is TileResourceWorld)
            {
                // Resource tiles take a fixed 100 damage instead of a calculated amount, and they
                // get no timer entry.
                int meleedamage = 100;
                short health = other.DamageApply(meleedamage, Owner);
                if (health <= 0)
                {
                    OnTargetDeath();
                    return;
                }
            }
        }

        void OnTriggerStay2D(Collider2D collision)
        {
            if (Owner == null || projectileAsset == null)
                return;
            if (!canCollide)
                return;

            IDamageable other = collision.transform.GetComponent<IDamageable>();

            if (other == null)
            {
                Debug.LogWarning("Collision target does not implement IDamageable.");
                return;
            }

            if (other == Owner.GetComponent<IDamageable>())
                return;
            if (other is TileResourceWorld)
                return;
            if (tileOnly)
                return;

            // A target without an entry starts its timer here instead of taking an immediate hit.
            if (!damagableCd.ContainsKey(other))
                damagableCd.Add(other, 0);

            // Time.deltaTime inside physics callbacks returns the fixed step, so with 0.02 s steps
            // and damageTickcd 0.2 a target is hit about every tenth step.
            damagableCd[other] += Time.deltaTime;

            if (damagableCd[other] >= damageTickcd)
            {
                int damage = DamageCalculator.CalculateDamage(projectileAsset, other);
                short health = other.DamageApply(damage, Owner);
                if (health <= 0)
                {
                    OnTargetDeath();
                }

                damagableCd[other] = 0;
            }
        }

        void OnTriggerExit2D(Collider2D collision)
        {
            if (Owner == null || projectileAsset == null)
                return;
            if (!canCollide)
                return;

            IDamageable other = collision.transform.GetComponent<IDamageable>();

            if (other == null)
            {
                Debug.LogWarning("Collision target does not implement IDamageable.");
                return;
            }

            if (other == Owner.GetComponent<IDamageable>())
                return;
            if (tileOnly)
                return;

            // Only actors are removed, so their next entry is hit immediately again.
            if (other is Actor)
                damagableCd.Remove(other);
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            //left empty so not to get overwritten by Projectiles update
        }
    }
}
