// Stand-in for OpenTK.GLControl, which the package registry doesn't serve:
// a WinForms UserControl that owns an OpenTK 2.0 GraphicsContext on its window.
using System;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        GraphicsContext context;

        /// <summary>
        /// Unlike OpenTK's GLControl, this stub never disposes its context.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            var windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
            context = new GraphicsContext(GraphicsMode.Default, windowInfo);
            context.MakeCurrent(windowInfo);
            context.LoadAll();
        }

        /// <summary>
        /// Shows what was drawn into the back buffer.
        /// </summary>
        public void SwapBuffers()
        {
            context.SwapBuffers();
        }
    }
}
