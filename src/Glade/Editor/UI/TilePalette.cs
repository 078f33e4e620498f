/*
 * Fills a container with one button per catalog tile showing its sprite, then hides its own
 * GameObject. Clicking a button logs the asset's name and makes that asset MapEditorPlayer's
 * current tile.
 */
using UnityEngine;
using UnityEngine.UI;
using Battlehub.UIControls;
using Glade.Editor.Map;

namespace Glade.Editor.UI {
    public class TilePalette : MonoBehaviour
    {        
        public GameObject ItemPrefab;
        public Transform Container;
        
        private void Start()
        {
            SetupTiles();
            // Deactivated only after the buttons exist, so the palette starts hidden but ready.
            gameObject.SetActive(false);
        }
                
        private void SetupTiles()
        {
            for (int i = 0; i < MapEditor.Instance.tileCatalog.Tiles.Count; i++)
            {
                var tileAsset = MapEditor.Instance.tileCatalog.Tiles[i];
                if (tileAsset == null) { continue; }

                GameObject go = Instantiate(ItemPrefab, Container);

                Button button = go.GetComponentInChildren<Button>();
                button.image.sprite = tileAsset.GetSprite();

                // tileAsset is declared inside the loop, so each lambda captures its own asset.
                button.onClick.AddListener(() => SelectItemAsset(tileAsset));

            }
        }

        private void SelectItemAsset(Glade.Map.TileAsset asset)
        {
            Debug.Log(asset.name);
            MapEditorPlayer.Instance.SetCurrentTile(asset);
        }
    }
}
