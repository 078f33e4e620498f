using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Glade;
using Glade.Actors.Client;
using Glade.Cameras;
using Glade.Client;
using Glade.Map;
using Glade.Menu;
using Glade.UI;
using Neo.Packets;
using Neo.Networking;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using MapManager = Glade.Map.Client.MapManager;
using Player = Glade.Actors.Client.Player;

namespace Tests
{
    /// <summary>
    /// The client's game jobs: the Title scene built behind the licence check (no Steam object), as host/Client builds
    /// it, playing against a real server. The server runs as its own program (host/Server's build): client and server
    /// tell their sides apart by which NetworkManager exists, so both can't share one process.
    /// </summary>
    [Collection("Engine")]
    public class ClientPlayTests : IDisposable
    {
        readonly GameObject canvas;
        Process server;
        int port;
        string serverData;

        public ClientPlayTests()
        {
            EngineLoop.Reset();
            foreach (string file in new[] { GameManager.inventoryFileName, GameManager.armorFileName, GameManager.unlockedRecipesFileName })
                File.Delete(Path.Combine(Application.persistentDataPath, file));
            PlayerPrefs.DeleteKey(UnityPlayerPrefs.PUID.ToString());
            Neo.Neo.Args.Source = new string[0];
            GameManager.CurrentScene = Scene.Title;
            canvas = ClientHost.Program.BuildTitleScene(false);
            GameManager.Instance.PlayerName = "Ayla";
            EngineLoop.Step();
        }

        public void Dispose()
        {
            ReleaseInput();
            EngineLoop.Reset();
            if (server != null && !server.HasExited)
                server.Kill(true);
        }

        static Rewired.Player Input => ReInput.players.GetPlayer(0);

        static void ReleaseInput()
        {
            foreach (string button in new[] { "Jump", "Attack", "Interact", "Inventory", "ToggleMap", "ToggleMiniMap" })
                Input.SetButton(button, false);
            Input.SetAxis("Move Horizontal", 0f);
            Input.SetAxis("Move Vertical", 0f);
            foreach (string button in new[] { "Menu", "Chat", "UICancel" })
                ReInput.players.GetSystemPlayer().SetButton(button, false);
        }

        /// <summary>
        /// Starts host/Server's program with a fresh world and data folder, and waits until it listens.
        /// </summary>
        void StartServer(params string[] args)
        {
            port = HolePunch.FindFreePort();
            var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Server.dll"), "-neoPort", port.ToString(), "-seed", "1234" }.Concat(args))
                info.ArgumentList.Add(arg);
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = serverData ??= Path.Combine(Path.GetTempPath(), "glade-server-" + Guid.NewGuid().ToString("N"));
            server = Process.Start(info);
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            Wait(() => Listens(port));
        }

        static bool Listens(int port)
        {
            try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true; }
            catch (System.Net.Sockets.SocketException) { return false; }
        }

        /// <summary>
        /// Saves the server's chunks 0..4 by -4..0 (around the spawn point (25, -14)) as sand with the given tiles on
        /// layer 1, as a saved world would have them, before the server starts (world seed 1234).
        /// </summary>
        void SaveArena(params (int x, int y, TileType type)[] tiles)
        {
            serverData = Path.Combine(Path.GetTempPath(), "glade-server-" + Guid.NewGuid().ToString("N"));
            Arena.Save(Path.Combine(serverData, "map"), "1234", tiles);
        }

