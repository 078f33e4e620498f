/*
 * Previews where a tile will go. Four corner markers frame the tile's footprint, and a rendered
 * preview mesh shows the tile, tinted with goodColor or badColor. Setup stores the owner and
 * subscribes to placement-mode events, so that entering the mode hooks CheckPlaceable to the
 * owner's tile-cursor event. SetTileAsset and Rotate rebuild the preview and the corners.
 * CheckPlaceable tests the footprint and lifts the cursor above the highest blocking layer, and
 * Update pulses the corners while placement is allowed. SetTileAsset must run first.
 */
using UnityEngine;
using Glade.Actors.Client;
using Glade.Map.Client;
using Glade.Map;

namespace Glade.UI
{
    public class TileCursor : MonoBehaviour
    {
        public Transform TopLeftCursor;
        public Transform TopRightCursor;
        public Transform BottomLeftCursor;
        public Transform BottomRightCursor;

        public Transform ShadowParent;

        public Material shadowMaterial;
        private Material shadowMaterialInstance;

        public GameObject shadow;
        private TileAsset tileAsset;

        public Color goodColor;
        public Color badColor;

        public float offset; // Offset of the cursors to the origin
        public float maxOffset;
        public float minOffset;
        public float speed;

        public bool placeable = false;

        public Transform highlightParent;

        public TileRotation rotation;
        public GameObject RotationIndicator;

        public Player Owner { get; private set; }

        public void SetTileAsset(TileAsset tileAsset)
        {
            RotationIndicator.SetActive(tileAsset.Rotatable);
            // A new asset starts at TileRotation.Down, and the rotation indicator shows only for
            // rotatable assets.
            rotation = TileRotation.Down;
            
            if(shadow != null)
                Destroy(shadow);
            
            this.tileAsset = tileAsset;
            
            BottomLeftCursor.localPosition = Vector2.zero;
            TopLeftCursor.localPosition = new Vector2(0, tileAsset.colliderBlock.y);
            TopRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, tileAsset.colliderBlock.y);
            BottomRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, 0f);

            // The preview comes from a short-lived TileClient built from the asset, and its
            // RenderPreview object becomes the new shadow.
            Tile tile = new TileClient(tileAsset);
	    
			shadow = tile.RenderPreview();

			// Parenting keeps the world position; the next line then uses that world x and y as
			// local x and y and sets local z to 0.
			shadow.transform.SetParent(ShadowParent, true);

			shadow.transform.localPosition = new Vector3(shadow.transform.position.x, shadow.transform.position.y, 0f);

			// The material copy is made once and reused across assets; only its texture changes,
			// to the current tileset, on each call. Wall assets keep the material their preview
			// renders with.
			if(shadowMaterialInstance == null)
            {
				shadowMaterialInstance = Instantiate(shadowMaterial);
                if(!(tileAsset is TileAssetWall))
                    shadow.GetComponent<Renderer>().material = shadowMaterialInstance;
            }

			shadowMaterialInstance.mainTexture = tileAsset.tileset.Texture;

