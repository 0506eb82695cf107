// Stand-in for XNA 3.1: textures keep their pixels (one level, no mip maps) and a System.Drawing copy for SpriteBatch.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }
        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Texture2D : Texture
    {
        // At least one of the two is up to date; the other is made from it when asked for.
        private Color[] pixels;
        private Bitmap bitmap;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            // numberLevels, usage and format are not used: every texture holds one Color per
            // pixel, whereas XNA stores the data in the given SurfaceFormat.
            pixels = new Color[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            // Array.Copy here and in GetData works only when T is Color, and another element type
            // such as uint throws ArrayTypeMismatchException, whereas XNA accepts any struct whose
            // size matches the texture's format.
            Array.Copy(data, Pixels, data.Length);
            bitmap?.Dispose();
            bitmap = null;
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(Pixels, data, data.Length);
        }

        public override void Dispose()
        {
            bitmap?.Dispose();
            base.Dispose();
        }

        /// <summary>Makes a texture holding a copy of the image (for the content loader).</summary>
        internal static Texture2D FromBitmap(GraphicsDevice graphicsDevice, Bitmap image)
        {
            var texture = new Texture2D(graphicsDevice, image.Width, image.Height, 1, TextureUsage.None, SurfaceFormat.Color);
            texture.SetBitmap(new Bitmap(image));
            return texture;
        }

        /// <summary>Takes the 32-bit ARGB image as the texture's contents.</summary>
        internal void SetBitmap(Bitmap image)
        {
            bitmap?.Dispose();
            bitmap = image;
            pixels = null;
        }

        internal Bitmap Bitmap
        {
            get
            {
                if (bitmap == null)
                {
                    var argb = new int[pixels.Length];
                    for (int i = 0; i < argb.Length; i++)
                    {
                        argb[i] = (int)pixels[i].PackedValue;
                    }
                    bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
                    var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    Marshal.Copy(argb, 0, bits.Scan0, argb.Length);
                    bitmap.UnlockBits(bits);
                }
                return bitmap;
            }
        }

        private Color[] Pixels
        {
            get
            {
                if (pixels == null)
                {
                    var argb = new int[Width * Height];
                    var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Marshal.Copy(bits.Scan0, argb, 0, argb.Length);
                    bitmap.UnlockBits(bits);
                    pixels = new Color[argb.Length];
                    for (int i = 0; i < argb.Length; i++)
                    {
                        pixels[i].PackedValue = (uint)argb[i];
                    }
                }
                return pixels;
            }
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
        {
        }
    }
}
