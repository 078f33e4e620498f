using System;

namespace Neo.Logging
{
    /// <summary>
    /// Log lines by level. Headless programs write to the console, the others to the engine's log;
    /// every line is also raised through OnMessage (the on-screen log).
    /// </summary>
    public static class Logger
    {
        public static bool isHeadlessMode;

        public static event Action<object> OnMessage;

        public static void Info(string message) { Write("Info", message); }
        public static void Error(string message) { Write("Error", message); }
        public static void Warning(string message) { Write("Warning", message); }
        public static void Debug(string message) { Write("Debug", message); }
        public static void Net(string message) { Write("Net", message); }

        private static void Write(string level, string message)
        {
            string line = "[" + level + "] " + message;
            if (isHeadlessMode)
                Console.WriteLine(line);
            else if (level == "Error")
                UnityEngine.Debug.LogError(line);
            else if (level == "Warning")
                UnityEngine.Debug.LogWarning(line);
            else
                UnityEngine.Debug.Log(line);
            OnMessage?.Invoke(line + "\n");
        }
    }
}
