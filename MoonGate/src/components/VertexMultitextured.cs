/*
 * Lays out one terrain vertex for the graphics device: the fields, SizeInBytes and VertexElements
 * must describe the same packing in the same order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.components
{
    /// <summary>
    /// Terrain vertex: TexWeights holds the blend weights of the four terrain layers.
    /// </summary>
    public struct VertexMultitextured
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector3 Tangent;
        public Vector4 TexWeights;

        /// <summary>
        /// 15 floats of 4 bytes give 60 bytes per vertex.
        /// </summary>
        public const int SizeInBytes = (3 + 3 + 2 + 3 + 4) * sizeof(float);

        /// <summary>
        /// Each offset is the previous one plus that element's size: position 0, normal 12, texture
        /// coordinate 24, tangent 32 (24 plus two floats), weights 44; the weights travel as
        /// texture coordinate channel 1, apart from channel 0.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
            new VertexElement(0, 44, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };
    }
}
