/*
 * Builds the single GL shader program that every terrain draw uses, and sets its uniforms.
 * CreateShaderProgram compiles an inline vertex shader and a fragment shader read from disk, links
 * them with fixed attribute slots, makes the program current and binds three textures. The setters
 * then write uniforms into that program, so CreateShaderProgram has to run first. The water flag
 * is kept both here and in the waterOn uniform, and ToggleWater flips them together.
 */
using System.IO;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace FractalLandGL.Helpers
{
    /// <summary>
    /// This class handles all my shader logic.
    /// </summary>
    internal static class ShaderHelper
    {
        #region Code
        /// <summary>
        /// Vertex shader: with waterOn set, any vertex whose z is at or below wateramount percent
        /// of maxHeight is pushed up to that water height and given an upward normal, so low ground
        /// renders as a flat surface. Example: maxHeight 20 and wateramount 25 give 0.2 per percent
        /// and a water height of 5. The height output carries the z actually used, raised or not.
        /// </summary>
        static string vertexShaderCode =
        @"#version 140

        uniform mat4 modelview_matrix; 
        uniform mat4 worldMatrix;
        uniform vec4 viewPos;
        uniform int waterOn = 0;
        uniform float wateramount = 0.0;
        in vec4 inPosition;
        in vec3 inNormal;
        
        out vec3 normal; 
        in vec2 inTexCoord;
        out vec2 tex_coord;
        out float height;
        float wgBlend = 8;
        uniform float maxHeight;

        void main(void)
            {

              float heightPerPercent = (maxHeight)/100;
             float waterHeight = wateramount * heightPerPercent;
			  if(waterOn == 1 && inPosition.z <=  waterHeight )
              {
                    vec4 newPos = vec4(inPosition.xy,waterHeight,1);
                    gl_Position = modelview_matrix * newPos;
                    normal =  normalize((worldMatrix * vec4(0,0,1,1)).xyz);
                    height = newPos.z;
              }
              else
              {
                   gl_Position = modelview_matrix * inPosition;
                   normal =  normalize((worldMatrix * vec4(inNormal,1)).xyz);
                   height = inPosition.z;
              }
              
              tex_coord = inTexCoord;
            }
        ";
        static string fragmentShaderCode = "";
        #endregion
        #region handlers
        static int vertexShaderHandle;
        static int fragmentShaderHandle;
        static int shaderProgramHandle;
        /// <summary>
        /// Mirrors the waterOn uniform; it starts false to match the shader's default of 0.
        /// </summary>
        static bool water = false;
        #endregion

        public static int ShaderProgramHandle { get { return shaderProgramHandle; } }

        /// <summary>
        /// Creates the program to run our shader. Also initializes everything to do with textures
        /// </summary>
        public static void CreateShaderProgram()
        {
            vertexShaderHandle = GL.CreateShader(ShaderType.VertexShader);
            fragmentShaderHandle = GL.CreateShader(ShaderType.FragmentShader);
            // The fragment shader source is read from a path relative to the working directory; if
            // the file is missing, the StreamReader throws before any program is linked.
            StreamReader fs = new StreamReader("fragmentshader.fp");
            fragmentShaderCode = fs.ReadToEnd();
            fs.Close();
            GL.ShaderSource(vertexShaderHandle, vertexShaderCode);
            GL.CompileShader(vertexShaderHandle);

            GL.ShaderSource(fragmentShaderHandle, fragmentShaderCode);
            GL.CompileShader(fragmentShaderHandle);

            shaderProgramHandle = GL.CreateProgram();
            // Attribute slots must be bound before LinkProgram to take effect; 0, 1 and 2 match
            // the attribute indices TerrainModel uses for its position, normal and texture
            // coordinate buffers.
            GL.BindAttribLocation(shaderProgramHandle, 0, "inPosition");
            GL.BindAttribLocation(shaderProgramHandle, 1, "inNormal");
            GL.BindAttribLocation(shaderProgramHandle, 2, "inTexCoord");

            GL.AttachShader(shaderProgramHandle, vertexShaderHandle);
            GL.AttachShader(shaderProgramHandle, fragmentShaderHandle);
            GL.LinkProgram(shaderProgramHandle);
            // Making the program current here is what lets every setter below use plain GL.Uniform
            // calls, which write to the current program.
            GL.UseProgram(shaderProgramHandle);

            int grassTexture, snowTexture, waterTexture;
            var grassImage = new Bitmap("textures/grass.jpg");
            var snowImage = new Bitmap("textures/snow.jpg");
            var waterImage = new Bitmap("textures/water.jpg");
            string programInfoLog = GL.GetProgramInfoLog(shaderProgramHandle);
            string vertexShaderInfoLog = GL.GetShaderInfoLog(vertexShaderHandle);
            string fragmentShaderInfoLog = GL.GetShaderInfoLog(fragmentShaderHandle);
            TextureHelper.CreateTexture(out grassTexture, grassImage);
            TextureHelper.CreateTexture(out snowTexture, snowImage);
            TextureHelper.CreateTexture(out waterTexture, waterImage);
            TextureHelper.BindTexture(ref grassTexture, TextureUnit.Texture0, "GrassTex", shaderProgramHandle);
            TextureHelper.BindTexture(ref snowTexture, TextureUnit.Texture1, "SnowTex", shaderProgramHandle);
            TextureHelper.BindTexture(ref waterTexture, TextureUnit.Texture2, "WaterTex", shaderProgramHandle);
        }

        #region setters
        public static void SetMaxHeight(float maxHeight)
        {
            // Each setter looks up its uniform location on every call; a name the linked program
            // lacks yields -1, and GL ignores uniform writes to -1.
            var maxHeightID = GL.GetUniformLocation(shaderProgramHandle, "maxHeight");
            GL.Uniform1(maxHeightID, maxHeight);
        }
        public static void SetLightDirection(Vector3 lightDir)
        {
            var lightDirectionID = GL.GetUniformLocation(shaderProgramHandle, "lightDir");
            GL.Uniform3(lightDirectionID, lightDir);
        }
        public static void SetModelViewMatrix(Matrix4 matrix)
        {
            var mvMatrixID = GL.GetUniformLocation(shaderProgramHandle, "modelview_matrix");
            GL.UniformMatrix4(mvMatrixID, false, ref matrix);
        }

        public static void SetWorldMatrix(Matrix4 matrix)
        {
            var worldMatrixID = GL.GetUniformLocation(shaderProgramHandle, "worldMatrix");
            GL.UniformMatrix4(worldMatrixID, false, ref matrix);
        }

        public static void SetViewPos(Vector4 viewPos)
        {
            var viewPosID = GL.GetUniformLocation(shaderProgramHandle, "viewPos");
            GL.Uniform4(viewPosID, ref viewPos);
        }

        public static void SetWateramount(float waterscale)
        {
            var waterAmountID = GL.GetUniformLocation(shaderProgramHandle, "wateramount");
            GL.Uniform1(waterAmountID, waterscale);
        }

        /// <summary>
        /// Flips the flag and pushes 1 or 0 to waterOn, so two calls restore the previous state.
        /// </summary>
        public static void ToggleWater()
        {
            water = !water;
            var waterOnID = GL.GetUniformLocation(shaderProgramHandle, "waterOn");
            if(water)
            {
                GL.Uniform1(waterOnID, 1);
            }
            else
            {
                GL.Uniform1(waterOnID, 0);
            }
        }
        #endregion
    }
}
