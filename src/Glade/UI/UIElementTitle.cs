/*
 * Title-screen menu that switches groups of panels on and off and routes the player through
 * character and world choice into a game. The mode passed to ShowCharSelect(bool) is kept and
 * later decides where CharacterSelected goes (the multiplayer panel or the world list) and what
 * WorldSelected does (the host panel or an offline server launch). World and character deletion
 * remove saved data from disk or PlayerPrefs, then toggle the matching panel off and on so its
 * contents rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Glade.UI;
using System.IO;
using Glade.Client;
using Rewired;
using TMPro;
using System.Collections;
using Glade.Map;
using Glade.Actors;
using Glade.Map.Client;
using Glade.Audio;
using Glade.Map.Server;

namespace Glade.UI
{
    public class UIElementTitle : UIElement
    {

        public GameObject Logo;
        public GameObject Copyright;
        public GameObject PanelIntro;
        public GameObject PanelMain;
        public GameObject PanelMulti;
        public GameObject PanelCharSelect;
        public GameObject PanelCharCreate;
        public GameObject PanelHost;
        public GameObject PanelConnect;
        public GameObject PanelBetaEnded;
        public GameObject PanelWorldSelect;
        public GameObject PanelWorldCreate;

        /// <summary>
        /// Set by ShowCharSelect(bool); read by CharacterSelected, WorldSelected, CreateCharacter
        /// and the parameterless ShowCharSelect.
        /// </summary>
        bool multiplayer;

        protected override void Awake()
        {

            base.Awake();

            // The menu starts on the main panel with the listed sub-panels hidden.
            ShowMain();

        }

        public void ShowBetaEnded()
        {
            PanelIntro.SetActive(false);
            PanelMain.SetActive(false);
            Logo.SetActive(true);
            PanelBetaEnded.SetActive(true);
        }

        public void ShowIntro()
        {
            PanelMain.SetActive(false);
            PanelIntro.SetActive(true);
            Logo.SetActive(true);
            Copyright.SetActive(true);
        }

        public void ShowMain()
        {
            PanelIntro.SetActive(false);
            PanelCharCreate.SetActive(false);
            PanelCharSelect.SetActive(false);
            PanelWorldCreate.SetActive(false);
            PanelWorldSelect.SetActive(false);
            PanelConnect.SetActive(false);
            PanelHost.SetActive(false);
            PanelMulti.SetActive(false);

            PanelMain.SetActive(true);
            Logo.SetActive(true);
            Copyright.SetActive(true);
        }

        public void ShowMulti()
        {
            PanelCharSelect.SetActive(false);
            PanelHost.SetActive(false);
            PanelConnect.SetActive(false);

            PanelMulti.SetActive(true);
        }

        public void ShowCharSelect(bool multiplayer)
        {
            this.multiplayer = multiplayer;

            PanelMain.SetActive(false);
            PanelMulti.SetActive(false);
            PanelWorldSelect.SetActive(false);
            PanelCharCreate.SetActive(false);

            PanelCharSelect.SetActive(true);
            Logo.SetActive(false);
            Copyright.SetActive(false);
        }

        /// <summary>
        /// Returns to character selection in whatever mode was last stored.
        /// </summary>
        public void ShowCharSelect()
        {
            ShowCharSelect(multiplayer);
        }

        public void ShowCharCreate()
        {
            PanelCharSelect.SetActive(false);
            PanelCharCreate.SetActive(true);
        }

        public void ShowWorldSelect()
        {
            PanelCharSelect.SetActive(false);
            PanelWorldCreate.SetActive(false);
            PanelMulti.SetActive(false);
            PanelHost.SetActive(false);
            PanelWorldSelect.SetActive(true);
        }

        public void ShowWorldCreate()
        {
            PanelWorldSelect.SetActive(false);
            PanelWorldCreate.SetActive(true);
        }

        public void ShowHost()
        {
            PanelMulti.SetActive(false);
            PanelWorldSelect.SetActive(false);
            PanelHost.SetActive(true);
        }

        public void ShowConnect()
        {
            PanelMulti.SetActive(false);
            PanelConnect.SetActive(true);
        }

        public void CreateWorld(WorldCreate worldCreate)
        {
            worldCreate.Create();
            ShowWorldSelect();
        }

        public void DeleteWorld(int seed)
        {
            // Each world is a folder named by its seed under persistentDataPath/map, the same
            // layout WorldSelection reads.
            string mapPath = Path.Combine(Application.persistentDataPath, "map", seed.ToString());

            if (!Directory.Exists(mapPath))
            {
                Debug.LogError("UIElementTitle::Deleteworld: " + mapPath + " does not exist.");
                return;
            }

            // The recursive delete removes the world's files along with the folder.
            Directory.Delete(mapPath, true);

            Analytics.CustomEvent("Delete World");

            StartCoroutine(RefreshWorldSelect());
        }

        /// <summary>
        /// Deactivating and reactivating the panel fires OnDisable and OnEnable on its components,
        /// which is how a list built in those handlers gets rebuilt.
        /// </summary>
        IEnumerator RefreshWorldSelect()
        {
            PanelWorldSelect.SetActive(false);
            PanelWorldSelect.SetActive(true);
            yield return null;
        }

        public void WorldSelected(int seed)
        {
            // The seed is registered with the client MapManager before either branch, so hosting
            // and offline play both use it.
            Map.Client.MapManager.SetSeed(seed);

            if (multiplayer)
            {
                ShowHost();
            }
            else
            {
                PanelWorldSelect.SetActive(false);
                // Offline single player: the world list is hidden and a local server process is
                // prepared in Offline mode with this seed.
                ServerLauncher.Instance.PrepareProcess(new ServerLaunchOptions()
                {
                    networkMode = ServerNetworkMode.Offline,
                    seed = seed
                });
                AudioManager.Instance.PlaySoundByName("start game", 25f, 1);
            }
        }

        public void CreateCharacter(TMP_InputField input)
        {
            string charName = input.text;
            // A blank or whitespace-only name becomes "Player".
            if(string.IsNullOrWhiteSpace(charName)) { charName = "Player"; }
            // The name is always saved under the key Player0, whatever index CharacterSelected
            // later reads.
            PlayerPrefs.SetString("Player0", charName);

            Analytics.CustomEvent("New Charakter");

            ShowCharSelect(multiplayer);
        }
        
        public void DeleteCharacter(int index)
        {
            // Besides the slot's own name key, the PUID key and the inventory, armor and recipe
            // files are deleted whatever the index.
            PlayerPrefs.DeleteKey("Player" + index);
            PlayerPrefs.DeleteKey(UnityPlayerPrefs.PUID.ToString());
            GameManager.Instance.DeleteFile(GameManager.inventoryFileName);
            GameManager.Instance.DeleteFile(GameManager.armorFileName);
            GameManager.Instance.DeleteFile(GameManager.unlockedRecipesFileName);
            Analytics.CustomEvent("Delete Charakter");

            StartCoroutine(RefreshCharSelect());
        }

        public void CharacterSelected(int index)
        {
            // Names are stored under "Player" followed by the slot index, matching
            // DeleteCharacter.
            string charName = PlayerPrefs.GetString("Player" + index);
            GameManager.Instance.PlayerName = charName;

            if (multiplayer)
            {
                ShowMulti();
            }
            else
            {
                ShowWorldSelect();
            }
        }

        IEnumerator RefreshCharSelect()
        {
            PanelCharSelect.SetActive(false);
            PanelCharSelect.SetActive(true);
            yield return null;
        }

        public void Settings()
        {
            UIManager.Instance.Open(UIElement.Type.Options);
        }

        public void QuitGame()
        {
            // Application.Quit runs only after the user confirms.
            UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>().Set(UIConfirmType.Confirm, "<color=white>Do you really want to quit?</color>", () =>
            {
                Application.Quit();
            });
        }
    }
}
