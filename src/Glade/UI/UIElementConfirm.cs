/*
 * A dialog element with a message, an OK button and a Cancel button. Callers choose a mode and a
 * message through Set, and can also pass an action. Awake wires the buttons. OK runs the stored
 * action and then closes the dialog, while Cancel closes it without running the action.
 */
using System;

using Glade.Client;


using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Glade.UI
{
    public class UIElementConfirm : UIElement
    {
        public UnityEngine.UI.Button buttonOk;
        public UnityEngine.UI.Button buttonCancel;
        public TMP_Text textMessage;

        /// <summary>
        /// Stays null unless the three-argument Set is used, in which case OK invokes it; the
        /// null-conditional call lets OK work without one.
        /// </summary>
        Action callback;

        protected override void Awake()
        {
            base.Awake();
            buttonOk.onClick.AddListener(Ok);
            buttonCancel.onClick.AddListener(Cancel);
        }

        public void Set(UIConfirmType confirmType, string message)
        {
            // Enum values other than Info and Confirm leave the Cancel button's visibility as it
            // was.
            switch (confirmType)
            {
                // Info type hides Cancel so the dialog can only be acknowledged.
                case UIConfirmType.Info:
                    buttonCancel.gameObject.SetActive(false);
                    break;
                case UIConfirmType.Confirm:
                    buttonCancel.gameObject.SetActive(true);
                    break;
            }
            textMessage.SetText(message);
        }

        public void Set(UIConfirmType confirmType, string message, Action callback)
        {
            // Stored before delegating, so the two-argument Set handles only the button layout and
            // the text.
            this.callback = callback;
            Set(confirmType, message);
        }

        void Ok()
        {
            callback?.Invoke();
            Destroy();
        }

        void Cancel()
        {
            Destroy();
        }
    }
}
