/*
 * A single ingredient row in the detail window: it shows the item's icon, name and an
 * owned/required count. The required amount is the ingredient count times the window's craft
 * count, and the text color shows whether the inventory covers it.
 */
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Crafting;
using Glade.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI {
    public class CraftingIngredientElement : MonoBehaviour {
        [Header("Component References")]
        public Image icon;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI countReqText;

        [HideInInspector]
        public CraftingDetailWindow detailWindow;

        [Header("Visual Settings")]
        public Color colorInsufficient;
        public Color colorDefault;

        [HideInInspector]
        public Ingredient ingredient;

        /// <summary>
        /// Fills the UI on start because the window sets the ingredient without updating the UI.
        /// </summary>
        void Start() {
            SetIngredient(ingredient, true);
        }

        public void SetIngredient(Ingredient p_ingredient, bool forceUpdateUI) {
            ingredient = p_ingredient;
            if (forceUpdateUI) {
                icon.sprite = ingredient.item.sprite;
                nameText.text = ingredient.item.displayName;
                UpdateCount();
            }
        }

        public void UpdateCount() {
            int ownedCount = detailWindow.inventory.GetItemCount(ingredient.item);
            // Example: 3 per craft at 4 crafts needs 12; owning 10 shows "10/12" in the
            // insufficient color.
            int targetCount = ingredient.count * detailWindow.targetCraftCount;
            countReqText.text = ownedCount + "/" + targetCount;
            if (targetCount > ownedCount) {
                countReqText.color = colorInsufficient;
            } else {
                countReqText.color = colorDefault;
            }
        }
    }
}
