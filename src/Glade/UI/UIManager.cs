/*
 * Persistent singleton that keeps a stack of open UI elements and routes menu input according to
 * the current scene. Open instantiates the prefab of the requested type from UIElements, pushes it
 * and deactivates the previous top. Close removes an element and reactivates the new top. When the
 * stack empties, Close calls SetupInput on the local player. Other classes reach the manager
 * through Instance.
 */
using UnityEngine;
using Rewired;
using Glade.Audio;
using System.Collections.Generic;
using Glade.Client;
using Glade.UI;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Actors;
namespace Glade.UI
{
    public class UIManager : MonoBehaviour
    {
        protected static UIManager instance;

        public static UIManager Instance { get { return instance; } }

        public List<UIElement> UIElements;
        /// <summary>
        /// Stack of live instances with the topmost last; each push calls SetInactive on the
        /// previous top.
        /// </summary>
        List<UIElement> OpenUIElements;

        Rewired.Player player;

        void Awake()
        {
            // A second manager, for example one in a reloaded scene, destroys itself and keeps the
            // first.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }

            OpenUIElements = new List<UIElement>();

            // Menu input is read from Rewired's system player, not a gameplay player.
            player = ReInput.players.GetSystemPlayer();
        }

        void Start()
        {

        }

        void Update()
        {
            // Scenes other than Title and Game process no menu input.
            if(GameManager.CurrentScene == Scene.Title)
            {
                ProcessInputMain();
            }
            else if(GameManager.CurrentScene == Scene.Game)
            {
                ProcessInputGame();
            }
        }

        void ProcessInputMain()
        {
            if (player.GetButtonDown("Menu"))
            {
                Toggle(UIElement.Type.Options);
            }
        }

        /// <summary>
        /// Returns null when the stack is empty.
        /// </summary>
        public UIElement GetTopElement()
        {
            if(OpenUIElements.Count == 0)
            {
                return null;
            }

            return OpenUIElements[OpenUIElements.Count - 1];
        }

        /// <summary>
        /// Checks only the top of the stack, unlike IsAlreadyOpen, which searches every open
        /// element.
        /// </summary>
        bool IsElementOpen(UIElement.Type type)
        {
            UIElement element = GetTopElement();
            
            if(element != null && element.type == type)
            {
                return true;
            }
            return false;
        }
        
        void CloseTopElement()
        {
            UIElement currentDisplayedElement = GetTopElement();
            if(currentDisplayedElement != null)
            {
                Close(currentDisplayedElement);
            }
        }

        void ProcessInputGame()
        {
            if (player.GetButtonDown("Menu"))
            {
                // While chat input is open, the Menu button is ignored.
                if(IngameUIManager.Instance.ChatInputOpen) 
                {
                    return;
                }

                // A confirm dialog on top blocks the menu toggle until that dialog is closed.
                if(!IsElementOpen(UIElement.Type.Confirm))
                {
                    // Toggle returns true when it opened the game menu, which then shows the
                    // pointer; closing the menu also closes the inventory and hides the pointer.
                    if(Toggle(UI.UIElement.Type.Game))
                    {
                        GameManager.Instance.ToggleMousePointer(true);
                    }
                    else
                    {
                        IngameUIManager.Instance.CloseInventory();
                        GameManager.Instance.ToggleMousePointer(false);
                    }
                }
            }

            if(player.GetButtonDown("Chat"))
            {
                // The pointer follows the chat state that ToggleChatInput reports.
                if(IngameUIManager.Instance.ToggleChatInput()) 
                {
                    GameManager.Instance.ToggleMousePointer(true); 
                }
                else
                {
                    GameManager.Instance.ToggleMousePointer(false);
                }
            }
            
            if(player.GetButtonDown("UICancel"))
            {
                IngameUIManager.Instance.CancelChatInput();
            }
        }

        public bool IsAlreadyOpen(UIElement.Type type)
        {
            if(OpenUIElements.Find(e => e.type == type) == null)
            {
                return false;
            }
            return true;
        }

        public GameObject Open(UIElement.Type type)
        {
            return Open(type, false);
        }

        public GameObject Open(UIElement.Type type, bool keepOnSceneChange)
        {
            UIElement element = UIElements.Find(e => e.type == type);
            if (element == null)
            {
                Debug.LogWarning("Could not open UIElement of type " + type + ". Not found.");
                return null;

            }
            // A new instance is created on each call, so the same type can be open more than once.
            GameObject newElementObject = Instantiate(element.gameObject);
            UIElement newUIElement = newElementObject.GetComponent<UIElement>();
            if (keepOnSceneChange) {
                DontDestroyOnLoad(newElementObject);
            }

            if (OpenUIElements.Count > 0)
            {
                GetTopElement().SetInactive();
            }

            OpenUIElements.Add(newUIElement);

            if (OpenUIElements.Count == 1)
            {
                // if this is the first UI element to be opened, disable player input
                Glade.Actors.Client.Player player = GameManager.Instance.player;
                if (player != null)
                {
                    player.ClearInput();
                }
            }

            return newElementObject;
        }

        public void Close(UIElement.Type type)
        {
            // The index and the element come from the same last-match search, so the most recently
            // opened element of this type is the one removed.
            int i = OpenUIElements.FindLastIndex(e => e.type == type);

            UIElement element = OpenUIElements.FindLast(e => e.type == type);
            if (element == null)
            {
                Debug.LogWarning("Could not close UIElement of type " + type + ". Not found.");
                return;
            }
            OpenUIElements.RemoveAt(i);
            element.Destroy();

            // An emptied stack hands input back to the player; otherwise the element now on top is
            // reactivated.
            if (OpenUIElements.Count == 0)
            {
                Glade.Actors.Client.Player player = GameManager.Instance.player;

                if (player != null)
                {
                    player.SetupInput();
                }
            }
            else
            {
                UIElement newTopElement = GetTopElement();
                newTopElement.SetActive();
            }
        }

        /// <summary>
        /// Resolves the object to its type and closes through Close(type), which removes the newest
        /// element of that type; when only one element of the type is open, that is this one.
        /// </summary>
        public void Close(GameObject gameObject)
        {
            foreach(UIElement element in OpenUIElements)
            {
                if(element.gameObject == gameObject)
                {
                    Close(element.type);
                    return;
                }
            }

            Debug.LogWarning("Could not close UIElement. GameObject not found.");
        }

        /// <summary>
        /// Also resolves by type; an element that is not open is ignored without a warning.
        /// </summary>
        public void Close(UIElement element)
        {
            foreach(UIElement e in OpenUIElements)
            {
                if(e == element)
                {
                    Close(e.type);
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the type and returns true when no element of it is open; otherwise closes one and
        /// returns false.
        /// </summary>
        public bool Toggle(UIElement.Type type)
        {
            UIElement element = OpenUIElements.Find(e => e.type == type);
            if(element == null)
            {
                Open(type);
                return true;
            }
            else
            {
                Close(element);
                return false;
            }
        }
    }
}
