using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    /// <summary>
    /// Base of the windows UIManager stacks by type; only the top one takes clicks.
    /// </summary>
    public class UIElement : MonoBehaviour
    {
        public enum Type
        {
            Confirm,
            Options,
            Help,
            Game
        }

        public Type type;

        bool destroyed;

        protected virtual void Awake()
        {
        }

        public void SetActive()
        {
            SetInteractable(true);
        }

        public void SetInactive()
        {
            SetInteractable(false);
        }

        void SetInteractable(bool interactable)
        {
            foreach (Button button in GetComponentsInChildren<Button>())
            {
                button.interactable = interactable;
            }
        }

        /// <summary>
        /// Leaves UIManager's stack first. UIManager.Close calls back here, after taking the element
        /// off the stack, so that call finds nothing left to close.
        /// </summary>
        public void Destroy()
        {
            if (destroyed) return;
            destroyed = true;
            if (UIManager.Instance != null)
            {
                UIManager.Instance.Close(this);
            }
            Destroy(gameObject);
        }
    }
}
