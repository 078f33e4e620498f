// Stand-in for Steamworks.NET (Steamworks), the store's sign-in and licence check: the game must always be restarted through the store and sign-in always fails.
using System.Text;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static explicit operator AppId_t(uint value)
        {
            return new AppId_t(value);
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public static explicit operator ulong(CSteamID id)
        {
            return id.m_SteamID;
        }
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamAPI
    {
        /// <summary>Always true: the store is never running here, so the game must be restarted through it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            System.Console.WriteLine("[Steamworks] The game was not started through the store: it must be restarted through the store, so it quits (licence check).");
            return true;
        }

        /// <summary>Always false: no store client to sign in with.</summary>
        public static bool Init()
        {
            return false;
        }

        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
        }
    }

    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(0);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return "";
        }

        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            return false;
        }
    }
}
