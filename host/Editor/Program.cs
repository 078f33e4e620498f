// Start program of the map editor: builds its scene (the editor, its cursor, input, camera and UI from Resources/Editor/MapEditorScene) and runs the frame loop.
using System.IO;
using System.Linq;
using System.Reflection;
using Glade.Editor.Map;
using UnityEngine;

namespace EditorHost
{
    public static class Program
    {
        /// <summary>
        /// The editor scene; its first frame makes the empty map, the layer rows, the palette and the tree.
        /// Maps are saved into and loaded from the project's src/StreamingAssets/CustomMaps (set by this program's build).
        /// </summary>
        public static GameObject BuildScene()
        {
            GameObject scene = Object.Instantiate(Resources.Load<GameObject>("Editor/MapEditorScene"));
            string streamingAssets = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "StreamingAssets").Value;
            MapEditor.Instance.mapsFolder = Path.Combine(streamingAssets, "CustomMaps");
            return scene;
        }

        /// <summary>
        /// -map &lt;title&gt; opens a saved map of src/StreamingAssets/CustomMaps.
        /// </summary>
        public static void Main(string[] args)
        {
            BuildScene();
            EngineLoop.Step();
            string title = Neo.Neo.Args.Value("-map");
            if (title != null)
                MapEditor.Instance.Load(title);
            EngineLoop.Run();
        }
    }
}
