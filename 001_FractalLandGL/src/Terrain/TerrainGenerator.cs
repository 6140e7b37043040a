using System;
using FractalLandGL.Helpers;

namespace FractalLandGL.Terrain
{
    //this class uses the diamond-square algorithm to generate terrain
    public class TerrainGenerator
    {
        int n = 0;
        float[,] heights;
        int points = 1089;
        #region props
        public int N
        {
            get { return n; }
            set
            {
                n = value;
                points = (int)Math.Pow((Math.Pow(2, n) + 1), 2);
            }
        }

        public bool Diamond { get; set; } = true;
        public float Sigma { get; set; } = 1;
        public float H { get; set; } = 1;
        public bool ScaleSigma { get; set; } = true;
        /// <summary>
        /// The number of points in the square terrain, (2^n+1)^2.
        /// </summary>
        public int Points { get { return points; } }
        #endregion

        public TerrainModel CreateTerrain()
        {
            var squareSize = (int)Math.Sqrt(points);
            heights = new float[squareSize, squareSize];
            heights[0, 0] = (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (1 * H)));
            heights[0, squareSize - 1] = (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (1 * H)));
            heights[squareSize - 1, 0] = (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (1 * H)));
            heights[squareSize - 1, squareSize - 1] = (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (1 * H)));

            var xBounds = new int[] { 0, heights.GetLength(0) - 1 };
            var yBounds = new int[] { 0, heights.GetLength(1) - 1 };
            //first step: set the corners to point::random(0, sigma^2 * 2^-H) - done
            DiamondSquareStep(xBounds, yBounds, 0);

            TerrainModel t = new TerrainModel();
            for (int i = 0; i < heights.GetLength(0); i++)
                for (int j = 0; j < heights.GetLength(1); j++)
                    t.TerrainHeights.Add(heights[i, j]);
            t.PointsPerSide = (int)Math.Sqrt(points);
            t.CreateVertexBuffer();
            t.CreateNormalBuffer();
            t.CreateIndexBuffer();
            t.CreateTexCoordBuffer();
            ShaderHelper.SetMaxHeight(TerrainHelper.GetMaxHeight(t));
            GC.Collect();
            return t;
        }

        private void DiamondSquareStep(int[] xBounds, int[] yBounds, int step)
        {
            int dTE = (xBounds[1] - xBounds[0]) / 2;
            if (dTE == 0)
                return;

            var center = new int[] { (xBounds[1] + xBounds[0]) / 2, (yBounds[1] + yBounds[0]) / 2 };
            DiamondStep(xBounds, yBounds, step, center);
            SquareStep(dTE, center, new int[] { center[0], yBounds[0] }, step);
            SquareStep(dTE, center, new int[] { center[0], yBounds[1] }, step);
            SquareStep(dTE, center, new int[] { xBounds[0], center[1] }, step);
            SquareStep(dTE, center, new int[] { xBounds[1], center[1] }, step);

            step += 1;

            DiamondSquareStep(new int[] { xBounds[0], center[0] }, new int[] { yBounds[0], center[1] }, step);
            DiamondSquareStep(new int[] { center[0], xBounds[1] }, new int[] { yBounds[0], center[1] }, step);
            DiamondSquareStep(new int[] { xBounds[0], center[0] }, new int[] { center[1], yBounds[1] }, step);
            DiamondSquareStep(new int[] { center[0], xBounds[1] }, new int[] { center[1], yBounds[1] }, step);
        }

        /// <summary>
        /// This call calculates the height of the point between 4 other points
        /// </summary>
        /// <param name="xBounds"></param>
        /// <param name="yBounds"></param>
        /// <param name="step"></param>
        /// <param name="center"></param>
        private void DiamondStep(int[] xBounds, int[] yBounds, int step, int[] center)
        {
            heights[center[0], center[1]] = ((heights[xBounds[0], yBounds[0]] +
                                        heights[xBounds[0], yBounds[1]] +
                                        heights[xBounds[1], yBounds[0]] +
                                        heights[xBounds[1], yBounds[1]]) / 4) + (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (step * H)));
        }

        /// <summary>
        /// This calculates the heights for the points outside the perimeter
        /// </summary>
        /// <param name="distanceToEdge"></param>
        /// <param name="center"></param>
        /// <param name="offsets"></param>
        /// <param name="step"></param>
        private void SquareStep(int distanceToEdge, int[] center, int[] offsets, int step)
        {
            var xd = -distanceToEdge;
            var yd = -distanceToEdge;
            int i = 0;
            int n = 0;

            heights[offsets[0], offsets[1]] = 0;

            while (i < 4)
            {
                if (i % 2 == 0)
                {
                    if (offsets[0] + xd >= 0 && offsets[0] + xd < heights.GetLength(0))
                    {
                        heights[offsets[0], offsets[1]] += heights[offsets[0] + xd, offsets[1]];
                        n++;
                    }
                    xd += 2 * distanceToEdge;
                }
                else
                {
                    if (offsets[1] + yd >= 0 && offsets[1] + yd < heights.GetLength(1))
                    {
                        heights[offsets[0], offsets[1]] += heights[offsets[0], offsets[1] + yd];
                        n++;
                    }
                    yd += 2 * distanceToEdge;
                }

                i++;
            }

            heights[offsets[0], offsets[1]] = heights[offsets[0], offsets[1]] / n + (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / Math.Pow(2, (step * H)));
        }
    }
}
