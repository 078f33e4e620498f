/*
 * Builds and maintains the list of recipes shown to the player. SetInventory links the list to one
 * inventory, whose owner, if it is a Player, decides which recipes are unlocked and which are new.
 * After that, every inventory update and every show-all change rebuilds the list from scratch.
 * Visibility follows the in-game UI state: opening re-checks availability and plays the opening
 * animation, while closing only disables the canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using Glade.Crafting;
using UnityEngine.UI;
using Glade.Actors.Client;
using Glade.Items;

namespace Glade.UI {
    public class CraftingUIFactory : MonoBehaviour {

        public Canvas canvas;

        /// <summary>
        /// The current recipe set; it may be the same list object as recipesDefault.
        /// </summary>
        public List<RecipeAsset> recipes;
        public List<RecipeAsset> recipesDefault;

        public GameObject ListElementUI;
        public Transform ListUIParent;

        public Inventory inventory { get; private set; }

        /* This is the player we are connected to, but might not be the owner of the inventory */
        public Player owner { get; private set; }

        private List<CraftingListElement> uiElements;
        public Animator animator;

        public Toggle showAllToggle;
        /// <summary>
        /// When false, only unlocked recipes for which the inventory holds at least one ingredient
        /// are listed.
        /// </summary>
        private bool showAllUnlockedRecipes = false;
        

        void Start() {
            IngameUIManager.Instance.OnUIStateChanged.AddListener(SetVisibleState);
            showAllUnlockedRecipes = showAllToggle.isOn;
        }


        public void SetInventory(Inventory inventory) {
            // Later calls are ignored, which keeps the first inventory and its single listener.
            if (this.inventory != null) {
                return;
            }
            this.inventory = inventory;
            this.inventory.OnUpdateApplied.AddListener(RefreshRecipes);

            // Null when the inventory's actor is not a Player.
            owner = this.inventory.actor as Player;

            SetRecipeList();
        }

        // Sets our recipes to p_recipes if defined, else to our defaults
        public void SetRecipeList(List<RecipeAsset> p_recipes = null) {
            if (p_recipes == null) {
                recipes = recipesDefault;
            } else {
                recipes = p_recipes;
            }

            RefreshRecipes(); 
            // Resets the RecipeSelected flag and replays the opening animation for the new list.
            animator.SetBool("RecipeSelected", false);
            animator.Play("OpenUp");
        }

        public void RefreshRecipes() {
            // Remove old ones
            if (uiElements != null) {
                // All entries are destroyed and rebuilt, so per-entry state such as the NEW tag is
                // worked out again.
                foreach (CraftingListElement i in uiElements) {
                    Destroy(i.gameObject);
                }
                uiElements.Clear();
            }

            // Create new list
            uiElements = new List<CraftingListElement>();

            // GenerateNewUI
            foreach (RecipeAsset recipe in recipes) {
                // Only recipes that the owner has unlocked are considered.
                if (owner.unlockedRecipes[recipe.uniqueId]) {
                    // Draw recipe if all unlocked recipes are shown or the player has any of its ingredients
                    if (showAllUnlockedRecipes || inventory.CheckAnyIngredientForRecipe(recipe)) {
                        CraftingListElement craftingElementUI = Instantiate(ListElementUI, ListUIParent).GetComponent<CraftingListElement>();
                        craftingElementUI.factory = this;
                        craftingElementUI.SetRecipe(recipe);
                        uiElements.Add(craftingElementUI);
                    }
                }
            }

            RefreshRecipeAvailability();

        }

        private void Open() {
            animator.SetBool("RecipeSelected", false);
            RefreshRecipeAvailability();
            // Only the canvas is toggled; the object stays active, so inventory updates keep
            // rebuilding the list while it is hidden.
            canvas.enabled = true;
            animator.Play("OpenUp");
        }
        private void Close() {
            canvas.enabled = false;
        }

        private void RefreshRecipeAvailability() {
            foreach (CraftingListElement i in uiElements) {
                i.CheckAvailability();
            }
        }

        public void SetVisibleState(IngameUIManager.InventoryState state) {
            if (state == IngameUIManager.InventoryState.Inventory) {
                Open();
            }

            // Other states leave visibility unchanged.
            if (state==IngameUIManager.InventoryState.Closed || state == IngameUIManager.InventoryState.ExternalInventory) {
                Close();
            }
        }

        public void ShowAllRecipes(bool showAll) {
            showAllUnlockedRecipes = showAll;
            RefreshRecipes();
        }
    }
}
