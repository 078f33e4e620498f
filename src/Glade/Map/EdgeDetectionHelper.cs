/*
 * Classifies which of a cell's four orthogonal neighbours are occupied by matching the
 * neighbourhood against fifteen fixed 3 by 3 cross-shaped kernels, one per EdgeDirection. Each
 * kernel holds +1 where a neighbour must be present, -1 where one must be absent and at the
 * centre, and 0 on the diagonals. The kernels and their expected sums live in static fields that
 * the first instance fills and later instances share. detectEdge walks the kernels in their stored
 * order, pairs each one with kernelOptimums by position, and reports the first whose weighted sum
 * equals that kernel's count of +1 cells. A flat five-value form reads only the cross and skips
 * the full grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map
{
    //helper class providing kernel for edge detection purposes
    public class EdgeDetectionHelper
    {
        /// <summary>
        /// Number of names in the EdgeDirection enum, computed per instance.
        /// </summary>
        public int EdgeDirectionCount;
        /// <summary>
        /// Static and shared by all instances; detectEdge pairs these entries with kernelOptimums
        /// by position, so it relies on enumeration following the order in which the kernels were
        /// added.
        /// </summary>
        private static Dictionary<EdgeDirection, float[,]> kernels;

        /// <summary>
        /// Entry i is the number of +1 cells in the i-th kernel added: 1 for single directions, 2
        /// for pairs, 3 for triples and 4 for closed.
        /// </summary>
        private static float[] kernelOptimums;

        /// <summary>
        /// checks if a tile has a neighbour by
        /// defining each possible edge direction and a
        /// kernel: a shape that represents neighbour elements
        /// similar to a convolution matrix
        /// 
        /// This is not rotationally invariant since we have to
        /// find a unique solution per configuration.
        /// probable kernels are defined beforehand
        /// because rotation every time is heavy
        /// </summary>
        public EdgeDetectionHelper()
        {
            EdgeDirectionCount = Enum.GetNames(typeof(EdgeDirection)).Length;
            // Only a construction that finds the table missing or empty fills it; later instances
            // reuse it.
            if (kernels == null || kernels.Count == 0)
            {
                this.setupKernels();
            }
        }

        private void setupKernels()
        {
            // For 0/1 inputs with a 0 centre, a kernel's sum equals its optimum only when every +1
            // cell is 1 and every -1 cell is 0. The fifteen kernels cover each non-empty neighbour
            // set exactly once (4 singles, 6 pairs, 4 triples, all four), so at most one of them
            // matches.
            kernels = new Dictionary<EdgeDirection, float[,]>();
            kernelOptimums = new float[15];
            float[,] TopKernel = new float[3, 3]
            {
                {0, 1, 0},
                {-1, -1, -1},
                {0, -1, 0},
            };
            // Example: with only the top neighbour set, Top sums to 1, which equals its optimum of
            // 1; adding the left neighbour drops Top to 0, while TopLeft reaches 2, its optimum.
            kernels.Add(EdgeDirection.Top, TopKernel);
            kernelOptimums[0] = 1;


            float[,] RightKernel = new float[3, 3]
            {
                {0, -1, 0},
                {-1, -1, 1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.Right, RightKernel);
            kernelOptimums[1] = 1;

            float[,] BottomKernel = new float[3, 3]
            {
                {0, -1, 0},
                {-1, -1, -1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.Bottom, BottomKernel);
            kernelOptimums[2] = 1;

            float[,] LeftKernel = new float[3, 3]
            {
                {0, -1, 0},
                {1, -1, -1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.Left, LeftKernel);
            kernelOptimums[3] = 1;


            float[,] TopRightKernel = new float[3, 3]
            {
                {0, 1, 0},
                {-1, -1, 1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.TopRight, TopRightKernel);
            kernelOptimums[4] = 2;

            float[,] TopBottomKernel = new float[3, 3]
            {
                {0, 1, 0},
                {-1, -1, -1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.TopBottom, TopBottomKernel);
            kernelOptimums[5] = 2;

            float[,] TopLeftKernel = new float[3, 3]
            {
                {0, 1, 0},
                {1, -1, -1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.TopLeft, TopLeftKernel);
            kernelOptimums[6] = 2;

            float[,] RightLeftKernel = new float[3, 3]
            {
                {0, -1, 0},
                {1, -1, 1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.RightLeft, RightLeftKernel);
            kernelOptimums[7] = 2;

            float[,] RightBottomKernel = new float[3, 3]
            {
                {0, -1, 0},
                {-1, -1, 1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.RightBottom, RightBottomKernel);
            kernelOptimums[8] = 2;

            float[,] BottomLeftKernel = new float[3, 3]
            {
                {0, -1, 0},
                {1, -1, -1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.BottomLeft, BottomLeftKernel);
            kernelOptimums[9] = 2;


            float[,] TopRightBottomKernel = new float[3, 3]
            {
                {0, 1, 0},
                {-1, -1, 1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.TopRightBottom, TopRightBottomKernel);
            kernelOptimums[10] = 3;

            float[,] RightBottomLeftKernel = new float[3, 3]
            {
                {0, -1, 0},
                {1, -1, 1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.RightBottomLeft, RightBottomLeftKernel);
            kernelOptimums[11] = 3;

            float[,] BottomLeftTopKernel = new float[3, 3]
            {
                {0, 1, 0},
                {1, -1, -1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.BottomLeftTop, BottomLeftTopKernel);
            kernelOptimums[12] = 3;

            float[,] LeftTopRightKernel = new float[3, 3]
            {
                {0, 1, 0},
                {1, -1, 1},
                {0, -1, 0},
            };
            kernels.Add(EdgeDirection.LeftTopRight, LeftTopRightKernel);
            kernelOptimums[13] = 3;

            float[,] closedKernel = new float[3, 3]
            {
                {0, 1, 0},
                {1, -1, 1},
                {0, 1, 0},
            };
            kernels.Add(EdgeDirection.closed, closedKernel);
            kernelOptimums[14] = 4;
        }

        public struct EdgeHit
        {
            /// <summary>
            /// When no kernel matched, hit stays false and direction keeps its default value.
            /// </summary>
            public bool hit;
            public EdgeDirection direction;
        }

        /// <summary>
        /// execute a convolution matrix with the defined operators
        /// pretty static because it aint rotationally invariant
        /// so the entire operation is kind of useless anyways
        /// </summary>
        public float applyKernel(float[,] kernel, float[,] area)
        {
            // Multiplies kernel[x, y] by area[x, y] cell by cell, logs the area as text and
            // returns the raw sum without comparing it to any optimum.
            string printme = "";
            int countX = kernel.GetLength(0);
            int countY = kernel.GetLength(1);
            float neighbourCount = 0;
            for (int y = 0; y < countX; y++)
            {
                for (int x = 0; x < countY; x++)
                {
                    printme += " " + area[x, y];
                    neighbourCount += kernel[x, y] * area[x, y];
                }

                printme += "\n";
            }

            Debug.Log(printme);
            return neighbourCount;
        }

        public bool applyKernelBool(float[,] kernel, float[,] area, float optimum)
        {
            int countX = kernel.GetLength(0);
            int countY = kernel.GetLength(1);
            float neighbourCount = 0;
            for (int y = 0; y < countX; y++)
            {
                for (int x = 0; x < countY; x++)
                {
                    // Pairs area[x, y] with kernel[y, x], so area is read as [column, row]:
                    // area[1, 0] meets kernel[0, 1], the Top kernel's +1 cell.
                    neighbourCount += kernel[y, x] * area[x, y];
                }
            }

            // Exact float equality holds here for whole-number inputs, because the sums are small
            // integers.
            return neighbourCount == optimum;
        }

        public bool applyKernelBool(float[,] kernel, float[] area, float optimum)
        {
            // Flat layout: area[0] is top, 1 is left, 2 is the centre, 3 is right and 4 is bottom,
            // matching the kernels' cross cells; the corners are never read.
            float neighbourCount = 0
                                   + area[0] * kernel[0, 1]
                                   + area[1] * kernel[1, 0]
                                   + area[2] * kernel[1, 1]
                                   + area[3] * kernel[1, 2]
                                   + area[4] * kernel[2, 1];

            return neighbourCount == optimum;
        }

        /// <summary>
        /// wether the area around me taken
        /// was an edge and in which direction it should go
        /// </summary>
        /// <param name="area">3x3 array of neighbour hits</param>
        public EdgeHit detectEdge(float[,] area)
        {
            // Tries the kernels in stored order; i advances with each miss, so it always indexes
            // the optimum of the kernel being tested.
            int i = 0;
            EdgeHit edgeHit = default(EdgeHit);
            edgeHit.hit = false;
            foreach (KeyValuePair<EdgeDirection, float[,]> kernelPair in kernels)
            {
                if (this.applyKernelBool(kernelPair.Value, area, kernelOptimums[i]))
                {
                    edgeHit.hit = true;
                    edgeHit.direction = kernelPair.Key;
                    // Stops at the first match, so the reported direction is the earliest matching
                    // kernel.
                    break;
                }

                i++;
            }


            return edgeHit;
        }

        /// <summary>
        /// c# doesnt create a copy of elements per default
        /// </summary>
        public EdgeHit detectEdge(float[] area)
        {
            // Same walk as the grid form, but each kernel is tested through the five-value cross
            // overload.
            int i = 0;
            EdgeHit edgeHit = default(EdgeHit);
            edgeHit.hit = false;
            foreach (KeyValuePair<EdgeDirection, float[,]> kernelPair in kernels)
            {
                if (this.applyKernelBool(kernelPair.Value, area, kernelOptimums[i]))
                {
                    edgeHit.hit = true;
                    edgeHit.direction = kernelPair.Key;
                    break;
                }

                i++;
            }


            return edgeHit;
        }
    }
}
