/*
 * Client-side actor driven by a 3D animated model. It turns the model toward an angle set through
 * SetRotation, feeds its position to the mesh shader each frame, and shows a boss health bar while
 * the local player is within 10 units. Awake wires its projectiles to this owner and the shared
 * asset, and starts a once-per-second range check. Movement reuses the Actor step but drives an
 * animator Direction parameter, and incoming damage only spawns a floating indicator.
 */
using System;
using System.Linq;

using Glade.Actors.Client;
using Glade.Client;
using Glade.Items;
using Glade.Projectiles;
using Glade.UI;
using UnityEngine;

namespace Glade.Actors.Client
{
    public class NetPlayer3D : NetPlayer
    {
        public float turnrate = 0.0f;
        public float targetAngle = 0.0f;
        public Projectile[] projectiles;
        public ProjectileAsset projasset;
        public AnimatorNPC3DInterface animatorInterface;
        public Collider2D BodyCollider;
        public Renderer meshRenderer;

        private MaterialPropertyBlock props;
        public override void SetRotation(float Angle, float turnRate)
        {
            base.SetRotation(Angle, turnRate);
            targetAngle = Angle;
            turnrate = turnRate;
        }

        /// <summary>
        /// Does not call Actor.Awake, so only the model, animator and rigidbody are set up here.
        /// The inventories, stats, collider and ArmorSet from the base class are not initialized
        /// for this type.
        /// </summary>
        protected override void Awake()
        {
            model = transform.Find("Model");
            animator = model.GetComponentInChildren<Animator>();
            rigidBody = GetComponent<Rigidbody2D>();
            foreach (Projectile projectile in projectiles)
            {
                projectile.SetOwner(this);
                projectile.SetAsset(projasset);
            }

            props = new MaterialPropertyBlock();
            // Invoked by method name after one second and then every second, so renaming
            // CheckHealthBarRange breaks this call without a compile error.
            InvokeRepeating("CheckHealthBarRange", 1f, 1f);
        }

        /// <summary>
        /// Replaces Actor.Update, so the base hit timer and Busy countdown do not run here.
        /// </summary>
        protected override void Update()
        {
            Vector3 RendererPos = position;
            // The shader receives the 2D position with z fixed at 1 through a property block,
            // leaving the shared material unchanged.
            RendererPos.z = 1;
            props.SetVector("_ActorPos", RendererPos);
            meshRenderer.SetPropertyBlock(props);

            // The body collider is enabled only while a movement direction is requested.
            if (movementDirection != Vector2.zero)
            {
                BodyCollider.enabled = true;
            }
            else
            {
                BodyCollider.enabled = false;
            }

            UpdateRotation();
        }

        protected override void EquipItem(ItemAsset item){
            base.EquipItem(item);
            foreach (Projectile projectile in projectiles)
            {
                projectile.SetAsset(projasset);
            }
        }

        private void CheckHealthBarRange()
        {
            if (Vector2.Distance(GameManager.Instance.player.Position, Position) < 10)
            {
                IngameUIManager.Instance.ShowBossHealthBar(this);
            }
            else
            {
                IngameUIManager.Instance.HideBossHealthBar();
            }
        }

        protected override void HandleAttack()
        {
        }

        protected override void Move()
        {
            positionLast = position;

            // Unlike Actor.Move, the stats.Speed bonus is not added to the speed.
            Vector2 movement = movementDirection * movementSpeedCurrent * Time.fixedDeltaTime;
            if (movement.magnitude > 0)
            {
                animator.SetInteger("Direction", 1);
            }
            else
            {
                animator.SetInteger("Direction", 0);
            }

            Vector2 newPosition = new Vector2(rigidBody.position.x + movement.x, rigidBody.position.y + movement.y);
            rigidBody.MovePosition(newPosition);
            position = rigidBody.position;

            if (position != positionLast)
            {
                OnPositionUpdate();
            }

            if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y))
            {
                tileOnLast.x = Mathf.FloorToInt(position.x);
                tileOnLast.y = Mathf.FloorToInt(position.y);
                StartCoroutine(OnTileOnChanged());
            }
        }

        public void UpdateRotation()
        {
            // TargetRotation holds the model's current facing: the signed angle from down to its
            // forward axis projected onto the plane.
            var TargetRotation = Vector2.SignedAngle(Vector2.down, ((Vector2)model.forward).normalized);
            // Unwraps across the ±180 seam so the difference goes the short way round. Example: a
            // current angle of 170 and a target of -170 make the current angle -190 and the
            // difference -20, turned at most turnrate * deltaTime per frame.
            if (targetAngle < -90 && TargetRotation > 90)
            {
                TargetRotation -= 360;
            }

            if (TargetRotation < -90 && targetAngle > 90)
            {
                TargetRotation += 360;
            }

            float AngleDiff = TargetRotation - targetAngle;
            float actualDistance = Mathf.Min(Mathf.Abs(AngleDiff), turnrate * Time.deltaTime);
            if (AngleDiff < 0)
            {
                actualDistance *= -1;
            }

            model.Rotate(Vector3.up, actualDistance);
        }

        public override void Destroy()
        {
            Instantiate(Resources.Load("FX/Smoke Poof Big") as GameObject, transform.position, Quaternion.identity);
            base.Destroy();
        }

        public override short DamageApply(int damage, Actor damagingActor)
        {
            isHit = false;

            var prefab = Resources.Load("UI/DamageIndicator", typeof(GameObject)) as GameObject;
            // The indicator spawns one unit below the actor with the same random offset on both
            // axes, so it jitters along a diagonal.
            Vector2 damagePos = transform.position + new Vector3(0, -1, -1);
            Vector2 posdif = Vector2.one * UnityEngine.Random.Range(-0.25f, 0.25f);
            Instantiate(prefab, damagePos + posdif, Quaternion.identity).GetComponent<DamageIndicator>().SetValue(damage);
            // Health is not changed here. The damage is returned cast to short, so values beyond
            // the short range wrap.
            return (short) damage;
        }

        protected override void Kill()
        {
            base.Kill();
        }

        private void DelayedDestroy(int num)
        {
            Instantiate(Resources.Load("FX/Smoke Poof Big") as GameObject, transform.position, Quaternion.identity);
            // Calls Actor.Destroy directly, skipping this class's Destroy override so that only
            // one smoke effect spawns.
            base.Destroy();
        }

        protected override void RenderFacingDown()
        {
        }

        protected override void RenderFacingUp()
        {
        }

        /// <summary>
        /// Unity calls this when the object is destroyed, so the boss bar is hidden whichever path
        /// removed the actor.
        /// </summary>
        void OnDestroy()
        {
            IngameUIManager.Instance.HideBossHealthBar();
        }
    }
}
