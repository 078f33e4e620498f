/// <summary>
/// Two server network modes; Offline is value 0, so it is the default.
/// </summary>
public enum ServerNetworkMode
{
    Offline,
    Online,
}
