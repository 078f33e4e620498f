/*
 * Turns a noise grid into a 0/1 mask of cells whose value lies in the dominant elevation's range,
 * then finds outside cells that touch that region. For each 0 cell away from the outer ring,
 * detectEdges takes its 3x3 neighbourhood and tests it against fifteen static kernels, one for
 * each non-empty combination of the four side neighbours. The first exact match becomes an Edge
 * carrying the dominant elevation, the kernel's direction and the cell position shifted back by
 * the chunk's noise padding. The kernels and their target sums are built once and shared by every
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map.Server
{
    public class EdgeDetector {
        /// <summary>
        /// Mask built by the constructors, 1 inside the dominant range and 0 elsewhere; detectEdges
        /// reads only this.
        /// </summary>
        private float[,] tex;

        private Elevation dominantElevation;
        private Elevation[] ignoredElevations;

        /// <summary>
        /// Static, so the first instance fills it through setupKernels and later instances reuse
        /// it, which is what the null-or-empty check in each constructor decides.
        /// </summary>
        private static Dictionary<EdgeDirection, float[,]> kernels;
        /// <summary>
        /// Target sums matched to kernels by position: entry n belongs to the n-th kernel added and
        /// equals the number of +1 weights in that kernel.
        /// </summary>
        private static float[] kernelOptimums;

        public EdgeDetector(Elevation dominant, Elevation[] ignored, float[,] noise) {
            dominantElevation = dominant;
            ignoredElevations = ignored;

            int tex_x = noise.GetLength(0);
            int tex_y = noise.GetLength(1);
            
            if (kernels == null || kernels.Count == 0)
            {
                setupKernels();
            }

            tex = new float[tex_y, tex_x];
            for(int i = 0; i < tex_x; i++)
            {
                for(int j = 0; j < tex_y; j++)
                {
                    // Both bounds are inclusive, so a value equal to min or max counts as inside
                    // the region.
                    if (noise[j, i] >= dominantElevation.min && noise[j, i] <= dominantElevation.max)
                    {

                        tex[j, i] = 1;
                    }
                    else
                    {
                        tex[j, i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same mask as the other constructor, but ignoredElevations is never assigned
        /// here and stays null.
        /// </summary>
        public EdgeDetector(Elevation dominant, float[,] noise) {
            dominantElevation = dominant;

            int tex_x = noise.GetLength(0);
            int tex_y = noise.GetLength(1);
            
            if (kernels == null || kernels.Count == 0)
            {
                setupKernels();
            }

            tex = new float[tex_y, tex_x];
            for (int i = 0; i < tex_x; i++)
            {
                for (int j = 0; j < tex_y; j++)
                {
                    if (noise[j, i] >= dominantElevation.min && noise[j, i] <= dominantElevation.max)
                    {

                        tex[j, i] = 1;
                    }
                    else
                    {
                        tex[j, i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Every kernel has zero corners, -1 in the centre and +1 or -1 on each side cell. Because
        /// mask values are 0 or 1, the weighted sum reaches the optimum (the count of +1 weights)
        /// only when every +1 side is 1 and every -1 side is 0. Each pattern with at least one
        /// dominant side therefore matches exactly one kernel, and a cell with none matches no
        /// kernel. Example: Top gives its +1 side minus the other three, which equals 1 only for 1,
        /// 0, 0, 0.
        /// </summary>
        private void setupKernels()
        {
            kernels = new Dictionary<EdgeDirection, float[,]>();
            kernelOptimums = new float[15];


            // Top
            float[,] kTop = new float[3, 3] { {
                    0.0f, 1.0f, 0.0f }, { -1.0f,-1.0f,-1.0f }, {
                    0.0f, -1.0f, 0.0f }
            };
            kernels.Add(EdgeDirection.Top, kTop);
            kernelOptimums[0] = 1;

            float[,] kRight= new float[3, 3] { {
                    0.0f, -1.0f, 0.0f }, { -1.0f,-1.0f,1.0f }, {
                    0.0f, -1.0f, 0.0f }
            };
            kernels.Add(EdgeDirection.Right, kRight);
            kernelOptimums[1] = 1;

            float[,] kBottom = new float[3, 3] { {
                    0.0f, -1.0f, 0.0f }, { -1.0f,-1.0f,-1.0f }, {
                    0.0f, 1.0f, 0.0f }
            };
            kernels.Add(EdgeDirection.Bottom, kBottom);
            kernelOptimums[2] = 1;

            float[,] kLeft = new float[3, 3] { {
                    0.0f, -1.0f, 0.0f }, { 1.0f,-1.0f,-1.0f }, {
                    0.0f, -1.0f, 0.0f }
            };
            kernels.Add(EdgeDirection.Left, kLeft);
            kernelOptimums[3] = 1;

            // TopRight
            float[,] kTopRight = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { -1.0f, -1.0f, 1.0f }, { 0.0f, -1.0f, 0.0f } };
            kernels.Add(EdgeDirection.TopRight, kTopRight);
            kernelOptimums[4] = 2;


            // TopBottom
            float[,] kTopBottom = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { -1.0f, -1.0f, -1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.TopBottom, kTopBottom);
            kernelOptimums[5] = 2;


            // TopLeft
            float[,] kTopLeft = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { 1.0f, -1.0f, -1.0f }, { 0.0f, -1.0f, 0.0f } };
            kernels.Add(EdgeDirection.TopLeft, kTopLeft);
            kernelOptimums[6] = 2;


            // RightLeft
            float[,] kRightLeft = new float[3, 3] { { 0.0f, -1.0f, 0.0f }, { 1.0f, -1.0f, 1.0f }, { 0.0f, -1.0f, 0.0f } };
            kernels.Add(EdgeDirection.RightLeft, kRightLeft);
            kernelOptimums[7] = 2;


            // RightBottom
            float[,] kRightBottom = new float[3, 3] { { 0.0f, -1.0f, 0.0f }, { -1.0f, -1.0f, 1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.RightBottom, kRightBottom);
            kernelOptimums[8] = 2;


            // BottomLeft
            float[,] kBottomLeft = new float[3, 3] { { 0.0f, -1.0f, 0.0f }, { 1.0f, -1.0f, -1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.BottomLeft, kBottomLeft);
            kernelOptimums[9] = 2;


            // TopRightBottom
            float[,] kTopRightBottom = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { -1.0f, -1.0f, 1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.TopRightBottom, kTopRightBottom);
            kernelOptimums[10] = 3;


            // RightBottomLeft
            float[,] kRightBottomLeft = new float[3, 3] { { 0.0f, -1.0f, 0.0f }, { 1.0f, -1.0f, 1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.RightBottomLeft, kRightBottomLeft);
            kernelOptimums[11] = 3;


            // BottomLeftTop
            float[,] kBottomLeftTop = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { 1.0f, -1.0f, -1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.BottomLeftTop, kBottomLeftTop);
            kernelOptimums[12] = 3;


            // LeftTopRight
            float[,] kLeftTopRight = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { 1.0f, -1.0f, 1.0f }, { 0.0f, -1.0f, 0.0f } };
            kernels.Add(EdgeDirection.LeftTopRight, kLeftTopRight);
            kernelOptimums[13] = 3;


            // Closed
            float[,] kClosed = new float[3, 3] { { 0.0f, 1.0f, 0.0f }, { 1.0f, -1.0f, 1.0f }, { 0.0f, 1.0f, 0.0f } };
            kernels.Add(EdgeDirection.closed, kClosed);
            kernelOptimums[14] = 4;
        }

        public List<Edge> detectEdges()
        {
            List<Edge> detectedEdges = new List<Edge>();

            int tex_x = tex.GetLength(0);
            int tex_y = tex.GetLength(1);

            // Starting at 1 and stopping one short of each size keeps the 3x3 window inside the
            // mask, so the outermost ring of cells never yields an edge.
            for (int x = 1; x < tex_x - 1; x++)
            {
                for(int y = 1; y < tex_y - 1; y++)
                {
                    // Only cells outside the region are tested, so the centre weight of -1 always
                    // multiplies 0 and each edge lies just outside the region's boundary.
                    if(tex[y,x] == 0)
                    {
                        // Rows of area hold columns x+1, x and x-1, each ordered y-1, y, y+1, so
                        // area[0,1], area[1,0], area[1,2] and area[2,1] are the four side
                        // neighbours the kernels weigh.
                        float[,] area = new float[3, 3] {
                            { tex[y-1,x+1], tex[y,x+1], tex[y+1,x+1] },
                            { tex[y-1,x], tex[y, x], tex[y+1,x] },
                            { tex[y-1,x-1], tex[y,x-1], tex[y+1,x-1] }
                        };

                        // n walks kernelOptimums alongside the dictionary, so pairing each kernel
                        // with its optimum relies on enumeration following insertion order.
                        int n = 0;
                        foreach (KeyValuePair<EdgeDirection, float[,]> kernel in kernels)
                        {
                            if (applyKernelBool(kernel.Value, area, kernelOptimums[n]))
                            {
                                Edge addEdge = default(Edge);

                                addEdge.dominantElevation = dominantElevation;
                                addEdge.direction = kernel.Key;
                                // The loop's y becomes the edge's x and the loop's x its y, each
                                // reduced by Chunk.noisePadding.
                                addEdge.x = y - Chunk.noisePadding;
                                addEdge.y = x - Chunk.noisePadding;

                                detectedEdges.Add(addEdge);
                                break; // stop edge detection for this pixel
                            }
                            n++;
                        }
                    }
                }
            }

            return detectedEdges;
        }

        /// <summary>
        /// Computes the same weighted sum as applyKernelBool and also logs the area values, one
        /// line per second index.
        /// </summary>
        private float applyKernel(float[,] kernel, float[,] area)
        {
            string v = "";

            int kernel_x = kernel.GetLength(0);
            int kernel_y = kernel.GetLength(1);

            float sum = 0;
            for(int y = 0; y < kernel_y; y++)
            {
                for(int x = 0; x < kernel_x; x++)
                {
                    v += " " + area[x, y];
                    sum += kernel[x, y] * area[x, y];
                }
                v += "\n";
            }
            Debug.Log(v);
            return sum;
        }

        private bool applyKernelBool(float[,] kernel, float[,] area, float optimum)
        {
            int kernel_x = kernel.GetLength(0);
            int kernel_y = kernel.GetLength(1);

            float sum = 0;
            for (int y = 0; y < kernel_y; y++)
            {
                for (int x = 0; x < kernel_x; x++)
                {
                    sum += kernel[x, y] * area[x, y];
                }
            }

            // Exact float comparison holds here because every weight and mask value is -1, 0 or 1,
            // so the sum is a small whole number.
            if (sum == optimum)
                return true;
            else
                return false;
        }
    }
}
