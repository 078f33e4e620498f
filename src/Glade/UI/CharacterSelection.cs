/*
 * Builds the character selection slots each time the menu is enabled and destroys them when it is
 * disabled. A slot counts as saved when PlayerPrefs holds the key "Player" plus its index, such as
 * "Player0".
 */
using Glade.Actors;
using UnityEngine;

namespace Glade.UI
{
    public class CharacterSelection : MonoBehaviour
    {
        public UIElementTitle menu;

        public int slotCount = 3;
        public Transform SlotContainer;
        public GameObject SlotEmpty;
        public GameObject SlotCharacter;
        public GameObject SlotDisabled;
        public GameObject CreateButton;
        private GameObject[] slots;


        private void OnEnable()
        {
            Reset();
            CreateSlots();
        }

        void OnDisable()
        {
            for (int i = 0; i < slotCount; i++)
            {
                Destroy(slots[i]);
            }
        }

        /// <summary>
        /// Hides every existing child of the container and shows the create button again;
        /// CreateSlots hides the button once it finds any saved slot.
        /// </summary>
        private void Reset()
        {
            for (int childCount = SlotContainer.childCount, j = 0; j < childCount; j++)
            {
                SlotContainer.GetChild(j).gameObject.SetActive(false);
            }

            CreateButton.SetActive(true);
        }

        private void CreateSlots()
        {
            slots = new GameObject[slotCount];
            for (int i = 0; i < slotCount; i++)
            {
                GameObject prefab = SlotEmpty;
                string key = "Player" + i;
                bool hasKey = PlayerPrefs.HasKey(key);

                if (hasKey)
                {
                    prefab = SlotCharacter;
                    CreateButton.SetActive(false);
                }

                // Slots after the first always use the disabled prefab, whether or not a save
                // exists for them.
                if (i > 0)
                {
                    prefab = SlotDisabled;
                }

                GameObject slot = Instantiate(prefab, SlotContainer);
                slots[i] = slot;

                // Saved slots get the menu, their index, the stored name and a sprite loaded from
                // disk.
                if (hasKey)
                {
                    var component = slot.GetComponent<CharacterSlot>();
                    component.SetMenu(menu);
                    component.SetIndex(i);
                    component.SetName(PlayerPrefs.GetString(key));
                    component.SetSprite();
                }
            }
        }
    }
}
