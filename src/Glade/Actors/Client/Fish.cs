/*
 * Moves a fish-like actor every frame by setting its transform directly and fades its sprite out
 * when it receives Stunned or in when it receives Silenced. Each of those two states starts its
 * fade and is removed at once, so it acts only as a one-shot signal. Move turns the model toward
 * its heading and reports position and tile changes through the same hooks the base movement uses.
 */
using System.Collections;
using UnityEngine;

namespace Glade.Actors.Client
{
    public class Fish : NetPlayer
    {
        private Coroutine fade;

        protected override void Update()
        {
            Move();
        }

        /// <summary>
        /// Left empty so whatever the base class does on the fixed step does not run for this
        /// actor.
        /// </summary>
        protected override void FixedUpdate()
        {

        }

        public override void AddState(State state)
        {
            base.AddState(state);

            // Stops any fade already running so a dive and a surface never fight over the alpha.
            // Only a dive or a surface starts a new one, and other coroutines run on.
            if (fade != null && (state == State.Silenced || state == State.Stunned))
                StopCoroutine(fade);

            if (state == State.Silenced)
            {
                fade = StartCoroutine(UnDive());

                RemoveState(State.Silenced);
            }

            if (state == State.Stunned)
            {
                fade = StartCoroutine(Dive());

                RemoveState(State.Stunned);
            }

        }

        IEnumerator Dive()
        {
            while (modelSpriteRenderer.color.a >= 0.05f)
            {
                // With Lerp running from alpha 1 to 0, t = 1 - alpha + deltaTime yields alpha -
                // deltaTime, so alpha 0.6 at a 0.02 s frame becomes 0.58; a full fade takes about
                // one second.
                modelSpriteRenderer.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0f), 1f - modelSpriteRenderer.color.a + Time.deltaTime);
                yield return null;
            }

            // The loop stops below 0.05, so the last step snaps the sprite to fully transparent.
            modelSpriteRenderer.color = new Color(1f, 1f, 1f, 0f);
        }

        IEnumerator UnDive()
        {
            while (modelSpriteRenderer.color.a <= 0.99f)
            {
                // Mirror of Dive: the new alpha is the current alpha plus deltaTime, snapped to
                // opaque above 0.99.
                modelSpriteRenderer.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.white, modelSpriteRenderer.color.a + Time.deltaTime);

                yield return null;
            }

            modelSpriteRenderer.color = Color.white;
        }

        protected override void Move()
        {
            // Animation speed never drops below 1; a heading of magnitude 0.5 gives 1.5.
            animator.speed = Mathf.Max(1f, movementDirection.magnitude * 3f);

            transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, movementDirection));

            positionLast = position;

            Vector2 movement = movementDirection * movementSpeedWalk * Time.deltaTime;
            Vector2 newPosition = new Vector2(
                transform.position.x + movement.x,
                transform.position.y + movement.y);


            transform.position = new Vector3(newPosition.x, newPosition.y, 1.04625f);

            position = newPosition;

            if (position != positionLast)
            {
                OnPositionUpdate();
            }

            // FloorToInt maps x = -0.3 to tile -1, so tiles change exactly at whole coordinates on
            // both sides of zero.
            if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y))
            {
                tileOnLast.x = Mathf.FloorToInt(position.x);
                tileOnLast.y = Mathf.FloorToInt(position.y);

                StartCoroutine(OnTileOnChanged());
            }
        }
    }
}
