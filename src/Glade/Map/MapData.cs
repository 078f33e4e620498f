/*
 * Abstract base for a map made of chunks. It builds the biome terrain tables, resolves world
 * positions to chunks and their per-cell mask tiles, and routes tile creation and removal to the
 * chunk that owns the cell. InitTerrain fills the static Biome instances and the ForestGround,
 * DesertGround and IceGround lists; GetNextLowerTileAsset reads those lists, which stay null until
 * InitTerrain has run. A world lookup divides by the chunk size and floors to get chunk
 * coordinates, finds the chunk by a linear search of chunks, then lets the chunk convert to its
 * own tile indices. DepthSearchCircle is a coroutine over every layer of each cell in a disc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Neo;
using Glade;

namespace Glade.Map
{
    public abstract class MapData
    {
        public int seed { get; protected set; }
        /// <summary>
        /// Raised by NotifyChunkDataIsReady; stays null until a listener subscribes.
        /// </summary>
        public System.Action<Chunk> OnChunkDataReady;

        /// <summary>
        /// GetChunkAt searches this list linearly, so lookup cost grows with the number of chunks.
        /// </summary>
        public List<Chunk> chunks { get; protected set; }

        /// <summary>
        /// Destroy destroys this transform's GameObject.
        /// </summary>
        public Transform container { get; protected set; }

        public GameObject placementGridPlane;
        public GameObject placementBlockQuad;


        /// <summary>
        /// Ground sequences shared by all instances and rebuilt by InitTerrain. Each entry is a
        /// one-band layer covering -1..1.5, and the entry after it is its next lower ground.
        /// </summary>
        public static List<MapLayer> ForestGround;
        public static List<MapLayer> DesertGround;
        public static List<MapLayer> IceGround;

        public EdgeDetectionHelper edgeDetectionHelper;

        /// <summary>
        /// Read by LightCheckPosition and not created here, so it must be assigned before that
        /// call.
        /// </summary>
        public List<Tile> LightSources;




        /// <summary>
        /// Each Init method replaces the static biome it builds, so a second call discards the
        /// earlier tables. Glade gets no layers; the other five biomes each end with two empty
        /// scale-0 layers.
        /// </summary>
        protected void InitTerrain()
        {
            Neo.Logging.Logger.Info("Initializing Terrain...");

            InitGlade();

            InitDesert();
            InitForest();
            InitOcean();

            InitIce();
            InitSpacer();

        }

        /// <summary>
        /// Finds the first layer that contains current's type and returns the asset for the first
        /// band of the next layer. Returns null when the type is absent or sits in the last layer.
        /// With ForestGround, GrassForestRich gives SandDesert, SandDesert gives SandCloseToWater,
        /// and SandCloseToWater gives null.
        /// </summary>
        public static TileAsset GetNextLowerTileAsset(TileAsset current, List<MapLayer> listToCheck)
        {

            TileAsset newAsset = null;

            for (int i = 0; i < listToCheck.Count; i++)
            {
                if (listToCheck[i].ContainsTileType(current.type))
                {
                    // The last layer has no lower ground after it.
                    if (i + 1 >= listToCheck.Count)
                        break;

                    // elevations[0] is the only band each ground entry holds.
                    newAsset = CatalogHolder.Instance.tileCatalog.GetAssetOfType(listToCheck[i + 1].elevations[0].type);
                    break;
                }
            }

            return newAsset;


        }

        /// <summary>
        /// Same search as the overload above, but the list is chosen from the biome of the tile's
        /// chunk, and any biome other than Forest, Desert or Ice gets null. With IceGround,
        /// IceGroundClean gives IceGroundDirty and IceGroundDirty gives null.
        /// </summary>
        public static TileAsset GetNextLowerTileAsset(Tile tile)
        {
            List<MapLayer> listToCheck = null;

            var currentBiome = tile.chunk.biome;

            switch (currentBiome)
            {
                case Biome.Type.Forest:
                    listToCheck = ForestGround;
                    break;
                case Biome.Type.Desert:
                    listToCheck = DesertGround;
                    break;
                case Biome.Type.Ice:
                    listToCheck = IceGround;
                    break;
            }

            if (listToCheck == null)
                return null;

            TileAsset newAsset = null;

            for (int i = 0; i < listToCheck.Count; i++)
            {
                if (listToCheck[i].ContainsTileType(tile.tileAsset.type))
                {
                    if (i + 1 >= listToCheck.Count)
                        break;

                    newAsset = CatalogHolder.Instance.tileCatalog.GetAssetOfType(listToCheck[i + 1].elevations[0].type);
                    break;
                }
            }

            return newAsset;


        }



        private void InitGlade()
        {
            Biome.Glade = new Biome(Biome.Type.Glade);
        }
        /// <summary>
        /// The desert ground order is SandDesert, then SandDryWet, then SandCloseToWater.
        /// </summary>
        private void InitDesert()
        {
            Biome.Desert = new Biome(Biome.Type.Desert);

            DesertGround = new List<MapLayer>();
            MapLayer desertGroundLayer1 = new MapLayer(10f);
            desertGroundLayer1.AddElevation(-1f, 1.5f, TileType.SandDesert);
            DesertGround.Add(desertGroundLayer1);

            desertGroundLayer1 = new MapLayer(10f);
            desertGroundLayer1.AddElevation(-1f, 1.5f, TileType.SandDryWet);
            DesertGround.Add(desertGroundLayer1);

            desertGroundLayer1 = new MapLayer(10f);
            desertGroundLayer1.AddElevation(-1f, 1.5f, TileType.SandCloseToWater);
            DesertGround.Add(desertGroundLayer1);




            // The four bands are contiguous at -1, 0.05, 0.1, 0.16 and 1, so any value from -1 to
            // 1 falls in exactly one of them.
            MapLayer layer = new MapLayer(15f);

            // Water
            layer.AddElevation(-1f, 0.05f, TileType.SandSeaFish);
            layer.AddElevation(0.05f, 0.1f, TileType.SandSeaStarfish);

            // Desert Ground
            layer.AddElevation(0.1f, 0.16f, TileType.SandDesert);
            layer.AddElevation(0.16f, 1f, TileType.SandDryWet);

            Biome.Desert.AddLayer(layer);

            //StoneS
            layer = new MapLayer(25f);
            // The nested layer has its own scale of 20, and its bands at 0.5..0.55 and 0.6..0.65
            // belong to it, not to the outer scale-25 layer.
            MapLayer subTerrain = new MapLayer(20f);
            subTerrain.AddElevation(0.5f, 0.55f, TileType.StonesSand);
            subTerrain.AddElevation(0.6f, 0.65f, TileType.StonesSand);
            layer.AddDetailedElevation(0.5f, 0.75f, TileType.StonesSand, subTerrain);
            Biome.Desert.AddLayer(layer);


            //Beach
            layer = new MapLayer(3f);
            layer.AddElevation(0.4f, 0.45f, TileType.SandBorderToWater);
            layer.AddElevation(0.45f, 0.46f, TileType.SandBorderToWaterGrass);
            Biome.Desert.AddLayer(layer);

            //DryGround
            layer = new MapLayer(15f);
            layer.AddElevation(0.14f, 0.15f, TileType.SandGroundPlant01);
            layer.AddElevation(0.17f, 0.175f, TileType.SandGroundPlant02);
            Biome.Desert.AddLayer(layer);

            //DryPlants
            layer = new MapLayer(4f);
            layer.AddElevation(0.2f, 0.21f, TileType.EatiblePlant1);
            layer.AddElevation(0.4f, 0.41f, TileType.EatiblePlant2);
            layer.AddElevation(0.6f, 0.61f, TileType.EatiblePlant3);
            Biome.Desert.AddLayer(layer);

            layer = new MapLayer(4f);
            layer.AddElevation(0.45f, 0.46f, TileType.SandRock1);
            layer.AddElevation(0.55f, 0.56f, TileType.SandRock2);
            layer.AddElevation(0.6f, 0.61f, TileType.SandCactus);
            layer.AddElevation(0.85f, 0.87f, TileType.DeadTree1);
            layer.AddElevation(0.9f, 0.91f, TileType.DeadTree2);
            layer.AddElevation(0.95f, 0.97f, TileType.DeadThreeFallen);

            Biome.Desert.AddLayer(layer);

            //Ruins
            layer = new MapLayer(5f);
            // Three detailed bands, at 0.7..0.75, 0.8..0.82 and 0.835..0.84, each carry a separate
            // nested scale-15 layer.
            layer.AddElevation(0.6f, 0.61f, TileType.SandCactus);
            MapLayer ruinLayer = new MapLayer(15f);
            ruinLayer.AddElevation(0.5f, 0.55f, TileType.SandRuinWallSmallLowerLeft);
            ruinLayer.AddElevation(0.6f, 0.65f, TileType.SandRuinWallSmallMiddleLeftBig);
            layer.AddDetailedElevation(0.7f, 0.75f, TileType.SandFossilG, ruinLayer);
            ruinLayer = new MapLayer(15f);
            ruinLayer.AddElevation(0.5f, 0.55f, TileType.SandRuinWallSmallLowerRight);
            ruinLayer.AddElevation(0.6f, 0.65f, TileType.SandRuinWallSmallMiddleRightBig);
            layer.AddDetailedElevation(0.8f, 0.82f, TileType.SandFossilG, ruinLayer);

            ruinLayer = new MapLayer(15f);
            ruinLayer.AddElevation(0.5f, 0.55f, TileType.SandRuinWallSmallUpper);
            ruinLayer.AddElevation(0.6f, 0.65f, TileType.SandRuinWallSmallMiddleBig);
            layer.AddDetailedElevation(0.835f, 0.84f, TileType.SandFossilG, ruinLayer);
            Biome.Desert.AddLayer(layer);


            //Trees
            layer = new MapLayer(5.5f);
            layer.AddElevation(0.65f, 0.656f, TileType.DeadTreesThree);
            layer.AddElevation(0.75f, 0.755f, TileType.DriedTree3);
            layer.AddElevation(0.76f, 0.765f, TileType.DriedTree4);
            layer.AddElevation(0.77f, 0.775f, TileType.SandFossil1);
            layer.AddElevation(0.8f, 0.805f, TileType.SandFossilP);
            layer.AddElevation(0.81f, 0.815f, TileType.DriedTree1);
            layer.AddElevation(0.9f, 0.91f, TileType.DriedTree2);
            Biome.Desert.AddLayer(layer);


            //Mountains
            layer = new MapLayer(0f);
            Biome.Desert.AddLayer(layer);

            //Caves
            layer = new MapLayer(0f);
            Biome.Desert.AddLayer(layer);
        }
        public void InitForest()
        {

            ForestGround = new List<MapLayer>();
            MapLayer earthLayer1 = new MapLayer(10f);
            earthLayer1.AddElevation(-1f, 1.5f, TileType.GrassForestRich);
            ForestGround.Add(earthLayer1);

            earthLayer1 = new MapLayer(10f);
            earthLayer1.AddElevation(-1f, 1.5f, TileType.SandDesert);
            ForestGround.Add(earthLayer1);

            earthLayer1 = new MapLayer(10f);
            earthLayer1.AddElevation(-1f, 1.5f, TileType.SandCloseToWater);
            ForestGround.Add(earthLayer1);

            Biome.Forest = new Biome(Biome.Type.Forest);
            // Bands are added out of numeric order, and GrassForestRich and SandDesert each appear
            // twice; together they cover 0 to 1 without gaps. The MapLayer lookups stop at the
            // first entry added, so GetValueForTileType gives 0.6 for GrassForestRich and 0.9 for
            // SandDesert.
            MapLayer forestLayer = new MapLayer(38f);
            forestLayer.AddElevation(0.33f, 0.35f, TileType.SandSeaFish);
            forestLayer.AddElevation(0.35f, 0.4f, TileType.SandSeaStarfish);
            forestLayer.AddElevation(0.4f, 0.8f, TileType.GrassForestRich);
            forestLayer.AddElevation(0.8f, 1f, TileType.SandDesert);
            forestLayer.AddElevation(0.0f, 0.25f, TileType.SandDesert);
            forestLayer.AddElevation(0.25f, 0.33f, TileType.GrassForestRich);

            Biome.Forest.AddLayer(forestLayer);

            forestLayer = new MapLayer(10f);
            forestLayer.AddElevation(0.5f, 0.7f, TileType.GrassForestDense);
            Biome.Forest.AddLayer(forestLayer);


            //Cartoon
            forestLayer = new MapLayer(38f);
            forestLayer.AddElevation(0.395f, 0.4f, TileType.GrassForestRichWhiteFlower);
            // The detailed bands 0.35..0.38 and 0.37..0.4 overlap from 0.37 to 0.38, and each has
            // its own nested layer, at scale 5 and scale 1.9.
            MapLayer conflictLayer = new MapLayer(5f);
            conflictLayer.AddElevation(0.20f, 0.25f, TileType.StonesForest);
            conflictLayer.AddElevation(0.25f, 0.28f, TileType.GrassForestRock1);
            conflictLayer.AddElevation(0.28f, 0.29f, TileType.StonesForest);
            conflictLayer.AddElevation(0.29f, 0.32f, TileType.GrassForestRock2);
            conflictLayer.AddElevation(0.32f, 0.34f, TileType.GrassForestRock1);
            forestLayer.AddDetailedElevation(0.35f, 0.38f, TileType.SandFossilG, conflictLayer);
            conflictLayer = new MapLayer(1.9f);
            conflictLayer.AddElevation(0.3f, 0.35f, TileType.ForestBush1);
            conflictLayer.AddElevation(0.7f, 0.75f, TileType.ForestBush1);

            forestLayer.AddDetailedElevation(0.37f, 0.4f, TileType.SandFossilG, conflictLayer);


            Biome.Forest.AddLayer(forestLayer);

            //Farmland
            forestLayer = new MapLayer(3f);

            // Three detailed bands share this scale-3 layer with two plain WaterLilly bands; each
            // detailed band carries its own nested scale-20 layer.
            MapLayer subTerrain = new MapLayer(20f);
            subTerrain.AddElevation(0.25f, 0.35f, TileType.ForestGroundFarmlandDark);
            subTerrain.AddElevation(0.4f, 0.45f, TileType.ForestGroundFarmlandStriped);
            subTerrain.AddElevation(0.8f, 1.0f, TileType.SandRuinWallSmallLowerLeft);
            forestLayer.AddDetailedElevation(0f, 0.2f, TileType.SandFossilG, subTerrain);

            subTerrain = new MapLayer(20f);
            subTerrain.AddElevation(0.25f, 0.35f, TileType.ForestGroundFarmlandLight);
            subTerrain.AddElevation(0.4f, 0.45f, TileType.ForestGroundFarmlandLightStriped);
            subTerrain.AddElevation(0.8f, 1.0f, TileType.SandRuinWallSmallLowerRight);
            forestLayer.AddDetailedElevation(0.2f, 0.225f, TileType.SandFossilG, subTerrain);

            subTerrain = new MapLayer(20f);
            subTerrain.AddElevation(0.25f, 0.35f, TileType.ForestGroundFarmlandWithRockyBorder);
            subTerrain.AddElevation(0.4f, 0.45f, TileType.ForestGroundFarmlandWithRockyBorderWithDirt);
            subTerrain.AddElevation(0.8f, 1.0f, TileType.SandRuinWallSmallUpper);
            forestLayer.AddDetailedElevation(0.255f, 0.26f, TileType.SandFossilG, subTerrain);
            forestLayer.AddElevation(0.2f, 0.28f, TileType.WaterLilly1);
            forestLayer.AddElevation(0.28f, 0.3f, TileType.WaterLilly2);
            Biome.Forest.AddLayer(forestLayer);



            //Beach
            forestLayer = new MapLayer(3f);
            forestLayer.AddElevation(0.3f, 0.31f, TileType.SandRuinWallSmallLowerMiddle);
            Biome.Forest.AddLayer(forestLayer);


            //Foilage
            forestLayer = new MapLayer(9.6f);
            forestLayer.AddElevation(0.0f, 0.24f, TileType.ForestMossyStones);
            forestLayer.AddElevation(0.26f, 0.34f, TileType.ForestFloweringStones1);
            forestLayer.AddElevation(0.34f, 0.39f, TileType.ForestClosedFlower1);
            forestLayer.AddElevation(0.39f, 0.4f, TileType.ForestClosedFlower2);
            forestLayer.AddElevation(0.29f, 0.31f, TileType.ForestBush2);
            forestLayer.AddElevation(0.4f, 0.43f, TileType.ForestRicissStone2);
            Biome.Forest.AddLayer(forestLayer);

            forestLayer = new MapLayer(5f);
            forestLayer.AddElevation(0.24f, 0.30f, TileType.ForestMossyStones);
            forestLayer.AddElevation(0.30f, 0.34f, TileType.ForestRicissStone1);
            forestLayer.AddElevation(0.34f, 0.36f, TileType.ForestClosedFlower3);
            Biome.Forest.AddLayer(forestLayer);

            forestLayer = new MapLayer(3f);
            forestLayer.AddElevation(0.4f, 0.45f, TileType.ForestBorderToWaterBush);
            Biome.Forest.AddLayer(forestLayer);

            //Trees
            forestLayer = new MapLayer(1.9f);
            forestLayer.AddElevation(0.755f, 0.77f, TileType.GrassForestTreeDead1);
            forestLayer.AddElevation(0.77f, 0.785f, TileType.GrassForestTreeDead2);
            forestLayer.AddElevation(0.785f, 0.8f, TileType.GrassForestTreeDead3);
            forestLayer.AddElevation(0.8f, 0.82f, TileType.ForestTree11);
            forestLayer.AddElevation(0.82f, 0.84f, TileType.ForestTree7);
            forestLayer.AddElevation(0.84f, 0.89f, TileType.ForestTreeBirch2);
            Biome.Forest.AddLayer(forestLayer);

            //Mountains
            forestLayer = new MapLayer(0f);
            Biome.Forest.AddLayer(forestLayer);

            //Caves
            forestLayer = new MapLayer(0f);
            Biome.Forest.AddLayer(forestLayer);


        }
        /// <summary>
        /// Two bands cover -1..1.5 and split at 0.5.
        /// </summary>
        public void InitOcean()
        {
            Biome.Ocean = new Biome(Biome.Type.Ocean);
            MapLayer waterLayer = new MapLayer(10f);
            waterLayer.AddElevation(-1f, 0.5f, TileType.SandSeaFish);
            waterLayer.AddElevation(0.5f, 1.5f, TileType.SandSeaStarfish);
            Biome.Ocean.AddLayer(waterLayer);

            //Mountains
            waterLayer = new MapLayer(0f);
            Biome.Ocean.AddLayer(waterLayer);

            //Caves
            waterLayer = new MapLayer(0f);
            Biome.Ocean.AddLayer(waterLayer);

        }
        /// <summary>
        /// The second layer is added to the biome as a layer of its own, not nested inside a
        /// detailed band.
        /// </summary>
        public void InitSpacer()
        {
            Biome.Spacer = new Biome(Biome.Type.Spacer);
            var layer = new MapLayer(10f);
            layer.AddElevation(0.0f, 0.45f, TileType.SandDesert);
            layer.AddElevation(0.45f, 1.5f, TileType.SandCloseToWater);
            Biome.Spacer.AddLayer(layer);

            MapLayer conflictLayer = new MapLayer(5f);
            conflictLayer.AddElevation(0.1f, 0.11f, TileType.SandRuinWallSmallLowerMiddle);
            conflictLayer.AddElevation(0.20f, 0.25f, TileType.SandFossilG);
            conflictLayer.AddElevation(0.7f, 0.75f, TileType.SandFossilG);
            conflictLayer.AddElevation(0.8f, 0.81f, TileType.ForestClosedFlower3);

            Biome.Spacer.AddLayer(conflictLayer);

            //Mountains
            layer = new MapLayer(0f);
            Biome.Spacer.AddLayer(layer);

            //Caves
            layer = new MapLayer(0f);
            Biome.Spacer.AddLayer(layer);
        }

        /// <summary>
        /// The ice ground order is IceGroundClean, then IceGroundDirty.
        /// </summary>
        private void InitIce()
        {
            Biome.Ice = new Biome(Biome.Type.Ice);

            IceGround = new List<MapLayer>();
            MapLayer earthLayer1 = new MapLayer(10f);
            earthLayer1.AddElevation(-1f, 1.5f, TileType.IceGroundClean);
            IceGround.Add(earthLayer1);

            earthLayer1 = new MapLayer(10f);
            earthLayer1.AddElevation(-1f, 1.5f, TileType.IceGroundDirty);
            IceGround.Add(earthLayer1);

            MapLayer layer = new MapLayer(20f);

            // Water
            layer.AddElevation(-1f, 0.05f, TileType.SandSeaFish);
            layer.AddElevation(0.05f, 0.15f, TileType.IceSeaGreen);
            layer.AddElevation(0.15f, 0.3f, TileType.IceSeaDark);
            // The two IceGroundDirty bands meet at 0.36, so the base layer covers -1 to 1 without
            // gaps.
            layer.AddElevation(0.3f, 0.36f, TileType.IceGroundDirty);
            layer.AddElevation(0.36f, 0.5f, TileType.IceGroundDirty);
            layer.AddElevation(0.5f, 1f, TileType.IceGroundClean);

            Biome.Ice.AddLayer(layer);

            //Beaches
            layer = new MapLayer(3f);
            layer.AddElevation(0.4f, 0.45f, TileType.IceGroundClean);
            layer.AddElevation(0.45f, 0.46f, TileType.IceGroundClean);
            Biome.Ice.AddLayer(layer);

            layer = new MapLayer(15f);
            layer.AddElevation(0.14f, 0.15f, TileType.IceFrozenBushNormal);
            layer.AddElevation(0.17f, 0.175f, TileType.IceFrozenBushCoice);
            layer.AddElevation(0.18f, 0.19f, TileType.IceStagedMiddle);
            layer.AddElevation(0.2f, 0.25f, TileType.IceFrozenBushCoice);
            Biome.Ice.AddLayer(layer);
            layer = new MapLayer(4f);
            layer.AddElevation(0.2f, 0.21f, TileType.IceFrozenBushNormal);
            layer.AddElevation(0.4f, 0.41f, TileType.IceFrozenBushBerries);
            layer.AddElevation(0.7f, 0.71f, TileType.IceTreeOne);
            layer.AddElevation(0.6f, 0.61f, TileType.IceFrozenBushNormal);
            Biome.Ice.AddLayer(layer);

            layer = new MapLayer(4f);
            layer.AddElevation(0.35f, 0.36f, TileType.IceStoneSmall);
            layer.AddElevation(0.9f, 0.91f, TileType.IceFrozenTree);
            layer.AddElevation(0.95f, 0.96f, TileType.IceCave);

            Biome.Ice.AddLayer(layer);

            layer = new MapLayer(4f);
            layer.AddElevation(0.85f, 0.86f, TileType.IceStagedFar);
            layer.AddElevation(0.9f, 0.93f, TileType.IceStoneBig);
            layer.AddElevation(0.95f, 0.97f, TileType.IceStagedFar);


            Biome.Ice.AddLayer(layer);

            layer = new MapLayer(5f);

            MapLayer subTerrain = new MapLayer(15f);
            subTerrain.AddElevation(0.50f, 0.55f, TileType.IceStoneUpperleft);
            subTerrain.AddElevation(0.60f, 0.65f, TileType.IceStoneDownLeft);
            layer.AddDetailedElevation(0.7f, 0.75f, TileType.IceStagedClose, subTerrain);

            subTerrain = new MapLayer(15f);
            subTerrain.AddElevation(0.50f, 0.55f, TileType.IceStoneRight);
            subTerrain.AddElevation(0.60f, 0.65f, TileType.IceStoneDownRight);
            layer.AddDetailedElevation(0.80f, 0.82f, TileType.IceStagedClose, subTerrain);

            subTerrain = new MapLayer(15f);
            subTerrain.AddElevation(0.50f, 0.55f, TileType.IceStoneDown);
            subTerrain.AddElevation(0.60f, 0.65f, TileType.IceStoneUpperDown);
            layer.AddDetailedElevation(0.835f, 0.84f, TileType.IceStagedClose, subTerrain);

            Biome.Ice.AddLayer(layer);

            layer = new MapLayer(1.1f);
            layer.AddElevation(0.05f, 0.055f, TileType.SnowMan);
            layer.AddElevation(0.15f, 0.155f, TileType.IceSnowHamsterLogo);
            layer.AddElevation(0.25f, 0.253f, TileType.SpacerFrozenTwigTrio);
            layer.AddElevation(0.35f, 0.355f, TileType.SpacerFrozenTree);
            layer.AddElevation(0.75f, 0.755f, TileType.IceOceanRoar);
            layer.AddElevation(0.94f, 0.945f, TileType.IceLakeFishBoneFreeze);



            Biome.Ice.AddLayer(layer);

            //Mountains
            layer = new MapLayer(0f);
            Biome.Ice.AddLayer(layer);

            //Caves
            layer = new MapLayer(0f);
            Biome.Ice.AddLayer(layer);
        }


        public void NotifyChunkDataIsReady(Chunk chunk)
        {
            // Nothing happens when no listener is subscribed.
            OnChunkDataReady?.Invoke(chunk);
        }


        /// <summary>
        /// returns TRUE if a light source was found, FALSE otherwise
        /// </summary>    
        public bool LightCheckPosition(Vector2 pos, float dist)
        {
            // Linear scan with a strict comparison in the x-y plane. Example: a light at (3, 4),
            // pos (0, 0) and dist 5 give a distance of 5, which is not below 5, so the result is
            // false.
            for (int i = 0; i < LightSources.Count; i++)
            {
                if (Vector2.Distance(LightSources[i].worldPosition, pos) < dist)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only this lookup logs a warning on a missing chunk; the edge and wall versions return
        /// null without a warning.
        /// </summary>
        public BlockingMaskTile GetBlockingMaskTile(Vector2Int pos)
        {
            Chunk chunk = GetChunkFromWorldPosition(pos);

            if (chunk == null)
            {
                Debug.LogWarning("No Chunk found at position " + pos.x + ", " + pos.y);
                return null;
            }

            // Converts to the chunk's own indices before reading its mask array.
            Vector2Int tilePos = chunk.WorldPositionToTilePosition(pos);
            return chunk.blockingMask[tilePos.x, tilePos.y];
        }

        public EdgeMaskTile GetEdgeMaskTile(Vector2Int pos)
        {
            Chunk chunk = GetChunkFromWorldPosition(pos);

            if (chunk == null)
                return null;

            Vector2Int tilePos = chunk.WorldPositionToTilePosition(pos);
            return chunk.edgeMask[tilePos.x, tilePos.y];
        }

        public WallMaskTile GetWallMaskTile(Vector2Int pos)
        {
            Chunk chunk = GetChunkFromWorldPosition(pos);

            if (chunk == null)
                return null;

            Vector2Int tilePos = chunk.WorldPositionToTilePosition(pos);
            return chunk.wallMask[tilePos.x, tilePos.y];
        }

        /// <summary>
        /// List.Find returns null when no chunk has these coordinates.
        /// </summary>
        public Chunk GetChunkAt(int x, int y)
        {
            return chunks.Find((Chunk c) => c.x == x && c.y == y);
        }
        public Chunk GetChunkAt(Vector2Int pos)
        {
            return GetChunkAt(pos.x, pos.y);
        }
        /// <summary>
        /// Flooring puts negative positions in the chunk to the left or below. With a width of 16,
        /// x = -1 gives -0.0625, which floors to chunk -1, while x = 15 gives 0.9375, which floors
        /// to chunk 0.
        /// </summary>
        public Vector2Int GetChunkPosFromWorldPos(Vector2 pos)
        {
            int x = Mathf.FloorToInt(pos.x / Chunk.width), y = Mathf.FloorToInt(pos.y / Chunk.height);
            return new Vector2Int(x, y);
        }
        public Chunk GetChunkFromWorldPosition(Vector2 pos)
        {
            Vector2Int p = GetChunkPosFromWorldPos(pos);
            return GetChunkAt(p.x, p.y);
        }
        /// <summary>
        /// The integer overloads funnel into the Vector2 one, so all of them use the same flooring.
        /// </summary>
        public Chunk GetChunkFromWorldPosition(Vector2Int pos)
        {
            return GetChunkFromWorldPosition(new Vector2(pos.x, pos.y));
        }
        public Chunk GetChunkFromWorldPosition(int x, int y)
        {
            return GetChunkFromWorldPosition(new Vector2Int(x, y));
        }

        /// <summary>
        /// The chunk lookup result is used directly, so the position must fall inside an existing
        /// chunk.
        /// </summary>
        public virtual void DestroyTileAt(int x, int y, int z)
        {
            Chunk chunk = GetChunkFromWorldPosition(x, y);
            Vector3Int tilePos = chunk.WorldPositionToTilePosition(new Vector3Int(x, y, z));
            chunk.DestroyTileAt(tilePos.x, tilePos.y, tilePos.z);
        }

        /// <summary>
        /// The asset is looked up by numeric id; x and y are converted to chunk-local indices, and
        /// z is passed through unchanged as the layer.
        /// </summary>
        public void CreateTileAtWorldPosition(int x, int y, int z, short tileAssetId, TileRotation tileRotation = TileRotation.Down)
        {
            TileAsset asset = CatalogHolder.Instance.tileCatalog.GetAssetOfId(tileAssetId);
            var chunk = GetChunkFromWorldPosition(x, y);
            Vector2Int tilePos = chunk.WorldPositionToTilePosition(x, y);
            chunk.SetTileAt(tilePos.x, tilePos.y, z, asset, tileRotation);
            Debug.LogWarning("did setup tile of type " + asset.type.ToString());
        }

        /// <summary>
        /// Unlike CreateTileAtWorldPosition, x and y here are already indices inside the chunk at
        /// chunkX, chunkY.
        /// </summary>
        public void CreateTileAtChunk(int chunkX, int chunkY, int x, int y, int z, short tileAssetId, TileRotation tileRotation = TileRotation.Down)
        {
            TileAsset asset = CatalogHolder.Instance.tileCatalog.GetAssetOfId(tileAssetId);
            var chunk = GetChunkAt(chunkX, chunkY);
            chunk.SetTileAt(x, y, z, asset, tileRotation);
            Debug.LogWarning("did setup tile of type " + asset.type.ToString() + "at chunk " + chunkX + "  " + chunkY);
        }
        /// <summary>
        /// The chunk is chosen from the tile's world position, while tile.x, tile.y and tile.z are
        /// passed to SetTileAt unchanged.
        /// </summary>
        public void SetTile(Tile tile)
        {
            GetChunkFromWorldPosition(tile.worldPosition).SetTileAt(tile.x, tile.y, tile.z, tile);
        }

        /// <summary>
        /// Coroutine that yields once per tile, so a large radius spreads the work over many
        /// frames. Visits the offsets with x*x + y*y &lt; radius * radius.
        /// </summary>
        public System.Collections.IEnumerator DepthSearchCircle(Tile tile, int radius, System.Action<Tile> action)
        {
            // Scans the square from -radius to radius and keeps offsets strictly inside the
            // circle. Radius 2 keeps the 9 offsets with |x| and |y| at most 1, dropping (2, 0)
            // because 4 is not below 4; radius 0 visits nothing.
            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    if (new Vector2(x, y).SqrMagnitude() < radius * radius)
                    {
                        Vector3 pos = tile.worldPosition + new Vector3(x, y);
                        Chunk chunk = GetChunkFromWorldPosition(pos);
                        // Cells in missing chunks are skipped without yielding.
                        if (chunk == null)
                            continue;
                        // Calls action once per layer of the cell with whatever the lookup
                        // returns, and yields after each call.
                        for (int z = 0; z < chunk.depth; z++)
                        {
                            action(chunk.GetTileFromWorldPosition((int)pos.x, (int)pos.y, z));
                            yield return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the chunk list so that later lookups find nothing, then destroys the container
        /// GameObject together with its children.
        /// </summary>
        public void Destroy()
        {
            chunks.Clear();
            GameObject.Destroy(container.gameObject);
            Debug.Log("Destroyed Map.");
        }
    }
}
