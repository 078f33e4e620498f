/*
 * Describes one edge piece of a tile as a list of tileset frames and turns it into a quad mesh
 * with animated UVs. CreateMesh first converts the frames, given in units, into UV rectangles. It
 * then builds a quad sized from the first frame, widened slightly on the sides named by
 * edgeDirection. UpdateFrameTick steps through the UV sets over time and writes each one into the
 * same mesh that Render returns. The mesh and frame state live on the asset, so every user of it
 * shares one mesh and one current frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Glade.Map
{
    /// <summary>
    /// a Asset which layoutes one edge of a given tile
    /// </summary>
    public class TileEdgeAsset : ScriptableObject
    {
        /// <summary>
        /// the Asset the edge belongs to
        /// </summary>
        public TileAsset ParentTileAsset;
        public EdgeDirection edgeDirection;

        public ShadowCastingMode castShadows;
        public bool receiveShadows = true;

        public Tileset tileset;

        /// <summary>
        /// ~Uv frames; their length is 1 (to the y axis) and their appropriate length in x;
        /// </summary>
        public List<Rect> frames;

        /// <summary>
        /// flag which gives the edged state
        /// </summary>
        public EdgeMaskTile.EdgedStatus EdgeHirachyFlag;
        /// <summary>
        /// flag which gives the edged state
        /// </summary>
        public EdgeMaskTile.EdgedStatus DominatedEdgeHirachys;
        public EdgeMaskTile.EdgedStatus RecesiveToEdgeHirachys;

        public LayerMask layerMask;

        public GameObject prefab;

        /// <summary>
        /// UVs
        /// </summary>
        public List<UV> UVs;

        /// <summary>
        /// Time between frame changes, in the units that callers pass to UpdateFrameTick.
        /// </summary>
        public float frameTime = 1;
        private float frameTick = 0;
        private int uvIndex = 0;

        public Mesh mesh;

        /// <summary>
        /// Dividing the texture size by pixelsPerUnit gives its size in units. A 256 px wide
        /// texture at 16 px per unit is 16 units, so a frame at x = 2 with width 1 starts at u
        /// 0.125 and spans 0.0625. v is 1 minus the scaled y, so frame y counts down from the
        /// texture's top.
        /// </summary>
        public void CreateUVs()
        {
            int resolutionInPixelForOneUnit = tileset.pixelsPerUnit;
            UVs = new List<UV>(frames.Count);

            float xPerUnit = tileset.Texture.width / resolutionInPixelForOneUnit;
            float yPerUnit = tileset.Texture.height / resolutionInPixelForOneUnit;

            for (int i = 0; i < frames.Count; i++)
            {
                float xOffset = (1f / xPerUnit) * frames[i].x;
                float yOffset = 1f - (1f / yPerUnit) * frames[i].y;
                float widthInUv = (1f / xPerUnit) * frames[i].width;
                float heightInUv = (1f / yPerUnit) * frames[i].height;
                // Each corner is pulled inward by a 160th of the frame's UV width, keeping samples
                // inside the frame's own pixels.
                float micro = widthInUv/16f/10f;
                Vector2[] uvs = new Vector2[4];
                // Corner order top-left, top-right, bottom-left, bottom-right matches the vertex
                // order in CreateMesh.
                uvs[0] = new Vector2(xOffset+micro, yOffset-micro);
                uvs[1] = new Vector2(xOffset + widthInUv- micro, yOffset-micro);
                uvs[2] = new Vector2(xOffset+micro, yOffset-heightInUv+ micro);
                uvs[3] = new Vector2(xOffset + widthInUv- micro, yOffset-heightInUv+ micro);

                UVs.Add(new UV { uv = uvs });
            }
        }

        public Mesh CreateMesh()
        {
            // UVs must exist before the quad is built, because the mesh takes its first UV set
            // from them.
            CreateUVs();

            mesh = new Mesh();

            float x = frames[0].width;
            float y = frames[0].height;

            float left = 0f;
            float top = 0f;
            float bot = 0f;
            float right = 0f;
            // Each side named by edgeDirection grows by 0.015 units. For TopRight the quad spans 0
            // to x + 0.015 across and 0 to y + 0.015 up, while the other sides keep the frame's
            // size.
            float microOffset = 0.015f;

            switch (edgeDirection)
            {
                case EdgeDirection.Top:
                    top += microOffset;
                    break;
                case EdgeDirection.Right:
                    right += microOffset;
                    break;
                case EdgeDirection.Bottom:
                    bot += microOffset;
                    break;
                case EdgeDirection.Left:
                    left += microOffset;
                    break;
                case EdgeDirection.TopRight:
                    top += microOffset;
                    right += microOffset;
                    break;
                case EdgeDirection.TopBottom:
                    bot += microOffset;
                    top += microOffset;
                    break;
                case EdgeDirection.TopLeft:
                    top += microOffset;
                    left += microOffset;
                    break;

                case EdgeDirection.RightLeft:
                    right += microOffset;
                    left += microOffset;
                    break;
                case EdgeDirection.RightBottom:
                    bot += microOffset;
                    right += microOffset;
                    break;
                case EdgeDirection.BottomLeft:
                    bot += microOffset;
                    left += microOffset;
                    break;

                case EdgeDirection.TopRightBottom:
                    top += microOffset;
                    right += microOffset;
                    bot += microOffset;
                    break;
                case EdgeDirection.RightBottomLeft:
                    right += microOffset;
                    bot += microOffset;
                    left += microOffset;
                    break;
                case EdgeDirection.BottomLeftTop:
                    top += microOffset;
                    bot += microOffset;
                    left += microOffset;
                    break;
                case EdgeDirection.LeftTopRight:
                    top += microOffset;
                    right += microOffset;
                    left += microOffset;
                    break;

                case EdgeDirection.closed:
                    top += microOffset;
                    right += microOffset;
                    left += microOffset;
                    bot += microOffset;
                    break;

            }




            Vector3[] vertices = new Vector3[]
            {
                          new Vector3(-left, y+top, 0),
                          new Vector3(x+right, y+top, 0),
                          new Vector3(-left, -bot, 0),
                          new Vector3(x+right, -bot, 0),
            };
            mesh.vertices = vertices;

            int[] tris = new int[]
            {
                          0, 1, 2, // lower left triangle
                          2, 1, 3 // upper right triangle
            };
            mesh.triangles = tris;

            // All normals point along negative z.
            Vector3[] normals = new Vector3[]
            {
                          -Vector3.forward,
                          -Vector3.forward,
                          -Vector3.forward,
                          -Vector3.forward,
            };
            mesh.normals = normals;


            // Uses the current uvIndex, so a rebuilt mesh keeps the frame reached so far.
            mesh.uv = UVs[uvIndex].uv;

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
        /// Subtracts frameTime rather than resetting, so leftover time carries over, and at most
        /// one frame advances per call. Example: frameTime 1 and tick 0.7 plus 0.5 gives 1.2, so
        /// one frame advances and 0.2 remains.
        /// </summary>
        public void UpdateFrameTick(float time)
        {
            frameTick += time;
            if (frameTick >= frameTime)
            {
                frameTick -= frameTime;
                UpdateFrame();
            }
        }

        private void UpdateFrame()
        {

            if (UVs == null || UVs.Count == 0)
            {
                Debug.LogError("Failed to animate TileAsset " + name + ". Missing UVs.");
                return;
            }

            uvIndex++;
            // Wraps by frames.Count, which equals UVs.Count when CreateUVs built them; the mesh
            // must already exist from CreateMesh.
            uvIndex %= frames.Count;

            mesh.uv = UVs[uvIndex].uv;
        }

        public virtual Sprite GetSprite()
        {
            // Converts the first frame from units to pixels and flips y, since Sprite.Create
            // measures from the texture's bottom. Example: at 16 px per unit, a 256 px tall
            // texture and a frame at y 1 with height 1 give a rect at y 224.
            Rect r = frames[0];
            r.x *= tileset.pixelsPerUnit;
            r.y *= tileset.pixelsPerUnit;
            r.width *= tileset.pixelsPerUnit;
            r.height *= tileset.pixelsPerUnit;
            r.y = tileset.Texture.height - r.y - r.height;
            return Sprite.Create(tileset.Texture, r, new Vector2(0.5f, 0.5f), tileset.pixelsPerUnit);
        }
    }
}
