/*
 * Shows one selected recipe in detail: the crafted item's name, owned count, icon and description,
 * one row per ingredient, and a craft button whose label and state follow a chosen craft count.
 * SetInventory must run before SetRecipe, since SetRecipe and the button logic read the inventory.
 * Only the first inventory given is kept, and its update event drives OnInventoryChanged. The more
 * and less buttons change targetCraftCount, which the ingredient rows read back through the window
 * to show required amounts. UpdateButtonInteractability then shows or hides those buttons and
 * enables crafting only when the inventory covers that count.
 */
using Glade.Actors.Client;
using Glade.Actors;
using Glade.Audio;
using Glade.Client;
using Glade.Crafting;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Glade.Items;

namespace Glade.UI {
    public class CraftingDetailWindow : MonoBehaviour {
        [Header("ComponentReferences")]
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI ownedText;
        public Image icon;
        public TextMeshProUGUI descriptionText;
        public Transform ingredientContainer;
        public Button craftButton;
        public CraftCountChangeButton moreButton, lessButton;
        public TextMeshProUGUI buttonText;

        /// <summary>
        /// Set once by SetInventory; the ingredient rows read it through their detailWindow
        /// reference.
        /// </summary>
        public Inventory inventory { get; private set; }

        /// <summary>
        /// Counts crafts, not items; the button label multiplies it by the recipe's drop count, and
        /// the less button keeps it at 1 or more.
        /// </summary>
        [HideInInspector]
        public int targetCraftCount = 1;

        [Header("Prefab References")]
        public GameObject ingredientUIPrefab;

        [Header("Visual Settings")]
        public Color cantCraftColor;

        private List<CraftingIngredientElement> craftingIngredientElements;

        private RecipeAsset recipe;

        /// <summary>
        /// Set in Awake, so the last window to wake is the one the list elements talk to.
        /// </summary>
        public static CraftingDetailWindow Instance;

        private RectTransform trans = null;

        private void Awake() {
            Instance = this;

            trans = GetComponent<RectTransform>();

            // BUTTONS
            lessButton.ChangeCount.AddListener(DecreaseTargetCraftCount);
            moreButton.ChangeCount.AddListener(IncreaseTargetCraftCount);
            craftButton.onClick.AddListener(Craft);

            if (craftingIngredientElements == null) {
                craftingIngredientElements = new List<CraftingIngredientElement>();
            }
        }

        /// <summary>
        /// A second call keeps the first inventory and only logs a warning, so the update listener
        /// is added at most once.
        /// </summary>
        public void SetInventory(Inventory inventory) {
            if (this.inventory != null) {
                Debug.LogWarning("Stop calling this function all the time");
                return;
            }
            this.inventory = inventory;
            this.inventory.OnUpdateApplied.AddListener(OnInventoryChanged);
        }

        public void SetRecipe(RecipeAsset p_recipe) {
            // The window is hidden while the old rows are destroyed and new ones are built, then
            // shown again after the layout rebuild.
            gameObject.SetActive(false);
            recipe = p_recipe;
            nameText.text = p_recipe.drop.item.displayName;
            int ownedCount = this.inventory.GetItemCount(p_recipe.drop.item);
            ownedText.text = "Owned: " + ownedCount;
            icon.sprite = recipe.drop.item.sprite;
            descriptionText.text = p_recipe.drop.item.description;

            if (craftingIngredientElements != null) {
                foreach (CraftingIngredientElement i in craftingIngredientElements) {
                    Destroy(i.gameObject);
                }
                craftingIngredientElements.Clear();
            } else {
                craftingIngredientElements = new List<CraftingIngredientElement>();
            }

            // Rows are created without filling their UI; each row's Start fills in icon, name and
            // count.
            foreach (Ingredient i in recipe.ingredients) {
                CraftingIngredientElement craftingIngredientElement = Instantiate(ingredientUIPrefab, ingredientContainer).GetComponent<CraftingIngredientElement>();
                craftingIngredientElement.detailWindow = this;
                craftingIngredientElement.SetIngredient(i, false);
                craftingIngredientElements.Add(craftingIngredientElement);
            }

            // Every newly shown recipe starts at one craft, which also refreshes the label and the
            // buttons.
            TargetCraftCountSet(1);

            // Makes the layout account for the new rows at once instead of on a later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(trans);

            gameObject.SetActive(true);
        }

        private void DecreaseTargetCraftCount() {
            AudioManager.Instance.PlaySoundByName("button click", 25, 1);
            // The count never goes below 1; the click still plays a sound and refreshes the
            // buttons.
            if (targetCraftCount > 1) {
                TargetCraftCountSet(targetCraftCount - 1);

                foreach (CraftingIngredientElement i in craftingIngredientElements) {
                    i.UpdateCount();
                }
            }

            UpdateButtonInteractability();

        }

        private void IncreaseTargetCraftCount() {
            AudioManager.Instance.PlaySoundByName("button click", 25, 1);
            // Caps the number of crafts at the item's maxStacks.
            if (targetCraftCount < recipe.drop.item.maxStacks) {
                TargetCraftCountSet(targetCraftCount + 1);

                foreach (CraftingIngredientElement i in craftingIngredientElements) {
                    i.UpdateCount();
                }
            }

            UpdateButtonInteractability();

        }


        private void TargetCraftCountSet(int newCount) {
            targetCraftCount = newCount;
            // Example: 3 crafts of a recipe that yields 2 items reads "Craft x6".
            buttonText.text = string.Format("Craft x{0}", targetCraftCount * recipe.drop.count);
            UpdateButtonInteractability();
        }

        private void Craft() {
            GameManager.Instance.player.CraftItem(recipe, targetCraftCount);
            AudioManager.Instance.PlaySoundByName("craft", 25, 1);
        }

        private void OnInventoryChanged() {
            foreach (CraftingIngredientElement i in craftingIngredientElements) {
                i.UpdateCount();
            }
            UpdateOwnedCount();
            // Re-applies the current count so the label and the craft button follow the new
            // inventory contents.
            TargetCraftCountSet(targetCraftCount);
        }

        private void UpdateButtonInteractability() {

            // The less button is hidden at one craft.
            if (targetCraftCount - 1 <= 0) {
                lessButton.gameObject.SetActive(false);
            } else {
                lessButton.gameObject.SetActive(true);
            }

            // More is shown while total items stay below maxStacks: with 2 per craft and maxStacks
            // 10 it shows at 4 crafts (8 items) and hides at 5 (10 items).
            if (targetCraftCount * recipe.drop.count < recipe.drop.item.maxStacks) {
                moreButton.gameObject.SetActive(true);
            } else {
                moreButton.gameObject.SetActive(false);
            }



            if (inventory.CheckRecipeWithCount(recipe, targetCraftCount)) {
                craftButton.interactable = true;
                // While the more button is held and repeating, repeating stops once one more craft
                // could not be covered.
                if (moreButton.holding) {
                    if (!inventory.CheckRecipeWithCount(recipe, targetCraftCount+1)) {
                        moreButton.StopRepeating();
                    }
                }
            } else {
                craftButton.interactable = false;
            }

        }
        public void UpdateOwnedCount() {
            int ownedCount = this.inventory.GetItemCount(recipe.drop.item);
            ownedText.text = "Owned: " + ownedCount;
        }

    }
}
