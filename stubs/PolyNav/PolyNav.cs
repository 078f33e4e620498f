// Stand-in for the PolyNav 2D navigation plug-in (PolyNav): an agent that walks its transform in a straight line to its goal; no path search around obstacles.
using UnityEngine;

namespace PolyNav
{
    public class PolyNavAgent : MonoBehaviour
    {
        public float maxSpeed = 3.5f;
        public float stoppingDistance = 0.1f;

        private bool hasGoal;
        private Vector2 goal;

        /// <summary>Normalized direction toward the goal while it is not reached; zero when stopped or arrived.</summary>
        public Vector2 movingDirection
        {
            get
            {
                if (!hasGoal)
                {
                    return Vector2.zero;
                }
                Vector2 delta = goal - (Vector2)transform.position;
                return delta.magnitude <= stoppingDistance ? Vector2.zero : delta.normalized;
            }
        }

        public bool SetDestination(Vector2 goal)
        {
            this.goal = goal;
            hasGoal = true;
            return true;
        }

        public void Stop()
        {
            hasGoal = false;
        }

        private void Update()
        {
            if (!hasGoal)
            {
                return;
            }
            Vector2 position = transform.position;
            Vector2 delta = goal - position;
            float step = maxSpeed * Time.deltaTime;
            if (delta.magnitude <= stoppingDistance)
            {
                hasGoal = false;
                return;
            }
            Vector2 next = delta.magnitude <= step ? goal : position + delta.normalized * step;
            transform.position = new Vector3(next.x, next.y, transform.position.z);
        }
    }
}
