/*
 * TileAsset is the ScriptableObject that defines one kind of tile. It holds placement rules as
 * BlockedState flags, health and loot, a collider footprint, prefabs per rotation, edge data, and
 * animation frames given in tile units of its Tileset texture. CreateMesh builds a quad sized to
 * the first frame and fills it with UVs from CreateUVs. UpdateFrameTick then advances the
 * animation by swapping that mesh's UVs, so the animation state lives on the asset itself. The
 * rotation helpers map a TileRotation to a prefab, a rotated footprint or the next allowed
 * rotation, and Tile uses them when rendering and when registering blocking cells.
 */
using System.Collections.Generic;
using Glade.Audio;
using Glade.Items;
using SubjectNerd.Utilities;
using UnityEngine;

namespace Glade.Map
{
    /// <summary>
    /// Wraps one frame's UV array, because Unity does not serialize a list of arrays directly.
    /// </summary>
    [System.Serializable]
    public class UV
    {
        public Vector2[] uv;
        public UV()
        {
        }
    }

    [CreateAssetMenu(fileName = "New Tile", menuName = "Glade/Tile/Tile", order = 1)]
    public class TileAsset : ScriptableObject
    {
        public TileType type;
        public bool isWalkable = true;
        public string MapEditorCategory;
        public LayerMask layerMask;

        [EnumFlags, Header("The states that are set by this tile. the same state can not stack in blockingmask")]
        public BlockingMaskTile.BlockedState FlaggedBlockedState = BlockingMaskTile.BlockedState.Wall;

        [EnumFlags, Header("A state which makes the placement forbidden")]
        public BlockingMaskTile.BlockedState ForbiddenPlacementCondition = BlockingMaskTile.BlockedState.Water;

        [EnumFlags, Header("A state which is required for the tile to be allowed to place.")]
        public BlockingMaskTile.BlockedState RequiredPlacementCondition;

		[EnumFlags, Header("A state which gets removed upon placing. The WorldAffect of the tiles that initially flagged this state, will be disabled")]
		public BlockingMaskTile.BlockedState RemovedBlockedStates;

		public Tileset tileset;
        public PrefabManager.PrefabType deathFX = PrefabManager.PrefabType.TilePoof;

        /// <summary>
        /// Frame rectangles in tile units of the tileset texture, with y counted from the top;
        /// frame 0 sets the mesh and sprite size.
        /// </summary>
        public List<Rect> frames = new List<Rect>();
        public float frameTime = 1f;

        [Space(10), Header("Ingame Values and Balancing")]
        public List<LootTable> lootTable = new List<LootTable>();
        public int health = 10;
        
        public short growingAge = 100;
        [Space(10), Header("Production Pipeline")]
        public int id = -1;
        [Space(10), Header("Collision")]
        public Vector2Int colliderBlock;
        public Rect colliderWorld;
        [Space(10), Header("Placement Conditions")]
        public bool isDeko = false;
        [Space(10), Header("Rendering and feedback")]
        public UnityEngine.Rendering.ShadowCastingMode castShadows;
        public bool receiveShadows;
        public GameObject prefab;

        public AudioAsset sfxHit;


        [HideInInspector]
        public List<UV> UVs;
        /// <summary>
        /// Animation time and current frame index, stored on the asset and shared by everything
        /// that uses its mesh.
        /// </summary>
        float frameTick;
        int uvIndex;
        public Mesh mesh;
        [Header("Animation")]
        public bool popup;
        public TileAnimationWobble damageAnimation;
        [Header("Edges")]
        public bool hasEdges;
        public List<TileEdge> tileEdges;
        public EdgeMaskTile.EdgedStatus EdgeHirachyFlag;
        public EdgeMaskTile.EdgedStatus DominatedEdgeHirachys;
        [Space(10), Header("Rotation Settings")]
        public bool Rotatable;
        public List<UV> rotationUVs;
        [EnumFlags] public TileRotationMask possibleRotations;
        [Header("Left, Up, Right")]
        public GameObject[] rotationPrefabs;

        public List<DamageModifier> DamageModifiers;

        public MaterialTier materialTier;
        public bool destructable;
        /// <summary>
        /// Tiles of a light asset are added to the map's LightSources during setup and removed
        /// again on Destroy.
        /// </summary>
        public bool isLight;


