/*
 * Drives the map editor scene through simulated Rewired input on player 0 and through direct calls
 * on its UI, then checks the tiles, placement masks, camera and saved files that result. Each test
 * builds the editor scene fresh and points its maps folder at a temporary directory, which Dispose
 * deletes along with releasing any buttons still held. Tile coordinates are world cells, and
 * chunks are 10 cells wide, so TileAt splits a cell into a chunk and a local position. The last
 * two tests save a map and load it back, once in a new editor scene and once through the server's
 * map manager as a dungeon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battlehub.UIControls;
using Glade.Editor.Map;
using Glade.Editor.UI;
using Glade.Map;
using Neo.Packets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ServerMapManager = Glade.Map.Server.MapManager;

[Collection("Engine")]
public class EditorTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps saved maps from different tests apart.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "editor_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The same Rewired player is shared by every test, which is why Dispose releases its buttons.
    /// </summary>
    readonly Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
    readonly GameObject scene;

    MapEditor Editor => MapEditor.Instance;
    MapEditorPlayer Player => MapEditorPlayer.Instance;
    MapEditorUIManager UI => MapEditorUIManager.Instance;

    public EditorTests()
    {
        EngineLoop.Reset();
        scene = EditorHost.Program.BuildScene();
        // Set after building but before the first frame, so saves and loads in the test use the
        // temporary folder.
        Editor.mapsFolder = dir;
        EngineLoop.Step();
    }

    public void Dispose()
    {
        // A test that fails while a button is held would otherwise leave it pressed for the next
        // test.
        foreach (string button in new[] { "Place", "Remove", "RotateClockwise" })
            input.SetButton(button, false);
        EngineLoop.Reset();
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    TileAsset Asset(TileType type) => Editor.tileCatalog.GetAssetOfType(type);

    /// <summary>
    /// Picks the chunk holding the cell, then uses the cell's remainder within 10. For example,
    /// (12, 3) gives chunk (1, 0) and local (2, 3). All coordinates used here are non-negative.
    /// </summary>
    Tile TileAt(int x, int y, int z) => Editor.map.GetChunkFromWorldPosition(new Vector2Int(x, y)).GetTileAt(x % 10, y % 10, z);

    void Press(string button)
    {
        // Press and release happen in separate frames so the editor sees both the press and the
        // release.
        input.SetButton(button, true);
        EngineLoop.Step();
        input.SetButton(button, false);
        EngineLoop.Step();
    }

    void MoveTo(int x, int y)
    {
        // The axis is the distance from the current cursor to the middle of the target cell. A
        // cursor at (1.5, 2.5) moving to (3, 4) gets 2 on both axes.
        input.SetAxis("Cursor Horizontal", x + 0.5f - Player.CursorPos.x);
        input.SetAxis("Cursor Vertical", y + 0.5f - Player.CursorPos.y);
        EngineLoop.Step();
        // The axes are zeroed again so the cursor does not keep drifting in later frames.
        input.SetAxis("Cursor Horizontal", 0);
        input.SetAxis("Cursor Vertical", 0);
    }

    void PlaceAt(TileType type, int x, int y)
    {
        Player.SetCurrentTile(Asset(type));
        MoveTo(x, y);
        Press("Place");
    }

    /// <summary>
    /// Finds the layer row by its Layer value rather than by its position among the children.
    /// </summary>
    MapEditorLayerUI Row(int layer) => UI.LayerHirachyParent.GetComponentsInChildren<MapEditorLayerUI>().First(r => r.Layer == layer);

    [Fact]
    public void ChoosesATileFromThePaletteAndTheTree()
    {
        // StoneFloor is expected to be the editor's starting tile.
        Assert.Equal(TileType.StoneFloor, Player.CurrentTile.type);
        List<TileAsset> tiles = Editor.tileCatalog.Tiles.Where(t => t != null).ToList();
        Transform container = UI.TilePalette.Find("Container");
        // The palette is expected to hold one button per non-null catalog tile, in catalog order,
        // which the loop below relies on.
        Assert.Equal(tiles.Count, container.childCount);
        Assert.False(UI.TilePalette.gameObject.activeSelf);
        UI.TileOverview.Find("ButtonOpen").GetComponent<Button>().onClick.Invoke();
        Assert.True(UI.TilePalette.gameObject.activeSelf);
        for (int i = 0; i < tiles.Count; i++)
        {
            container.GetChild(i).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(tiles[i], Player.CurrentTile);
        }
        Transform close = UI.TileOverview.Find("ButtonClose");
        Assert.True(close.gameObject.activeSelf);
        close.GetComponent<Button>().onClick.Invoke();
        Assert.False(UI.TilePalette.gameObject.activeSelf);

        VirtualizingTreeView tree = scene.GetComponentInChildren<VirtualizingTreeView>(true);
        CategoryData floor = ((List<ListData>)tree.Items).OfType<CategoryData>().First(c => c.Name == "Floor");
        CategoryData wood = tree.Expand(floor).OfType<CategoryData>().Single(c => c.Name == "Wood");
        TileAssetData woodFloor = tree.Expand(wood).OfType<TileAssetData>().Single();
        GameObject presenter = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Editor/TreeItem"));
        // The test treats the fifth Image of the tree item prefab as the tile icon.
        Image icon = presenter.GetComponentsInChildren<Image>()[4];
        Toggle toggle = presenter.GetComponent<Toggle>();
        tree.Bind(woodFloor, presenter);
        // Binding a category after a tile must clear the tile's look: the icon becomes fully
        // transparent, and turning the toggle on leaves the current tile as it was.
        tree.Bind(wood, presenter);                        // the presenter is reused for a category
        Assert.Equal(0f, icon.color.a);
        Player.SetCurrentTile(Asset(TileType.WallTile));
        toggle.isOn = true;
        Assert.Equal(TileType.WallTile, Player.CurrentTile.type);
        toggle.isOn = false;
        // A tile entry has no children, so it cannot be expanded.
        Assert.False(tree.Bind(woodFloor, presenter).HasChildren);
        Assert.Equal("WoodFloorTile", presenter.GetComponentInChildren<Text>().text);
        Assert.Equal(1f, icon.color.a);
        toggle.isOn = true;
        Assert.Equal(TileType.WoodFloorTile, Player.CurrentTile.type);
    }

    [Fact]
    public void PlacesRotatesAndRemovesOnTheSelectedLayerByTheMaskRules()
    {
        PlaceAt(TileType.WallTile, 5, 5);
        // Nothing is placed because the cell has no floor under the wall.
        Assert.Null(TileAt(5, 5, 0));                      // a wall needs a floor
        Player.SetCurrentTile(Asset(TileType.StoneFloor));
        MoveTo(3, 3);
        // While Place stays held, moving the cursor paints each cell it enters, here (3, 3) and
        // then (3, 4).
        input.SetButton("Place", true);                    // held: paints every entered cell
        EngineLoop.Step();
        MoveTo(3, 4);
        input.SetButton("Place", false);
        // This press lands on (3, 4), which already holds a floor, and the assertions show the
        // floor is still StoneFloor.
        Press("Place");                                    // a second floor on a floor is refused
        Assert.Equal(TileType.StoneFloor, TileAt(3, 3, 0).type);
        Assert.Equal(TileType.StoneFloor, TileAt(3, 4, 0).type);

        Row(1).GetComponent<Button>().onClick.Invoke();
        Player.SetCurrentTile(Asset(TileType.TableTile));
        MoveTo(3, 3);
        Press("RotateClockwise");
        // One clockwise turn from the default is expected to give Left.
        Assert.Equal(TileRotation.Left, Player.tileCursor.rotation);
        Press("Place");
        Tile table = TileAt(3, 3, 1);
        Assert.Equal(TileType.TableTile, table.type);
        Assert.Equal(TileRotation.Left, table.rotation);
        // The table is anchored at (3, 3) but, with this rotation, also marks (3, 4) as covered,
        // so a second table there is refused.
        Assert.True(Editor.map.GetBlockingMaskTile(new Vector2Int(3, 4)).HasState(BlockingMaskTile.BlockedState.FloorDeko));
        Assert.False(Editor.CanPlace(Asset(TileType.TableTile), new Vector2Int(3, 4), TileRotation.Down));

        MoveTo(3, 4);
        // Removing at a covered cell removes the table anchored at (3, 3) and clears the mask it
        // set.
        Press("Remove");                                   // the table covering the cell goes
        Assert.Null(TileAt(3, 3, 1));
        Assert.False(Editor.map.GetBlockingMaskTile(new Vector2Int(3, 3)).HasState(BlockingMaskTile.BlockedState.FloorDeko));
        Assert.NotNull(TileAt(3, 4, 0));                   // layer 0 is untouched

        PlaceAt(TileType.RockTile, 3, 4);
        Assert.Equal(TileType.RockTile, TileAt(3, 4, 1).type);
        // The cursor is still on (3, 4), so Remove takes the rock off layer 1.
        Press("Remove");                                   // a resource tile goes with its effect
        Assert.Null(TileAt(3, 4, 1));
    }

    [Fact]
    public void ZoomsAndPansTheCameraByInput()
    {
        Transform cam = Player.cam.transform;
        input.SetAxis("Zoom", -5);
        input.SetAxis("Pan Horizontal", 100);
        // Both axes are applied in a single frame, and the resulting position is checked against a
        // fixed vector.
        EngineLoop.Step();
        input.SetAxis("Zoom", 0);
        input.SetAxis("Pan Horizontal", 0);
        Assert.Equal(new Vector3(11, 10, -15), cam.position);
    }

    [Fact]
    public void SwitchesLayersAndSavesTheMapMetaAndTilesThenLoadsThemBack()
    {
        Assert.Equal(Editor.map.Layers.Count, UI.LayerHirachyParent.childCount);
        Row(2).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, Player.CurrentLayer);
        // Only the selected row gets the selected colour, and the others keep the normal colour.
        Assert.Equal(Row(2).selectedColor, Row(2).background.color);
        Assert.Equal(Row(0).normalColor, Row(0).background.color);

        PlaceAt(TileType.StoneFloor, 12, 3);
        UI.MapNameField.text = "Cellar";
        // Ending the edit lets the map name be taken from the field before saving.
        UI.MapNameField.DeactivateInputField();
        UI.BiomeDropdown.value = (int)Biome.Type.Desert;
        UI.MapTypeDropdown.value = (int)MapMeta.MapType.Dungeon;
        UI.RarityDropdown.value = (int)MapMeta.Rarity.Rare;
        UI.transform.Find("ButtonSave").GetComponent<Button>().onClick.Invoke();

        string folder = Path.Combine(dir, "Cellar");
        MapMeta meta = new MapMeta();
        meta.FromBytes(File.ReadAllBytes(Path.Combine(folder, "MapMeta.metadat")), meta);
        Assert.Equal(("Cellar", Biome.Type.Desert, MapMeta.MapType.Dungeon, MapMeta.Rarity.Rare), (meta.title, meta.biome, meta.type, meta.rarity));
        // The bounding box is recorded in the meta file together with the fields set above.
        Assert.Equal(new Vector2(20, 20), meta.boundingBox);
        ChunkData chunk = new ChunkData();
        // Each chunk is saved as "<x>_<y>.dat". The cell (12, 3) lies in chunk (1, 0) at local (2,
        // 3), on layer 2, hence tiles[2, 3, 2].
        chunk.FromBytes(File.ReadAllBytes(Path.Combine(folder, "1_0.dat")), chunk);
        Assert.Equal((short)Asset(TileType.StoneFloor).id, chunk.tiles[2, 3, 2].tileAssetId);

        EngineLoop.Reset();
        EditorHost.Program.BuildScene();
        Editor.mapsFolder = dir;
        EngineLoop.Step();
        // A new scene starts empty, so the tile only comes back through Load.
        Assert.Null(TileAt(12, 3, 2));
        Editor.Load("Cellar");
        Assert.Equal(TileType.StoneFloor, TileAt(12, 3, 2).type);
        Assert.Equal(("Cellar", (int)Biome.Type.Desert, (int)MapMeta.MapType.Dungeon), (UI.CurrentEnteredMapName, UI.BiomeDropdown.value, UI.MapTypeDropdown.value));
        // The loaded tile occupies the cell, so placing another floor there is refused.
        Assert.False(Editor.CanPlace(Asset(TileType.StoneFloor), new Vector2Int(12, 3), TileRotation.Down));
    }

    [Fact]
    public void TheSavedMapLoadsInTheServerAsADungeon()
    {
        string title = "EditorTest" + Guid.NewGuid().ToString("N");
        EngineLoop.Reset();
        // mapsFolder is left unset here, so Save writes into the source tree, and the finally
        // block removes that folder again.
        EditorHost.Program.BuildScene();                   // as the host builds it: maps go to the project's src/StreamingAssets
        EngineLoop.Step();
        PlaceAt(TileType.StoneFloor, 2, 2);
        PlaceAt(TileType.StoneFloor, 2, 3);
        Row(1).GetComponent<Button>().onClick.Invoke();
        PlaceAt(TileType.ExitEntrance, 2, 3);
        // Four levels up from the test binaries is the project root, where src/StreamingAssets
        // lives.
        string source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/StreamingAssets/CustomMaps", title));
        string built = Path.Combine(Application.streamingAssetsPath, "CustomMaps", title);
        string mapFolder = Glade.Map.Server.MapDataServer.mapFolder;
        try
        {
            Editor.Save(title, Biome.Type.ForestDungeon, MapMeta.MapType.Dungeon, MapMeta.Rarity.Once);
            Directory.CreateDirectory(built);              // the server's build copies src/StreamingAssets beside it
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(built, Path.GetFileName(file)));
            EngineLoop.Reset();
            // The server map manager needs only a tile catalog and a map folder from the scene,
            // and both are set up here by hand.
            new GameObject("Catalogs").AddComponent<CatalogHolder>().tileCatalog = Resources.Load<TileCatalog>("Catalogs/TileCatalog");
            // mapFolder is static and outlives the test, so its old value is restored in finally.
            Glade.Map.Server.MapDataServer.mapFolder = Path.Combine(dir, "map");
            ServerMapManager manager = new GameObject("Map").AddComponent<ServerMapManager>();
            manager.Mapsize = 4;
            EngineLoop.Step();

            MapMeta dungeon = manager.LoadDungeon(title);
            Assert.Equal(MapMeta.MapType.Dungeon, dungeon.type);
            Assert.Contains(manager.map.DungeonChunks, d => d.title == "Crypt");
            Vector2Int origin = manager.map.GetChunkPosFromWorldPos(dungeon.CurrentWorldPosition);
            // The entrance was placed at local (2, 3), so it is expected at the dungeon's chunk
            // origin times 10 plus (2, 3). An origin of (1, 2) would give (12, 23).
            Assert.Equal(new Vector2(origin.x * 10 + 2, origin.y * 10 + 3), dungeon.GetEntranceWorldPosition());
            Chunk chunk = manager.map.LoadChunkFromDisk(origin.x, origin.y);
            Assert.Equal(TileType.StoneFloor, chunk.GetTileAt(2, 2, 0).type);
            Assert.Equal(TileType.ExitEntrance, chunk.GetTileAt(2, 3, 1).type);
        }
        finally
        {
            Glade.Map.Server.MapDataServer.mapFolder = mapFolder;
            // Both the saved map in the source tree and its copy beside the built files are
            // removed, whether the test passed or failed.
            foreach (string folder in new[] { source, built })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }
    }
}
