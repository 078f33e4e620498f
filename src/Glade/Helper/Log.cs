/*
 * Static logging helpers that prefix each message with its level and send it to the Unity console,
 * the on-screen ScreenLog, or both. Each one-argument overload forwards with Output.All, and the
 * two-argument versions do the work. On screen only, warnings are tinted orange and errors red
 * with rich-text color tags.
 */
namespace Glade.Helper
{
    public static class Log
    {
        public static void Info(object message)
        {
            Info(message, Output.All);
        }

        public static void Info(object message, Output output)
        {
            message = "[Log | Info] " + message;
            if (output == Output.Console || output == Output.All)
            {
                UnityEngine.Debug.Log(message);
            }

            if (output == Output.Screen || output == Output.All)
            {
                // Screen output is silently dropped while no ScreenLog has woken. The trailing
                // newline matters because ScreenLog trims its text one line at a time.
                if (ScreenLog.Instance != null)
                {
                    ScreenLog.Instance.Log(message + "\n");
                }
            }
        }

        public static void Warn(object message)
        {
            Warn(message, Output.All);
        }

        public static void Warn(object message, Output output)
        {
            message = "[Log | Warn] " + message;
            if (output == Output.Console || output == Output.All)
            {
                UnityEngine.Debug.LogWarning(message);
            }
            if (output == Output.Screen || output == Output.All)
            {
                if (ScreenLog.Instance != null)
                {
                    ScreenLog.Instance.Log("<color=orange>" + message + "</color>" + "\n");
                }
            }
        }

        public static void Error(object message)
        {
            Error(message, Output.All);
        }

        public static void Error(object message, Output output)
        {
            message = "[Log | Error] " + message;
            if (output == Output.Console || output == Output.All)
            {
                UnityEngine.Debug.LogError(message);
            }
            if (output == Output.Screen || output == Output.All)
            {
                if (ScreenLog.Instance != null)
                {
                    ScreenLog.Instance.Log("<color=red>" + message + "</color>" + "\n");
                }
            }
        }

        /// <summary>
        /// Values are compared by equality, not as flags, so All (3) is its own case, and None
        /// matches neither test and writes nothing.
        /// </summary>
        public enum Output
        {
            None = 0,
            Console = 1,
            Screen = 2,
            All = 3
        }
    }
}
