// Stand-in for XNA 3.1: vertex and index buffers and declarations keep their data; nothing is sent to a GPU.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer
    {
        private Array data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            SizeInBytes = sizeInBytes;
        }

        public int SizeInBytes { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            // The array is cloned as it is, with no check against SizeInBytes, whereas an XNA
            // buffer keeps the size it was created with.
            this.data = (T[])data.Clone();
        }

        public void GetData<T>(T[] data) where T : struct
        {
            // Array.Copy throws if T differs from the type last passed to SetData or if nothing
            // has been set yet, unlike XNA, which reads the buffer's bytes as any struct type.
            Array.Copy(this.data, data, data.Length);
        }
    }

    public class IndexBuffer
    {
        private Array data;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
        {
            SizeInBytes = Marshal.SizeOf(indexType) * elementCount;
        }

        public int SizeInBytes { get; }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(this.data, data, data.Length);
        }
    }

    public class VertexDeclaration
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
        }
    }

    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }

    public enum VertexElementMethod { Default }

    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Tangent, Color, PointSize }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream { get; }
        public short Offset { get; }
        public VertexElementFormat VertexElementFormat { get; }
        public VertexElementMethod VertexElementMethod { get; }
        public VertexElementUsage VertexElementUsage { get; }
        public byte UsageIndex { get; }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static int SizeInBytes => 16;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }
}
