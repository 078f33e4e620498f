// Stand-in for Unity's LayerMask (UnityEngine): a layer bit mask and the project's layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers and the project's layers. Layers 10 (Actor) and 12 (Wall) form the
        // mask 5120 of the NPC line-of-sight rays: they see actors and are blocked by walls.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "Actor", "KnockBackActor", "Wall", "Interactable"
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>Layer index of a layer name, or -1 if no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
        }
    }
}
