/*
 * Covers the height model's scaling, its round trip through a PNG heightmap and its refusal of
 * non-square images. The tests belong to the shared GL collection, so each one first makes the
 * fixture's context current.
 */
using System;
using System.Drawing;
using System.IO;
using FractalLandGL.Terrain;
using Xunit;

namespace FractalLandGL.Tests
{
    public class TerrainModelTests : GLTest
    {
        public TerrainModelTests(GLFixture fixture) : base(fixture) { }

        [Fact]
        public void GeneratedTerrainIsScaled()
        {
            var generator = new TerrainGenerator { N = 3, Sigma = 1, H = 0.5f };
            var terrain = generator.CreateTerrain();
            // ToArray takes a copy, because the assertions below expect ScaleTerrain to rewrite
            // terrain.TerrainHeights itself.
            var unscaled = terrain.TerrainHeights.ToArray();

            terrain.ScaleTerrain(128, 64);

            // N = 3 gives 9 points per side and 9 * 9 = 81 heights. Each expected height is the
            // unscaled one times 64, the second argument, to three decimals.
            Assert.Equal(81, generator.Points);
            Assert.Equal(9, terrain.PointsPerSide);
            Assert.Equal(81, terrain.TerrainHeights.Count);
            for (int i = 0; i < unscaled.Length; i++)
                Assert.Equal(unscaled[i] * 64, terrain.TerrainHeights[i], 3);
        }

        [Fact]
        public void SavedHeightmapLoadsBackUnchanged()
        {
            var terrain = new TerrainGenerator { N = 3 }.CreateTerrain();
            terrain.ScaleTerrain(128, 64);
            // A new GUID name in the temp folder keeps runs apart, and the finally block deletes
            // the file even when an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            try
            {
                TerrainModel.SaveTerrainToBitmap(terrain).Save(path);
                TerrainModel loaded;
                using (var image = new Bitmap(path))
                    loaded = TerrainModel.LoadTerrainFromBitmap(image, 128, 64);

                Assert.Equal(terrain.PointsPerSide, loaded.PointsPerSide);
                // Exact equality means every height must come back identical after saving and
                // loading with the same 128 and 64 arguments.
                Assert.Equal(terrain.TerrainHeights, loaded.TerrainHeights);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NonSquareImageIsRefused()
        {
            var error = Assert.Throws<FormatException>(() => TerrainModel.LoadTerrainFromBitmap(new Bitmap(4, 3), 128));
            Assert.Equal("Images must be Square", error.Message);
        }
    }
}
