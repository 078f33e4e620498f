using UnityEngine;

// Ensures that the GameObject is only spawned once

namespace Glade.Helper
{
    public class DontDestroy : MonoBehaviour
    {
        public static DontDestroy Instance;
    
        private void Awake() 
        {
            // The first instance keeps the slot; any later copy destroys itself at once and never
            // registers.
            if (Instance != null && Instance != this) 
            {
                // Destroy the object if it's already registered
                DestroyImmediate(gameObject); 
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
