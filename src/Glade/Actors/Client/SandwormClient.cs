/*
 * Client view of a sandworm that stays burrowed at walk speed until an NPCAction packet gives it a
 * jump target. JumpOut then picks one of eight directions for the body parts, shows the head and
 * switches to run speed. While it is surfaced, Update measures progress from the jump start to the
 * target to raise the head along jumpCurve, and Burrow hides it again. Movement runs on the fixed
 * step through the rigidbody. Busy states, knockback and weapon equips are ignored, and
 * DamageApply only shows feedback without changing health.
 */
using Glade.Audio;
using Glade.Client;
using Glade.Items;
using Glade.UI;
using Neo.Packets;
using UnityEngine;

namespace Glade.Actors.Client
{
    public class SandwormClient: NetPlayer
    {
        /// <summary>
        /// Starts true, so the worm begins underground at walk speed.
        /// </summary>
        private bool burrowed = true;

        private SpriteRenderer spriteRenderer;

        public AnimationCurve jumpCurve;
        public SandWormBodyPart[] SandWormBodyParts;
        public SandWormBodyPart HeadPart;

        private Transform HeadTransform;
        public GameObject BurrowedEffect;

        /// <summary>
        /// jumpTarget comes from NPCAction, and JumpOut records WormJumpStart; Update measures
        /// progress between the two.
        /// </summary>
        public Vector3 jumpTarget;
        public Vector3 WormJumpStart;

        /// <summary>
        /// JumpOut sets this to -2 so the first surfaced frame can never look like progress going
        /// backward.
        /// </summary>
        private float lastProgress;


        protected override void Awake()
        {
            // Replaces the base set-up without calling it; only the model, its sprite renderer,
            // the head, the collider and the rigidbody are found here.
            model = transform.Find("Model").GetChild(0);
            spriteRenderer = model.GetComponent<SpriteRenderer>();
            movementSpeedCurrent = movementSpeedWalk;
            HeadTransform = HeadPart.transform;
            collider = GetComponent<CircleCollider2D>();
            rigidBody = GetComponent<Rigidbody2D>();
        }

        protected override void Update()
        {
            // Does not call the base Update, so the inherited jump, aggro, zoom and attack timing
            // do not run for the worm.
            if (!burrowed)
            {
                //index on curve is target distance - current distance / target distance - start position 

                float distance = Vector2.Distance(WormJumpStart, jumpTarget);

                // Fraction of the jump done, taken from the distance left: with a start-to-target
                // distance of 4 and 1 left, curveT is 1 - 1/4 = 0.75. If start and target are the
                // same point, distance is 0 and the jump counts as done.
                float curveT = distance > 0 ? 1 - Vector2.Distance(transform.position, jumpTarget) / distance : 1;

                float CurvePoint = jumpCurve.Evaluate(curveT);

                // The head is moved only after leaving the start point, lifted by the curve value
                // above the worm's position.
                if(curveT != 0)
                {
                    HeadTransform.position = transform.position + new Vector3(0, jumpCurve.Evaluate(curveT), 0);      
                }

                // Burrows once past halfway with the curve at or below zero, or when progress
                // falls, as when the worm passes the target: 0.8 then 0.7 burrows.
                if ((curveT > 0.5f && CurvePoint <= 0) || lastProgress > curveT) // went pass the half way mark
                {
                    Burrow();
                }

                lastProgress = curveT;
            }
        }

        protected override void FixedUpdate()
        {
            // Time.deltaTime inside FixedUpdate returns the fixed step, so Move's speed math stays
            // correct here.
            Move();
        }

        public override void AddState(State state)
        {
            // Busy is dropped before the base sees it, so it is never stored.
            if (state == State.Busy)
            {
                return;
            }

            base.AddState(state);

            switch (state)
            {
                case State.Aggro:
                    {
                        SetAggroIndicator();

                        // Aggro while underground resets to walk speed; a surfaced worm keeps run
                        // speed.
                        if (burrowed)
                        {
                            movementSpeedCurrent = movementSpeedWalk;
                        }

                        break;
                    }
                case State.Death:
                    {
                        PlayDeathFX();
                        UpdateMovement(Vector2.zero);

                        if (HasState(State.Attacking))
                        {
                            RemoveState(State.Attacking);
                        }

                        if (isAttacking)
                        {
                            isAttacking = false;
                        }

                        break;
                    }
            }
        }
        public override void PlayDeathFX()
        {


            // A death effect spawns at every body part, each removed after one second.
            foreach (SandWormBodyPart obj in SandWormBodyParts)
            {
                Vector3 position = obj.transform.position;
                Vector3 offset = new Vector3(0f, 0f, 0f);
                GameObject effect = GameObject.Instantiate(deathFX, position + offset, Quaternion.identity);
                GameObject.Destroy(effect, 1f);
            }



            //Play it outside of the for as it doesnt need to be multi-played. Two or more, the sound will be overwished and will be playing twice
            if (GameManager.Instance.player == null || this.GetDistanceTo(GameManager.Instance.player) < 12f)
            {
                // The sound plays once, at the actor's position field.
                AudioManager.Instance.PlaySoundByName("poof", position, 8f);
            }
        }