        /// <summary>
        /// The live objects carrying T (the engine stand-in's registry, which the loop walks).
        /// </summary>
        internal static List<T> Live<T>() where T : class =>
            (List<T>)typeof(EngineLoop).GetMethod("LiveComponents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(typeof(T)).Invoke(null, null);

        static void Wait(Func<bool> done, float seconds = 60)
        {
            Assert.True(EngineLoop.RunUntil(done, seconds));
        }

        static void Steps(int frames)
        {
            for (int i = 0; i < frames; i++)
                EngineLoop.Step();
        }

        /// <summary>
        /// Joins by IP and port through the connection panel, and waits until the local player stands in a loaded map.
        /// </summary>
        Player Join()
        {
            var menu = canvas.transform.Find("PanelConnect").GetComponent<ConnectionMenu>();
            menu.gameObject.SetActive(true);
            EngineLoop.Step();
            menu.inputIpAddress.text = "127.0.0.1";
            menu.inputPort.text = port.ToString();
            menu.Connect();
            Wait(() => GameManager.Instance.player != null && !MapManager.Instance.LoadingChunks);
            return GameManager.Instance.player;
        }

        static void Press(Rewired.Player input, string button)
        {
            input.SetButton(button, true);
            EngineLoop.Step();
            input.SetButton(button, false);
            EngineLoop.Step();
        }

        /// <summary>
        /// Opens the chat with the "Chat" action, types the text and sends it with "Chat" again.
        /// </summary>
        static void Say(string text)
        {
            Press(ReInput.players.GetSystemPlayer(), "Chat");
            IngameUIManager.Instance.ChatInput.text = text;
            Press(ReInput.players.GetSystemPlayer(), "Chat");
        }

        static bool Logged(string text) => IngameUIManager.Instance.ChatlogUI.GetComponentsInChildren<ChatlogEntry>().Any(e => e.UIText.text.Contains(text));

        /// <summary>
        /// Another player: a bare game client that greets and requests a player.
        /// </summary>
        Probe JoinOther(string name)
        {
            var probe = Probe.Join(port, NeoOpCode.ClientHandshake, NeoOpCode.SpawnPlayer, NeoOpCode.ChatMessage, NeoOpCode.PlayerUpdate, NeoOpCode.ITEMACTION);
            probe.Client.Socket.Send(NeoOpCode.ClientHandshake, new ClientHandshake { WelcomeMessage = "Hello Server !!", Version = 1, puid = "" });
            Wait(() => probe.Got(NeoOpCode.ClientHandshake).Count == 1);
            var data = probe.Got(NeoOpCode.ClientHandshake)[0].AsPacket<ClientData>();
            probe.Client.Socket.Send(NeoOpCode.RequestPlayer, new ClientData { ClientId = data.ClientId, puid = data.puid, Message = name });
            probe.Client.Socket.Send(NeoOpCode.ChunkLoadComplete, new Response { Code = ResponseCode.Ok });
            return probe;
        }

        /// <summary>
        /// The character's saved inventory, which the client hands the server when its player spawns.
        /// </summary>
        static void SaveInventory(params (ItemType type, short count)[] items)
        {
            var data = new InventoryData { width = 5, height = 5, target = InventoryUpdate.Target.Actor, items = items.Select((item, i) => new InventoryItemData
                { itemAssetId = (short)CatalogHolder.Instance.itemCatalog.GetAssetOfType(item.type).uniqueId, count = item.count, index = (byte)i }).ToList() };
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, GameManager.inventoryFileName), data.ToBytes());
        }

        /// <summary>
        /// Points the mouse at a world position through the scene's camera.
        /// </summary>
        static void Aim(Vector2 world)
        {
            Vector3 c = Camera.main.transform.position;
            float h = 2f * Camera.main.orthographicSize, w = h * Screen.width / Screen.height;
            UnityEngine.Input.mousePosition = new Vector3(((world.x - c.x) / w + 0.5f) * Screen.width, ((world.y - c.y) / h + 0.5f) * Screen.height);
        }

        static T TileAt<T>(Vector2Int at) where T : Component
        {
            Glade.Map.Chunk chunk = MapManager.Instance.map.GetChunkFromWorldPosition(at);
            for (int z = 0; chunk != null && z < chunk.tiles.GetLength(0); z++)
            {
                T found = chunk.GetTileFromWorldPosition(at.x, at.y, z)?.gameObject?.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Takes the hotbar slot's placeable and places it with "Attack" on the first free spot around the player.
        /// </summary>
        static Vector2Int Place<T>(Player player, int slot, List<Vector2Int> spots) where T : Component
        {
            Press(Input, "Hotbar" + slot);
            Vector2Int at = new Vector2Int(Mathf.FloorToInt(player.Position.x), Mathf.FloorToInt(player.Position.y));
            foreach (Vector2Int spot in spots)
            {
                var target = new Vector2Int(at.x + spot.x, at.y + spot.y);
                Input.SetButton("Attack", true);
                // Placed once the client takes the item (the server's tile follows).
                bool placed = EngineLoop.RunUntil(() => { Aim(new Vector2(target.x + 0.5f, target.y + 0.5f)); return player.inventory.inventorySlots[slot].isEmpty; }, 1f);
                Input.SetButton("Attack", false);
                EngineLoop.Step();
                if (placed) { Wait(() => TileAt<T>(target) != null); return target; }
            }
            throw new Xunit.Sdk.XunitException("nowhere to place " + typeof(T).Name);
        }

        /// <summary>
        /// Walks up to the tile, points at it and presses "Interact".
        /// </summary>
        static void Interact(Vector2Int at)
        {
            WalkTo(at);
            Aim(new Vector2(at.x + 0.5f, at.y + 0.5f));
            EngineLoop.Step();
            Aim(new Vector2(at.x + 0.5f, at.y + 0.5f));
            Press(Input, "Interact");
        }

        static void WalkTo(Vector2Int at)
        {
            Player player = GameManager.Instance.player;
            Wait(() =>
            {
                Vector2 d = new Vector2(at.x + 0.5f, at.y + 0.5f) - player.Position;
                Input.SetAxis("Move Horizontal", Mathf.Abs(d.x) > 1f ? Math.Sign(d.x) : 0);
                Input.SetAxis("Move Vertical", Mathf.Abs(d.y) > 1f ? Math.Sign(d.y) : 0);
                return Mathf.Abs(d.x) <= 1f && Mathf.Abs(d.y) <= 1f;
            });
            ReleaseInput();
        }

        /// <summary>
        /// A roaming NPC moves on: walks up to where it is now (then does what is asked there) again and
        /// again, until done.
        /// </summary>
        static void Approach(Player player, NetPlayer npc, Vector2 offset, Func<bool> done, Action there = null)
        {
            Wait(() =>
            {
                WalkTowards(player, npc.Position + offset);
                there?.Invoke();
                return EngineLoop.RunUntil(done, 3);
            });
        }

        static void WalkTowards(Player player, Vector2 target)
        {
            Wait(() =>
            {
                Vector2 d = target - player.Position;
                Input.SetAxis("Move Horizontal", Mathf.Abs(d.x) > 0.1f ? Math.Sign(d.x) : 0);
                Input.SetAxis("Move Vertical", Mathf.Abs(d.y) > 0.1f ? Math.Sign(d.y) : 0);
                return Mathf.Abs(d.x) <= 0.1f && Mathf.Abs(d.y) <= 0.1f;
            });
            ReleaseInput();
        }

        static bool Holds(Player player, ItemType type, int count = 1) => player.inventory.inventorySlots.Any(s => !s.isEmpty && s.itemAsset.type == type && s.count >= count);

        [Fact]
        public void JoiningByIpPlaysInTheServersWorldUntilTheLinkDrops()
        {
            StartServer("-offline");
            TimeManager.TimeScale = 0;
            TimeManager.SetTime(-1000);
            Player player = Join();

            Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString(UnityPlayerPrefs.PUID.ToString())));
            Assert.Equal(Scene.Game, GameManager.CurrentScene);
            Assert.Equal("Ayla", player.displayName);
            Assert.Same(player, IngameUIManager.Instance.owner);
            Assert.Equal("100/100", IngameUIManager.Instance.HealthbarText.GetComponent<TMP_Text>().text);
            Assert.Same(player.inventory, IngameUIManager.Instance.InventoryPlayer.inventory);
            Assert.Same(player.equipmentInventory, IngameUIManager.Instance.EquipmentInventoryPlayer.inventory);
            Assert.Equal(CatalogHolder.Instance.recipeCatalog.uniqueIds.Count, player.unlockedRecipes.Length);
            Assert.Same(player, Camera.main.GetComponent<Follow>().target);
            Assert.Equal(60, TimeManager.TimeScale);
            Assert.True(TimeManager.PassedSeconds >= 0);
            Assert.Equal(25, MapManager.Instance.map.chunks.Count);
            Assert.True(IngameUIManager.Instance.MiniMapUI.gameObject.activeSelf);
            Assert.Equal(1, IngameUIManager.Instance.MiniMapUI.transform.childCount);
            Assert.NotNull(player.DirectionPointer);

            // The full map opens (closing it here answers false) and shows the map's texture, as the minimap does; the
            // minimap hides and the setting is kept.
            Press(Input, "ToggleMap");
            Assert.Contains(Live<Image>(), i => i.name.StartsWith("MapOverlay") && i.material?.mainTexture == MapManager.Instance.MiniMapTexture);
            Assert.Same(MapManager.Instance.MiniMapTexture, IngameUIManager.Instance.MiniMapUI.GetComponent<Image>()?.material?.mainTexture);
            Assert.False(IngameUIManager.Instance.ToggleMap());
            Press(Input, "ToggleMiniMap");
            Assert.False(IngameUIManager.Instance.MiniMapUI.gameObject.activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt("MiniMap"));
            Press(Input, "ToggleMiniMap");
            Assert.True(IngameUIManager.Instance.MiniMapUI.gameObject.activeSelf);

            // Walking west into the next chunk, the mouse at the screen's centre: the camera follows; the column left
            // behind goes, a new one comes.
            int column = Mathf.FloorToInt(player.Position.x / 10f);
            UnityEngine.Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            Input.SetAxis("Move Horizontal", -1f);
            Wait(() => Mathf.FloorToInt(player.Position.x / 10f) < column);
            Input.SetAxis("Move Horizontal", 0f);
            Assert.InRange(Camera.main.transform.position.x - player.Position.x, -2f, 2f);
            Wait(() => MapManager.Instance.map.chunks.Any(c => c.x == column - 3) && MapManager.Instance.map.chunks.All(c => c.x < column + 2));

            // Just past each phase's start (9, 15, 21 and 3 o'clock): day and sunrise light and play as day, sunset and
            // night as night (the music from the first change of theme on: an earlier game's theme may still play).
            foreach (int hour in new[] { 9, 15, 21, 3 })
            {
                TimeManager.SetTime(hour * 3600 + 1);
                Steps(2);
                Assert.Equal(hour is 3 or 9 ? 1f : 0.5f, MapManager.Instance.postEffectLightingIntensityScaler.GetLightIntensity());
                if (hour != 9)
                    Assert.Equal(hour is 3 ? "DayTheme.ogg" : "NightTheme.ogg", Glade.Audio.AudioManager.Instance.GetComponents<AudioSource>().Last().clip?.name);
            }

            // The game link drops: back to the title, with no exception logged.
            var errors = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                server.Kill(true);
                Wait(() => GameManager.CurrentScene == Scene.Title && UnityEngine.SceneManagement.SceneManager.lastLoadedScene == "Title");
                Steps(2);
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.True(MapManager.Instance == null);
            Assert.DoesNotContain("Exception", errors.ToString());
        }

        /// <summary>
        /// Single player: ServerLauncher starts the server program where it looks for it, beside the client's build
        /// (host/Client places it there), and connects to it.
        /// </summary>
        [Fact]
        public void SinglePlayerStartsTheServerProgramAndPlaysOnIt()
        {
            string client = new[] { "../../Client/debug", "../../../../host/Client/bin/Debug/net10.0" }
                .Select(d => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, d))).First(d => Directory.Exists(Path.Combine(d, "Server")));
            var title = canvas.GetComponent<UIElementTitle>();
            title.ShowCharSelect(false);
            string baseDirectory = AppContext.BaseDirectory;
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", client + "/");
            try
            {
                title.WorldSelected(System.Random.Shared.Next(1000, 10000));
            }
            finally
            {
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
            }
            try
            {
                Wait(() => GameManager.Instance.player != null && !MapManager.Instance.LoadingChunks);
                Assert.Equal(Scene.Game, GameManager.CurrentScene);

                // Quitting the client ends the server it started.
                int serverPort = NetworkManager.Instance.RemotePort;
                Application.Quit();
                EngineLoop.Run();
                EngineLoop.Reset();
                Wait(() => !Listens(serverPort));
            }
            finally
            {
                ServerLauncher.Instance.KillProcess();
            }
        }

        [Fact]
        public void JoiningByFriendCodeFindsTheHostThroughTheMasterWhoseLinkMayDrop()
        {
            Glade.Master.NetworkManager master = MasterHost.Program.BuildScene(HolePunch.FindFreePort());
            UnityEngine.Object.DontDestroyOnLoad(master.gameObject);
            StartServer("-masterPort", master.Port.ToString(), "-friendCode", "QWERTY");
            Wait(() => master.Hosts.Any(h => h.FriendCode == "QWERTY"));
            MasterManager.Instance.RemotePort = master.Port;

            var menu = canvas.transform.Find("PanelConnect").GetComponent<ConnectionMenu>();
            menu.gameObject.SetActive(true);
            EngineLoop.Step();
            menu.inputFriendCode.text = "qwerty";
            menu.ConnectFriendCode();
            Wait(() => GameManager.Instance.player != null && !MapManager.Instance.LoadingChunks);
            Assert.Equal(("127.0.0.1", port), (NetworkManager.Instance.RemoteIp, NetworkManager.Instance.RemotePort));
            Assert.Equal("QWERTY", GameManager.Instance.FriendCode);

            // The master goes away: the game goes on.
            UnityEngine.Object.Destroy(master.gameObject);
            Steps(30);
            Assert.Equal(Scene.Game, GameManager.CurrentScene);
            Assert.True(MapManager.Instance != null);
        }

        /// <summary>
        /// By IP to a port where nothing listens, and by a friend code the master doesn't know: the error shows, and
        /// after OK the title's main panel.
        /// </summary>
        [Fact]
        public void AFailedConnectionShowsItsErrorAndThenTheTitle()
        {
            Glade.Master.NetworkManager master = MasterHost.Program.BuildScene(HolePunch.FindFreePort());
            MasterManager.Instance.RemotePort = master.Port;
            var title = canvas.GetComponent<UIElementTitle>();
            var menu = canvas.transform.Find("PanelConnect").GetComponent<ConnectionMenu>();
            foreach (string button in new[] { "Connect", "ConnectFriendCode" })
            {
                title.ShowCharSelect(true);
                title.ShowMulti();
                title.ShowConnect();
                EngineLoop.Step();
                menu.inputIpAddress.text = "127.0.0.1";
                menu.inputPort.text = HolePunch.FindFreePort().ToString();
                menu.inputFriendCode.text = "NOGAME";
                menu.transform.Find(button).GetComponent<Button>().onClick.Invoke();
                Wait(() => UIManager.Instance.GetTopElement() is UIElementConfirm);
                Assert.Equal(Scene.Title, GameManager.CurrentScene);
                var dialog = (UIElementConfirm)UIManager.Instance.GetTopElement();
                Assert.Contains(button == "Connect" ? "Could not connect" : "Couldn't find Game.", dialog.textMessage.text);
                dialog.buttonOk.onClick.Invoke();
                EngineLoop.Step();
                Assert.True(title.PanelMain.activeSelf);
            }
            // A port that is no number connects nowhere: back on the title's main panel.
            title.ShowCharSelect(true);
            title.ShowMulti();
            title.ShowConnect();
            menu.inputPort.text = "";
            menu.transform.Find("Connect").GetComponent<Button>().onClick.Invoke();
            Assert.True(title.PanelMain.activeSelf);
            Assert.Null(UIManager.Instance.GetTopElement());
        }

        [Fact]
        public void OtherPlayersAppearMoveTalkAndGo()
        {
            StartServer("-offline");
            Player player = Join();
            Probe other = JoinOther("Bob");
            Wait(() => GameManager.Instance.players.Any(p => p.displayName == "Bob"));
            NetPlayer bob = GameManager.Instance.players.Single(p => p.displayName == "Bob");
            Assert.IsNotType<Player>(bob);

            // Bob walks and talks; Ayla sees it.
            Vector2 from = bob.Position;
            other.Client.Socket.Send(NeoOpCode.PlayerUpdate, new PlayerUpdate { updateType = PlayerUpdate.UpdateType.Movement, guid = bob.guid, mx = 1 });
            Wait(() => bob.Position.x > from.x + 1);
            other.Client.Socket.Send(NeoOpCode.ChatMessage, new ChatMessage { guid = bob.guid, Message = "hello Ayla" });
            Wait(() => Logged("Bob: hello Ayla"));

            // The log merges a pickup only into the pickup line right before it.
            Chatlog chat = IngameUIManager.Instance.ChatlogUI;
            var wood = CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.Wood);
            chat.Log(player, wood, 2, LogEntry.Type.PICKED_UP);
            chat.Log("a plain line");
            chat.Log(player, wood, 3, LogEntry.Type.PICKED_UP);
            EngineLoop.Step();
            Assert.True(Logged("a plain line") && Logged("picked up 2x") && Logged("picked up 3x"));

            // Ayla speaking again keeps Bob's bubble timed; her bubble keeps its size on a new text.
            chat.SpeechBubble("hey", bob);
            chat.SpeechBubble("one", player);
            chat.SpeechBubble("two", player);
            EngineLoop.Step();
            SpeechBubble bubble = player.GetComponentInChildren<SpeechBubble>();
            bubble.padding = new Vector2(0.5f, 0.5f);
            bubble.SetText("three");
            Steps(2);
            float height = bubble.GetComponent<SpriteRenderer>().size.y;
            bubble.SetText("four");
            Steps(2);
            Assert.Equal(height, bubble.GetComponent<SpriteRenderer>().size.y);
            Wait(() => bob.GetComponentInChildren<SpeechBubble>() == null && player.GetComponentInChildren<SpeechBubble>() == null, 10);

            // Ayla walks, jumps, attacks and talks; Bob gets each.
            Input.SetAxis("Move Vertical", 1f);
            Wait(() => other.Got(NeoOpCode.PlayerUpdate).Select(m => m.AsPacket<PlayerUpdate>()).Any(u => u.guid == player.guid && u.my == 1));
            Input.SetAxis("Move Vertical", 0f);
            Press(Input, "Jump");
            Wait(() => other.Got(NeoOpCode.PlayerUpdate).Select(m => m.AsPacket<PlayerUpdate>()).Any(u => u.guid == player.guid && u.updateType == PlayerUpdate.UpdateType.Jump));
            // Her flashlight flickers about its place.
            Press(Input, "Flashlight");
            Steps(2);
            Assert.InRange(player.transform.Find("Point Light").localPosition.y, -0.025f, 0.025f);
            Input.SetButton("Attack", true);
            Wait(() => other.Got(NeoOpCode.ITEMACTION).Count > 0);
            Input.SetButton("Attack", false);
            Say("hi Bob");
            Wait(() => other.Got(NeoOpCode.ChatMessage).Select(m => m.AsPacket<ChatMessage>()).Any(c => c.Message == "hi Bob"));
            Assert.False(IngameUIManager.Instance.ChatInputOpen);

            // Bob leaves.
            other.Disconnect();
            Wait(() => bob == null && GameManager.Instance.players.Count == 1);
        }

        [Fact]
        public void PlacedTilesAnswerInteractAndTheStationCrafts()
        {
            StartServer("-offline");
            SaveInventory((ItemType.Chest, 1), (ItemType.WoodDoor, 1), (ItemType.Workbench, 1), (ItemType.Bed, 1), (ItemType.Wood, 6), (ItemType.Stone, 3));
            Player player = Join();
            JoinOther("Bob");
            Wait(() => GameManager.Instance.players.Any(p => p.displayName == "Bob"));
            var spots = Enumerable.Range(-3, 7).SelectMany(x => Enumerable.Range(-3, 7).Select(y => new Vector2Int(x, y)))
                .Where(v => v.x * v.x + v.y * v.y is > 0 and < 10).OrderBy(v => v.x * v.x + v.y * v.y).ToList();

            // A chest opens its inventory.
            Vector2Int chest = Place<Glade.Map.InventoryTile>(player, 0, spots);
            Assert.False(Holds(player, ItemType.Chest));
            Interact(chest);
            Wait(() => IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory);
            Assert.True(IngameUIManager.Instance.ExternalInventory.canvas.enabled);
            // The whole stone stack, split off and released on the chest window's edge (no cell), goes back.
            InventorySlotWorld stone = IngameUIManager.Instance.InventoryPlayer.itemUiDict.Values.Single(s => s.inventorySlot.itemAsset.type == ItemType.Stone);
            for (int i = 0; i < 3; i++)
                stone.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
            var corners = new Vector3[4];
            IngameUIManager.Instance.ExternalInventory.InventoryRect.GetWorldCorners(corners);
            UnityEngine.Input.mousePosition = corners[2];
            UnityEngine.Input.mouseButtonsHeld[0] = true;
            EngineLoop.Step();
            UnityEngine.Input.mouseButtonsHeld[0] = false;
            Assert.False(IngameUIManager.Instance.splittedItemSlot.IsActive);
            Assert.True(stone.gameObject.activeSelf && Holds(player, ItemType.Stone, 3));
            Press(Input, "Inventory");

            // A door opens.
            Vector2Int door = Place<Glade.Map.DoorTile>(player, 1, spots);
            Interact(door);
            Wait(() => TileAt<Glade.Map.DoorTile>(door).OpenedGameObject.activeSelf);

            // The workbench's recipes craft a pickaxe from the wood and stone.
            Vector2Int bench = Place<Glade.Map.TileCraftingStationWorld>(player, 2, spots);
            Interact(bench);
            Wait(() => IngameUIManager.Instance.state == IngameUIManager.InventoryState.Inventory);
            // Bob stopping at the station leaves Ayla's recipes listed.
            TileAt<Glade.Map.TileCraftingStationWorld>(bench).StopInteract(GameManager.Instance.players.Single(p => p.displayName == "Bob"), true);
            EngineLoop.Step();
            // Held, the more button stops at the most walls the wood affords: three; two walls take four wood.
            CraftingDetailWindow detail = CraftingDetailWindow.Instance;
            var press = new PointerEventData(null);
            IngameUIManager.Instance.uIFactory.ListUIParent.GetComponentsInChildren<CraftingListElement>().Single(e => e.text.text.Contains("Wood Wall")).button.onClick.Invoke();
            detail.moreButton.OnPointerDown(press);
            Steps(120);
            Assert.Equal(3, detail.targetCraftCount);
            detail.moreButton.OnPointerUp(press);
            detail.lessButton.OnPointerDown(press);
            detail.lessButton.OnPointerUp(press);
            detail.craftButton.onClick.Invoke();
            Wait(() => Holds(player, ItemType.WoodWall, 2) && !Holds(player, ItemType.Wood, 3));
            EngineLoop.Step();                                  // the recipe list, rebuilt on the change, starts
            CraftingListElement pickaxe = IngameUIManager.Instance.uIFactory.ListUIParent.GetComponentsInChildren<CraftingListElement>().Single(e => e.text.text.Contains("Pickaxe"));
            pickaxe.button.onClick.Invoke();
            CraftingDetailWindow.Instance.craftButton.onClick.Invoke();
            Wait(() => Holds(player, ItemType.Pickaxe) && !Holds(player, ItemType.Wood));
            Press(Input, "Inventory");

            // The pickaxe breaks the door.
            WalkTo(door);
            Press(Input, "Hotbar" + player.inventory.inventorySlots.First(slot => !slot.isEmpty && slot.itemAsset.type == ItemType.Pickaxe).index);
            Input.SetButton("Attack", true);
            Wait(() => { Aim(new Vector2(door.x + 0.5f, door.y + 0.5f)); return TileAt<Glade.Map.DoorTile>(door) == null; });
            Input.SetButton("Attack", false);

            // A bed keeps the spawn point, with its effect.
            Vector2Int bed = Place<Glade.Map.BedTile>(player, 3, spots);
            Glade.Map.BedTile bedTile = TileAt<Glade.Map.BedTile>(bed);
            Interact(bed);
            Wait(() => bedTile.transform.childCount > 0);
        }

        [Fact]
        public void ChatRunsCommandsAndTheInventoryUiMovesSplitsEquipsAndDrops()
        {
            StartServer("-offline");
            SaveInventory((ItemType.Wood, 5), (ItemType.LeatherHelmet, 1), (ItemType.LeatherHelmet, 1));
            Player player = Join();
            Assert.True(Holds(player, ItemType.Wood, 5) && Holds(player, ItemType.LeatherHelmet));

            // A step first: the server learns the player's chunk as it moves, and items spawn there.
            float x = player.Position.x;
            Input.SetAxis("Move Horizontal", -1f);
            Wait(() => player.Position.x < x - 2);
            Input.SetAxis("Move Horizontal", 0f);
            Say("/dev 1");
            Wait(() => Logged("Developer role granted."));
            Say("/item Stone 3");
            Wait(() => Logged("Spawning item Stone."));
            Wait(() => MapManager.Instance.map.chunks.SelectMany(c => c.droppedItems).Any(i => i.itemWorld != null && i.itemData.count == 3));

            Press(Input, "Inventory");
            Assert.Equal(IngameUIManager.InventoryState.Inventory, IngameUIManager.Instance.state);
            Assert.True(IngameUIManager.Instance.InventoryPlayer.canvas.enabled);
            InventoryWorld window = IngameUIManager.Instance.InventoryPlayer;
            InventorySlotWorld Item(ItemType type) => window.itemUiDict.Values.Single(s => s.inventorySlot.itemAsset.type == type);
            var at = new PointerEventData(null);
            void Drag(InventorySlotWorld item, Vector2 to)
            {
                at.position = to;
                item.OnBeginDrag(at);
                item.OnEndDrag(at);
                EngineLoop.Step();
            }

            // Move the wood to the last cell (bottom right).
            Drag(Item(ItemType.Wood), new Vector2(450, 550));
            Wait(() => player.inventory.inventorySlots[24].count == 5);

            // Split two off onto the first cell.
            at.button = PointerEventData.InputButton.Right;
            Item(ItemType.Wood).OnPointerClick(at);
            Item(ItemType.Wood).OnPointerClick(at);
            UnityEngine.Input.mousePosition = new Vector3(50, 950);
            UnityEngine.Input.mouseButtonsHeld[0] = true;
            EngineLoop.Step();
            UnityEngine.Input.mouseButtonsHeld[0] = false;
            Wait(() => player.inventory.inventorySlots[0].count == 2 && player.inventory.inventorySlots[24].count == 3);

            // A helmet split onto the other (one fits a slot) goes back to its cell.
            window.itemUiDict.Values.Single(s => s.inventorySlot.index == 1).OnPointerClick(at);
            UnityEngine.Input.mousePosition = new Vector3(250, 950);
            UnityEngine.Input.mouseButtonsHeld[0] = true;
            EngineLoop.Step();
            UnityEngine.Input.mouseButtonsHeld[0] = false;
            Assert.False(IngameUIManager.Instance.splittedItemSlot.IsActive);
            Assert.Equal((1, 1), (player.inventory.inventorySlots[1].count, player.inventory.inventorySlots[2].count));

            // Equip the helmet on the equipment panel.
            Drag(window.itemUiDict.Values.Single(s => s.inventorySlot.index == 1), new Vector2(650, 950));
            Wait(() => !player.equipmentInventory.GetSlotOfArmorType(Glade.Items.Armor.ArmorSlot.Head).isEmpty);
            Assert.NotEmpty(IngameUIManager.Instance.statsDisplay.text.text);

            // Drop the three wood into the world.
            Drag(window.itemUiDict.Values.Single(s => s.inventorySlot.index == 24), new Vector2(1500, 100));
            Wait(() => player.inventory.inventorySlots[24].isEmpty);

            // While a move in the inventory waits for the server, the helmet dropped on it goes back to its cell.
            at.position = new Vector2(450, 550);
            Item(ItemType.Wood).OnBeginDrag(at);
            Item(ItemType.Wood).OnEndDrag(at);
            InventorySlotWorld helmet = IngameUIManager.Instance.EquipmentInventoryPlayer.itemUiDict.Values.Single();
            helmet.OnBeginDrag(at);
            helmet.OnEndDrag(at);
            Assert.Equal(helmet.inventoryWorld.GetParentForIndex(helmet.inventorySlot.index), helmet.transform.parent);
            Wait(() => player.inventory.inventorySlots[24].count == 2);
            Press(Input, "Inventory");
            Assert.False(IngameUIManager.Instance.InventoryPlayer.canvas.enabled);
        }
    
        [Fact]
        public void ItemsOnTheGroundArePickedUp()
        {
            StartServer("-offline");
            SaveInventory((ItemType.Wood, 3));
            Player player = Join();

            // Thrown out of the inventory, the wood lands two units away.
            Press(Input, "Inventory");
            InventorySlotWorld wood = IngameUIManager.Instance.InventoryPlayer.itemUiDict.Values.Single();
            var at = new PointerEventData(null) { position = new Vector2(1500, 100) };
            wood.OnBeginDrag(at);
            wood.OnEndDrag(at);
            Wait(() => MapManager.Instance.map.chunks.SelectMany(c => c.droppedItems).Any(i => i.itemWorld != null && i.itemData.state == ItemData.State.World));
            Press(Input, "Inventory");
            Assert.False(Holds(player, ItemType.Wood));

            // Walking across it picks it up.
            Glade.Items.SerializedItem dropped = MapManager.Instance.map.chunks.SelectMany(c => c.droppedItems).Single();
            Vector2 target = (Vector2)dropped.itemWorld.transform.position + new Vector2(0.25f, 0.1f);
            float side = Math.Sign(player.Position.x - target.x);
            WalkTowards(player, target + new Vector2(side * 2f, 0f));
            Input.SetAxis("Move Horizontal", -side);
            Wait(() => Holds(player, ItemType.Wood, 3) || (player.Position.x - target.x) * side < -2f);
            ReleaseInput();
            Wait(() => Holds(player, ItemType.Wood, 3));
            // A repeated pickup message finds nothing left to remove.
            MapManager.Instance.UpdateItems(dropped.itemData);

            // Wood unlocks the workbench recipe, which the crafting list without a station shows.
            Press(Input, "Inventory");
            Assert.Contains(IngameUIManager.Instance.uIFactory.ListUIParent.GetComponentsInChildren<CraftingListElement>(), e => e.text.text.Contains("Workbench"));
        }

        [Fact]
        public void NpcsAppearMoveFightAndGoWithHealthBarsAndDamageNumbers()
        {
            // Each client NPC walks and runs at its server NPC's speeds.
            foreach (string name in new[] { "Wolf", "Spitter", "Slime", "Golem", "Fish", "Sandworm", "Ghost", "Skeleton", "Mushroom" })
            {
                var server = Resources.Load<GameObject>("Prefabs/NPCs/" + name).GetComponent<Glade.Actors.Server.NPC>();
                var client = GameManager.Instance.ActorPrefabs[server.prefabId].GetComponent<NetPlayer>();
                Assert.Equal((server.movementSpeedWalk, server.movementSpeedRun), (client.movementSpeedWalk, client.movementSpeedRun));
            }

            var pond = from x in Enumerable.Range(21, 9) from y in Enumerable.Range(4, 6) select (x, y, TileType.SandSeaFish);
            SaveArena(pond.Append((25, 7, TileType.Reeds)).Append((47, -14, TileType.HoleGrass)).Append((3, -14, TileType.HoleCactus)).ToArray());
            StartServer("-offline");
            Player player = Join();
            Wait(() => GameManager.Instance.npcs.Count == 3);
            var fish = GameManager.Instance.npcs.OfType<Fish>().Single();
            var worm = GameManager.Instance.npcs.OfType<SandwormClient>().Single();
            NetPlayer wolf = GameManager.Instance.npcs.Single(npc => npc != fish && npc != worm);
            Assert.Equal(new Vector2(47.5f, -13.5f), wolf.Position);

            // The fish swims where the server keeps it: in its pond.
            float swum = 0;
            Wait(() =>
            {
                Vector2 from = fish.Position;
                EngineLoop.Step();
                Assert.InRange(fish.Position.x, 20.5f, 30.5f);
                Assert.InRange(fish.Position.y, 3.5f, 10.5f);
                return (swum += Vector2.Distance(from, fish.Position)) > 2f;
            });

            // It roams, and comes for the player once it sees it: the HUD's bar and a damage number follow the bite.
            Wait(() => wolf.Position != new Vector2(47.5f, -13.5f));
            Approach(player, wolf, new Vector2(-4f, 0f), () => wolf.HasState(Glade.Actors.Actor.State.Aggro));
            Wait(() => player.Health < player.HealthMax);
            Assert.Equal(player.Health / (float)player.HealthMax, IngameUIManager.Instance.Healthbar.fillAmount, 3);
            Assert.Contains(Live<DamageIndicator>(), d => d.text.text == (player.HealthMax - player.Health).ToString());

            // The sword hurts it: its own bar shows, and its damage number; it dies and goes.
            // Seen as the first hit lands: on a busy machine the next hits may come in the same frame and kill it.
            short health = wolf.Health;
            (float fill, short health, bool number)? hurt = null;
            wolf.OnHpChange += (actor, now) => hurt ??= (wolf.model.GetComponentsInChildren<Image>(true).Single(i => i.name == "Bar").fillAmount, now,
                Live<DamageIndicator>().Any(d => d.text.text == (health - now).ToString()));
            Input.SetButton("Attack", true);
            Wait(() => { if (wolf != null) Aim(wolf.Position); return hurt != null; });
            Assert.Equal(hurt.Value.health / (float)wolf.HealthMax, hurt.Value.fill, 3);
            Assert.True(hurt.Value.number);
            Wait(() => { if (wolf != null) Aim(wolf.Position); return wolf == null; });
            Input.SetButton("Attack", false);

            // The sandworm (its chunk left behind, back again) comes at the player under the sand, leaps out with its body
            // following its head, and burrows again.
            WalkTowards(player, new Vector2(15f, -14f));
            Wait(() => (worm = GameManager.Instance.npcs.OfType<SandwormClient>().SingleOrDefault()) != null);
            SpriteRenderer head = worm.HeadPart.GetComponent<SpriteRenderer>(), tail = worm.SandWormBodyParts.Last().GetComponent<SpriteRenderer>();
            bool headOut = false, tailOut = false;
            Approach(player, worm, new Vector2(6f, 0f), () => (headOut |= head.enabled) & (tailOut |= tail.enabled));
            Wait(() => !head.enabled && worm.BurrowedEffect.activeSelf);
        }

        [Fact]
        public void AGolemAppearsAsA3DNpcWithItsBossBarAndFacing()
        {
            SaveArena((47, -14, TileType.Boss));
            StartServer("-offline");
            Player player = Join();
            Wait(() => GameManager.Instance.npcs.Count == 1);
            NetPlayer3D golem = Assert.IsType<NetPlayer3D>(GameManager.Instance.npcs.Single());
            Assert.Equal(80, golem.HealthMax);
            Assert.Equal(0, golem.turnrate);

            // Near it, the boss bar shows its health out of 80, and the server's facing updates reach it.
            Image bar = null;
            Approach(player, golem, new Vector2(0f, -3f), () => (bar = Live<Image>().FirstOrDefault(i => i.name.StartsWith("BossHealthbar"))) != null);
            Assert.Equal(golem.Health / 80f, bar.fillAmount, 3);
            Wait(() => golem.turnrate > 0);
        }

        [Fact]
        public void TheVillagerAndASignAnswerInteract()
        {
            SaveArena((32, -14, TileType.Hay), (22, -15, TileType.ShelfTile), (22, -12, TileType.ItemLootableChest), (28, -16, TileType.ObeliskEntity), (47, -14, TileType.MushroomMature));
            StartServer("-offline");
            Player player = Join();

            // The sign opens its inventory.
            Interact(new Vector2Int(22, -15));
            Wait(() => IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory);
            Assert.Same(TileAt<CustomizableSignInventoryTile>(new Vector2Int(22, -15)).inventory, IngameUIManager.Instance.ExternalInventory.inventory);
            Press(Input, "Inventory");

            // So do a loot chest, with its rolled stone, and an offering.
            Interact(new Vector2Int(22, -12));
            Wait(() => IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory
                && IngameUIManager.Instance.ExternalInventory.inventory.GetItemCount(CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.Stone)) > 0);
            Assert.Same(TileAt<Glade.Map.RandomLootInventoryTile>(new Vector2Int(22, -12)).inventory, IngameUIManager.Instance.ExternalInventory.inventory);
            Press(Input, "Inventory");
            Interact(new Vector2Int(28, -16));
            Wait(() => IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory);
            Assert.Same(TileAt<Glade.Map.OfferingInventoryTile>(new Vector2Int(28, -16)).inventory, IngameUIManager.Instance.ExternalInventory.inventory);
            Press(Input, "Inventory");

            // The villager beside its bed speaks and gives five bones.
            Wait(() => GameManager.Instance.npcs.Count == 2);
            NetPlayer skeleton = GameManager.Instance.npcs.Single(npc => npc.GetComponent<VillagerSkeleton>() != null);
            NetPlayer mushroom = GameManager.Instance.npcs.Single(npc => npc != skeleton);
            // Bones on the ground, and any the player has walked over and picked up.
            Func<int> stones = () => MapManager.Instance.map.chunks.SelectMany(c => c.droppedItems).Count(i => i.itemData.id == (short)ItemType.Stone)
                + player.inventory.inventorySlots.Where(s => !s.isEmpty && s.itemAsset.type == ItemType.Stone).Sum(s => s.count);
            Approach(player, skeleton, new Vector2(-1f, 0f), () => stones() > 0, () => { Aim(skeleton.Position); Press(Input, "Interact"); });
            Wait(() => stones() == 5);

            // The mature mushroom speaks, becomes a fiber and goes; the villager stays listed while it is in view.
            Func<bool> fiber = () => MapManager.Instance.map.chunks.SelectMany(c => c.droppedItems).Any(i => i.itemData.id == (short)ItemType.Fiber) || Holds(player, ItemType.Fiber);
            Approach(player, mushroom, new Vector2(-1f, 0f), () => mushroom != null && mushroom.GetComponentInChildren<SpeechBubble>() != null, () => { Aim(mushroom.Position); Press(Input, "Interact"); });
            Wait(() => fiber() && mushroom == null && GameManager.Instance.npcs.Count == (skeleton == null ? 0 : 1));
        }
    }
}
