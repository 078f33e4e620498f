using Glade.Items;
using UnityEngine;

namespace Glade.Projectiles
{
    /// <summary>
    /// Flies to its turning point (or until its first hit), then back to its owner, hitting on both
    /// ways; a player's boomerang may be thrown again once it is caught or gone.
    /// </summary>
    public class Boomerang : Projectile
    {
        public bool isPlayerProjectile;
        private BoomerangItemAsset itemAsset;
        private Vector2 turningPoint;
        private bool returning;

        public void SetTurningPoint(Vector3 position)
        {
            turningPoint = position;
        }

        public void SetItemAsset(BoomerangItemAsset itemAsset)
        {
            this.itemAsset = itemAsset;
        }

        protected override void FixedUpdate()
        {
            if (Owner == null)
            {
                Destroy();
                return;
            }
            Vector2 goal = returning ? Owner.Position : turningPoint;
            Vector2 next = Vector2.MoveTowards(rigidBody.position, goal, projectileAsset.speed * Time.fixedDeltaTime);
            rigidBody.MovePosition(next);
            if (Vector2.Distance(next, goal) < 0.1f)
            {
                if (returning)
                    Destroy();
                returning = true;
            }
        }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            if (Owner == null || collision.gameObject == Owner.gameObject || (collision.attachedRigidbody != null && collision.attachedRigidbody.gameObject == Owner.gameObject))
                return;
            base.OnTriggerEnter2D(collision);
            if (canCollide)
                return;
            // A hit turns the boomerang back instead of stopping it.
            returning = true;
            canCollide = true;
            canMove = true;
            collider.enabled = true;
        }

        protected override void Destroy()
        {
            if (isPlayerProjectile)
                BoomerangItemAsset.lastBoomerangCaught = true;
            base.Destroy();
        }
    }
}