        /// <summary>
        /// Does not call the base, so there is no hit lockout and no health change; it returns the
        /// current Health. NetPlayer.SetHealth still applies packet health afterward.
        /// </summary>
        public override short DamageApply(int damage, Actor damagingActor)
        {
            //DamageIndicator

            Vector2 position = transform.position;
            position.y += 0.25f;

            Vector2 randomOffset = Vector2.one * Random.Range(-0.25f, 0.25f);

            GameObject indicator = GameObject.Instantiate(
                PrefabManager.GetPrefabByType(PrefabManager.PrefabType.DamageIndicator),
                position + randomOffset,
                Quaternion.identity);

            indicator.GetComponent<DamageIndicator>().SetValue(damage);

            //SFX

            AudioManager.Instance.PlaySoundByNameQueue("hit", position, 25f);

            return Health;
        }


        /// <summary>
        /// Set aggro state for client
        /// Create an aggro indicator object and play sfx
        /// </summary>
        private void SetAggroIndicator()
        {
            Vector3 position = transform.position;
            Vector3 offset = new Vector3(-0.5f, 0.75f, -0.25f);

            GameObject indicator = GameObject.Instantiate(
                PrefabManager.GetPrefabByType(PrefabManager.PrefabType.AggroIndicator),
                position + offset,
                Quaternion.identity);

            // Parented to the head so the indicator follows it during a jump.
            indicator.transform.SetParent(HeadTransform, true);

            AudioManager.Instance.PlaySoundByNameQueue("aggro", this.Position, 25f);

            GameObject.Destroy(indicator, 1f);
        }


        public override void NPCAction(PlayerUpdate playerUpdate)
        {
            base.NPCAction(playerUpdate);
            // The packet's x and y are the jump target, with z 0.
            jumpTarget = new Vector3(playerUpdate.x, playerUpdate.y);
            JumpOut();
        }

        private void Burrow()
        {
            // The head hides where it currently is, the burrow effect shows, and speed returns to
            // walk.
            HeadPart.Hide(HeadTransform.position);
            BurrowedEffect.SetActive(true);
            burrowed = true;
            movementSpeedCurrent = movementSpeedWalk;
        }
        
        /// <summary>
        /// Picks one of eight 45-degree sectors from the signed angle between up and the target,
        /// with positive angles turning counterclockwise toward the left. Angles exactly on a
        /// boundary match no branch and keep the Down default.
        /// </summary>
        private void JumpOut()
        {
            BurrowedEffect.SetActive(false);

            SandWormBodyPart.JumpingDirection direction = SandWormBodyPart.JumpingDirection.Down;
            // A target to the right gives -90 (Right) and up-left gives 45 (LeftUp). SignedAngle
            // stays within -180..180, so angles from -180 to -157.5 reach Down only through the
            // default.
            float angleDifference = Vector2.SignedAngle(Vector2.up, jumpTarget - transform.position);

            if ((angleDifference > -22.5 && angleDifference <= 0)
                || (angleDifference > 0 && angleDifference < 22.5))
            {
                direction = SandWormBodyPart.JumpingDirection.Up;
            }
            else if (angleDifference > 22.5 && angleDifference < 67.5)
            {
                direction = SandWormBodyPart.JumpingDirection.LeftUp;
            }
            else if (angleDifference > 67.5 && angleDifference < 112.5)
            {
                direction = SandWormBodyPart.JumpingDirection.Left;
            }
            else if (angleDifference > 112.5 && angleDifference < 157.5)
            {
                direction = SandWormBodyPart.JumpingDirection.DownLeft;
            }
            else if ((angleDifference > 0 && angleDifference > 157.5)
                || (angleDifference < 0 && angleDifference < -202.5))
            {
                direction = SandWormBodyPart.JumpingDirection.Down;
            }
            else if (angleDifference < -112.5 && angleDifference > -157.5)
            {
                direction = SandWormBodyPart.JumpingDirection.RightDown;
            }
            else if (angleDifference < -67.5 && angleDifference > -112.5)
            {
                direction = SandWormBodyPart.JumpingDirection.Right;
            }
            else if (angleDifference < -22.5 && angleDifference > -67.5)
            {
                direction = SandWormBodyPart.JumpingDirection.UpRight;
            }

            HeadPart.Show(HeadTransform.position);

            foreach (SandWormBodyPart bodyPart in SandWormBodyParts)
            {
                bodyPart.SetDirection(direction);
            }

            // Progress in Update is measured from this point toward jumpTarget.
            WormJumpStart = transform.position;
            
            burrowed = false;
            lastProgress = -2;

            // The worm moves at run speed while surfaced.
            movementSpeedCurrent = movementSpeedRun;
        }

        protected override void Move()
        {
            positionLast = position;

            // The heading is normalized, so speed does not depend on its length.
            Vector2 movement = movementDirection.normalized * movementSpeedCurrent * Time.deltaTime;
            Vector2 newPosition = new Vector2(
                transform.position.x + movement.x,
                transform.position.y + movement.y);

            // The rigidbody is moved, and the position field takes the computed point directly.
            rigidBody.MovePosition(new Vector2(newPosition.x, newPosition.y));

            position = newPosition;

            if (position != positionLast)
            {
                OnPositionUpdate();
            }

            // The tile is the floor of each coordinate, and the tile handler runs as a coroutine
            // only when it changes.
            if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y))
            {
                tileOnLast.x = Mathf.FloorToInt(position.x);
                tileOnLast.y = Mathf.FloorToInt(position.y);

                StartCoroutine(OnTileOnChanged());
            }
        }

        /// <summary>
        /// Empty, so equip packets leave the worm's sprites and slots unchanged; EquipItem(short)
        /// still calls SetMainHand.
        /// </summary>
        protected override void EquipItem(ItemAsset item)
        {

        }
        public override void KnockBack(Vector2 target)
        {
            //no knockback
        }

        public override void EndKnockBack()
        {
            //no knockback
        }
    }
}
