/*
 * Options dialog that wires its four buttons in Awake and gathers every UISetting beneath it. Ok
 * and Apply run the same coroutine over those settings, and Ok then closes the dialog. Cancel
 * closes without applying, and Quit asks for confirmation before disconnecting.
 */
using UnityEngine;
using Glade.Client;
using Glade.UI;
using UnityEngine.UI;
using System.Collections;

namespace Glade.UI
{
    public class UIElementOptions : UIElement
    {
        public Button buttonOk;
        public Button buttonApply;
        public Button buttonCancel;
        public Button buttonQuit;

        UISetting[] settings;

        protected override void Awake()
        {
            base.Awake();

            buttonOk.onClick.AddListener(Ok);
            buttonApply.onClick.AddListener(Apply);
            buttonCancel.onClick.AddListener(Cancel);
            buttonQuit.onClick.AddListener(Quit);

            // Collected once, so settings added as children later are not applied.
            settings = GetComponentsInChildren<UISetting>();
        }

        void Ok()
        {
            StartCoroutine(ApplyRoutine(true));
        }

        void Apply()
        {
            StartCoroutine(ApplyRoutine());
        }

        IEnumerator ApplyRoutine(bool destroyOnFinish = false)
        {
            foreach(UISetting s in settings)
            {
                s.Apply();
                // Applies one setting per frame rather than all of them in a single frame.
                yield return null;
            }
            
            if(destroyOnFinish) { Destroy(); }
        }

        void Cancel()
        {
            Destroy();
        }

        void Quit()
        {
            // The disconnect runs only if the user confirms in the dialog.
            UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>().Set(UIConfirmType.Confirm, "<color=white>Do you really want to quit?</color>", () =>
            {
                NetworkManager.Instance.Disconnect();
            });
        }
    }
}
