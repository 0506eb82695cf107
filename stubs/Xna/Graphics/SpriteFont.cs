// Stand-in for XNA 3.1: a sprite font is a System.Drawing font of the .spritefont's family and size.
using System;
using System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SpriteFont
    {
        internal static readonly StringFormat Format = new StringFormat(StringFormat.GenericTypographic)
        {
            FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap
        };
        private static readonly System.Drawing.Graphics measurer = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>Size is in points, drawn at 96 dpi as XNA does; a family missing here falls back to sans-serif.</summary>
        internal SpriteFont(string fontName, float size)
        {
            FontFamily family;
            try
            {
                family = new FontFamily(fontName);
            }
            catch (ArgumentException)
            {
                family = FontFamily.GenericSansSerif;
            }
            Font = new Font(family, size * 96 / 72, GraphicsUnit.Pixel);
            LineSpacing = (int)Math.Ceiling(Font.GetHeight(96));
        }

        internal Font Font { get; }
        public int LineSpacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            var size = measurer.MeasureString(text, Font, PointF.Empty, Format);
            return new Vector2(size.Width, text.Split('\n').Length * LineSpacing);
        }
    }
}
