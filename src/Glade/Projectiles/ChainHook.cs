/*
 * Projectile that flies like a base Projectile and, on its first valid hit, pulls an Actor toward
 * its owner or pulls the owner toward a hookable tile. Each instance spawns a separate
 * ChainHookLine, and only clients drive it: the line first trails the flying hook, then switches
 * to a hooked state on impact. Both sides run the same hit filtering, but only the server applies
 * knockback and only clients change the rope. Any hit that passes the filters stops and destroys
 * the hook.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Map;

namespace Glade.Projectiles
{
    public class ChainHook : Projectile
    {
        public GameObject LineRendererPrefab;
        private ChainHookLine HookLine;
        private float zVal;
        private bool isServer;
        
        protected override void Start()
        {
            // A server NetworkManager marks this instance as server-side, which decides below
            // whether rope visuals or knockback run.
            isServer = Server.NetworkManager.Instance != null;
            // The rope is created on both sides; on the server it stays inactive and removes
            // itself after its own timeout.
            HookLine = Instantiate(LineRendererPrefab, Vector3.zero, Quaternion.identity).GetComponent<ChainHookLine>();

            zVal = transform.position.z;

            // Client or single-player needs the visual rope
            if (!isServer)
            {
                HookLine.FollowProjectile(Owner, transform);
            }
        }

        protected override void Update()
        {
            // Replaces the base Update without calling it, so the rope is removed together with
            // the hook when the duration runs out.
            lifetime += Time.deltaTime;
            if (lifetime >= projectileAsset.duration)
            {
                if (!isServer)
                {
                    HookLine.DestroyMe();
                }
                Destroy();
                return;
            }
        }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            if (!canCollide)
                return;

            if (Owner == null)
                return;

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

            //////////////////
            // Server Logic //
            //////////////////
            if (isServer)
            {
                // If it's a tile, do nothing unless it's non tile hookable
                TileWorld collisionTile = other as TileWorld;
                bool isTrigger = collisionTile != null;
                // Stone path tiles return before the stop below, so the hook passes over them and
                // keeps flying.
                if (isTrigger && collisionTile.tile.type == TileType.STONEPATH_TILE)
                    return;
                
                // Actor logic: Knockback or Pull
                if (other is Actor)
                {
                    Actor entity = other as Actor;
                    // The target is pulled to half a unit in front of the owner along the hook's
                    // facing, e.g. owner at (0,0) with the hook facing up gives (0,0.5).
                    Vector2 knockbackpos = Owner.Position + (Vector2)(transform.up * 0.5f);
                    entity.KnockBack(knockbackpos);
                }
                else if (isTrigger && collisionTile.tile.type != TileType.STONEPATH_TILE)
                {
                    // The owner is pulled to half a unit short of where the hook touched the tile,
                    // measured back along its facing.
                    Vector2 knockbackpos = transform.position - transform.up * 0.5f;
                    Owner.KnockBack(knockbackpos);
                }
            }
            else
            {
                // Client-Side Logic: Visuals

                // If it's a tile, do nothing unless it's non tile hookable
                TileWorld collisionTile = other as TileWorld;
                bool isTrigger = collisionTile != null;
                if (isTrigger && collisionTile.tile.type == TileType.STONEPATH_TILE)
                    return;

                if (other is Actor)
                {
                    // The rope now runs from the owner's position at the moment of the hit to the
                    // target's live position.
                    HookLine.HookActorToOwner(other as Actor, Owner.Position);
                }
                else if (isTrigger && collisionTile.tile.type != TileType.STONEPATH_TILE)
                {
                    HookLine.HookOwnerToTile(Owner, transform.position);
                }
            }

            // Stop the hook no matter what
            canCollide = false;
            // Disabling the collider as well as the flag stops further trigger callbacks; the rope
            // is not destroyed here and ends through its own events or timeout.
            collider.enabled = false;
            canMove = false;

            if (!canCollide)
                Destroy();
        }

        protected override void OnTargetDeath()
        {
            base.OnTargetDeath();
            Destroy();
        }
    }
}
