// Start program of the map editor: builds its scene (the editor, its cursor, input, camera and UI from Resources/Editor/MapEditorScene) and runs the frame loop.
using Glade.Editor.Map;
using UnityEngine;

namespace EditorHost
{
    public static class Program
    {
        /// <summary>
        /// The editor scene; its first frame makes the empty map, the layer rows, the palette and the tree.
        /// </summary>
        public static GameObject BuildScene()
        {
            return Object.Instantiate(Resources.Load<GameObject>("Editor/MapEditorScene"));
        }

        /// <summary>
        /// -map &lt;title&gt; opens a saved map of StreamingAssets/CustomMaps.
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
