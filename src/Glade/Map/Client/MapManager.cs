/*
 * Scene singleton that owns the client map and routes map events: it keeps the world seed, fades
 * biome lighting overlays when the player crosses into a chunk of another biome, draws each
 * rendered chunk onto a minimap RenderTexture, culls chunks outside a square around a position,
 * and tracks placement and shovel modes through flags and events. It also runs the loading
 * handshake: SetLoading resets a counter that ChunkLoaded bumps as chunks finish rendering, and
 * once enough have arrived the server is sent ChunkLoadComplete. Item, inventory and interaction
 * packets are forwarded to the matching chunk or tile components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Neo;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;
using UnityEngine.SceneManagement;

using Glade.Actors;
using Glade.Actors.Client;
using Glade.Client;
using Glade.Placeables;
using Glade.Cameras;
using Glade.Items;
using Glade.UI;

namespace Glade.Map.Client {
	public class MapManager : MonoBehaviour {
		#region singleton
		private static MapManager instance;
		public static MapManager Instance => instance;
		#endregion

		public static ushort Seed;

		public MapDataClient map { get; private set; }

		public RenderTexture MiniMapTexture;
		public Material MiniMapMaterial;
		public bool LoadingChunks = true;
		public string RegionName = "Forest";
		public Vector2 playerSpawnPosition;
		
		public List<BiomeLighting> BiomeLightings;
		public PostEffectLightingIntensityScaler postEffectLightingIntensityScaler;
		public Dictionary<Biome.Type, LightingFader> Overlays;
		public Dictionary<Biome.Type, LightingFader> NightOverlays;

		int minLoadedChunksAfterTeleport = 10;
		int loadedChunksSinceTeleport = 0;

		void Awake() {
			// With no GameManager the title scene is loaded and nothing here is initialised, so
			// Instance stays unset.
			if(GameManager.Instance == null) {
				SceneManager.LoadScene("Title");
				return;
			}
			// Singleton setup
			if(instance != null && instance != this) {
				Debug.LogError("MapManager already exists!");
				// A second copy is removed at once so Instance keeps pointing at the first.
				DestroyImmediate(gameObject);
				return;
			} else {
				instance = this;
				Init();
			}

		}

		void Init() {
			map = new MapDataClient(0);
			// Each biome maps to the lighting of the first BiomeLightings entry with that type;
			// UNDEFINED is not a key, so ChangeBiome skips fading for it.
			Overlays = new Dictionary<Biome.Type, LightingFader>() {
				{ Biome.Type.Forest,		BiomeLightings.Find(b => (b.biomeType == Biome.Type.Forest)).lighting },
				{ Biome.Type.Desert,		BiomeLightings.Find(b => (b.biomeType == Biome.Type.Desert)).lighting },
				{ Biome.Type.Ocean,			BiomeLightings.Find(b => (b.biomeType == Biome.Type.Ocean)).lighting },
				{ Biome.Type.ForestDungeon,	BiomeLightings.Find(b => (b.biomeType == Biome.Type.ForestDungeon)).lighting },
				{ Biome.Type.Ice,			BiomeLightings.Find(b => (b.biomeType == Biome.Type.Ice)).lighting },
				{ Biome.Type.Lava,			BiomeLightings.Find(b => (b.biomeType == Biome.Type.Lava)).lighting },
				{ Biome.Type.Spacer,		BiomeLightings.Find(b => (b.biomeType == Biome.Type.Spacer)).lighting }
			}; 
			SetupMiniMap();
		}
		 

		void Update() {
			UpdateFrames();
		}

		#region game seed
		public static int LoadOrCreateSeed() {
			// Range with int arguments excludes the upper bound, giving 1000 to 9999, which fits a
			// ushort; this value is drawn even when a saved seed is used.
			int random = UnityEngine.Random.Range(1000,10000);
			int seed = (PlayerPrefs.HasKey(UnityPlayerPrefs.Seed.ToString())) ? PlayerPrefs.GetInt(UnityPlayerPrefs.Seed.ToString()) : random;

			SetSeed(seed);

			return seed;
		}

		public static int CreateSeed() { 
			int seed = UnityEngine.Random.Range(1000,10000);
			SetSeed(seed);
			return seed;
		}

		public static void SetSeed(int seed) {
			// The cast keeps only the low 16 bits: 70000 becomes 4464 and -1 becomes 65535.
			Seed = (ushort)seed;
		}
		#endregion

		#region biome
		public void ChangeChunk(Chunk from, Chunk to) {
			// A null chunk counts as UNDEFINED, so stepping from no chunk into a real one still
			// triggers a biome change.
			Biome.Type fromType = Biome.Type.UNDEFINED;
			Biome.Type toType	= Biome.Type.UNDEFINED;
			if(from != null) {
				fromType = from.biome;
			}
			if(to != null) {
				toType = to.biome;
			}
			// Moving between two chunks of the same biome does nothing.
			if(fromType != toType) {
				ChangeBiome(fromType, toType);
			}
		}

		public void ChangeBiome(Biome.Type from, Biome.Type to) {
			Debug.LogWarning("Entered Biome: " + to);
			if(to == Biome.Type.UNDEFINED) {
				Debug.LogError("Moving TO UNDEFINED Biome! Failed to set Biome Overlays.");
				return;
			}
			if(from == Biome.Type.UNDEFINED) {
				Debug.LogWarning("Moving from undefined Biome. This is normal when loading on game start.");
			}
			// The outgoing overlay is handed the incoming one to fade toward; coming from
			// UNDEFINED, as on game start, only the fade-in runs.
			if(Overlays.ContainsKey(from) && Overlays[from] != null) {
				Overlays[from].FadeOut(Overlays[to]);
			}
			if(Overlays.ContainsKey(to) && Overlays[to] != null) {
				Overlays[to].FadeIn();
			}
		}
		#endregion

		void UpdateFrames() {
			// Advances every animated tile by this frame's elapsed time, once per Update.
			foreach(var anim in CatalogHolder.Instance.tileCatalog.AnimatedTiles) {
				anim.UpdateFrameTick(Time.deltaTime);
			}
		}

		private List<TileType> MiniMapTilesInvalid;
		private List<TileType> MiniMapTilesValid;
		private List<TileType> MiniMapTilesResources;

		Color[] GetPixelsFromTileType(TileType tileType) {
			// Reads only the sprite's rectangle out of its texture, which must be CPU-readable for
			// GetPixels to succeed.
			Sprite matSprite = CatalogHolder.Instance.tileCatalog.GetAssetOfType(tileType).GetSprite();
			return matSprite.texture.GetPixels(
				(int) matSprite.textureRect.x,
				(int) matSprite.textureRect.y,
				(int) matSprite.textureRect.width,
				(int) matSprite.textureRect.height
			);
		}

		private void SetupMiniMap() {

			// Tile types in this list are skipped when choosing which layer of a column to draw,
			// so the next layer down shows instead.
			MiniMapTilesInvalid = new List<TileType>();
			MiniMapTilesInvalid.Add(TileType.OreRockTin);
			MiniMapTilesInvalid.Add(TileType.Hole);
			MiniMapTilesInvalid.Add(TileType.HoleCactus);
			MiniMapTilesInvalid.Add(TileType.HoleGrass);
			MiniMapTilesInvalid.Add(TileType.OreRockGold);
			MiniMapTilesInvalid.Add(TileType.ItemChestDiagonal);
			MiniMapTilesInvalid.Add(TileType.ItemChestDiagonalRight);
			MiniMapTilesInvalid.Add(TileType.ItemChest);
			MiniMapTilesInvalid.Add(TileType.RuinedBlock);
			MiniMapTilesInvalid.Add(TileType.RuinedRoofHigh);
			MiniMapTilesInvalid.Add(TileType.RuinedRoofLow);
			MiniMapTilesInvalid.Add(TileType.Exit);
			MiniMapTilesInvalid.Add(TileType.ExitEntrance);
			MiniMapTilesInvalid.Add(TileType.StructurePortalBlock);
			MiniMapTilesInvalid.Add(TileType.StructurePortalLarge);
			MiniMapTilesInvalid.Add(TileType.StructurePortal);
			MiniMapTilesInvalid.Add(TileType.Boss);
			MiniMapTilesInvalid.Add(TileType.DecorativeItemRuinedPillar);
			MiniMapTilesInvalid.Add(TileType.OreRockIron);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrain);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrainRight);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrainLowRight);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrainLow);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrainLowLeft);
			MiniMapTilesInvalid.Add(TileType.CeilingTerrainLeft);
			MiniMapTilesInvalid.Add(TileType.ObeliskEntity);
			MiniMapTilesInvalid.Add(TileType.ObeliskEntityBottom);
			MiniMapTilesInvalid.Add(TileType.ObeliskEntityTop);
			MiniMapTilesInvalid.Add(TileType.ItemLootableChest);
			MiniMapTilesInvalid.Add(TileType.ItemLootableChestLeft);
			MiniMapTilesInvalid.Add(TileType.ItemLootableChestRight);
			MiniMapTilesInvalid.Add(TileType.ItemChestCovered);
			MiniMapTilesInvalid.Add(TileType.ItemChestCoveredLeft);
			MiniMapTilesInvalid.Add(TileType.ItemChestCoveredRight);
			MiniMapTilesInvalid.Add(TileType.ItemLoot);
			MiniMapTilesInvalid.Add(TileType.CarrotBush);
			MiniMapTilesInvalid.Add(TileType.CarrotBushPlanted);
			MiniMapTilesInvalid.Add(TileType.Carrot);
			MiniMapTilesInvalid.Add(TileType.Structure);
			MiniMapTilesInvalid.Add(TileType.StructureMarker);
			MiniMapTilesInvalid.Add(TileType.StructureMarkerLeft);
			MiniMapTilesInvalid.Add(TileType.StructureMarkerRight);
			MiniMapTilesInvalid.Add(TileType.StructureMarkerHigh);

			MiniMapTilesValid = new List<TileType>();
			MiniMapTilesValid.Add(TileType.OutdoorGrass1);
			MiniMapTilesValid.Add(TileType.ForestGrass1);
			MiniMapTilesValid.Add(TileType.DesertSand1);
			MiniMapTilesValid.Add(TileType.WastelandGround);
			MiniMapTilesValid.Add(TileType.IceIce2);
			MiniMapTilesValid.Add(TileType.IceIce3);
			MiniMapTilesValid.Add(TileType.WastelandGravel);
			MiniMapTilesValid.Add(TileType.SeaFloor);
			MiniMapTilesValid.Add(TileType.BeachSand);
			MiniMapTilesValid.Add(TileType.BeachSand2);
			MiniMapTilesValid.Add(TileType.BeachShells);
			MiniMapTilesValid.Add(TileType.BeachStones);
			MiniMapTilesValid.Add(TileType.Grass);
			MiniMapTilesValid.Add(TileType.Flower);
			MiniMapTilesValid.Add(TileType.Hay);
			MiniMapTilesValid.Add(TileType.DesertSand2);
			MiniMapTilesValid.Add(TileType.TreeSmall);
			MiniMapTilesValid.Add(TileType.TreeApple);
			MiniMapTilesValid.Add(TileType.TreeGrowing);
			MiniMapTilesValid.Add(TileType.TreeGiant);
			// Resources
			MiniMapTilesValid.Add(TileType.EucaluptusTree);
			MiniMapTilesValid.Add(TileType.EucaluptusLongTree);
			MiniMapTilesValid.Add(TileType.EucaluptusSmallTree);
			MiniMapTilesValid.Add(TileType.RangaTree);
			MiniMapTilesValid.Add(TileType.DriftingShip);
			MiniMapTilesValid.Add(TileType.SnowTreeLong);
			MiniMapTilesValid.Add(TileType.SnowTreeSmall);
			MiniMapTilesValid.Add(TileType.SnowTreeDead);
			MiniMapTilesValid.Add(TileType.MossySeaScrew);
			MiniMapTilesValid.Add(TileType.MossySeaScrewLow);
			MiniMapTilesValid.Add(TileType.MushroomGrowing);
			MiniMapTilesValid.Add(TileType.MushroomMature);
			MiniMapTilesValid.Add(TileType.Reeds);
			MiniMapTilesValid.Add(TileType.CopperFencePost);
			MiniMapTilesValid.Add(TileType.SealFurSlug);

			MiniMapTilesResources = new List<TileType>();
			MiniMapTilesResources.Add(TileType.EucaluptusTree);
			MiniMapTilesResources.Add(TileType.EucaluptusLongTree);
			MiniMapTilesResources.Add(TileType.EucaluptusSmallTree);
			MiniMapTilesResources.Add(TileType.RangaTree);
			MiniMapTilesResources.Add(TileType.DriftingShip);
			MiniMapTilesResources.Add(TileType.SnowTreeLong);
			MiniMapTilesResources.Add(TileType.SnowTreeSmall);
			MiniMapTilesResources.Add(TileType.SnowTreeDead);
			MiniMapTilesResources.Add(TileType.MossySeaScrew);
			MiniMapTilesResources.Add(TileType.MossySeaScrewLow);
			MiniMapTilesResources.Add(TileType.MushroomGrowing);
			MiniMapTilesResources.Add(TileType.MushroomMature);
			MiniMapTilesResources.Add(TileType.Reeds);
			MiniMapTilesResources.Add(TileType.CopperFencePost);
			MiniMapTilesResources.Add(TileType.SealFurSlug);

			// Each background is a whole sprite's pixel array, read by AddChunkToMap at the same
			// index as the tile pixels; Lava reuses the sea floor sprite.
			MiniMapBiomeBackgrounds = new Dictionary<Biome.Type, Color[]>();
			MiniMapBiomeBackgrounds.Add(Biome.Type.Ocean, 		GetPixelsFromTileType(TileType.SeaFloor));
			MiniMapBiomeBackgrounds.Add(Biome.Type.Forest, 		GetPixelsFromTileType(TileType.ForestGrass1));
			MiniMapBiomeBackgrounds.Add(Biome.Type.Desert, 		GetPixelsFromTileType(TileType.DesertSand2));
			MiniMapBiomeBackgrounds.Add(Biome.Type.Ice, 		GetPixelsFromTileType(TileType.IceIce1));
			MiniMapBiomeBackgrounds.Add(Biome.Type.Lava, 		GetPixelsFromTileType(TileType.SeaFloor));
			MiniMapBiomeBackgrounds.Add(Biome.Type.Spacer, 		GetPixelsFromTileType(TileType.SpacerGround));
			MiniMapBiomeBackgrounds.Add(Biome.Type.ForestDungeon, GetPixelsFromTileType(TileType.Dirt));

			// Cache of sampled minimap pixels per tile type, filled lazily by AddChunkToMap.
			MiniMapSpriteBuffer = new Dictionary<TileType, Color[]>();
		}

		Dictionary<TileType, Color[]> MiniMapSpriteBuffer;
		Dictionary<Biome.Type, Color[]> MiniMapBiomeBackgrounds;
		#region Minimap
		//Takes a chunk and draws its tiles onto the minimap texture
		public void AddChunkToMap(Chunk chunk) {
			RenderTexture oldRT = RenderTexture.active;
			RenderTexture.active = MiniMapTexture;

			int w = MiniMapTexture.width;
			int h = MiniMapTexture.height;

			// Half-texture offsets put world origin at the centre of the minimap.
			int xOffset = w / 2;
			int yOffset = h / 2;

			int size = 2; // number of pixels per tile to draw. This helps tile/text legibility
			
			// One temporary texture covers the whole chunk, two pixels per tile each way.
			Texture2D tile = new Texture2D(Chunk.width * size, Chunk.height * size);

			int drawnTiles = 0;
			for(int x = 0; x < chunk.tiles.GetLength(2); x++) {
				for(int y = 0; y < chunk.tiles.GetLength(1); y++) {
					bool found = false;
					// Layers are scanned from the top down; the first non-null tile with a
					// drawable asset wins and found ends the scan for this column.
					for(int z = chunk.tiles.GetLength(0) - 1; z >= 0; z--) {
						if(found) {
							break;
						}
						Tile t = chunk.tiles[z,y,x];
						if(t == null) {
							continue;
						}

						TileAsset asset = t.tileAsset;

						if(asset == null || MiniMapTilesInvalid.Contains(asset.type)) {
							continue;
						}

						found = true;
						drawnTiles++;


						Color[] pixels;
						if(!MiniMapSpriteBuffer.ContainsKey(asset.type)) {
							// not found, generate
							Sprite matSprite = asset.GetSprite();
							Color[] p = matSprite.texture.GetPixels(
								(int) matSprite.textureRect.x,
								(int) matSprite.textureRect.y,
								(int) matSprite.textureRect.width,
								(int) matSprite.textureRect.height
							);
							Texture2D t2d = new Texture2D((int)matSprite.textureRect.width,(int)matSprite.textureRect.height);
							t2d.SetPixels(p);
							t2d.Apply();
							// Samples the sprite in UV steps of 1/size: with size 2 the first four
							// entries come from (0,0), (0.5,0), (0,0.5) and (0.5,0.5), which are
							// the ones the 2x2 block below takes.
							pixels = new Color[256];
							float xStep = 1.0f/size;
							float yStep = 1.0f/size;
							for(int i = 0; i < pixels.Length; i++) {
								pixels[i] = t2d.GetPixelBilinear(xStep * (i % size), yStep * Mathf.Floor(i / size));
							}
							Destroy(t2d);
							
							MiniMapSpriteBuffer.Add(asset.type,pixels);
						} else {
							pixels = MiniMapSpriteBuffer[asset.type];
						}

						// Works on a copy so the cached pixels keep their transparency for chunks
						// of other biomes.
						Color[] backupPixels = new Color[pixels.Length];
						pixels.CopyTo(backupPixels, 0);

						// Draw the biome behind if pixels are transparent
						Color[] backgroundPixels = MiniMapBiomeBackgrounds[chunk.biome];
						for(int i = 0; i < backupPixels.Length; i++) {
							// Any pixel that is not fully opaque is replaced outright by the
							// background pixel at the same index, not blended.
							if(backupPixels[i].a < 1.0f) {
								backupPixels[i] = backgroundPixels[i];
							}
						}

						// The block goes at the tile's own x,y times size, so a tile at (3,4)
						// fills pixels 6 to 7 across and 8 to 9 up.
						tile.SetPixels(t.x*size,t.y*size,size,size,backupPixels);
					}
				}
			}

			tile.Apply();

			try {
				// Copies the chunk texture onto the minimap at bounds times size plus the centre
				// offset: bounds.x of -20 on a 512-wide texture lands at x 216.
				Graphics.CopyTexture(	tile,0,0, //src
										0,0,
										tile.width	,tile.height,
										MiniMapTexture,0,0, //dst
										(int) chunk.bounds.x * size + xOffset,
										(int) chunk.bounds.y * size + yOffset);
			} catch(Exception) {
				// If the copy throws, the temporary texture is still freed and the previous active
				// RenderTexture restored before returning.
				Destroy(tile);
				RenderTexture.active = oldRT;
				return;
			}

			Destroy(tile);
			RenderTexture.active = oldRT;
		}
		#endregion

		public void ValidateChunks(float x, float y) {
			// Chunk indexes, not tiles
			int ix = Mathf.FloorToInt(x / Chunk.width);
			int iy = Mathf.FloorToInt(y / Chunk.height);
			// Keeps a 7 by 7 square of chunks, three each way from the centre chunk; anything
			// outside is destroyed.
			int cullingRadius = 3;
			int minX = ix - cullingRadius;
			int maxX = ix + cullingRadius;
			int minY = iy - cullingRadius;
			int maxY = iy + cullingRadius;
			
			for(int i = 0; i < map.chunks.Count; i++) {
				Chunk chunk = map.chunks[i];
				if(chunk.x < minX || chunk.x > maxX || chunk.y < minY || chunk.y > maxY) {
					DestroyChunk(chunk);
					// DestroyChunk removes the chunk from map.chunks, shifting the next entry into
					// index i, so i steps back to examine it.
					i--;
				}
			}
		}


		#region placement
		public bool PlacementMode { get; private set; }
		public TileAsset PlacementModeTileAsset { get; private set; }
		public Action<TileAsset> OnEnterPlacementMode;
		public Action OnExitPlacementMode;

		public void EnterPlacementMode(TileAsset tileAsset) {
			// Stored first, so chunks that finish rendering later can read PlacementModeTileAsset
			// when they enter placement mode themselves.
			PlacementModeTileAsset = tileAsset;
			map.EnterPlacementMode(PlacementModeTileAsset);
			OnEnterPlacementMode?.Invoke(tileAsset);
			PlacementMode = true;
		}

		/// <summary>
		/// Only clears the flag and raises the event; chunk grid and blocker objects stay visible
		/// until DisablePlacementModeGameObjects runs, and PlacementModeTileAsset keeps its last
		/// value.
		/// </summary>
		public void ExitPlacementMode() {
			OnExitPlacementMode?.Invoke();
			PlacementMode = false;
		}

		public void DisablePlacementModeGameObjects() {
			map.ExitPlacementMode();
		}
		#endregion

		#region shovel
		public bool ShovelMode { get; private set; }
		public Action<ShovelItemAsset> OnEnterShovelMode;
		public Action OnExitShovelMode;

		public void EnterShovelMode(ShovelItemAsset shovelItemAsset) {
			OnEnterShovelMode?.Invoke(shovelItemAsset);
			ShovelMode = true;
		}

		public void ExitShovelMode() {
			OnExitShovelMode?.Invoke();
			ShovelMode = false;
		}
		#endregion



		public void DestroyChunk(Chunk chunk) {
			// Removed from the list before Destroy, which ValidateChunks relies on when it steps
			// its index back.
			map.chunks.Remove(chunk);
			chunk.Destroy();
		}

		#region Update Chunk stuff

		public Action OnMapChanged;

		public void NotifyChunkChanged() {
			OnMapChanged?.Invoke();
		}
		#endregion

		public void ChunkLoaded(Chunk chunk) {
			// Counts every chunk that finishes rendering; ChunkLoadingProcess waits on this count.
			loadedChunksSinceTeleport++;
		}

		IEnumerator ChunkLoadingProcess() {
			// Polls once per frame until at least minLoadedChunksAfterTeleport chunks have
			// rendered since SetLoading.
			while(loadedChunksSinceTeleport < minLoadedChunksAfterTeleport) {
				yield return null;
			}
			// Subtracting instead of zeroing carries any surplus forward: 13 loaded leaves 3.
			loadedChunksSinceTeleport -= minLoadedChunksAfterTeleport;
			LoadingChunks = false;

			Neo.Packets.Response response = new Neo.Packets.Response {
				Code = ResponseCode.Ok
			};
			// Tells the server this client has finished loading, then fades the screen back in
			// over half a second.
			NetworkManager.Instance.Client.Socket.Send(NeoOpCode.ChunkLoadComplete, response);

			TransitionBlender.Instance.Blend(TransitionBlender.BlendingState.In, 0.5f);
			yield return null;
		}

		public void SetLoading(string regionName) {
			RegionName = regionName;
			// The count resets before the fade-out, so chunks finishing during it already count;
			// the waiting coroutine only starts when the fade-out completes.
			loadedChunksSinceTeleport = 0;
			LoadingChunks = true;

			TransitionBlender.Instance.Blend(TransitionBlender.BlendingState.Out, 0.5f, () => {
				StartCoroutine(ChunkLoadingProcess());
			});
		}


		public void UpdateItems(ItemData item) {
			Chunk chunk = map.GetChunkAt(item.chunkPos);
			if(chunk == null) {
				Debug.LogError("Chunk at " + item.chunkPos + " is null, this should not happen. Canceled Dropping item");
				return;
			}
			// World and WorldAppear both add the item; Kill, Pickup and Inventory all remove it;
			// other states are ignored.
			switch (item.state) {
				case ItemData.State.World:
					chunk.AddItemFromItemUpdate(item);
					break;
				case ItemData.State.WorldAppear:
					chunk.AddItemFromItemUpdate(item);
					break;
				case ItemData.State.Kill:
					chunk.DeleteItemByItemData(item);
					break;
				case ItemData.State.Pickup:
					chunk.DeleteItemByItemData(item);
					break;
				case ItemData.State.Inventory:
					chunk.DeleteItemByItemData(item);
					break;
				default:
					break;
			}
		}


		public InventoryTile SetInventoryToTile(InventoryData inventoryData){
			Tile tile = map.GetChunkAt(inventoryData.chunkx, inventoryData.chunky).GetTileAt(inventoryData.x,inventoryData.y,inventoryData.z);
			
			// While the chunk is still rendering, the call is re-run from its OnRenderFinish and
			// null is returned now; the re-run's result is discarded.
			if(!tile.chunk.finishedRendering) {
				// try again on rendered
				tile.chunk.OnRenderFinish += (chunk) => { SetInventoryToTile(inventoryData); };
				return null;
			}

			InventoryTile inventoryTile = tile.gameObject.GetComponent<InventoryTile>();
			Debug.Log(" TileAsset Type " + tile.type);
			// A tile without an InventoryTile component gets no inventory and null is returned.
			if( inventoryTile != null){
				inventoryTile.SetInventory(new Inventory(inventoryTile, inventoryData));
			}
			return inventoryTile;

		}

		public void ForwardInventoryUpdateToInventoryTile(InventoryUpdate inventoryUpdate){
			Tile tile = map.GetChunkAt(inventoryUpdate.chunkx, inventoryUpdate.chunky).GetTileAt(inventoryUpdate.x,inventoryUpdate.y,inventoryUpdate.z);
			// Unlike SetInventoryToTile there is no render check; the update goes to the inventory
			// already on the component.
			InventoryTile inventoryTile = tile.gameObject.GetComponent<InventoryTile>();
			Debug.Log(" TileAsset Type " + tile.type);
			if( inventoryTile != null){
				inventoryTile.inventory.ApplyInventoryUpdate(inventoryUpdate);
			}
		}

		public void InteractWithTile(InteractData interactData) {
			Tile tile = map.GetChunkAt(interactData.chunkx, interactData.chunky).GetTileAt(interactData.x, interactData.y, interactData.z);
			IInteractable[] result = tile.gameObject.GetComponents<IInteractable>();
			NetPlayer player = GameManager.Instance.GetPlayerById(interactData.playerId);
			Debug.Log("piping interaction.. ");
			// Every IInteractable on the tile's object is started or stopped according to
			// interactData.start.
			foreach(IInteractable inter in result) {
				Debug.Log("\t\t" + interactData.start.ToString());
				if(interactData.start) {
					inter.Interact(player, true);
				}else {
					inter.StopInteract(player, true);
				}
			}
		}
	}
}
