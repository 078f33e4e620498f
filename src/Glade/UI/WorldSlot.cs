/*
 * One world entry in the selection list, holding the menu, index and seed assigned by
 * WorldSelection. It forwards selection and confirmed deletion to the menu by seed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Glade.Client;

namespace Glade.UI
{
    public class WorldSlot : MonoBehaviour
    {
        public Transform nametag;
        public Image sprite;
        UIElementTitle menu;
        int index;
        int seed;

        public void SetMenu(UIElementTitle menu)
        {
            this.menu = menu;
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }

        public void SetSeed(int seed)
        {
            this.seed = seed;
        }

        public void SetName(string name)
        {
            // Every TMP text under the nametag receives the same name.
            TMPro.TMP_Text[] texts = nametag.GetComponentsInChildren<TMPro.TMP_Text>();

            foreach (TMPro.TMP_Text t in texts)
            {
                t.SetText(name);
            }
        }

        public void DeleteWorld()
        {
            // Deletion waits for the confirm dialog; only a confirmation calls the menu's
            // DeleteWorld with this seed.
            UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>()
            .Set(UIConfirmType.Confirm, "<color=white>Do you really want to delete this World?</color>\r\nAll progress will be lost.", () =>
            {
                menu.DeleteWorld(seed);
            });
        }

        public void WorldSelected()
        {
            menu.WorldSelected(seed);
        }
    }
}
