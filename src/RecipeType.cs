/// <summary>
/// One value per recipe asset, named after the asset as RecipeAsset.OnEnable derives it. The value
/// is the index into RecipeCatalog.recipes, so the catalog lists its recipes in this order.
/// </summary>
public enum RecipeType
{
    Workbench, WoodWall, Chest, Pickaxe, HealthPotion,
}