        [Space(10), Header("Growing(Not implemented yet)")]
        public bool grows = false;
        public TileAsset NextStage;
        public bool autoBuildPrefab;
        /// <summary>
        /// Converts each frame into four UV corners in the order top-left, top-right, bottom-left,
        /// bottom-right, matching the vertex order in CreateMesh. For example, a 256-pixel texture
        /// at 16 pixels per unit holds 16 tiles per axis. A frame at x 4, y 2 with width 2 then
        /// starts at u 0.25, has its top edge at v 0.875 and spans 0.125.
        /// </summary>
        public void CreateUVs()
        {
            int tileSize = tileset.pixelsPerUnit;
            UVs = new List<UV>(frames.Count);
            //Figure out how many tiles the texture consiste of. Should be square of a power of two.
            float tileImageX = tileset.Texture.width / tileSize;
            float tileImageY = tileset.Texture.height / tileSize;

            for (int f = 0; f < frames.Count; f++)
            {
                float xStart = (1f / tileImageX) * (frames[f].x);
                // V is flipped because frames count rows from the top, while UV space starts at
                // the bottom.
                float yStart = 1f - ((1f / tileImageY) * (frames[f].y));

                float width = (1f / tileImageX) * (frames[f].width);
                float height = (1f / tileImageY) * (frames[f].height);

                float epsilon = 0;
                if (hasEdges)
                {
                    // Edged tiles pull every corner inward by width / 160 so samples stay slightly
                    // inside the frame; without edges the inset stays 0.
                    epsilon = width / 16f / 10f;
                }
                Vector2[] uv = new Vector2[]
                {
                   new Vector2(xStart + epsilon, yStart - epsilon),
                   new Vector2(xStart + width- epsilon , yStart -epsilon),
                   new Vector2(xStart + epsilon , yStart - height + epsilon),
                   new Vector2(xStart + width - epsilon, yStart - height+ epsilon),

        };
                UVs.Add(new UV() { uv = uv });
            }
        }
        public Mesh CreateMesh()
        {
            // UVs are rebuilt from frames first, because the quad receives the UVs at the current
            // uvIndex.
            CreateUVs();
            mesh = new Mesh();

            //How many tiles does the Prefab consist of
            float width = frames[0].width;
            float height = frames[0].height;

           // Quad corners use the first frame's size in tile units, with the origin at the
           // bottom-left, listed as top-left, top-right, bottom-left, bottom-right.
           Vector3[] vertices = new Vector3[]
            {
          new Vector3(0, height, 0),
          new Vector3(width, height, 0),
          new Vector3(0, 0, 0),
          new Vector3(width, 0, 0),
        };
            mesh.vertices = vertices;

            int[] quads = new int[]
            {
                0, 1, 2,
                2, 1, 3
            };
            mesh.triangles = quads;

            Vector3[] normals = new Vector3[]
            {
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward
            };
            mesh.normals = normals;

            Vector2[] uv = UVs[uvIndex].uv;
            mesh.uv = uv;


            return mesh;
        }

        /// <summary>
        /// Returns the cached mesh, which is null until CreateMesh has run.
        /// </summary>
        public Mesh Render()
        {
            return mesh;
        }

        /// <summary>
        /// Leftover time is kept by subtracting frameTime, but at most one frame advances per call.
        /// With frameTime 1, ticks of 0.6 and 0.7 advance once and leave 0.3.
        /// </summary>
        public void UpdateFrameTick(float time) {
            frameTick += time;
            if (frameTick >= frameTime) {
                frameTick -= frameTime;
                UpdateFrame();
            }
        }

        void UpdateFrame() {
            if(this.UVs == null || this.UVs.Count == 0)
            {
                Debug.LogError("Failed to animate TileAsset " + this.name +". Missing UVs.");
                return;
            }
            uvIndex ++;
            // Wraps by the number of frames.
            uvIndex = uvIndex % frames.Count;
            // If UVs has fewer entries than frames, the lookup fails, the errors below are logged,
            // and the mesh keeps its previous UVs.
            try
            {
                mesh.uv = UVs[uvIndex].uv;
            }
            catch(System.Exception e)
            {
                Debug.LogError(this.name + " has missing UVs. Please go to the TileAsset and save the Prefab again to re-calculate UVs.");
                Debug.LogError(e.Message);
                return;
            }
        }

