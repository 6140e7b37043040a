/*
 * Draws a generated terrain with the shared renderer and sorts the read-back pixels by colour.
 * This checks that the terrain appears, that water and wireframe mode change the image as
 * expected, and that the light animation alters the shading. The constructor runs before every
 * test and sets the viewport, matrices and terrain again, so each test starts from the same scene.
 * Tests that change water or polygon mode restore it themselves.
 */
using System;
using FractalLandGL.Terrain;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace FractalLandGL.Tests
{
    public class TerrainRendererTests : GLTest
    {
        const int size = 200;

        public TerrainRendererTests(GLFixture fixture) : base(fixture)
        {
            // the matrices MainWindow sets at start
            var modelRotation = Matrix4.CreateRotationX(-(float)Math.PI / 2);
            var translation = Matrix4.CreateTranslation(0f, -50, -60);
            var projection = Matrix4.CreatePerspectiveFieldOfView(.8f, 1, 1, 300);
            GL.Viewport(0, 0, size, size);
            // The product applies from left to right: the model is rotated upright, moved 50 down
            // and 60 away, tilted by 0.5 radians, then projected.
            Renderer.SetModelViewMatrix(modelRotation * (translation * Matrix4.Identity * Matrix4.CreateRotationX(0.5f) * projection));
            Renderer.SetWorldMatrix(modelRotation);
            Renderer.SetViewPosition(translation.Row3);

            // a gentle terrain, so that the camera sees it whole
            var terrain = new TerrainGenerator { N = 5, Sigma = 0.1f, H = 0.5f }.CreateTerrain();
            terrain.ScaleTerrain(128, 64);
            Renderer.Terrain = terrain;
        }

        TerrainRenderer Renderer { get { return fixture.Renderer; } }

        byte[] Draw()
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            Renderer.Render();
            var pixels = new byte[size * size * 4];
            // Four bytes per pixel, read into an array sized for the whole 200 × 200 viewport. The
            // tests only count pixels, so row order does not matter.
            GL.ReadPixels(0, 0, size, size, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
            return pixels;
        }

        static int Count(byte[] pixels, Func<int, int, int, bool> match)
        {
            int n = 0;
            for (int i = 0; i < pixels.Length; i += 4)
                if (match(pixels[i], pixels[i + 1], pixels[i + 2]))
                    n++;
            return n;
        }

        /// <summary>
        /// Drawn accepts any pixel that is not pure black. Grass and Water need green or blue to
        /// exceed both other channels by more than 10.
        /// </summary>
        static bool Drawn(int r, int g, int b) { return r + g + b > 0; }
        static bool Grass(int r, int g, int b) { return g > r + 10 && g > b + 10; }
        static bool Water(int r, int g, int b) { return b > r + 10 && b > g + 10; }

        [Fact]
        public void GeneratedTerrainIsDrawn()
        {
            var pixels = Draw();

            // More than a quarter of the 200 × 200 = 40000 pixels, that is over 10000, must be
            // covered.
            Assert.True(Count(pixels, Drawn) > size * size / 4);
            Assert.True(Count(pixels, (r, g, b) => Grass(r, g, b) || Water(r, g, b)) > 0);
        }

        [Fact]
        public void WaterCoversTheTerrainUpToTheWaterLevel()
        {
            try
            {
                // With a water scale of 100 the test expects every drawn pixel to be water. The
                // finally block sets the scale back to 0 so later tests see dry terrain.
                Renderer.SetWaterscale(100);
                var withWater = Draw();
                // Water is toggled off for one frame and then back on, so the shared renderer ends
                // in the state it started in.
                Renderer.ToggleWater();
                var withoutWater = Draw();
                Renderer.ToggleWater();

                Assert.Equal(Count(withWater, Drawn), Count(withWater, Water));
                Assert.Equal(0, Count(withoutWater, Water));
            }
            finally
            {
                Renderer.SetWaterscale(0);
            }
        }

        [Fact]
        public void WireframeFillsFewerPixelsThanSolid()
        {
            var solid = Count(Draw(), Drawn);
            // Line mode draws only triangle edges, so fewer pixels are lit. Fill mode is restored
            // before the assertions, so a failing check cannot leave it set.
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            var wireframe = Count(Draw(), Drawn);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            Assert.True(wireframe > 0);
            Assert.True(wireframe < solid);
        }

        [Fact]
        public void LightAnimationChangesTheShading()
        {
            var before = Draw();
            for (int i = 0; i < 10; i++)
                Renderer.PerformLightAnimationStep();

            // NotEqual on the two byte arrays passes if any byte of the image differs after the
            // ten steps.
            Assert.NotEqual(before, Draw());
        }
    }
}
