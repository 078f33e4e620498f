/*
 * A menu element with a main panel and a server panel, with only one of the two shown at a time.
 * Settings and help open separate UI elements through UIManager without destroying this one.
 * Resume closes this element, and Quit asks for confirmation before disconnecting.
 */
using System;
using Glade;
using Glade.Client;

using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class UIElementGame : UIElement
    {
        public GameObject PanelMain;
        public GameObject PanelServer;

        protected override void Awake()
        {
            base.Awake();
            // Starts on the main panel whatever active state the panels were saved with.
            ShowMain();
        }

        public void ShowMain()
        {
            PanelMain.SetActive(true);
            PanelServer.SetActive(false);
        }

        public void ShowServer()
        {
            PanelMain.SetActive(false);
            PanelServer.SetActive(true);
        }

        public void ShowSettings()
        {
            // Opens the options element without destroying this one, so this menu remains after
            // the options are closed.
            UIManager.Instance.Open(UIElement.Type.Options);
        }

        public void ShowHelp()
        {
            UIManager.Instance.Open(UIElement.Type.Help);
        }

        public void Resume()
        {
            Destroy();
        }


        public void Quit()
        {
            // Disconnect runs only if the player presses OK; Cancel closes the confirm dialog and
            // leaves the connection as it is.
            UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>().Set(
                UIConfirmType.Confirm,
                "<color=white>Do you really want to quit?</color>",
                () =>
                {
                    NetworkManager.Instance.Disconnect();
                }
            );
        }
    }
}
