using System;
using FractalLandGL.Terrain;
using Xunit;

namespace FractalLandGL.Tests
{
    public class TerrainGeneratorTests : GLTest
    {
        public TerrainGeneratorTests(GLFixture fixture) : base(fixture) { }

        [Fact]
        public void SquareSquareWeighsTheCornersOfEachSquare()
        {
            // with a large H only the first level is displaced; the second one only weighs the corners 9:3:3:1
            var generator = new TerrainGenerator { N = 2, Sigma = 1, H = 40, Diamond = false };
            var terrain = generator.CreateTerrain();
            // Row-major: x picks the row of 5.
            Func<int, int, float> h = (x, y) => terrain.TerrainHeights[x * 5 + y];

            Assert.Equal(5, terrain.PointsPerSide);
            // Stops a flat terrain from passing every check trivially.
            Assert.Contains(terrain.TerrainHeights, height => Math.Abs(height) > 1e-3);
            for (int k = 0; k < 5; k++)
            {
                // points 0 to 3 of a row lie in two neighbouring squares of the coarser grid
                Assert.Equal(0, h(k, 0) - 3 * h(k, 1) + 3 * h(k, 2) - h(k, 3), 4);
                Assert.Equal(0, h(0, k) - 3 * h(1, k) + 3 * h(2, k) - h(3, k), 4);
            }
        }

        [Fact]
        public void DiamondSquareAveragesFinishedNeighbours()
        {
            // with a large H only the first level is displaced; below it every new point is the mean of its neighbours
            var generator = new TerrainGenerator { N = 3, Sigma = 1, H = 40 };
            var terrain = generator.CreateTerrain();
            Func<int, int, float> h = (x, y) => terrain.TerrainHeights[x * 9 + y];

            Assert.Contains(terrain.TerrainHeights, height => Math.Abs(height) > 1e-3);
            // d is 2, then 1. Halving 1 gives 0, which ends the loop.
            for (int d = 2; d >= 1; d /= 2)
                for (int x = 0; x < 9; x += d)
                    for (int y = 0; y < 9; y += d)
                    {
                        // Square centres, at odd multiples of d on both axes, average their four
                        // diagonal corners.
                        if (x % (2 * d) == d && y % (2 * d) == d)
                            Assert.Equal(0, (h(x - d, y - d) + h(x - d, y + d) + h(x + d, y - d) + h(x + d, y + d)) / 4 - h(x, y), 4);
                        else if ((x + y) % (2 * d) == d)
                        {
                            float sum = 0;
                            int count = 0;
                            // Edge points average only the neighbours inside the 9 x 9 grid; there
                            // is no wrap-around.
                            foreach (var p in new[] { new[] { x - d, y }, new[] { x + d, y }, new[] { x, y - d }, new[] { x, y + d } })
                                if (p[0] >= 0 && p[0] < 9 && p[1] >= 0 && p[1] < 9)
                                {
                                    sum += h(p[0], p[1]);
                                    count++;
                                }
                            Assert.Equal(0, sum / count - h(x, y), 4);
                        }
                    }
        }

        [Fact]
        public void ScaleSigmaShrinksTheDisplacementByStep()
        {
            // the corners are drawn at step 1: with a large H their deviation is nearly zero, unless sigma is not scaled
            var generator = new TerrainGenerator { N = 2, Sigma = 1, H = 40 };
            var scaled = generator.CreateTerrain().TerrainHeights;
            generator.ScaleSigma = false;
            var unscaled = generator.CreateTerrain().TerrainHeights;

            // Indices 0, 4, 20 and 24 are the corners of the 5 x 5 grid.
            Assert.All(new[] { 0, 4, 20, 24 }, i => Assert.True(Math.Abs(scaled[i]) < 1e-6));
            Assert.Contains(new[] { 0, 4, 20, 24 }, i => Math.Abs(unscaled[i]) > 1e-3);
        }
    }
}
