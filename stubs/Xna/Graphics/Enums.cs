// Stand-in for XNA 3.1: the graphics enumerations the game uses.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum DeviceType { Hardware = 1, Reference = 2, NullReference = 4 }

    public enum DepthFormat
    {
        Unknown = -1,
        Depth24Stencil8 = 48,
        Depth24Stencil8Single = 49,
        Depth24Stencil4 = 50,
        Depth24 = 51,
        Depth32 = 52,
        Depth16 = 54,
        Depth15Stencil1 = 56
    }

    public enum MultiSampleType
    {
        None, NonMaskable, TwoSamples, ThreeSamples, FourSamples, FiveSamples, SixSamples, SevenSamples, EightSamples,
        NineSamples, TenSamples, ElevenSamples, TwelveSamples, ThirteenSamples, FourteenSamples, FifteenSamples, SixteenSamples
    }

    public enum SurfaceFormat { Color = 1, Bgr32 }

    /// <summary>
    /// These members count up from zero here; XNA's TextureUsage is a flags enum with other values,
    /// so numeric casts and combinations do not match it.
    /// </summary>
    public enum TextureUsage { None, AutoGenerateMipMap, Linear, Tiled }

    public enum BufferUsage { None = 0, WriteOnly = 8, Points = 64 }

    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }

    public enum FillMode { Point = 1, WireFrame, Solid }

    public enum CullMode { None = 1, CullClockwiseFace, CullCounterClockwiseFace }

    public enum Blend
    {
        Zero = 1, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha,
        DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor
    }

    public enum TextureAddressMode { Wrap = 1, Mirror, Clamp, Border, MirrorOnce }

    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }

    public enum SaveStateMode { None, SaveState }

    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }
}
