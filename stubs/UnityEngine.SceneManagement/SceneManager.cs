// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): a scene load unloads the scene and asks the host to build the new one.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Raised at the end of the frame in which LoadScene was called, after the objects of the old scene
        /// (all but DontDestroyOnLoad ones) were destroyed; the host builds the named scene.</summary>
        public static event Action<string> sceneLoadRequested;

        /// <summary>The name given to the last LoadScene call.</summary>
        public static string lastLoadedScene { get; private set; }

        public static void LoadScene(string sceneName)
        {
            lastLoadedScene = sceneName;
            EngineLoop.pendingScene = sceneName;
        }

        internal static void RaiseLoad(string sceneName) => sceneLoadRequested?.Invoke(sceneName);
    }
}
