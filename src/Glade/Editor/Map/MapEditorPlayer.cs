using System;
using Glade.Editor.UI;
using Glade.Map;
using Rewired;
using UnityEngine;

namespace Glade.Editor.Map
{
    /// <summary>
    /// The editor's input (Rewired player inputId): the axes "Cursor Horizontal"/"Cursor Vertical"
    /// move the cursor by world units per frame, "Place" and "Remove" act on the selected layer at
    /// the cursor (held, on every newly entered cell), "RotateClockwise" turns the tile, "Zoom" and
    /// "Pan Horizontal"/"Pan Vertical" drive the MapEditorCam.
    /// </summary>
    public class MapEditorPlayer : MonoBehaviour
    {
        public static MapEditorPlayer Instance;

        public MapEditorTileCursor tileCursor;
        public MapEditorCam cam;
        public int inputId;
        public Vector2 CursorPos;
        public int CurrentLayer;

        public TileAsset CurrentTile { get; private set; }
        public Action<Vector2Int> OnTileCursorMoved;

        public Vector2Int TileCursorPos
        {
            get { return new Vector2Int(Mathf.FloorToInt(CursorPos.x), Mathf.FloorToInt(CursorPos.y)); }
        }

        private Vector2Int tileCursorPosLast;
        private Player input;

        void Awake()
        {
            Instance = this;
            input = ReInput.players.GetPlayer(inputId);
            tileCursor.SetOwner(this);
        }

        public void SetCurrentTile(TileAsset asset)
        {
            CurrentTile = asset;
            tileCursor.SetTileAsset(asset);
            MapEditor.Instance.EnterPlacementMode(asset);
            tileCursor.CheckPlaceable(TileCursorPos);
        }

        void Update()
        {
            CursorPos += new Vector2(input.GetAxis("Cursor Horizontal"), input.GetAxis("Cursor Vertical"));
            bool moved = TileCursorPos != tileCursorPosLast;
            if (moved)
            {
                tileCursorPosLast = TileCursorPos;
                OnTileCursorMoved?.Invoke(TileCursorPos);
            }

            if (input.GetButtonDown("RotateClockwise") && CurrentTile != null)
            {
                tileCursor.Rotate(true);
                tileCursor.CheckPlaceable(TileCursorPos);
            }
            if ((input.GetButtonDown("Place") || input.GetButton("Place") && moved) && CurrentTile != null)
            {
                MapEditor.Instance.Place(CurrentTile, TileCursorPos, tileCursor.rotation, CurrentLayer);
                tileCursor.CheckPlaceable(TileCursorPos);
            }
            if (input.GetButtonDown("Remove") || input.GetButton("Remove") && moved)
            {
                MapEditor.Instance.Remove(TileCursorPos, CurrentLayer);
                if (CurrentTile != null)
                    tileCursor.CheckPlaceable(TileCursorPos);
            }

            float zoom = input.GetAxis("Zoom");
            if (zoom != 0)
                cam.Zoom(zoom);
            Vector2 pan = new Vector2(input.GetAxis("Pan Horizontal"), input.GetAxis("Pan Vertical"));
            if (pan != Vector2.zero)
                cam.Pan(pan);
        }
    }
}
