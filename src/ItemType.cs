/// <summary>
/// One value per item asset, named after the asset as ItemAsset.OnEnable derives it. The value is the
/// index into ItemCatalog.Items, so the catalog lists its assets in this order.
/// </summary>
public enum ItemType
{
    // resources
    Wood, Stone, Fiber, IronOre, Fish,
    // weapons and tools
    Sword, Bow, Pickaxe, Axe, Shovel, Boomerang, ChainHook, FishingRod,
    // placeables
    WoodFloor, WoodWall, WoodDoor, Chest, Bed, Workbench,
    // consumables
    HealthPotion, RecallPotion,
    // armor
    FaceDefault, NakedChest, HairShort, LeatherHelmet, LeatherArmor, WoodenShield, WingsSlitters,
    // items only NPCs use
    Teleport, IceTornado, Bite, Spit,
    // armor: character creation's second hairstyle and skin tone
    HairLong, NakedChestDark, FaceDark,
}
