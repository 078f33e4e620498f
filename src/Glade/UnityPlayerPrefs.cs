namespace Glade
{
    /// <summary>
    /// The comment on each member names the type stored under that key.
    /// </summary>
    public enum UnityPlayerPrefs
    {
        ServerIpAddress, // string
        ServerPort, // int
        FriendCode, // int
        Seed, // string
        PUID, // string - Player User Id, GUID
    }
}
