/*
 * Hosts an OpenTK GLControl inside the WPF window and wires its paint, wheel and mouse-enter
 * events to a TerrainRenderer, which draws whatever TerrainModel is currently assigned to it.
 * Camera state is kept in several Matrix4 fields that keyboard, wheel and resize handlers change.
 * Each of those handlers then rebuilds the model-view matrix through buildCameraMatrix and
 * repaints. Terrain comes from a loaded bitmap or from TerrainGenerator, configured by the form
 * controls. Window_Loaded must run before the other handlers, because they use glControl and
 * terrainRenderer.
 */
using FractalLandGL;
using FractalLandGL.Terrain;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;

namespace FractalLandscape
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private TerrainGenerator terrainGenerator = new TerrainGenerator();
        private GLControl glControl;
        private TerrainRenderer terrainRenderer;
        private Matrix4 projection;
        /// <summary>
        /// Fixed model rotation of -90 degrees about X. Key presses Y and C adjust it in 0.01
        /// radian steps.
        /// </summary>
        private Matrix4 modelRotation = Matrix4.CreateRotationX(-(float)Math.PI / 2);
        /// <summary>
        /// Accumulated camera offset. Its Row3 holds the translation and is passed to the renderer
        /// as the view position.
        /// </summary>
        private Matrix4 translation = Matrix4.CreateTranslation(0f, -50, -60);

        private Matrix4 cameraRotation = Matrix4.Identity;
        private Matrix4 scale = Matrix4.Identity;
        private Matrix4 initialRotation = Matrix4.Identity;
        private float translationSpeed = 2.5f;

        /// <summary>
        /// Multiplies the 0.8 radian field of view. It is clamped to 0.1..1, so 1 is the widest
        /// view.
        /// </summary>
        private float zoomLevel = 1.0f;
        private float zoomStrength = 0.9f;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void mouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the sign of t is used. A zero delta takes the else branch and zooms out.
            float t = e.Delta / 120f / 10;

            // Scrolling forward narrows the field of view. One notch from 1.0 gives 0.9, so the
            // field of view becomes 0.72 radians.
            if (t > 0)
                zoomLevel *= zoomStrength;
            else
                zoomLevel /= zoomStrength;

            if (zoomLevel > 1.0f)
                zoomLevel = 1.0f;
            else
            if (zoomLevel < 0.1f)
                zoomLevel = 0.1f;
            scale = Matrix4.CreateScale(zoomLevel);

            terrainRenderer.SetModelViewMatrix(modelRotation * buildCameraMatrix());
            glControl.Refresh();
        }

        private void mouseEnter(object sender, EventArgs e)
        {
            // Keyboard handling in Window_KeyDown ignores input unless the control has focus, so
            // hovering gives it focus.
            glControl.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            glControl = new GLControl();
            glControl.Dock = DockStyle.Fill;
            // formsHost is a WindowsFormsHost, so the WinForms GLControl can sit inside the WPF
            // layout.
            formsHost.Child = glControl;
            glControl.Paint += new PaintEventHandler(paintHandler);
            glControl.MouseWheel += new MouseEventHandler(mouseWheel);
            glControl.MouseEnter += new EventHandler(mouseEnter);

            terrainRenderer = new TerrainRenderer();

            // The world matrix and view position are set here. The model-view matrix is set later,
            // by the explicit size-changed call.
            terrainRenderer.SetWorldMatrix(modelRotation);
            terrainRenderer.SetViewPosition(translation.Row3);
            glControl.Refresh();
            algorithmType.SelectedIndex = 0;

            GL.Enable(EnableCap.DepthTest);

            // A fixed 0.5 radian downward tilt, applied after the yaw in buildCameraMatrix.
            initialRotation = Matrix4.CreateRotationX(0.5f);
            // Size events that arrive before the control exists return early, so this call sets
            // the first viewport and model-view matrix.
            formsHost_SizeChanged(formsHost, null);

            // The timer ticks every 100 ms, but only runs while the animate-light box is checked.
            timer.Interval = 100;
            timer.Tick += new EventHandler(timerTick);
        }

        private void timerTick(object sender, EventArgs e)
        {
            terrainRenderer.PerformLightAnimationStep();
            glControl.Refresh();
        }

        private void paintHandler(object sender, PaintEventArgs e)
        {
            // Depth must be cleared too, because depth testing was enabled in Window_Loaded.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            terrainRenderer.Render();

            glControl.SwapBuffers();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!glControl.Focused)
                return;
            if (e.Key == System.Windows.Input.Key.W)
            {
                // Rotates the local forward step by the current yaw. The X component is then
                // negated before the step is added to the accumulated translation.
                Vector3 translationVector = Vector3.TransformPosition(new Vector3(0, 0, translationSpeed), cameraRotation);
                translationVector = new Vector3(-translationVector.X, translationVector.Y, translationVector.Z);

                translation *= Matrix4.CreateTranslation(translationVector);
            }
            else
            if (e.Key == System.Windows.Input.Key.S)
            {
                Vector3 translationVector = Vector3.TransformPosition(new Vector3(0, 0, -translationSpeed), cameraRotation);
                translationVector = new Vector3(-translationVector.X, translationVector.Y, translationVector.Z);
                translation *= Matrix4.CreateTranslation(translationVector);
            }
            else
            if (e.Key == System.Windows.Input.Key.A)
            {
                Vector3 translationVector = Vector3.TransformPosition(new Vector3(-translationSpeed, 0, 0), cameraRotation);
                translationVector = new Vector3(-translationVector.X, translationVector.Y, translationVector.Z);
                translation *= Matrix4.CreateTranslation(translationVector);
            }
            else
            if (e.Key == System.Windows.Input.Key.D)
            {
                Vector3 translationVector = Vector3.TransformPosition(new Vector3(translationSpeed, 0, 0), cameraRotation);
                translationVector = new Vector3(-translationVector.X, translationVector.Y, translationVector.Z);
                translation *= Matrix4.CreateTranslation(translationVector);
            }
            else
            if (e.Key == System.Windows.Input.Key.Q)
            {
                // Q and E yaw the camera by 0.1 radian per press.
                cameraRotation *= Matrix4.CreateRotationY(-.1f);
            }
            else
            if (e.Key == System.Windows.Input.Key.E)
            {
                cameraRotation *= Matrix4.CreateRotationY(.1f);
            }
            else
            if (e.Key == System.Windows.Input.Key.Y)
            {
                // Premultiplying applies the extra tilt before the existing model rotation.
                modelRotation = Matrix4.CreateRotationX(.01f) * modelRotation;
            }
            else
            if (e.Key == System.Windows.Input.Key.C)
            {
                modelRotation = Matrix4.CreateRotationX(-.01f) * modelRotation;
            }
            // Runs for every key, including unhandled ones, pushing all three matrices and
            // repainting.
            terrainRenderer.SetModelViewMatrix(modelRotation * buildCameraMatrix());
            terrainRenderer.SetWorldMatrix(modelRotation);
            terrainRenderer.SetViewPosition(translation.Row3);
            glControl.Refresh();
        }

        private Matrix4 buildCameraMatrix()
        {
            // The projection is rebuilt on each call, so zoom and control size take effect. The
            // near plane is at 1 and the far plane at 300.
            projection = Matrix4.CreatePerspectiveFieldOfView(.8f * zoomLevel, (float)glControl.Width / glControl.Height, 1, 300);

            // OpenTK multiplies row vectors, so a vertex is translated first, then yawed, tilted,
            // and finally projected.
            return translation * cameraRotation * initialRotation * projection;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            DialogResult result = openDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Width and height scale come from the text boxes. Parse and bitmap errors are
                    // both caught and shown as a message box.
                    terrainRenderer.Terrain = TerrainModel.LoadTerrainFromBitmap(new System.Drawing.Bitmap(openDialog.FileName), float.Parse(widthBox.Text), float.Parse(heightScaleBox.Text));
                    glControl.Refresh();
                }
                catch (Exception ee)
                {
                    System.Windows.MessageBox.Show(ee.Message);
                }
            }
        }

        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while XAML initializes, before Window_Loaded creates the control.
            if (glControl != null)
            {
                GL.PolygonMode(MaterialFace.Front, PolygonMode.Fill);
                glControl.Refresh();
            }
        }

        private void radioButton2_Checked(object sender, RoutedEventArgs e)
        {
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            glControl.Refresh();
        }

        private void checkBox1_Unchecked(object sender, RoutedEventArgs e)
        {
            terrainGenerator.ScaleSigma = false;
        }

        private void checkBox1_Checked_1(object sender, RoutedEventArgs e)
        {
            terrainGenerator.ScaleSigma = true;
        }

        private void formsHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //raised by the first layout pass too, before Window_Loaded creates the control
            if (glControl == null)
                return;
            glControl.Refresh();
            // The viewport must match the new control size. buildCameraMatrix then uses the new
            // aspect ratio.
            GL.Viewport(0, 0, glControl.Width, glControl.Height);

            terrainRenderer.SetModelViewMatrix(modelRotation * buildCameraMatrix());
            glControl.Refresh();
        }

        private void animateLight_Checked(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void animateLight_Unchecked(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            CultureInfo cult = CultureInfo.CurrentUICulture;
            try
            {
                // If Sigma fails to parse, a message is shown but generation still continues with
                // the previous Sigma.
                terrainGenerator.Sigma = float.Parse(sigmaBox.Text);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Please input a valid decimal number int Sigma!");
            }
            try
            {
                if (terrainRenderer != null)
                    terrainGenerator.H = float.Parse(hBox.Text);
                glControl.Refresh();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Please input a valid decimal number into Size box!");
            }
            // The first algorithm entry selects the diamond variant. Any other entry clears it.
            if (algorithmType.SelectedIndex == 0)
                terrainGenerator.Diamond = true;
            else
                terrainGenerator.Diamond = false;

            terrainRenderer.Terrain = terrainGenerator.CreateTerrain();
            // Generated terrain is scaled after creation, with the width and height-scale boxes
            // parsed in the current UI culture.
            terrainRenderer.Terrain.ScaleTerrain(float.Parse(widthBox.Text, cult), float.Parse(heightScaleBox.Text, cult));

            glControl.Refresh();
        }

        private void toggleWater_Checked(object sender, RoutedEventArgs e)
        {
            if (terrainRenderer != null)
            {
                // Both Checked and Unchecked call ToggleWater, so the renderer's water state only
                // follows the checkbox if they start in step.
                terrainRenderer.ToggleWater();
                glControl.Refresh();
            }
        }

        private void toggleWater_Unchecked(object sender, RoutedEventArgs e)
        {
            terrainRenderer.ToggleWater();
            glControl.Refresh();
        }

        private void waterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            terrainRenderer.SetWaterscale((float)waterSlider.Value);
            glControl.Refresh();
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            terrainGenerator.N = (int)slider.Value;
            // Points is read back from the generator after N changes, so the label shows the
            // resulting point count.
            pointsLabel.Content = terrainGenerator.Points;
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            DialogResult result = saveDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Writes the current terrain as a bitmap to the chosen path.
                Bitmap bitmap = TerrainModel.SaveTerrainToBitmap(terrainRenderer.Terrain);
                bitmap.Save(saveDialog.FileName);
            }
        }
    }
}
