/*
 * Turns a flat, row-by-row list of terrain heights into one unit normal per grid point, and finds
 * the highest height. Each point's normal is built from the face normals of the triangles that
 * touch it. Corner and edge points have their own fixed sets of neighbours, while interior points
 * get up to six triangles. The per-point sums are normalized at the end. Neighbour offsets come
 * from the four unit direction vectors scaled by the grid spacing, with heights used as the z
 * coordinate.
 */
using System.Collections.Generic;
using FractalLandGL.Terrain;
using OpenTK;

namespace FractalLandGL.Helpers
{
    internal static class TerrainHelper
    {
        /// <summary>
        /// Every triangle is built with the current point at the origin, so only the neighbour
        /// offsets and heights matter, not the point's absolute grid position.
        /// </summary>
        private static Vector2 center = new Vector2(0.0f, 0.0f);
        private static Vector2 s_up = new Vector2(0.0f, 1.0f);
        private static Vector2 s_right = new Vector2(1.0f, 0.0f);
        private static Vector2 s_down = new Vector2(0.0f, -1.0f);
        private static Vector2 s_left = new Vector2(-1.0f, 0.0f);

        private static Vector3 computeNormal(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            // The cross product is left unnormalized, so its length is twice the triangle's area
            // and larger triangles weigh more when a point's face normals are summed; the order of
            // point2 and point3 decides which way the result points.
            return Vector3.Cross(point2 - point1, point3 - point1);
        }

        /**
         * Returns Vector3 normals per point
         */
        public static Vector3[] CreateLandscapeNormals(TerrainModel terrainModel)
        {
            float step = terrainModel.Width / terrainModel.PointsPerSide; // distance between points in each dimension
            Vector2 up = s_up * step;
            Vector2 right = s_right * step;
            Vector2 down = s_down * step;
            Vector2 left = s_left * step;
            // These diagonal offsets each combine two axis steps; with a step of 2, right + down
            // gives (2, -2).
            Vector2 upRight = right + down;
            Vector2 downLeft = left + up;

            // The indexing treats the heights as rows of PointsPerSide values: index i +
            // PointsPerSide is the same column in the next row, and i % PointsPerSide is the
            // column.
            int size = terrainModel.TerrainHeights.Count;
            // One list per height collects the face normals of all triangles that touch that
            // point, so shared triangles count towards each of their corners.
            List<Vector3>[] answerLists = new List<Vector3>[size];
            for (int j = 0; j < answerLists.Length; j++)
            {
                answerLists[j] = new List<Vector3>();
            }

            // corner points Top Left
            answerLists[0].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[0]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[1]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[terrainModel.PointsPerSide])));
            
            // every other top point
            for (int i = 1; i < terrainModel.PointsPerSide - 1; i++)
            {
                // First-row points only have neighbours in their own row and the next one, so they
                // get three triangles, using indices i - 1, i + PointsPerSide - 1 and i +
                // PointsPerSide.
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide - 1]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[i - 1])));
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide - 1])));
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[i + 1]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide])));
            }

            // top right
            answerLists[terrainModel.PointsPerSide - 1].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[terrainModel.PointsPerSide - 1]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[2 * terrainModel.PointsPerSide - 2]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[terrainModel.PointsPerSide - 2])));
            // With PointsPerSide 4, this last first-row point at index 3 uses indices 2, 6 and 7.
            answerLists[terrainModel.PointsPerSide - 1].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[terrainModel.PointsPerSide - 1]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[2 * terrainModel.PointsPerSide - 1]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[2 * terrainModel.PointsPerSide - 2])));

            // Covers every row except the first and last. With PointsPerSide 4 and 16 heights, i
            // runs from 4 to 11. Index 4 is in the left column, so only the right-hand block adds
            // triangles; index 7 is in the right column, so only the left-hand block does; index 5
            // gets all six.
            for (int i = terrainModel.PointsPerSide; i < answerLists.Length - terrainModel.PointsPerSide; i++)
            {
                // Skips the left column, where i - 1 would belong to the previous row.
                if (i % terrainModel.PointsPerSide != 0)
                {
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide - 1]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[i - 1])));
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide]), new Vector3(downLeft.X, downLeft.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide - 1])));
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[i - 1]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide])));
                }
                // Skips the right column, where i + 1 would wrap into the next row.
                if (i % terrainModel.PointsPerSide != terrainModel.PointsPerSide - 1)
                {
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide + 1])));
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide + 1]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[i + 1])));
                    answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[i + 1]), new Vector3(up.X, up.Y, terrainModel.TerrainHeights[i + terrainModel.PointsPerSide])));
                }
            }
            
            // bottom left
            int bottom_ind_left = answerLists.Length - terrainModel.PointsPerSide;
            // With PointsPerSide 4 and 16 heights, bottom_ind_left is 12, and its two triangles
            // use indices 8, 9 and 13.
            answerLists[bottom_ind_left].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[bottom_ind_left]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[bottom_ind_left - terrainModel.PointsPerSide]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[bottom_ind_left - terrainModel.PointsPerSide + 1])));
            answerLists[bottom_ind_left].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[bottom_ind_left]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[bottom_ind_left - terrainModel.PointsPerSide + 1]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[bottom_ind_left + 1])));
            
            // bottom middle
            for (int i = bottom_ind_left + 1; i < answerLists.Length - 1; i++)
            {
                // Last-row points have no next row, so they only use i - 1, i + 1 and the previous
                // row at i - PointsPerSide and i - PointsPerSide + 1.
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[i - 1]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide])));
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide + 1])));
                answerLists[i].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[i]), new Vector3(upRight.X, upRight.Y, terrainModel.TerrainHeights[i - terrainModel.PointsPerSide + 1]), new Vector3(right.X, right.Y, terrainModel.TerrainHeights[i + 1])));
            }

            // bottom right
            answerLists[answerLists.Length - 1].Add(computeNormal(new Vector3(center.X, center.Y, terrainModel.TerrainHeights[answerLists.Length - 1]), new Vector3(left.X, left.Y, terrainModel.TerrainHeights[answerLists.Length - 2]), new Vector3(down.X, down.Y, terrainModel.TerrainHeights[answerLists.Length - 1 - terrainModel.PointsPerSide])));

            // The elements start as zero vectors, so each one ends up as the plain sum of that
            // point's face normals.
            Vector3[] answers = new Vector3[answerLists.Length];
            // compute final normals
            for (int i = 0; i < answers.Length; i++)
            {
                foreach (Vector3 normal in answerLists[i])
                {
                    answers[i] += normal;
                }
                // Calling Normalize on an array element changes the stored struct in place, which
                // leaves a unit-length normal in the array.
                answers[i].Normalize();
            }
            return answers;
        }

        public static float GetMaxHeight(TerrainModel terrainModel)
        {
            // Starting from 0 means an empty list, or one with only negative heights, returns 0.
            float maxHeight = 0;
            foreach (float height in terrainModel.TerrainHeights)
            {
                if (maxHeight < height)
                {
                    maxHeight = height;
                }
            }

            return maxHeight;
        }
    }
}
