/*
 * Checks that landscape normals computed from a hand-built height grid match the exact normal of a
 * plane, for a flat grid and a tilted one; the class does not join the shared GL collection.
 */
using FractalLandGL.Helpers;
using FractalLandGL.Terrain;
using OpenTK;
using Xunit;

namespace FractalLandGL.Tests
{
    public class TerrainHelperTests
    {
        [Theory]
        [InlineData(0, 0)]
        [InlineData(2, -3)]
        public void NormalsOfAPlaneAreItsNormal(float slopeX, float slopeY)
        {
            // 5 x 5 points, 2 units apart; index x * 5 + y lies at (y, x) * 2
            var terrain = new TerrainModel { Width = 10, PointsPerSide = 5 };
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 5; y++)
                    terrain.TerrainHeights.Add(slopeX * y * 2 + slopeY * x * 2);
            // Height is slopeX * u + slopeY * v with u = y * 2 and v = x * 2, so the plane's
            // normal is (-slopeX, -slopeY, 1) normalised; slopes 2 and -3 give (-2, 3, 1) / √14.
            var expected = Vector3.Normalize(new Vector3(-slopeX, -slopeY, 1));

            foreach (var normal in TerrainHelper.CreateLandscapeNormals(terrain))
            {
                Assert.Equal(expected.X, normal.X, 4);
                Assert.Equal(expected.Y, normal.Y, 4);
                Assert.Equal(expected.Z, normal.Z, 4);
            }
        }
    }
}
