// Stand-in for Unity's Application (UnityEngine): data folders, frame rate and Quit.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>UNITY_PERSISTENT_DATA_PATH if set, else ~/.local/share/Glade/&lt;entry assembly name&gt;.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Glade", Assembly.GetEntryAssembly()?.GetName().Name ?? "Player");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Always "1.0" in this stub, while Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The last URL given to OpenURL (nothing is opened).</summary>
        public static string lastOpenedURL { get; private set; }

        public static void Quit() => EngineLoop.QuitRequested = true;

        public static void OpenURL(string url) => lastOpenedURL = url;

        /// <summary>
        /// This stub leaves the body empty, so stack trace settings are ignored, unlike Unity.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
        }
    }
}
