
/*
 * A help element with a single OK button that closes it; when it wakes it calls ToggleMousePointer
 * with true.
 */
using Glade.Client;


using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Glade.UI
{
    public class UIElementHelp : UIElement
    {
        public UnityEngine.UI.Button buttonOk;

        protected override void Awake()
        {
            base.Awake();
            GameManager.Instance.ToggleMousePointer(true);
            buttonOk.onClick.AddListener(Ok);
        }

        void Ok()
        {
            Destroy();
        }
    }
}
