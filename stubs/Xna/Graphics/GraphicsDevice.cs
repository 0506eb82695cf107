// Stand-in for XNA 3.1: a device that keeps 3D state and data but draws nothing; 2D goes to BackBuffer (System.Drawing).
using System.Drawing;
using System.Drawing.Imaging;
using GdiGraphics = System.Drawing.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Viewport = new Viewport { Width = presentationParameters.BackBufferWidth, Height = presentationParameters.BackBufferHeight, MaxDepth = 1 };
            BackBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, PixelFormat.Format32bppArgb);
            for (int i = 0; i < SamplerStates.Length; i++)
            {
                SamplerStates[i] = new SamplerState();
                Vertices[i] = new VertexStream();
            }
        }

        /// <summary>What SpriteBatch and Clear draw on; whoever reads or writes it holds BackBufferLock.</summary>
        internal Bitmap BackBuffer { get; }
        internal readonly object BackBufferLock = new object();

        public PresentationParameters PresentationParameters { get; }
        public Viewport Viewport { get; set; }
        public DisplayMode DisplayMode => GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
        public RenderState RenderState { get; } = new RenderState();
        public SamplerState[] SamplerStates { get; } = new SamplerState[16];
        public VertexStream[] Vertices { get; } = new VertexStream[16];
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void Clear(Color color)
        {
            // Only the bitmap is filled; this device has no depth or stencil buffer for Clear to
            // reset, as XNA's Clear does.
            lock (BackBufferLock)
            {
                using (var g = GdiGraphics.FromImage(BackBuffer))
                {
                    g.Clear(ToGdi(color));
                }
            }
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        public void ResolveBackBuffer(ResolveTexture2D destination)
        {
            lock (BackBufferLock)
            {
                // The destination gets its own copy, so drawing after the resolve leaves it
                // unchanged.
                destination.SetBitmap(new Bitmap(BackBuffer));
            }
        }

        internal static System.Drawing.Color ToGdi(Color color)
        {
            return System.Drawing.Color.FromArgb((int)color.PackedValue);
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public bool DepthBufferEnable { get; set; } = true;
        public FillMode FillMode { get; set; } = FillMode.Solid;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; } = TextureAddressMode.Wrap;
        public TextureAddressMode AddressV { get; set; } = TextureAddressMode.Wrap;
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }
        public float AspectRatio => (float)Width / Height;

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            var m = world * view * projection;
            var v = Vector3.Transform(source, m) / W(source, m);
            return new Vector3(X + (v.X + 1) / 2 * Width, Y + (1 - v.Y) / 2 * Height, MinDepth + v.Z * (MaxDepth - MinDepth));
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            var m = Matrix.Invert(world * view * projection);
            var s = new Vector3((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2, (source.Z - MinDepth) / (MaxDepth - MinDepth));
            return Vector3.Transform(s, m) / W(s, m);
        }

        private static float W(Vector3 v, Matrix m)
        {
            return v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
        }
    }
}
