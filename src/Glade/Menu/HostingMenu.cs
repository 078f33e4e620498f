/*
 * Host panel. Start shows the saved port (or 8000) and the upper-cased friend code. Host takes the
 * typed port and the current map seed and passes them, with online mode, to the server launcher.
 * The port shares its preference key with the join panel, so whichever port was used last prefills
 * both panels.
 */
using UnityEngine;
using TMPro;

namespace Glade.Menu
{
    public class HostingMenu : MonoBehaviour
    {

        public TMP_InputField inputServerName;

        public TMP_InputField inputPort;

        public TMP_InputField FriendCodeDisplay;

        private int port;
        private int seed;


        void Start()
        {
            port = PlayerPrefs.HasKey(UnityPlayerPrefs.ServerPort.ToString()) ? PlayerPrefs.GetInt(UnityPlayerPrefs.ServerPort.ToString()) : 8000;
            inputPort.SetTextWithoutNotify(port.ToString());
            FriendCodeDisplay.SetTextWithoutNotify(Client.GameManager.Instance.FriendCode.ToUpper());
        }

        public void Host()
        {
            // A port that is no number hosts nothing, and the panel stays.
            if (!int.TryParse(inputPort.text, out port)) { return; }
            gameObject.SetActive(false);
            Audio.AudioManager.Instance.PlaySoundByName("start game", 25, 1);
             // The seed is read at click time, so the launched server uses whatever seed the map
             // manager holds at that moment.
             seed =Map.Client.MapManager.Seed ;
            PlayerPrefs.SetInt(UnityPlayerPrefs.ServerPort.ToString(), port);

            ServerLauncher.Instance.PrepareProcess(new ServerLaunchOptions
            {
                networkMode = ServerNetworkMode.Online,
                port = port,
                seed=seed
            });
        }
    }
}
