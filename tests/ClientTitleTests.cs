/*
 * Drives the title scene's menus the way a player would, by invoking the scene's own button
 * handlers and reading back what lands on disk, in PlayerPrefs and on screen. The constructor
 * wipes saved worlds, the character file and the stored options, then builds the scene and runs
 * one frame, so each test starts with no saved state. The helpers find components by hierarchy
 * path under the canvas. Most actions are followed by EngineLoop.Step so that work the UI defers
 * to the next frame has run before anything is asserted.
 */
using System;
using System.IO;
using System.Linq;
using Glade.Actors;
using Glade.Client;
using Glade.Helper;
using Glade.Items.Armor;
using Glade.Map;
using Glade.Menu;
using Glade.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using MapManager = Glade.Map.Client.MapManager;

namespace Tests
{
    /// <summary>
    /// The title menus' jobs through the real components of the Title scene, built behind the licence check
    /// (without the Steam object), as host/Client builds it.
    /// </summary>
    [Collection("Engine")]
    public class ClientTitleTests : IDisposable
    {
        readonly GameObject canvas;
        readonly UIElementTitle title;

        public ClientTitleTests()
        {
            // Clears the previous test's scene and quit flag before anything new is built.
            EngineLoop.Reset();
            string map = Path.Combine(Application.persistentDataPath, "map");
            if (Directory.Exists(map))
                Directory.Delete(map, true);
            // Removes the saved character look, so the character test starts with an empty slot
            // list.
            File.Delete(Path.Combine(Application.persistentDataPath, GameManager.armorFileName));
            // These keys hold the character and the options, and deleting them makes every test
            // start from the options' defaults.
            foreach (string key in new[] { "Player0", "VolumeSFX", "VolumeMusic", "Screenshake", "Display", "UnitySelectMonitor" })
                PlayerPrefs.DeleteKey(key);
            // The options test depends on this known start: one Resolution/Decrease from 1920x1080
            // is expected to show 1600x900.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            Neo.Neo.Args.Source = new string[0];
            // Passing false builds the path that gets past the licence check, while
            // UsersStartQuitsAtTheLicenceCheck passes true and expects a quit request.
            canvas = ClientHost.Program.BuildTitleScene(false);
            title = canvas.GetComponent<UIElementTitle>();
            // One frame lets the freshly built components run their start-up work before a test
            // clicks anything.
            EngineLoop.Step();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// The path is relative to the canvas. Transform.Find returns null for an unknown path, so
        /// a wrong path fails here with a NullReferenceException.
        /// </summary>
        T Find<T>(string path) => canvas.transform.Find(path).GetComponent<T>();

        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive objects, so only slots
        /// that are shown are counted.
        /// </summary>
        T[] Listed<T>(string panel) => canvas.transform.Find(panel + "/Slots").GetComponentsInChildren<T>();

        /// <summary>
        /// Returns the first TMP_Text on the object or its children, which is the label on slots
        /// and option rows.
        /// </summary>
        static string Text(Transform t) => t.GetComponentInChildren<TMP_Text>().text;

        static void Click(Component element, string button)
        {
            // Button.onClick.Invoke calls the listeners directly, without checking whether the
            // button is interactable or visible.
            element.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// Clicks a button of the title canvas (its onClick as the scene wires it).
        /// </summary>
        void Click(string button) => Click(canvas.transform, button);

        /// <summary>
        /// Answers the confirm dialog on top of the UI stack.
        /// </summary>
        static void Answer(bool ok)
        {
            // The cast throws if anything other than a confirm dialog is on top, so callers must
            // have just opened one.
            var dialog = (UIElementConfirm)UIManager.Instance.GetTopElement();
            (ok ? dialog.buttonOk : dialog.buttonCancel).onClick.Invoke();
            // The dialog's outcome, such as closing or deleting, is checked only after this frame.
            EngineLoop.Step();
        }

        [Fact]
        public void UsersStartQuitsAtTheLicenceCheck()
        {
            Assert.False(EngineLoop.QuitRequested);
            // Rebuilds the scene, this time with the licence check failing.
            EngineLoop.Reset();
            ClientHost.Program.BuildTitleScene(true);
            EngineLoop.Step();
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void WorldsAreCreatedListedSelectedAndDeleted()
        {
            // A character has to be created and selected to get to the multiplayer panel, so the
            // test creates one first.
            Click("PanelMain/Multiplayer");
            Click("PanelCharSelect/Create");
            EngineLoop.Step();
            Click("PanelCharCreate/Create");
            Click(Listed<CharacterSlot>("PanelCharSelect").Single(), "Select");
            // This folder has no world.meta, and the listing asserted below holds exactly two
            // worlds, so the folder must not be listed.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "map", "notes"));   // no world
            Click("PanelMulti/Host");
            var create = Find<WorldCreate>("PanelWorldCreate");
            // Three cases: a named world, an empty name that is expected to become "World 777",
            // and a seed that is not a number, which must create no folder.
            foreach (var (name, seed) in new[] { ("Green Vale", "4242"), ("", "777"), ("Stony", "abc") })
            {
                Click("PanelWorldSelect/Create");
                create.inputName.text = name;
                create.inputSeed.text = seed;
                Click("PanelWorldCreate/Create");
            }
            // Each world is stored as map/<seed>/world.meta in JSON, so the seed is also the
            // folder name.
            string Meta(string seed) => JsonUtility.FromJson<WorldMeta>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "map", seed, "world.meta"))).name;
            Assert.Equal("Green Vale", Meta("4242"));
            Assert.Equal("World 777", Meta("777"));
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "map", "abc")));
            // The names are sorted before comparing because the order of the slots is not part of
            // the check.
            Assert.Equal(new[] { "Green Vale", "World 777" }, Listed<WorldSlot>("PanelWorldSelect").Select(s => Text(s.nametag)).OrderBy(n => n));

            Click(Listed<WorldSlot>("PanelWorldSelect").Single(s => Text(s.nametag) == "Green Vale"), "Select");
            EngineLoop.Step();
            // Selecting the world hands its seed, parsed from "4242", to the client map manager.
            Assert.Equal(4242, MapManager.Seed);
            Assert.True(title.PanelHost.activeSelf);
            // The host panel is expected to show the friend code in upper case.
            Assert.Equal(GameManager.Instance.FriendCode.ToUpper(), Find<HostingMenu>("PanelHost").FriendCodeDisplay.text);
            Find<HostingMenu>("PanelHost").inputPort.text = "80a";
            Click("PanelHost/Host");                      // a port that is no number: the panel stays
            Assert.True(title.PanelHost.activeSelf);

            Click("PanelHost/Back");
            Click(Listed<WorldSlot>("PanelWorldSelect").Single(s => Text(s.nametag) == "Green Vale"), "Delete");
            // Delete only opens a confirm dialog, so the folder still exists until it is answered.
            Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "map", "4242")));
            Answer(true);
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "map", "4242")));
            Assert.Equal(new[] { "World 777" }, Listed<WorldSlot>("PanelWorldSelect").Select(s => Text(s.nametag)));
        }

        [Fact]
        public void CharactersAreCreatedListedWithTheirLookSelectedAndDeleted()
        {
            Click("PanelMain/Singleplayer");
            Assert.Empty(Listed<CharacterSlot>("PanelCharSelect"));
            Click("PanelCharSelect/Create");
            EngineLoop.Step();
            var creation = Find<CharackterCreation>("PanelCharCreate");
            creation.nextHairStyle.onClick.Invoke();
            creation.prevSkinTone.onClick.Invoke();
            var input = Find<TMP_InputField>("PanelCharCreate/Name");
            input.text = "Ayla";
            Click("PanelCharCreate/Create");

            // Reads the look back from the armor file through the creation panel's MenuActor,
            // which is what the character slot shows.
            var saved = GameManager.Instance.LoadArmorInventoryFromDisk(creation.GetComponent<MenuActor>());
            // One click on next hair style is expected to pick Hairstyles[1], and one click on
            // previous skin tone to pick SkinTones[1], whose body and face sprites fill two armor
            // slots.
            Assert.Equal(creation.Hairstyles[1], saved.GetSlotOfArmorType(ArmorSlot.Hair).itemAsset);
            Assert.Equal(creation.SkinTones[1].body, saved.GetSlotOfArmorType(ArmorSlot.NakedChest).itemAsset);
            Assert.Equal(creation.SkinTones[1].face, saved.GetSlotOfArmorType(ArmorSlot.Face).itemAsset);
            CharacterSlot slot = Listed<CharacterSlot>("PanelCharSelect").Single();
            Assert.Equal("Ayla", Text(slot.nametag));
            Assert.NotNull(slot.sprite.sprite);

            Click(slot, "Select");
            Assert.Equal("Ayla", GameManager.Instance.PlayerName);
            Assert.True(title.PanelWorldSelect.activeSelf);

            Click("PanelWorldSelect/Back");
            Click(Listed<CharacterSlot>("PanelCharSelect").Single(), "Delete");
            Answer(true);
            // Deleting the character removes both its name key and the armor file.
            Assert.False(PlayerPrefs.HasKey("Player0"));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, GameManager.armorFileName)));
            Assert.Empty(Listed<CharacterSlot>("PanelCharSelect"));
        }

        [Fact]
        public void OptionsAreStoredAndApplied()
        {
            var system = Rewired.ReInput.players.GetSystemPlayer();
            // One frame with Menu held is expected to open the options element on top of the UI
            // stack.
            system.SetButton("Menu", true);
            EngineLoop.Step();
            system.SetButton("Menu", false);
            Transform options = ((UIElementOptions)UIManager.Instance.GetTopElement()).transform;

            Slider volume = options.Find("VolumeSFX").GetComponent<Slider>();
            volume.value = 0.5f;
            // A slider change is written to PlayerPrefs at once, without pressing Ok.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("VolumeSFX"));
            Resources.Load<AudioMixerGroup>("Audio/SFX").audioMixer.GetFloat("VolumeSFX", out float decibels);
            // -6.02 dB matches 20·log10(0.5), so the mixer is expected to get the slider value
            // converted to decibels.
            Assert.Equal(-6.02, decibels, 2);
            Click(options, "VolumeSFX/Decrease");            // the buttons move the slider, too
            // One Decrease from 0.5 is expected to reach minValue, and the next Increase to reach
            // 1, with the stored value following the slider each time.
            Assert.Equal((volume.minValue, volume.minValue), (volume.value, PlayerPrefs.GetFloat("VolumeSFX")));
            Click(options, "VolumeSFX/Increase");
            Assert.Equal((1f, 1f), (volume.value, PlayerPrefs.GetFloat("VolumeSFX")));

            Click(options, "Resolution/Decrease");
            Click(options, "Fullscreen/Increase");
            Click(options, "Fullscreen/Increase");
            Click(options, "Display/Increase");
            // Screen shake is checked as On before the click, so the click below switches it to
            // Off.
            Assert.Equal("On", Text(options.Find("Shake")));
            Click(options, "Shake/Increase");
            Assert.Equal("1600x900", Text(options.Find("Resolution")));
            Click(options, "Ok");
            // Screen.SetResolution takes effect later rather than at the call, so several frames
            // run before Screen is read.
            for (int i = 0; i < 8; i++)
                EngineLoop.Step();
            Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal(0, PlayerPrefs.GetInt("UnitySelectMonitor", -1));
            Assert.Equal(0, PlayerPrefs.GetInt("Screenshake"));
            Assert.Equal(Glade.Cameras.ScreenShake.Setting.Off, GameManager.SettingScreenshake);
            // Ok closes the options, so no element is left on the stack.
            Assert.Null(UIManager.Instance.GetTopElement());
        }

        [Fact]
        public void HelpOpensAndClosesAndTheLinksAndVersionShow()
        {
            var game = UIManager.Instance.Open(UIElement.Type.Game).GetComponent<UIElementGame>();
            // Hidden first so the assertion shows that opening Help is what makes the cursor
            // visible.
            Cursor.visible = false;
            Click(game, "PanelMain/Help");
            var help = (UIElementHelp)UIManager.Instance.GetTopElement();
            Assert.True(Cursor.visible);
            help.buttonOk.onClick.Invoke();
            EngineLoop.Step();
            // Unity's overloaded == reports a destroyed object as null, while Assert.Null would
            // still see the live C# reference.
            Assert.True(help == null);
            Assert.Equal(UIElement.Type.Game, UIManager.Instance.GetTopElement().type);
            Click(game, "PanelMain/Resume");
            Assert.Null(UIManager.Instance.GetTopElement());

            Click("PanelMain/Discord");
            Assert.Equal(SocialLinks.Discord, Application.lastOpenedURL);
            // The version label is Application.version prefixed with "v".
            Assert.Equal("v" + Application.version, Text(canvas.transform.Find("Copyright/Version")));
        }

        [Fact]
        public void QuitAsksFirstAndThenQuits()
        {
            Click("PanelMain/Quit");
            // Cancel must leave the quit flag unset, so only the later Ok requests the quit.
            Answer(false);
            Assert.False(EngineLoop.QuitRequested);
            Click("PanelMain/Quit");
            Answer(true);
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}
