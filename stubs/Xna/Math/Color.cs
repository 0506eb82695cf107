// Stand-in for XNA 3.1: Color, packed as A R G B in one uint (XmlSerializer saves only PackedValue).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        uint packed;

        public Color(byte r, byte g, byte b, byte a)
        {
            packed = (uint)(a << 24 | r << 16 | g << 8 | b);
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(int r, int g, int b, int a) : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a)) { }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(Vector4 v) : this(Unit(v.X), Unit(v.Y), Unit(v.Z), Unit(v.W)) { }
        public Color(Vector3 v) : this(Unit(v.X), Unit(v.Y), Unit(v.Z), (byte)255) { }

        static byte Clamp(int v) { return (byte)Math.Max(0, Math.Min(255, v)); }
        static byte Unit(float v) { return Clamp((int)Math.Round(v * 255)); }

        public uint PackedValue { get { return packed; } set { packed = value; } }
        public byte A { get { return (byte)(packed >> 24); } }
        public byte R { get { return (byte)(packed >> 16); } }
        public byte G { get { return (byte)(packed >> 8); } }
        public byte B { get { return (byte)packed; } }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245); } }
        public static Color Silver { get { return new Color(192, 192, 192); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Tan { get { return new Color(210, 180, 140); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }

        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }
}
