/*
 * Uploads a bitmap into a mipmapped OpenGL 2D texture, and binds a texture to a unit while
 * pointing a shader sampler uniform at that unit.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Drawing.Imaging;

namespace FractalLandGL.Helpers
{
    internal static class TextureHelper
    {
        public static void BindTexture(ref int textureId, TextureUnit textureUnit, string UniformName, int shaderProgramHandle)
        {
            GL.ActiveTexture(textureUnit);
            GL.BindTexture(TextureTarget.Texture2D, textureId);
            // The sampler uniform takes the unit's index, not the enum value, so Texture2 gives 2.
            // GL.Uniform1 writes to the program currently in use, so shaderProgramHandle must
            // already be active.
            GL.Uniform1(GL.GetUniformLocation(shaderProgramHandle, UniformName), textureUnit - TextureUnit.Texture0);
        }

        public static void CreateTexture(out int texture, Bitmap bitmap)
        {
            GL.GenTextures(1, out texture);
            GL.BindTexture(TextureTarget.Texture2D, texture);

            // Format32bppArgb lays each pixel out in memory as blue, green, red, alpha bytes,
            // which is why the upload uses Bgra.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // This is set before TexImage2D so that the upload builds the mipmap chain that the
            // LinearMipmapLinear min filter samples from.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, 1);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
                OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

            // data.Scan0 is only valid while the bits are locked, so unlocking must come after the
            // upload.
            bitmap.UnlockBits(data);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
        }
    }
}
