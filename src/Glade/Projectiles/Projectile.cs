/*
 * Base for projectiles: an asset supplies speed, duration and knockback settings, and SetOwner
 * sets the owner. Each physics step moves the body along its facing, and each frame advances
 * lifetime and destroys the object when it reaches the asset's duration. The first trigger hit on
 * a living damageable other than the owner applies damage and optional knockback, on the server
 * for any target or on either side for tiles. The projectile then stops, except on stone path
 * tiles, which it passes through.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Map;
using Glade.Server;

namespace Glade.Projectiles
{
    public abstract class Projectile : MonoBehaviour
    {
        protected ProjectileAsset projectileAsset;
        public Actor Owner { get; protected set; }

        protected float lifetime;
        protected bool canCollide = true;
        protected bool canMove = true;

        protected Rigidbody2D rigidBody;
        protected Collider2D collider;

        protected virtual void Awake()
        {
            rigidBody = GetComponent<Rigidbody2D>();
            collider = GetComponent<Collider2D>();
        }

        public virtual void SetAsset(ProjectileAsset asset)
        {
            projectileAsset = asset;
        }

        public void SetOwner(Actor owner)
        {
            Owner = owner;
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            lifetime += Time.deltaTime;
            if (lifetime >= projectileAsset.duration)
            {
                Destroy();
                return;
            }
        }
        
        protected virtual void FixedUpdate()
        {
            if (!canMove)
                return;
            // The distance per step is speed times fixedDeltaTime, e.g. speed 10 with a 0.02 s
            // step moves 0.2 units along transform.up.
            Vector2 forwardStep = transform.up * projectileAsset.speed * Time.fixedDeltaTime;
            Vector2 nextPos = new Vector2(rigidBody.position.x + forwardStep.x,
                    rigidBody.position.y + forwardStep.y);
            rigidBody.MovePosition(nextPos);
        }

        protected virtual void OnTriggerEnter2D(Collider2D collision)
        {
            if (!canCollide)
                return;
            if (Owner == null)
                return;

            // The IDamageable is looked up on the hit collider first, then on its attached
            // Rigidbody2D, so bodies with child colliders are resolved.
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

            if (other == Owner.GetComponent<IDamageable>())
                return;

            if (other.Health <= 0)
                return;

            // Damage
            if (NetworkManager.Instance != null || other is TileWorld)
            {
                // Calculate damage
                int damage = DamageCalculator.CalculateDamage(projectileAsset, other);

                TileWorld tile = other as TileWorld;
                bool isTrigger = tile != null;

                if (projectileAsset.knockBack && other is Actor)
                {
                    Actor actor = other as Actor;
                    // Negating actor minus owner and then subtracting its normalized form pushes
                    // the target away from the owner: owner (0,0), actor (2,0) and amount 1 give
                    // (3,0).
                    Vector2 knockbackpos = (actor.Position - Owner.Position);
                    knockbackpos *= -1;
                    // Make sure to always push non-zero distance
                    knockbackpos = actor.Position - (knockbackpos.normalized * projectileAsset.knockBackAmount);
                    actor.KnockBack(knockbackpos);
                }

                short health = other.DamageApply(damage, Owner);
                // OnTargetDeath has an empty body here, and subclasses decide what a kill does.
                if (health <= 0)
                    OnTargetDeath();
                

                // Returning before the stop below lets the projectile keep flying through stone
                // path tiles after damaging them.
                if (isTrigger && tile.tile.type == TileType.STONEPATH_TILE)
                    return;

            }
            
            // Stopping does not destroy the object; it remains until lifetime reaches the duration
            // in Update.
            canCollide = false;
            collider.enabled = false;
            canMove = false;
        }

        protected virtual void OnTargetDeath()
        {
        }
        
        protected virtual void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
