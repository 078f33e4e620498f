using System;

namespace Neo
{
    /// <summary>
    /// The layer's settings from the command line.
    /// </summary>
    public static class Neo
    {
        public static class Args
        {
            /// <summary>
            /// The arguments read; null means the process's own command line (tests set their own).
            /// </summary>
            public static string[] Source;

            private static string[] All { get { return Source ?? Environment.GetCommandLineArgs(); } }

            public static bool IsProvided(string flag)
            {
                return Array.IndexOf(All, flag) >= 0;
            }

            /// <summary>
            /// The argument after the flag, or null.
            /// </summary>
            public static string Value(string flag)
            {
                int i = Array.IndexOf(All, flag);
                return i >= 0 && i + 1 < All.Length ? All[i + 1] : null;
            }

            public static string SteamId { get { return Value("-steamId"); } }
            public static string FriendCode { get { return Value("-friendCode"); } }
            public static string DisplayName { get { return Value("-displayName"); } }
            public static int Port { get { return int.Parse(Value("-neoPort")); } }
        }
    }
}

namespace Neo.IO
{
    // Imported by the game (Actors/Client/Player.cs) but no member of it is used: this makes the namespace exist.
    internal static class Anchor
    {
    }
}

namespace Neo.Extensions
{
    // Imported by the game (ConsumableItemAsset.cs) but no member of it is used: this makes the namespace exist.
    internal static class Anchor
    {
    }
}
