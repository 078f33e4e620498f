/*
 * Four corner markers outline the shovel's area, tinted with goodColor or badColor. SetOwner
 * subscribes to the map's shovel-mode events. Entering shovel mode hooks CheckShovelable to the
 * owner's cursor-moved event, and leaving the mode unhooks it. CheckShovelable asks the shovel
 * asset about the position, colours the shared material and sets placeable, which Update reads to
 * pulse the corners. SetShovelAsset must run before CheckShovelable, since it creates the material
 * copy.
 */
using UnityEngine;
using Glade.Map;
using Glade.Map.Client;
using Glade.Items;
using Glade.Placeables;

namespace Glade.UI
{
    public class ShovelCursor : MonoBehaviour
    {
        public Transform TopLeftCursor;
        public Transform TopRightCursor;
        public Transform BottomLeftCursor;
        public Transform BottomRightCursor;

        public Transform ShadowParent;

        public Material CursorMaterial;
        private Material shadowMaterialInstance;

        public Color goodColor;
        public Color badColor;


        public float offset;                // Offset of the cursors to the origin
        public float maxOffset;
        public float minOffset;
        public float speed;                 // Speed of fluctuation

        private bool placeable = false;
        public Placeables.ShovelItemAsset shovelItemAsset;

        public Actors.Client.Player Owner { get; private set; }

        public void Update()
        {
            if (placeable)
            {
                // Fluctuate the offset of the cursor to the center over time

                float deltaOffset = (Mathf.Sin(Time.time * speed) * 0.5f + 0.5f) * (maxOffset - minOffset);
                // Sin * 0.5 + 0.5 stays in 0..1, so the offset swings between minOffset and
                // maxOffset; with min 0.1, max 0.3 and the sine at 1, it is 0.3. Each corner moves
                // outward along its diagonal from a 1 by 1 square.
                Vector2 _offset = new Vector2(minOffset + deltaOffset, minOffset + deltaOffset);
                BottomLeftCursor.localPosition = Vector2.zero + new Vector2(-1, -1) * _offset;
                TopLeftCursor.localPosition = new Vector2(0, 1) + new Vector2(-1, 1) * _offset;
                TopRightCursor.localPosition = new Vector2(1, 1) + new Vector2(1, 1) * _offset;
                BottomRightCursor.localPosition = new Vector2(1, 0) + new Vector2(1, -1) * _offset;
            }
        }
       
        public void SetOwner(Actors.Client.Player owner)
        {
            // OnDestroy removes these handlers again and reads MapManager.Instance to do so.
            MapManager.Instance.OnEnterShovelMode += EnterShovelMode;
            MapManager.Instance.OnExitShovelMode += ExitShovelMode;

            Owner = owner;
        }

        public void SetShovelAsset(ShovelItemAsset shovelAsset)
        {
            shovelItemAsset = shovelAsset;

            // The corners sit on the ShovelSize rectangle with the bottom-left on the origin, so a
            // size of (2, 3) gives (0,3), (2,3) and (2,0).
            BottomLeftCursor.localPosition = Vector2.zero;
            TopLeftCursor.localPosition = new Vector2(0, shovelItemAsset.ShovelSize.y);
            TopRightCursor.localPosition = new Vector2(shovelItemAsset.ShovelSize.x, shovelItemAsset.ShovelSize.y);
            BottomRightCursor.localPosition = new Vector2(shovelItemAsset.ShovelSize.x, 0f);

            if (shadowMaterialInstance == null)
            {
                // A single copy of CursorMaterial is made once and shared by all four corners, so
                // one colour change tints them together without altering the material asset.
                shadowMaterialInstance = Instantiate(CursorMaterial);
                BottomLeftCursor.GetComponent<Renderer>().material = shadowMaterialInstance;
                TopLeftCursor.GetComponent<Renderer>().material = shadowMaterialInstance;
                TopRightCursor.GetComponent<Renderer>().material = shadowMaterialInstance;
                BottomRightCursor.GetComponent<Renderer>().material = shadowMaterialInstance;
            }
        }

        private void OnDestroy()
        {
            MapManager.Instance.OnEnterShovelMode -= EnterShovelMode;
            MapManager.Instance.OnExitShovelMode -= ExitShovelMode;
        }

        private void EnterShovelMode(ShovelItemAsset shovelItem)
        {
            // Owner is read here, so SetOwner must run before shovel mode starts.
            Owner.OnShovelCursorMoved += CheckShovelable;
        }

        private void ExitShovelMode()
        {
            Owner.OnShovelCursorMoved -= CheckShovelable;
        }
        
        public void CheckShovelable(Vector2Int pos)
        {
            // Run through 1x1 size cursor
            if (shovelItemAsset.CheckShovelable(pos))
            {
                shadowMaterialInstance.color = goodColor;
                placeable = true;
            }
            else
            {
                shadowMaterialInstance.color = badColor;
                placeable = false;
            }
        }
    }
}
