// Stand-in for XNA 3.1: draws sprites and strings onto the device's BackBuffer with System.Drawing at End (always alpha-blended; rotation and effects are ignored).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using GdiGraphics = System.Drawing.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch
    {
        private readonly List<Action<GdiGraphics>> sprites = new List<Action<GdiGraphics>>();

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; }

        public void Begin()
        {
            // Calling Begin twice, or drawing with no Begin, is not checked here; XNA throws
            // InvalidOperationException for both.
            sprites.Clear();
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            // The sort and state modes are ignored as well: sprites always draw in call order at
            // End, even for Immediate, BackToFront or FrontToBack, and layerDepth plays no part.
            sprites.Clear();
        }

        public void End()
        {
            lock (GraphicsDevice.BackBufferLock)
            {
                using (var g = GdiGraphics.FromImage(GraphicsDevice.BackBuffer))
                {
                    g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    foreach (var sprite in sprites)
                    {
                        sprite(g);
                    }
                }
            }
            sprites.Clear();
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, position, null, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, position, sourceRectangle, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            var d = destinationRectangle;
            Add(texture, new RectangleF(d.X, d.Y, d.Width, d.Height), sourceRectangle, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            var s = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
            Add(texture, new RectangleF(position.X - origin.X * scale.X, position.Y - origin.Y * scale.Y, s.Width * scale.X, s.Height * scale.Y), s, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            sprites.Add(g =>
            {
                using (var brush = new SolidBrush(GraphicsDevice.ToGdi(color)))
                {
                    g.DrawString(text, spriteFont.Font, brush, position.X, position.Y, SpriteFont.Format);
                }
            });
        }

        /// <summary>The tint multiplies the texture's colours; white draws it as it is.
        /// (Scaling goes through the transform: Mono's DrawImage mis-scales some rectangles itself.)</summary>
        private void Add(Texture2D texture, RectangleF destination, Rectangle? sourceRectangle, Color color)
        {
            var s = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
            if (destination.Width == 0 || destination.Height == 0)
            {
                return;
            }
            ImageAttributes tint = null;
            if (color.PackedValue != Color.White.PackedValue)
            {
                tint = new ImageAttributes();
                tint.SetColorMatrix(new ColorMatrix { Matrix00 = color.R / 255f, Matrix11 = color.G / 255f, Matrix22 = color.B / 255f, Matrix33 = color.A / 255f });
            }
            sprites.Add(g =>
            {
                var state = g.Save();
                g.TranslateTransform(destination.X, destination.Y);
                g.ScaleTransform(destination.Width / s.Width, destination.Height / s.Height);
                g.DrawImage(texture.Bitmap, new System.Drawing.Rectangle(0, 0, s.Width, s.Height), s.X, s.Y, s.Width, s.Height, GraphicsUnit.Pixel, tint);
                g.Restore(state);
                tint?.Dispose();
            });
        }
    }
}
