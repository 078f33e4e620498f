/*
 * Single component holding the local Steam user's ID and display name, filled once in Start when
 * Steam reports itself initialized; otherwise they stay 0 and null. It can also send a game invite
 * to a friend.
 */
using UnityEngine;

public class Steam : MonoBehaviour
{
    private static Steam instance;
    public static Steam Instance
    {
        get { return instance; }
    }

    public string DisplayName { get; private set; }
    public ulong SteamID { get; private set; }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        // Reading Initialized creates a SteamManager object if none exists yet.
        if (SteamManager.Initialized)
        {
            GetUserData();
        }
    }

    private void GetUserData()
    {
        SteamID = (ulong)Steamworks.SteamUser.GetSteamID();
        DisplayName = Steamworks.SteamFriends.GetPersonaName();
        Debug.LogWarning($"Steam DisplayName: {DisplayName}");
        Debug.LogWarning($"Steam ID: {SteamID}");
    }

    public void InviteFriend(Steamworks.CSteamID id)
    {
        Steamworks.SteamFriends.InviteUserToGame(id, "");
    }
}
