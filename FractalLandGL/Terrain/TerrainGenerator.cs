using System;
using FractalLandGL.Helpers;

namespace FractalLandGL.Terrain
{
    //this class uses the diamond-square algorithm to generate terrain
    public class TerrainGenerator
    {
        int n = 0;
        float[,] heights;
        /// <summary>
        /// 1089 = 33 x 33, the point count for N = 5.
        /// </summary>
        int points = 1089;
        #region props
        public int N
        {
            get { return n; }
            set
            {
                n = value;
                // Example: N = 3 gives (8 + 1)^2 = 81 points, a 9 x 9 grid.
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
            // Points is always a perfect square, so the square root recovers the side exactly.
            var squareSize = (int)Math.Sqrt(points);
            heights = new float[squareSize, squareSize];
            heights[0, 0] = Displacement(1);
            heights[0, squareSize - 1] = Displacement(1);
            heights[squareSize - 1, 0] = Displacement(1);
            heights[squareSize - 1, squareSize - 1] = Displacement(1);

            var xBounds = new int[] { 0, heights.GetLength(0) - 1 };
            var yBounds = new int[] { 0, heights.GetLength(1) - 1 };
            //first step: set the corners to point::random(0, sigma^2 * 2^-H) - done
            if (Diamond)
                DiamondSquareStep(xBounds, yBounds, 0);
            else
                SquareSquare(squareSize);

            TerrainModel t = new TerrainModel();
            for (int i = 0; i < heights.GetLength(0); i++)
                for (int j = 0; j < heights.GetLength(1); j++)
                    t.TerrainHeights.Add(heights[i, j]);
            t.PointsPerSide = squareSize;
            t.CreateVertexBuffer();
            t.CreateNormalBuffer();
            t.CreateIndexBuffer();
            t.CreateTexCoordBuffer();
            ShaderHelper.SetMaxHeight(TerrainHelper.GetMaxHeight(t));
            GC.Collect();
            return t;
        }

        /// <summary>
        /// Fills the heights by square-square subdivision, starting from a 3 x 3 grid
        /// </summary>
        /// <param name="squareSize"></param>
        private void SquareSquare(int squareSize)
        {
            // Each level turns a grid of s points per side into 2(s - 1), giving 3, 4, 6, 10, 18,
            // 34. That is 2^k + 2, which is never smaller than 2^N + 1, so the copy at the end
            // always fits.
            var grid = new float[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    grid[i, j] = Displacement(1);

            //each level puts four points in every square, at its quarter positions
            for (int step = 0; grid.GetLength(0) < squareSize; step++)
            {
                var squares = grid.GetLength(0) - 1;
                var finer = new float[2 * squares, 2 * squares];
                for (int i = 0; i < squares; i++)
                    for (int j = 0; j < squares; j++)
                        for (int a = 0; a < 2; a++)
                            for (int b = 0; b < 2; b++)
                                finer[2 * i + a, 2 * j + b] = (9 * grid[i + a, j + b] + 3 * grid[i + 1 - a, j + b] +
                                                               3 * grid[i + a, j + 1 - b] + grid[i + 1 - a, j + 1 - b]) / 16 + Displacement(step);
                grid = finer;
            }

            for (int i = 0; i < squareSize; i++)
                for (int j = 0; j < squareSize; j++)
                    heights[i, j] = grid[i, j];
        }

        /// <summary>
        /// A random displacement from the normal distribution, scaled down by 2^(step * H) when ScaleSigma is set
        /// </summary>
        /// <param name="step"></param>
        private float Displacement(int step)
        {
            // The value passed as the standard deviation is Sigma^2 / 2^(step * H). Example: Sigma
            // 1, H 1 and step 3 give 1/8.
            return (float)NormalDistribution.GetGaussianRandomVariable(0, Math.Pow(Sigma, 2) / (ScaleSigma ? Math.Pow(2, (step * H)) : 1));
        }

        private void DiamondSquareStep(int[] xBounds, int[] yBounds, int step)
        {
            // Half the current square size. Recursion stops once the bounds are adjacent, which
            // happens after N levels.
            int distanceToEdge = (xBounds[1] - xBounds[0]) / 2;
            if (distanceToEdge == 0)
                return;

            var center = new int[] { (xBounds[1] + xBounds[0]) / 2, (yBounds[1] + yBounds[0]) / 2 };
            //the bounds give the size of this level's squares: every centre is set before the edge midpoints average them
            int last = heights.GetLength(0) - 1;
            // The bounds only set the square size for this level; the loops cover the whole grid.
            // All centres must exist before the square pass, because each midpoint averages the
            // centres on both sides of it.
            for (int x = distanceToEdge; x < last; x += 2 * distanceToEdge)
                for (int y = distanceToEdge; y < last; y += 2 * distanceToEdge)
                    DiamondStep(new int[] { x - distanceToEdge, x + distanceToEdge }, new int[] { y - distanceToEdge, y + distanceToEdge }, step, new int[] { x, y });
            //each midpoint once: the top and left ones of every square, the bottom and right ones at the far edges
            for (int x = distanceToEdge; x < last; x += 2 * distanceToEdge)
                for (int y = distanceToEdge; y < last; y += 2 * distanceToEdge)
                {
                    // Each square writes its top and left midpoints. The far edges also get their
                    // bottom and right ones, so every midpoint is written exactly once per level.
                    SquareStep(distanceToEdge, new int[] { x, y }, new int[] { x, y - distanceToEdge }, step);
                    if (y + distanceToEdge == last)
                        SquareStep(distanceToEdge, new int[] { x, y }, new int[] { x, last }, step);
                    SquareStep(distanceToEdge, new int[] { x, y }, new int[] { x - distanceToEdge, y }, step);
                    if (x + distanceToEdge == last)
                        SquareStep(distanceToEdge, new int[] { x, y }, new int[] { last, y }, step);
                }

            step += 1;

            // Only the size matters, so recursing into one quarter's bounds halves the square size
            // for the next level.
            DiamondSquareStep(new int[] { xBounds[0], center[0] }, new int[] { yBounds[0], center[1] }, step);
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
                                        heights[xBounds[1], yBounds[1]]) / 4) + Displacement(step);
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
            // Averages the neighbours at distance distanceToEdge along each axis that fall inside
            // the grid. Edge midpoints have three such neighbours and inner ones have four.
            var xd = -distanceToEdge;
            var yd = -distanceToEdge;
            int i = 0;
            int count = 0;

            // The target cell doubles as the accumulator. Its own old value is never read, because
            // every neighbour lies distanceToEdge away.
            heights[offsets[0], offsets[1]] = 0;

            while (i < 4)
            {
                // Even passes step xd from -d to +d and odd passes do the same for yd, giving the
                // four axis neighbours.
                if (i % 2 == 0)
                {
                    if (offsets[0] + xd >= 0 && offsets[0] + xd < heights.GetLength(0))
                    {
                        heights[offsets[0], offsets[1]] += heights[offsets[0] + xd, offsets[1]];
                        count++;
                    }
                    xd += 2 * distanceToEdge;
                }
                else
                {
                    if (offsets[1] + yd >= 0 && offsets[1] + yd < heights.GetLength(1))
                    {
                        heights[offsets[0], offsets[1]] += heights[offsets[0], offsets[1] + yd];
                        count++;
                    }
                    yd += 2 * distanceToEdge;
                }

                i++;
            }

            heights[offsets[0], offsets[1]] = heights[offsets[0], offsets[1]] / count + Displacement(step);
        }
    }
}
