using Glade.Editor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.Editor.Map
{
    /// <summary>
    /// One row of the layer list: a click selects its layer for placing and highlights the row.
    /// </summary>
    public class MapEditorLayerUI : MonoBehaviour
    {
        public Text label;
        public Image background;
        public Color normalColor = Color.white;
        public Color selectedColor = Color.yellow;

        public int Layer { get; private set; }

        void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(SelectLayerAction);
        }

        public void SetLayer(int layer)
        {
            Layer = layer;
            label.text = MapEditor.Instance.map.Layers[layer];
        }

        public void SelectLayerAction()
        {
            background.color = selectedColor;
            MapEditorPlayer.Instance.CurrentLayer = Layer;
            MapEditorUIManager.Instance.NotifySelectedLayerChanged(Layer);
        }

        public void ResetBackgroundColor()
        {
            background.color = normalColor;
        }
    }
}
