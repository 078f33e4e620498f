/*
 * Names every tile kind as an int enum. No member after Null is given a value, so each takes the
 * previous value plus one. Inserting or removing a member in the middle therefore renumbers
 * everything after it, and the catalog must change at the same place to keep each value indexing
 * its own asset. Since Null is 0, default(TileType) is Null, so an unassigned field or a new array
 * slot of this type reads as "no asset".
 */
namespace Glade.Map
{
    /// <summary>
    /// Every tile kind the code names. The value is the index into TileCatalog.Tiles, so the catalog
    /// lists its assets in this order; Null (0) stands for "no asset".
    /// </summary>
    public enum TileType
    {
        /// <summary>
        /// Worked numbering: Null is 0, ArchTile 1, BeachSand 2, BeachSand2 3 and BeachShells 4.
        /// Every later member counts on from there, line by line, in the order written here.
        /// </summary>
        Null = 0, ArchTile, BeachSand, BeachSand2, BeachShells, BeachStones, Boss, BoxTile,
        BushBerryTile, BushHerbTile, BushTile, CandleFloorTile, Carrot, CarrotBush,
        CarrotBushPlanted, CeilingTerrain, CeilingTerrainLeft, CeilingTerrainLow,
        CeilingTerrainLowLeft, CeilingTerrainLowRight, CeilingTerrainRight, CopperFencePost,
        DeadThreeFallen, DeadTree1, DeadTree2, DeadTreesThree, DecorativeItemRuinedPillar,
        DesertSand1, DesertSand2, Dirt, DoorwayTile, DriedTree1, DriedTree2, DriedTree3, DriedTree4,
        DriftingShip, EatiblePlant1, EatiblePlant2, EatiblePlant3, EucaluptusLongTree,
        EucaluptusSmallTree, EucaluptusTree, Exit, ExitEntrance, FenceTile, floor_ice,
        floor_ice_internal, Flower, ForestBorderToWaterBush, ForestBush1, ForestBush2,
        ForestClosedFlower1, ForestClosedFlower2, ForestClosedFlower3, ForestFloweringStones1,
        ForestGrass1, ForestGroundFarmlandDark, ForestGroundFarmlandLight,
        ForestGroundFarmlandLightStriped, ForestGroundFarmlandStriped,
        ForestGroundFarmlandWithRockyBorder, ForestGroundFarmlandWithRockyBorderWithDirt,
        ForestMossyStones, ForestRicissStone1, ForestRicissStone2, ForestTree11, ForestTree7,
        ForestTreeBirch2, Grass, GrassForestDense, GrassForestRich, GrassForestRichWhiteFlower,
        GrassForestRock1, GrassForestRock2, GrassForestTreeDead1, GrassForestTreeDead2,
        GrassForestTreeDead3, GrassTile, Hay, Hole, HoleCactus, HoleGrass, IceCave,
        IceFrozenBushBerries, IceFrozenBushCoice, IceFrozenBushNormal, IceFrozenTree,
        IceGroundClean, IceGroundDirty, IceIce1, IceIce2, IceIce3, IceLakeFishBoneFreeze,
        IceOceanRoar, IceSeaDark, IceSeaGreen, IceSnowHamsterLogo, IceStagedClose, IceStagedFar,
        IceStagedMiddle, IceStoneBig, IceStoneDown, IceStoneDownLeft, IceStoneDownRight,
        IceStoneRight, IceStoneSmall, IceStoneUpperDown, IceStoneUpperleft, IceTreeOne, ICE_FLOOR_0,
        ICE_FLOOR_1, ItemChest, ItemChestCovered, ItemChestCoveredLeft, ItemChestCoveredRight,
        ItemChestDiagonal, ItemChestDiagonalRight, ItemLoot, ItemLootableChest,
        ItemLootableChestLeft, ItemLootableChestRight, LightHouseTile, LightSource, MossySeaScrew,
        MossySeaScrewLow, MushroomGrowing, MushroomMature, ObeliskEntity, ObeliskEntityBottom,
        ObeliskEntityTop, OreRockGold, OreRockIron, OreRockTin, OreTile, OutdoorGrass1,
        PAINTED_WOOD_FLOOR_ICE, PalmTreeStumpTile, PalmTreeTile, RangaTree, Reeds, RockTile,
        RuinedBlock, RuinedRoofHigh, RuinedRoofLow, SandBorderToWater, SandBorderToWaterGrass,
        SandCactus, SandCloseToWater, SandDesert, SandDryWet, SandFossil1, SandFossilG, SandFossilP,
        SandGroundPlant01, SandGroundPlant02, SandRock1, SandRock2, SandRuinWallSmallLowerLeft,
        SandRuinWallSmallLowerMiddle, SandRuinWallSmallLowerRight, SandRuinWallSmallMiddleBig,
        SandRuinWallSmallMiddleLeftBig, SandRuinWallSmallMiddleRightBig, SandRuinWallSmallUpper,
        SandSeaFish, SandSeaStarfish, SeaFloor, SealFurSlug, ShelfTile, SnowMan, SnowTreeDead,
        SnowTreeLong, SnowTreeSmall, SpacerFrozenTree, SpacerFrozenTwigTrio, SpacerGround,
        StoneFloor, StoneFloorTile, StoneFloorTileBottom, StoneFloorTileLeft, StoneFloorTileRight,
        StoneFloorTileTop, STONEPATH_TILE, StonesForest, StonesSand, StorageTile, Structure,
        StructureMarker, StructureMarkerHigh, StructureMarkerLeft, StructureMarkerRight,
        StructurePortal, StructurePortalBlock, StructurePortalLarge, TableTile, TreeApple,
        TreeGiant, TreeGrowing, TreeSmall, WallTile, wall_boundary_1, wall_boundary_2, wall_ice,
        wall_ice_internal, WastelandGravel, WastelandGround, WaterLilly1, WaterLilly2, WindowTile,
        WoodFloorTile, WoodFloorTileBottom, WoodFloorTileBottomLeft, WoodFloorTileBottomRight,
        WoodFloorTileLeft, WoodFloorTileRight, WoodFloorTileSingle, WoodFloorTileTop,
        /// <summary>
        /// WOOD_FLOOR_ICE holds the highest value. A member added after it takes the next number
        /// and leaves every existing value, and thus every catalog index, unchanged. The trailing
        /// comma is legal C# and can stay.
        /// </summary>
        WoodFloorTileTopLeft, WoodFloorTileTopRight, WOOD_FLOOR_ICE,
    }
}