        public TileEdgeAsset GetEdgeTileAsset(EdgeDirection direction)
        {
            // Directions past the end of tileEdges yield null instead of throwing.
            if((int)direction >= tileEdges.Count)
            {
                return null;
            }
            return tileEdges[(int)direction].edgeTileAsset;
        }

        /// <summary>
        /// Down uses the base prefab, and any other rotation r reads rotationPrefabs[r - 1].
        /// </summary>
        public GameObject GetRotationPrefab(TileRotation rotation)
        {
            if(rotation ==  TileRotation.Down)
            {
                return prefab;
            }
            return rotationPrefabs[(int)rotation - 1];
        }
        /// <summary>
        /// Down and Up keep the footprint; other rotations swap width and height, so (3, 1) becomes
        /// (1, 3).
        /// </summary>
        public Vector2Int GetRotatedColliderBlock(TileRotation rotation)
        {
            if(rotation == TileRotation.Down || rotation == TileRotation.Up)
            {
                return colliderBlock;
            }
            return new Vector2Int(colliderBlock.y, colliderBlock.x);
        }
        /// <summary>
        /// Same rule as the collider block, swapping both the position and the size components.
        /// </summary>
        public Rect GetRotatedColliderWorld(TileRotation rotation)
        {
            if(rotation == TileRotation.Down ||rotation == TileRotation.Up)
            {
                return colliderWorld;
            }
            return new Rect(colliderWorld.y, colliderWorld.x, colliderWorld.height, colliderWorld.width);
        }


        /// <summary>
        /// Steps one rotation value in the chosen direction, wrapping within 0 to 3, and keeps
        /// stepping until bit 1 &lt;&lt; rotation is set in possibleRotations. For example, from 3
        /// clockwise with only bit 2 allowed, it visits 0 and 1 and returns 2. The current rotation
        /// comes back if it is the only allowed one, and an empty mask ends after the guard with
        /// Down.
        /// </summary>
        public TileRotation GetNextRotation(TileRotation currentRotation, bool clockwise)
        {
            int direction = 1;
            if(!clockwise)
            {
                direction = -1;
            }
            TileRotation rotation = TileRotation.Down;
            int tileRotInt = (int)currentRotation;
            tileRotInt += direction;
            if (tileRotInt > 3)
                tileRotInt = 0;
            if (tileRotInt < 0)
                tileRotInt = 3;

            rotation = (TileRotation)tileRotInt;
            int guard = 100;
            int i = 0;
            while((int)(this.possibleRotations & (TileRotationMask)(1 << (int)rotation)) == 0)
            {
                tileRotInt = (int)rotation;
                tileRotInt += direction;
                if (tileRotInt > 3)
                    tileRotInt = 0;
                if (tileRotInt < 0)
                    tileRotInt = 3;

                rotation = (TileRotation)tileRotInt;
                if(i > guard)
                {
                    Debug.LogError("NO POSSIBLE ROTATIONS SELECTED FOR ROTATABLE ASSET!");
                    return TileRotation.Down;
                }
                i++;
            }
            return rotation;
        }

        /// <summary>
        /// Hook for subclasses to add components to a built prefab; the base adds nothing.
        /// </summary>
        public virtual void AddTileSpecificComponents(GameObject gameObject)
        {

        }

        /// <summary>
        /// Converts the first frame from tile units to pixels and flips y into the sprite's
        /// bottom-up rect. With a 256-pixel-high texture at 16 pixels per unit, a frame at y 2 with
        /// height 1 gives rect.y 256 - 32 - 16 = 208. The pivot is centred.
        /// </summary>
        public virtual Sprite GetSprite()
        {
            Rect rect = this.frames[0];
            rect.x *= this.tileset.pixelsPerUnit;
            rect.y *= this.tileset.pixelsPerUnit;
            rect.width *= this.tileset.pixelsPerUnit;
            rect.height *= this.tileset.pixelsPerUnit;
            rect.y = this.tileset.Texture.height - rect.y - rect.height;
            return Sprite.Create(this.tileset.Texture, rect, new Vector2(0.5f, 0.5f),this.tileset.pixelsPerUnit);
        }
    }
}