            if(!(tileAsset is TileAssetWall))
                shadow.GetComponent<MeshRenderer>().material = shadowMaterialInstance;
        }

        public void Rotate(bool clockwise)
        {
            if(!tileAsset.Rotatable)
                return;

            // The rotation advances first, so the collider block, corners and preview below all
            // use the new value.
            rotation = tileAsset.GetNextRotation(rotation, clockwise);
            if(shadow != null)
                Destroy(shadow);

            // The corners follow the rotated footprint: a rotated block of (1, 2) puts them at
            // (0,2), (1,2) and (1,0).
            Vector2Int colliderSize = tileAsset.GetRotatedColliderBlock(rotation);

            BottomLeftCursor.localPosition = Vector2.zero;
            TopLeftCursor.localPosition = new Vector2(0,  colliderSize.y);
            TopRightCursor.localPosition = new Vector2(colliderSize.x,  colliderSize.y);
            BottomRightCursor.localPosition = new Vector2(colliderSize.x,  0f);

            Tile tile = new TileClient(tileAsset);
            tile.rotation = rotation;
	    
			shadow = tile.RenderPreview();

			shadow.transform.SetParent(ShadowParent, true);

			shadow.transform.localPosition = new Vector3(shadow.transform.position.x, shadow.transform.position.y, 0f);

			if(shadowMaterialInstance == null)
            {
				shadowMaterialInstance = Instantiate(shadowMaterial);
                if(!(tileAsset is TileAssetWall))
                    shadow.GetComponent<Renderer>().material = shadowMaterialInstance;
            }

			shadowMaterialInstance.mainTexture = tileAsset.tileset.Texture;

            if(!(tileAsset is TileAssetWall))
                shadow.GetComponent<MeshRenderer>().material = shadowMaterialInstance;
        }

        public void Update()
        {
            if (placeable)
            {
                Vector2Int colliderSize = tileAsset.GetRotatedColliderBlock(rotation);

                // Sin plus 0.5 runs from -0.5 to 1.5, so the offset ranges from minOffset - 0.5 *
                // (max - min) to minOffset + 1.5 * (max - min), pushing each corner along its
                // diagonal.
                float deltaOffset = (Mathf.Sin(Time.time * speed) + 0.5f) * (maxOffset - minOffset);
                Vector2 _offset = new Vector2(minOffset + deltaOffset, minOffset + deltaOffset);
                BottomLeftCursor.localPosition = Vector2.zero + new Vector2(-1, -1) * _offset;
                TopLeftCursor.localPosition = new Vector2(0,  colliderSize.y) + new Vector2(-1, 1) * _offset;
                TopRightCursor.localPosition = new Vector2(colliderSize.x,  colliderSize.y) + new Vector2(1, 1) * _offset;
                BottomRightCursor.localPosition = new Vector2(colliderSize.x,  0f) + new Vector2(1, -1) * _offset;
            }
        }
        
        public void Setup(Player owner)
        {
            Owner = owner;
            // Each call moves highlightParent by this fixed step along local z, so calling Setup
            // again moves it again.
            highlightParent.localPosition = highlightParent.localPosition + new Vector3(0,0, -0.015999999f);

            MapManager.Instance.OnEnterPlacementMode += EnterPlacementMode;
            MapManager.Instance.OnExitPlacementMode += ExitPlacementMode;
        }

        private void OnDestroy()
        {
            MapManager.Instance.OnEnterPlacementMode -= EnterPlacementMode;
            MapManager.Instance.OnExitPlacementMode -= ExitPlacementMode;
        }

        private void EnterPlacementMode(TileAsset asset)
        {
            Owner.OnTileCursorMoved += CheckPlaceable;
        }

        private void ExitPlacementMode()
        {
            Owner.OnTileCursorMoved -= CheckPlaceable;
        }

        public void CheckPlaceable(Vector2Int pos)
        {
            bool placeable = true;

            int maxLayer = 0;
            Vector2Int colliderSize = tileAsset.GetRotatedColliderBlock(rotation);
            
            Chunk lastChunk = null;

            // Run through tile placement size
            for (int i = 0; i < colliderSize.x; i++)
            {
                // Tiles are checked column by column with pos as the bottom-left, so a 2 by 2
                // footprint at (10, 5) checks (10,5), (10,6), (11,5) and (11,6).
                for (int j = 0; j < colliderSize.y; j++)
                {

                    Vector2Int _pos = pos;
                    _pos.x += i;
                    _pos.y += j;

                    BlockingMaskTile testBlockingMaskTile = MapManager.Instance.map.GetBlockingMaskTile(_pos);

                    // Positions with no blocking-mask tile are skipped and don't block placement.
                    if (testBlockingMaskTile != null)
                    {
                        // Get the chunk from one of the blocking tiles
                        lastChunk = testBlockingMaskTile.chunk;

                        int _maxLayer = testBlockingMaskTile.getHighestBlockingTileLayer();
                        if (_maxLayer > maxLayer)
                            maxLayer = _maxLayer;

                        // The first disallowed tile ends the inner loop, and the check below ends
                        // the outer one, so layers of later tiles aren't counted.
                        if (!testBlockingMaskTile.IsPlacementAllowed(tileAsset))
                        {
                            placeable = false;
                            break;
                        }
                    }
                }  // ColliderSize Y

                if (!placeable)
                {
                    break;
                }
            }  // ColliderSize X

            if (placeable)
            {
                shadowMaterialInstance.color = goodColor;
                this.placeable = true;
                
            }
            else
            {
                shadowMaterialInstance.color = badColor;
                this.placeable = false;
            }

            // Update the placement Position to the new z layer
            if (lastChunk != null)
            {
                // The cursor moves to the z of the layer above the highest one found, read from
                // the last chunk seen, so layers 1 and 3 give layer 4. If no tile had a mask, the
                // position stays as it was.
                transform.position = new Vector3(pos.x, pos.y, lastChunk.GetWorldZForLayer(maxLayer + 1));
            }
        }
    }
}
