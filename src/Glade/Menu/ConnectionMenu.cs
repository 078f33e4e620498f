/*
 * Join panel. Start fills its three fields from saved player preferences, falling back to this
 * machine's local IP, port 8000 and an empty friend code. Connect passes a direct address and port
 * to the client network manager, while ConnectFriendCode hands the friend code to the master
 * connection. Each of them hides the panel, plays the start sound and saves what was typed for the
 * next Start.
 */
using UnityEngine;
using TMPro;
using Glade.Client;
using Neo.Networking;

namespace Glade.Menu
{
    public class ConnectionMenu : MonoBehaviour
    {

        public TMP_InputField inputIpAddress;
    
        public TMP_InputField inputPort;

        public TMP_InputField inputFriendCode;

        private string ipAddress;
        private int port;
        private string friendCode;

        void Start()
        {
            ipAddress = PlayerPrefs.HasKey(UnityPlayerPrefs.ServerIpAddress.ToString()) ? PlayerPrefs.GetString(UnityPlayerPrefs.ServerIpAddress.ToString()) : HolePunch.GetLocalIPAddress();
            port = PlayerPrefs.HasKey(UnityPlayerPrefs.ServerPort.ToString()) ? PlayerPrefs.GetInt(UnityPlayerPrefs.ServerPort.ToString()) : 8000;
            friendCode = PlayerPrefs.HasKey(UnityPlayerPrefs.FriendCode.ToString()) ? PlayerPrefs.GetString(UnityPlayerPrefs.FriendCode.ToString()) : "";
        
            // SetTextWithoutNotify shows the values without firing the fields' change callbacks.
            inputIpAddress.SetTextWithoutNotify(ipAddress);
            inputPort.SetTextWithoutNotify(port.ToString());
            inputFriendCode.SetTextWithoutNotify(friendCode);
        }

        public void Connect()
        {
            // A port that is no number connects nowhere.
            if (!int.TryParse(inputPort.text, out port)) { return; }
            // The panel is hidden only after the port has parsed, so a bad port leaves it open for
            // correction.
            gameObject.SetActive(false);
            Audio.AudioManager.Instance.PlaySoundByName("start game", 25, 1);
            ipAddress = inputIpAddress.text;
        
            PlayerPrefs.SetString(UnityPlayerPrefs.ServerIpAddress.ToString(), ipAddress);
            PlayerPrefs.SetInt(UnityPlayerPrefs.ServerPort.ToString(), port);

            // The target address and port are written to the client network manager before its
            // Connect is called.
            NetworkManager.Instance.RemoteIp = ipAddress;
            NetworkManager.Instance.RemotePort = port;
            NetworkManager.Instance.Connect();
        }

        public void ConnectFriendCode()
        {
            gameObject.SetActive(false);
            Audio.AudioManager.Instance.PlaySoundByName("start game", 25, 1);
            // The text goes through unchecked, an empty string included.
            friendCode = inputFriendCode.text;
            PlayerPrefs.SetString(UnityPlayerPrefs.FriendCode.ToString(), friendCode);

            MasterManager.Instance.ConnectByFriendCode(friendCode);
        }

    }
}
