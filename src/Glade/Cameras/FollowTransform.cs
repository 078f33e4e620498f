/*
 * Moves this object after a target Transform in the x-y plane while holding the z it had in Awake.
 * Update drives FollowTarget whenever a target is set. With snap on, it jumps straight to target
 * plus offset each frame. Otherwise it steps toward that point at speed units per second and stops
 * once within distanceThreshold.
 */
using UnityEngine;
using Glade.Actors;
using UnityEngine.UI;
using Glade.Map;

namespace Glade.Cameras
{
    public class FollowTransform : MonoBehaviour
    {
        public Transform target;

        private float cameraZ;

        public Vector3 offset;

        public float distanceThreshold = 0.1f;
        public float speed = 10f;

        public bool snap = false;

        void Awake()
        {
            cameraZ = transform.position.z;
        }

        /// <summary>
        /// With snap on, this jump uses the target's raw position; offset is added only later, in
        /// FollowTarget.
        /// </summary>
        public void SetTarget(Transform target)
        {
            this.target = target;

            if (snap)
            {
                Vector3 newCamPos = target.transform.position;
                newCamPos.z = cameraZ;
                this.transform.position = newCamPos;
            }

        }

        void Update()
        {
            if (target != null)
            {
                FollowTarget();
            }
        }

        void FollowTarget()
        {
            Vector3 _target = target.position + offset;
            _target.z = cameraZ;

            if (snap)
            {
                Vector3 newCamPos = _target;
                newCamPos.z = cameraZ;
                this.transform.position = newCamPos;
                return;
            }


            // Our target position
            if (Vector3.Distance(this.transform.position, _target) <= distanceThreshold)
            {
                // Inside the threshold the object rests: 0.05 units away with the default 0.1, it
                // stays put.
                return;
            }

            Vector3 moveTowards = Vector3.MoveTowards(transform.position, _target, speed * Time.deltaTime);
            moveTowards.z = cameraZ;
            transform.position = moveTowards;
        }
    }
}
