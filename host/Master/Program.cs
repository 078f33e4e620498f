// Start program of the master server: builds its scene (one GameObject with Glade.Master.NetworkManager) and runs the frame loop.
using UnityEngine;

namespace MasterHost
{
    public static class Program
    {
        /// <summary>
        /// The port the master listens on when -neoPort is not given.
        /// </summary>
        public const int DefaultPort = 8100;

        public static Glade.Master.NetworkManager BuildScene(int port)
        {
            var master = new GameObject("Master").AddComponent<Glade.Master.NetworkManager>();
            master.Port = port;
            return master;
        }

        public static void Main(string[] args)
        {
            BuildScene(Neo.Neo.Args.IsProvided("-neoPort") ? Neo.Neo.Args.Port : DefaultPort);
            EngineLoop.Run();
        }
    }
}
