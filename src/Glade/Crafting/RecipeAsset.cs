/*
 * Recipe assets pair a dropped ingredient with a list of input ingredients, each an item asset and
 * a count. On enable, they set their recipe type by matching the asset name against the RecipeType
 * enum.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Glade.Crafting
{
    [CreateAssetMenu(fileName = "New Recipe", menuName = "Glade/Recipes", order = 1)]
    public class RecipeAsset : ScriptableObject
    {
        public int uniqueId;
        public RecipeType type;
        public Ingredient drop;
        public List<Ingredient> ingredients = new List<Ingredient>();

        public void OnEnable()
        {
            // Underscores are removed before spaces become underscores, so "Iron Bar" is tried as
            // "Iron_Bar" and "Iron_Bar" as "IronBar"; on a miss, TryParse leaves type at the
            // enum's default.
            if (!Enum.TryParse<RecipeType>(this.name.Replace("_", "").Replace(' ', '_'), out type))
            {
                Debug.LogWarning("Failed to set RecipeType for " + this.name + ". Rebuild RecipeTypesIndex.dll via RecipeCatalog on MapManager and come back to refresh the type!");
            }
        }
    }

    // Ingredients 
    [System.Serializable]
    public class Ingredient
    {
        public Items.ItemAsset item;
        public int count;

        public Ingredient(Items.ItemAsset item, int count)
        {
            this.item = item;
            this.count = count;
        }

        public override string ToString()
        {
            // Gives the item type and then the count, e.g. "Wood 3".
            return item.type.ToString() + " " + count;
        }
    }
}
