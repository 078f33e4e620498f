// Start program of the game client: builds the Title scene from src/Resources (and each scene the game loads later) and runs the frame loop.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ClientHost
{
    public static class Program
    {
        /// <summary>
        /// The master server's address when -masterIp / -masterPort are not given (the master host's default port).
        /// </summary>
        public const string DefaultMasterIp = "127.0.0.1";
        public const int DefaultMasterPort = 8100;

        static bool withSteam;

        /// <summary>
        /// The Title scene. Users get it with the Steam object, whose licence check quits at the first frame;
        /// tests build it without that object. Returns the title canvas (UIElementTitle and its panels).
        /// </summary>
        public static GameObject BuildTitleScene(bool withSteam)
        {
            Program.withSteam = withSteam;
            SceneManager.sceneLoadRequested -= OnSceneLoad;
            SceneManager.sceneLoadRequested += OnSceneLoad;
            GameObject canvas = BuildScene("Title").Find(root => root.name == "Canvas");
            Glade.Client.MasterManager.Instance.RemoteIp = Neo.Neo.Args.Value("-masterIp") ?? DefaultMasterIp;
            Glade.Client.MasterManager.Instance.RemotePort = Neo.Neo.Args.IsProvided("-masterPort") ? int.Parse(Neo.Neo.Args.Value("-masterPort")) : DefaultMasterPort;
            return canvas;
        }

        /// <summary>
        /// Instantiates src/Resources/Scenes/&lt;name&gt;.json inactive and makes each child a root object, in order, as a
        /// scene's objects are: each wakes as it is detached, and DontDestroyOnLoad applies to it alone.
        /// </summary>
        public static List<GameObject> BuildScene(string name)
        {
            var roots = new List<GameObject>();
            GameObject prefab = Resources.Load<GameObject>("Scenes/" + name);
            if (prefab == null)
            {
                Debug.LogWarning("No data for the scene " + name + " (src/Resources/Scenes/" + name + ".json).");
                return roots;
            }
            prefab.SetActive(false);
            GameObject scene = Object.Instantiate(prefab);
            for (int i = 0; i < scene.transform.childCount; i++)
                roots.Add(scene.transform.GetChild(i).gameObject);
            roots.RemoveAll(root => root.name == "Steam" && !withSteam);
            foreach (GameObject root in roots)
                root.transform.SetParent(null, false);
            Object.DestroyImmediate(scene);
            return roots;
        }

        static void OnSceneLoad(string name)
        {
            if (name == "Title")
                BuildTitleScene(withSteam);
            else
                BuildScene(name);
        }

        public static void Main(string[] args)
        {
            BuildTitleScene(true);
            EngineLoop.Run();
        }
    }
}
