using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace FractalLandGL.Tests
{
    /// <summary>
    /// One window with a GL context for all the tests, as the GL control gives the program one.
    /// </summary>
    public class GLFixture : IDisposable
    {
        public GameWindow Window { get; } = new GameWindow(200, 200);
        public TerrainRenderer Renderer { get; }

        public GLFixture()
        {
            // A hidden window's pixels can fail GL's pixel ownership test, which leaves ReadPixels
            // undefined.
            Window.Visible = true;
            // as MainWindow.Window_Loaded does
            Renderer = new TerrainRenderer();
            GL.Enable(EnableCap.DepthTest);
            // Released because a context is current on one thread at a time, and the tests may run
            // on other threads.
            Window.Context.MakeCurrent(null);
        }

        public void Dispose()
        {
            Window.Dispose();
        }
    }

    /// <summary>
    /// Tests in one collection share this fixture and never run in parallel.
    /// </summary>
    [CollectionDefinition("GL")]
    public class GLCollection : ICollectionFixture<GLFixture>
    {
    }

    /// <summary>
    /// Makes the shared context current on the thread that runs the test.
    /// </summary>
    [Collection("GL")]
    public abstract class GLTest : IDisposable
    {
        protected readonly GLFixture fixture;

        protected GLTest(GLFixture fixture)
        {
            this.fixture = fixture;
            fixture.Window.MakeCurrent();
        }

        public void Dispose()
        {
            fixture.Window.Context.MakeCurrent(null);
        }
    }
}
