/*
 * Draws the tile placement preview: four corner markers framing the tile's collider block, and a
 * rendered preview mesh whose material instance is tinted good or bad. SetTileAsset must run
 * first, since Rotate, CheckPlaceable and Update read the asset, and CheckPlaceable also needs the
 * material instance it creates. Entering placement mode hooks CheckPlaceable to the owner's cursor
 * moves. The placeable result both colours the preview and lets Update pulse the corners outward.
 */
using UnityEngine;
using Glade.Map;
using Glade.Editor.Map;

namespace Glade.Editor.UI
{
	public class MapEditorTileCursor : MonoBehaviour
	{
		public Transform TopLeftCursor;
		public Transform TopRightCursor;
		public Transform BottomLeftCursor;
		public Transform BottomRightCursor;
		public Transform ShadowParent;
		
		public Material shadowMaterial;
		/// <summary>
		/// Created once from shadowMaterial and reused across asset changes and rotations, so
		/// colour and texture changes reach every preview built from it.
		/// </summary>
		private Material shadowMaterialInstance;

		public GameObject shadow;

		public MapEditorPlayer Owner { get; private set; }
		private TileAsset tileAsset;

		public Color goodColor;
		public Color badColor;

		public float offset;
		public float maxOffset;
		public float minOffset;
		public float speed;

		/// <summary>
		/// Set by CheckPlaceable; while true, Update animates the corners, and while false they
		/// keep their last positions.
		/// </summary>
		private bool placeable = false;

		public void SetTileAsset(TileAsset tileAsset)
		{
			// Rotation resets so the corners and preview built below match the unrotated collider
			// block.
			rotation = TileRotation.Down;
			if (shadow != null)
			{
				Destroy(shadow);
			}
			
			this.tileAsset = tileAsset;
			
			BottomLeftCursor.localPosition = Vector2.zero;
			TopLeftCursor.localPosition = new Vector2(0, tileAsset.colliderBlock.y);
			TopRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, tileAsset.colliderBlock.y);
			BottomRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, 0);

			Tile t = new Glade.Map.Client.TileClient(tileAsset);
			shadow = t.RenderPreview();

			shadow.transform.SetParent(ShadowParent);
			shadow.transform.localPosition = Vector3.zero;

