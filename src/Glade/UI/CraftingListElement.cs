/*
 * One selectable entry in the recipe list, created by CraftingUIFactory, which sets its factory
 * before calling SetRecipe. It shows the drop item's sprite and name, with an animated NEW tag
 * when the player lists the recipe among new recipes. Clicking it opens the recipe in the shared
 * detail window and clears that tag.
 */
using Glade.Actors.Client;
using Glade.Crafting;
using Glade.Items;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Febucci.UI;

namespace Glade.UI {
    public class CraftingListElement : MonoBehaviour {
        [Header("ComponentReferences")]
        public Image image;
        public TextMeshProUGUI text;
        public Button button;

        private RecipeAsset recipe;
        [HideInInspector]
        public CraftingUIFactory factory;

        [Header("Visual Settings")]
        public Color colorDisabled;
        public Color colorDefault;

        private bool justUnlocked = false;

        void Start() {
            button.onClick.AddListener(SelectRecipe);
        }

        public void SelectRecipe() {
            // Only the first inventory handed to the detail window takes effect.
            CraftingDetailWindow.Instance.SetInventory(factory.inventory);
            CraftingDetailWindow.Instance.SetRecipe(recipe);
            factory.animator.SetBool("RecipeSelected", true);

            // remove 'new' tag
            if (justUnlocked) {
                text.text = recipe.drop.item.displayName;
                // Once the id is removed, entries rebuilt later for this recipe show no tag.
                factory.owner.newRecipes.Remove(recipe.uniqueId);
            }
        }

        public void SetRecipe(RecipeAsset p_recipe) {
            recipe = p_recipe;

            // Without a drop, the entry keeps its prefab image and text.
            if (recipe.drop == null) {
                Debug.LogError("Missing drop for recipe " + recipe.name);
                return;
            }

            justUnlocked = JustUnlocked();

            image.sprite = recipe.drop.item.sprite;
            if (justUnlocked) {
                // Adds the text animator so the bounce and rainbow tags in the label are animated.
                text.gameObject.AddComponent<TextAnimator>();
                text.text = "<bounce><rainb>NEW<bounce></rainb></bounce>\n"+recipe.drop.item.displayName;
            } else {
                text.text = recipe.drop.item.displayName;
            }
            
        }

        // ALSO RELAY COLORS TO THE TEXT AND IMAGE COMPONENTS
        public bool CheckAvailability() {
            // Returns whether the inventory can craft the recipe once, greying out the text and
            // image when it cannot.
            if (factory.inventory.CheckRecipeSimple(recipe)) {
                text.color = colorDefault;
                image.color = Color.white;
                return true;
            } else {
                text.color = colorDisabled;
                image.color = colorDisabled;
                return false;
            }            
        }

        private bool JustUnlocked() {
            if (factory.owner.newRecipes.Contains(recipe.uniqueId)) {
                return true;
            }
            return false;
        }
    }
}
