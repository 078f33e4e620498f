/*
 * Info panel that, on Awake, shows the game's friend code and the current map seed in two text
 * fields without firing their change callbacks.
 */
using UnityEngine;
using TMPro;
using Glade.Client;
using Neo.Networking;

namespace Glade.Menu
{
    public class ServerInfoMenu : MonoBehaviour
    {

        public TMP_InputField inputFriendCode;
        public TMP_InputField inputSeed;
        void Awake()
        {
            inputFriendCode.SetTextWithoutNotify(GameManager.Instance.FriendCode);
            inputSeed.SetTextWithoutNotify(Map.Client.MapManager.Seed.ToString());
        }

    }
}