			if (shadowMaterialInstance == null)
			{
				shadowMaterialInstance = Instantiate(shadowMaterial);
				shadow.GetComponent<Renderer>().material = shadowMaterialInstance;
			}
			shadowMaterialInstance.mainTexture = tileAsset.tileset.Texture;
			shadow.GetComponent<MeshRenderer>().material = shadowMaterialInstance;
		}

		public void Update()
		{
			if (placeable)
			{
				// Sine plus 0.5 swings add from -0.5 to 1.5 times the range: with minOffset 0.1
				// and maxOffset 0.3 the corners move out by 0 to 0.4 on each axis.
				float add = (Mathf.Sin(Time.time * speed) + 0.5f) * (maxOffset - minOffset);
				Vector2 setOffset = new Vector2(minOffset + add, minOffset + add);
				// Each corner is pushed diagonally away from the block by the same offset, so the
				// frame grows and shrinks around it.
				BottomLeftCursor.localPosition = Vector2.zero + new Vector2(-1, -1) * setOffset;
				TopLeftCursor.localPosition = new Vector2(0, tileAsset.colliderBlock.y) + new Vector2(-1, 1) * setOffset;
				TopRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, tileAsset.colliderBlock.y) + new Vector2(1, 1) * setOffset;
				BottomRightCursor.localPosition = new Vector2(tileAsset.colliderBlock.x, 0) + new Vector2(1, -1) * setOffset;
			}
		}

		public void SetOwner(MapEditorPlayer owner)
		{
			this.Owner = owner;
		}

		void Start()
		{
			// Needs MapEditor.Instance set before Start; the matching removal in OnDestroy stops
			// the editor calling into a destroyed cursor.
			MapEditor.Instance.OnEnterPlacementMode += EnterPlacementMode;
			MapEditor.Instance.OnExitPlacementMode += ExitPlacementMode;
		}

		void OnDestroy()
		{
			MapEditor.Instance.OnEnterPlacementMode -= EnterPlacementMode;
			MapEditor.Instance.OnExitPlacementMode -= ExitPlacementMode;
		}

		private void EnterPlacementMode(TileAsset asset)
		{
			// Owner must already be set through SetOwner, as the subscription goes through it.
			Owner.OnTileCursorMoved += CheckPlaceable;
		}

		private void ExitPlacementMode()
		{
			Owner.OnTileCursorMoved -= CheckPlaceable;
		}

		public TileRotation rotation = TileRotation.Down;
		public void Rotate(bool clockwise)
		{
			// Non-rotatable assets keep their current rotation, corners and preview.
			if (!tileAsset.Rotatable)
			{
				return;
			}

			rotation = tileAsset.GetNextRotation(rotation, clockwise);

			if (shadow != null)
			{
				Destroy(shadow);
			}

			Vector2Int colliderBlock = tileAsset.GetRotatedColliderBlock(rotation);
			BottomLeftCursor.localPosition = Vector2.zero;
			TopLeftCursor.localPosition = new Vector2(0, colliderBlock.y);
			TopRightCursor.localPosition = new Vector2(colliderBlock.x, colliderBlock.y);
			BottomRightCursor.localPosition = new Vector2(colliderBlock.x, 0);

			Tile t = new Glade.Map.Client.TileClient(tileAsset);
			t.rotation = rotation;
			shadow = t.RenderPreview();

			shadow.transform.SetParent(ShadowParent, true);
			// Only x and y of the preview are kept; its z inside the parent is set to 0.
			shadow.transform.localPosition = new Vector3(shadow.transform.position.x, shadow.transform.position.y, 0);

			if (shadowMaterialInstance == null)
			{
				shadowMaterialInstance = Instantiate(shadowMaterial);
				// Wall assets keep the preview's own materials; only other assets get the tinted
				// shadow material.
				if (!(tileAsset is TileAssetWall))
				{
					shadow.GetComponent<Renderer>().material = shadowMaterialInstance;					
				}
			}
			shadowMaterialInstance.mainTexture = tileAsset.tileset.Texture;
			if (!(tileAsset is TileAssetWall))
			{
				shadow.GetComponent<MeshRenderer>().material = shadowMaterialInstance;				
			}
		}

		public void CheckPlaceable(Vector2Int pos)
		{
			bool good = true;

			int layer = 0;
			Vector2Int effectiveColliderBlock = tileAsset.GetRotatedColliderBlock(rotation);
			Chunk chunk = null;
			// Tests every cell of the rotated block with its lower-left at pos; for a 2x1 block at
			// (5,3) that is (5,3) and (6,3). Cells without a blocking mask are skipped, so they
			// never block placement.
			for (int x = 0; x < effectiveColliderBlock.x; x++)
			{
				for (int y = 0; y < effectiveColliderBlock.y; y++)
				{
					Vector2Int posToCheck = pos;
					posToCheck.x += x;
					posToCheck.y += y;

					BlockingMaskTile mask = MapEditor.Instance.map.GetBlockingMaskTile(posToCheck);
					if (mask != null)
					{
						chunk = mask.chunk;

						int maskLayer = mask.getHighestBlockingTileLayer();
						if (maskLayer > layer)
						{
							layer = maskLayer;
						}

						// The first disallowed cell ends both loops, so later cells are not
						// checked and do not raise layer.
						if (!mask.IsPlacementAllowed(tileAsset))
						{
							good = false;
							break;
						}
					}
				}

				if (!good)
				{
					break;
				}
			}

			if (good)
			{
				shadowMaterialInstance.color = goodColor;
				placeable = true;
			}
			else
			{
				shadowMaterialInstance.color = badColor;
				placeable = false;
			}

			// If no cell had a mask, the cursor stays where it was; otherwise it moves to pos at
			// the depth one layer above the highest blocking layer, using the chunk of the last
			// mask seen.
			if (chunk != null)
			{
				transform.position = new Vector3(pos.x, pos.y, chunk.GetWorldZForLayer(layer + 1));
			}
		}
	}
}
