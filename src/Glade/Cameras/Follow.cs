using UnityEngine;
using Glade.Actors;
using UnityEngine.UI;
using Glade.Map;

namespace Glade.Cameras
{
    /// <summary>
    /// Camera follow that leans toward the cursor, keeping its own z depth.
    /// </summary>
    public class Follow : MonoBehaviour
    {
        public Actor target;

        public FollowType followType;
        public enum FollowType
        {
            Precise,
            Linear
        }

        public float distanceMin = 5f;
        /// <summary>
        /// As set, the minimum exceeds the maximum, so the Precise clamp only runs on distances
        /// already above the minimum.
        /// </summary>
        public float distanceMax = 4f;

        public float distanceTeleport = 100f;

        public float scale = 0.25f;
        public float scaleFactor = 5;


        Vector3 offset = new Vector3(0f, -2f, 0f);


        public float speed = 10f;

        private float cameraZ;
        private float cameraZOriginal;

        float fieldOfView;
        float fieldOfViewOriginal;
        Camera cam;

        void Awake()
        {

            cameraZ = transform.position.z;
            cameraZOriginal = cameraZ;

            cam = GetComponent<Camera>();
            fieldOfView = cam.fieldOfView;
            fieldOfViewOriginal = fieldOfView;

        }

        public void Zoom(float zoomFactor)
        {
            // A zoom factor of 1 restores the original field of view; larger values narrow it.
            fieldOfView = fieldOfViewOriginal - zoomFactor + 1f;
            cam.fieldOfView = fieldOfView;
        }

        void Update()
        {
            if (target != null)
            {
                FollowTarget();
            }
        }

        /// <summary>
        /// Snap moves straight onto the target; without it the camera glides there over the next
        /// frames.
        /// </summary>
        public void SetTarget(Actor target, bool snap = false)
        {
            this.target = target;
            if (snap)
            {
                Vector3 newCamPos = target.transform.position;
                newCamPos.z = cameraZ;
                this.transform.position = newCamPos;
            }
        }

        void FollowTarget()
        {


            // Our target position

            // The difference between cursor position and player location
            // i.e. how far we turned our mouse from our character
            Vector3 cursorDiff = (Vector3)Client.GameManager.Instance.player.CursorPos - target.transform.position;

            // How much we have moved the cursor position, max is restricted to our activation distance
            // If we place the camera very far away then the player movement should be the same speed 
            // no matter how far you move the cursor away
            float cursorDiffMag = Mathf.Min(cursorDiff.magnitude, scaleFactor);

            // The closer your cursor is to the player, the lesser it should scale (how far away do we spawn the camera?)
            float offsetScale = scale / scaleFactor * cursorDiffMag;

            // Our new target position with offset and scale applied
            Vector3 _target = cursorDiff * offsetScale + offset + target.transform.position;
            // The distance of this new position to the player's current position
            float distance = Vector3.Distance(target.transform.position + offset, _target);



            // If the resulting camera position is within our "radius" don't move the camera
            if (distance <= distanceMin)
            {
                return;
            }

            if (followType == FollowType.Precise)
            {
                if (distance >= distanceMax)
                {
                    if (distance <= distanceTeleport) // Max distance (Detect Teleport)
                    {
                        // Clamps the lead to distanceMax along the cursor direction, but not when
                        // the jump is big enough to count as a teleport.
                        _target = cursorDiff.normalized * distanceMax + offset + target.transform.position;
                    }

                }
            }
            else if (followType == FollowType.Linear)
            {
                _target = cursorDiff.normalized * distanceMax * offsetScale + offset + target.transform.position;
            }


            _target.z = cameraZ;
            Vector3 moveTowards = Vector3.MoveTowards(transform.position, _target, speed * Time.deltaTime);

            // A remaining gap beyond distanceTeleport jumps the camera onto the player rather than
            // sliding across the map.
            if (Vector2.Distance(moveTowards, _target) > distanceTeleport)
            {
                moveTowards = target.transform.position + offset;
            }

            // Z is restored because the teleport jump takes the player's depth.
            moveTowards.z = cameraZ;
            transform.position = moveTowards;
        }

    }

}
