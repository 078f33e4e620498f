// Start program of the dedicated game server: builds its scene (the prefab Resources/Scenes/Server) and runs the frame loop.
using UnityEngine;

namespace ServerHost
{
    public static class Program
    {
        /// <summary>
        /// The master server's address when -masterIp / -masterPort are not given (host/Master's default port).
        /// </summary>
        public const string DefaultMasterIp = "127.0.0.1";
        public const int DefaultMasterPort = 8100;

        /// <summary>
        /// Instantiates the server scene; the game's own settings (-neoPort, -seed, -friendCode, -offline...)
        /// are read by its components from Neo.Neo.Args.
        /// </summary>
        public static GameObject BuildScene(string masterIp = DefaultMasterIp, int masterPort = DefaultMasterPort)
        {
            GameObject scene = Object.Instantiate(Resources.Load<GameObject>("Scenes/Server"));
            var master = scene.GetComponentInChildren<Glade.Server.MasterManager>();
            master.RemoteIp = masterIp;
            master.RemotePort = masterPort;
            return scene;
        }

        public static void Main(string[] args)
        {
            string masterPort = Neo.Neo.Args.Value("-masterPort");
            BuildScene(Neo.Neo.Args.Value("-masterIp") ?? DefaultMasterIp, masterPort == null ? DefaultMasterPort : int.Parse(masterPort));
            // Ctrl+C quits like closing the program: OnApplicationQuit saves the loaded chunks.
            System.Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Quit(); };
            EngineLoop.Run();
        }
    }
}
