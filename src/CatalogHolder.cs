using Glade.Items;
using Glade.Map;
using UnityEngine;

/// <summary>
/// Scene singleton holding the item, tile and recipe catalogs that ids and types are resolved
/// through. The catalogs are set in the scene.
/// </summary>
public class CatalogHolder : MonoBehaviour
{
    public static CatalogHolder Instance;

    public ItemCatalog itemCatalog;
    public TileCatalog tileCatalog;
    public RecipeCatalog recipeCatalog;

    void Awake()
    {
        Instance = this;
    }
}
