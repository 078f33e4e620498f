using System.Collections.Generic;
using UnityEngine;
using Glade.Crafting;

namespace Glade.Items
{
    [CreateAssetMenu(fileName = "ItemAssetCatalog", menuName = "Glade/RecipeCatalog", order = 1)]
    public class RecipeCatalog : ScriptableObject
    {
        /// <summary>
        /// Indexed by the integer value of RecipeType, so the list order must match the enum.
        /// </summary>
        public List<RecipeAsset> recipes;      // list of all possible recipes
        /// <summary>
        /// Maps a short id to a RecipeType, which then indexes recipes; e.g. id 3 reads
        /// uniqueIds[3] and uses that type's position.
        /// </summary>
        public List<RecipeType> uniqueIds;     // list with recipe enum (can be shuffled) per index
        public int maxId;

        public RecipeAsset GetAssetOfType(RecipeType type)
        {
            return recipes[((int)type)];
        }

        public RecipeAsset GetAssetOfId(short id)
        {
            // An id outside uniqueIds, or a type past the end of recipes, throws
            // ArgumentOutOfRangeException.
            return recipes[((int)uniqueIds[id])];
        }
    }
}
