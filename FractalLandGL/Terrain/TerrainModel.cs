/*
 * Holds a square grid of heights and turns it into GL buffers for drawing. Heights are stored row
 * by row, pointsPerSide per row. Every Create*Buffer method derives its data from that list plus
 * width, so after either changes the buffers must be rebuilt, as ScaleTerrain does. Each buffer
 * method replaces its old buffer and points a fixed attribute slot at the new one: 0 for
 * positions, 1 for normals, 2 for texture coordinates. Heights can also be round-tripped through a
 * bitmap, one float per pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using FractalLandGL.Helpers;
using System.Drawing;

namespace FractalLandGL.Terrain
{
    /// <summary>
    /// This class contains information about the terrain model and how to create the necessary buffers for rendering
    /// </summary>
    public class TerrainModel
    {
        #region ids and heights
        int vertexBuffer = -1;
        int indexBuffer = -1;
        int normalBuffer = -1;
        int textureCoordBuffer = -1;
        int indexBufferLength = 0;
        List<float> terrainHeights = new List<float>();
        #endregion
        #region properties
        public List<float> TerrainHeights { get { return terrainHeights; } set { terrainHeights = value; } }
        float width = 50;
        float heightScale = 1;
        int pointsPerSide;
        #endregion

        public float Width { get { return width; } set { width = value; } }
        public int PointsPerSide { get { return pointsPerSide; } set { pointsPerSide = value; } }
        /// <summary>
        /// Setting the scale rescales the stored heights by new/old, so they hold raw height times
        /// the current scale. Example: a height of 3 at scale 1 becomes 6 when the scale is set to
        /// 2, and goes back to 3 when it is set to 1.
        /// </summary>
        public float HeightScale
        {
            get { return heightScale; }
            set
            {
                for (int i = 0; i < terrainHeights.Count; i++)
                {
                    terrainHeights[i] = (terrainHeights[i] / heightScale) * value;
                }
                heightScale = value;
            }
        }

        #region creation of initial buffers
        private List<Vector4> CreateLandscapeVertices()
        {
            // Grid spacing is width / pointsPerSide, and the translation shifts by half of
            // (pointsPerSide - 1) spacings, centring the grid on the origin. Example: width 50 and
            // 5 points give step 10, so coordinates 0..40 become -20..20.
            var step = width / pointsPerSide;
            #region Translation and Scaling
            //Scale down the points by 1/pps and translate by 1/2
            Matrix4 translationMatrix = Matrix4.CreateTranslation(-(pointsPerSide - 1) * step / 2, -(pointsPerSide - 1) * step / 2, 0);
            #endregion
            List<Vector4> vertices = new List<Vector4>();
            for (int x = 0; x < pointsPerSide; x++)
            {
                for (int y = 0; y < pointsPerSide; y++)
                {
                    // Row x becomes the y coordinate and column y the x coordinate; the stored
                    // height is the z value the vertex shader tests against the water level.
                    Vector4 v = new Vector4(y * step, x * step, terrainHeights[x * pointsPerSide + y], 1);
                    vertices.Add(Vector4.Transform(v, translationMatrix));
                }
            }
            return vertices;
        }

        private List<uint> CreateLandscapeIndices()
        {
            // Walks the vertices of the first pointsPerSide - 1 rows and skips the last vertex of
            // each row (tri a multiple of pointsPerSide), since its quad would wrap to the next
            // row. Each kept vertex tri - 1 forms a quad with its right neighbour and the two
            // vertices below, emitted as two triangles. Example with 3 per side: tri 1 gives 0,1,3
            // and 4,3,1; tri 3 is skipped, leaving 4 quads.
            var noOfTris = (pointsPerSide - 1) * pointsPerSide;
            List<uint> indices = new List<uint>();
            for (uint tri = 1; tri <= noOfTris; tri++)
            {

                if (((tri) % pointsPerSide) != 0)
                {
                    indices.Add(tri - 1); indices.Add(tri); indices.Add(tri + (uint)pointsPerSide - 1);
                    indices.Add(tri + (uint)pointsPerSide); indices.Add(tri + (uint)pointsPerSide - 1); indices.Add(tri);
                }
            }
            return indices;
        }

        /// <summary>
        /// Returns a list containing the texture coordinates for the model.
        /// </summary>
        /// <returns></returns>
        private List<Vector2> CreateTexCoords()
        {
            List<Vector2> list = new List<Vector2>();
            // texScale is 1 at width 50. The coordinate advances texScale / pointsPerSide per
            // vertex and reverses direction whenever the next step would leave 0..1, so wider
            // terrain mirrors the texture back and forth.
            var texScale = width / 50;
            var step = texScale / pointsPerSide;
            float indexS = 0;
            float indexT = 0;
            float changeS = step;
            float changeT = step;
            for (int i = 1; i <= pointsPerSide; i++)
            {
                for (int j = 1; j <= pointsPerSide; j++)
                {
                    if (indexS + changeS > 1 || indexS + changeS < 0)
                        changeS = -changeS;
                    indexS += changeS;
                    list.Add(new Vector2(indexS, indexT));
                }
                if (indexT + changeT > 1 || indexT + changeT < 0)
                    changeT = -changeT;
                indexT += changeT;
                // S restarts at 0 for each row, but changeS keeps its last sign; a negative sign
                // is turned around by the bounds check at the row's first point.
                indexS = 0;
            }
            return list;
        }

        public void CreateNormalBuffer()
        {
            var normals = TerrainHelper.CreateLandscapeNormals(this);
            GL.DeleteBuffers(1, ref normalBuffer);
            GL.GenBuffers(1, out normalBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, normalBuffer);
            // Attribute 1 reads three floats per vertex from this buffer, matching inNormal in the
            // vertex shader.
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(normals.Length * Vector3.SizeInBytes), normals, BufferUsageHint.StaticDraw);
        }

        public void CreateVertexBuffer()
        {
            var vertices = CreateLandscapeVertices();
            GL.DeleteBuffers(1, ref vertexBuffer);
            GL.GenBuffers(1, out vertexBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(vertices.Count * Vector4.SizeInBytes), vertices.ToArray(), BufferUsageHint.StaticDraw);
        }

        public void CreateIndexBuffer()
        {
            var indices = CreateLandscapeIndices();
            GL.DeleteBuffers(1, ref indexBuffer);
            GL.GenBuffers(1, out indexBuffer);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, indexBuffer);
            GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(sizeof(uint) * indices.Count), indices.ToArray(), BufferUsageHint.StaticDraw);
            indexBufferLength = indices.Count;
        }

        public void CreateTexCoordBuffer()
        {
            var texCoord = CreateTexCoords();
            GL.DeleteBuffers(1, ref textureCoordBuffer);
            GL.GenBuffers(1, out textureCoordBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, textureCoordBuffer);
            GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector2>(BufferTarget.ArrayBuffer, new IntPtr(texCoord.Count * Vector2.SizeInBytes), texCoord.ToArray(), BufferUsageHint.StaticDraw);
            GL.EnableVertexAttribArray(2);
        }
        #endregion
        public void Draw()
        {
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, indexBuffer);
            // Only the index buffer is bound here; the position, normal and texture attributes use
            // the buffers their pointers were last set to by the Create*Buffer methods.
            GL.DrawElements(BeginMode.Triangles, indexBufferLength, DrawElementsType.UnsignedInt, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
        }

        public void ScaleTerrain(float width = 1, float height = 1)
        {
            this.width = width;
            // Goes through the property so the stored heights are rescaled before the new maximum
            // is sent and the buffers are rebuilt from them.
            this.HeightScale = height;//no need for preset variable - just update the heights and rebuffer
            ShaderHelper.SetMaxHeight(TerrainHelper.GetMaxHeight(this));
            this.CreateVertexBuffer();
            this.CreateNormalBuffer();
            this.CreateIndexBuffer();
            this.CreateTexCoordBuffer();
        }

        public static Bitmap SaveTerrainToBitmap(TerrainModel t)
        {
            Bitmap image = new Bitmap(t.pointsPerSide, t.pointsPerSide);
            for(int x=0; x < t.pointsPerSide; x++)
            {
                for(int y=0; y < t.pointsPerSide; y++)
                {
                    // Divides out heightScale so the raw height is saved, and stores the float's
                    // four bytes in the A, R, G and B channels; LoadTerrainFromBitmap reads them
                    // back in the same order.
                    var asbytes = BitConverter.GetBytes(t.TerrainHeights[x*t.PointsPerSide + y]/t.heightScale);
                    image.SetPixel(x, y, Color.FromArgb(asbytes[0], asbytes[1], asbytes[2], asbytes[3]));
                }
            }
            // The 270-degree rotation here is undone by the 90-degree rotation in
            // LoadTerrainFromBitmap.
            image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                return image;
        }

        public static TerrainModel LoadTerrainFromBitmap(Bitmap img, float width, float heightScale = 1)
        {
            if (img.Width != img.Height)
                throw new FormatException("Images must be Square");

            // Rotates the caller's bitmap in place, so the image passed in is changed.
            img.RotateFlip(RotateFlipType.Rotate90FlipNone);
            var t = new TerrainModel();
            t.pointsPerSide = img.Width;
            t.width = width;
            t.heightScale = heightScale;
            for (int x = 0; x < t.pointsPerSide; x++)
            {
                for (int y = 0; y < t.pointsPerSide; y++)
                {
                    var c = img.GetPixel(x, y);
                    byte[] asbytes = { c.A, c.R, c.G, c.B };
                    t.TerrainHeights.Add(BitConverter.ToSingle(asbytes, 0) * heightScale);
                }
            }
            ShaderHelper.SetMaxHeight(TerrainHelper.GetMaxHeight(t));
            t.CreateVertexBuffer();
            t.CreateNormalBuffer();
            t.CreateIndexBuffer();
            t.CreateTexCoordBuffer();
            return t;
        }
    }
}
