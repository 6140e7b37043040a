/*
 * Wraps ShaderHelper for the rest of the program. Its constructor builds the shader program, so a
 * renderer must exist before any uniform is set, and Render draws the current terrain if one is
 * assigned.
 */
using OpenTK.Graphics.OpenGL;
using FractalLandGL.Terrain;
using FractalLandGL.Helpers;
using OpenTK;

namespace FractalLandGL
{
    //This class is used to draw our terrain and set all our shader constants
    public class TerrainRenderer
    {
        #region water
        public void ToggleWater()
        {
            ShaderHelper.ToggleWater();
        }
        public void SetWaterscale(float scale)
        {
            ShaderHelper.SetWateramount(scale);
        }
        #endregion
        #region lightdir
        Matrix4 lightAnimationMatrix = Matrix4.Identity;
        float lightAnimationSpeed = 0.05f;
        float lightAnimationAngle = 0;
        Vector3 lightDir = new Vector3(1, 1, 1);
        #endregion
        #region methods
        public TerrainRenderer()
        {
            ShaderHelper.CreateShaderProgram();
            // The water flag starts off, so this single toggle turns water on from the start.
            ShaderHelper.ToggleWater();
            ShaderHelper.SetLightDirection(lightDir);
        }

        public void SetModelViewMatrix(Matrix4 mvMatrix)
        {
            ShaderHelper.SetModelViewMatrix(mvMatrix);
        }

        public void SetWorldMatrix(Matrix4 world)
        {
            ShaderHelper.SetWorldMatrix(world);
        }

        public void SetViewPosition(Vector4 eyePos)
        {
            ShaderHelper.SetViewPos(eyePos);
        }

        public void PerformLightAnimationStep()
        {
            // The angle moves by 0.05 radians per call between -1 and 3. On reaching a bound, the
            // call only reverses the speed, so the light holds for one step before swinging back.
            // The light vector (1,1,1) is rotated about the z axis by that angle.
            if ((lightAnimationAngle < 3 && lightAnimationSpeed > 0) || (lightAnimationAngle > -1 && lightAnimationSpeed < 0))
                lightAnimationAngle += lightAnimationSpeed;
            else if (lightAnimationAngle >= 3 || lightAnimationAngle <= -1)
                lightAnimationSpeed *= -1;

            lightAnimationMatrix = Matrix4.CreateRotationZ(lightAnimationAngle);
            ShaderHelper.SetLightDirection(Vector3.TransformPosition(lightDir, lightAnimationMatrix));
        }

        public void Render()
        {
            if (this.Terrain != null)
                this.Terrain.Draw();
        }
        #endregion
        const int pointLimit = 1024;
        TerrainModel terrain;
        #region properties
        public TerrainModel Terrain { get { return terrain; } set { terrain = value; } }
        #endregion
    }
}
