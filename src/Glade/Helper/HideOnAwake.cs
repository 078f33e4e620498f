/*
 * Destroys its own GameObject as soon as the component wakes.
 */
using UnityEngine;

namespace Glade.Helper
{
    public class HideOnAwake : MonoBehaviour
    {
        void Awake()
        {
            Destroy(gameObject);
        }
    }
}
