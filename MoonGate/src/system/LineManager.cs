using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.system
{
    /// <summary>
    /// Debug lines in world space: added lines stay, quick lines go after a few seconds.
    /// </summary>
    static class LineManager
    {
        private static readonly TimeSpan quickLife = TimeSpan.FromSeconds(2);
        private static GraphicsDevice device;
        private static BasicEffect effect;
        private static VertexDeclaration vdec;

        // Two vertices a line
        private static readonly List<VertexPositionColor> lines = new List<VertexPositionColor>();
        private static readonly List<VertexPositionColor> quickLines = new List<VertexPositionColor>();
        // When each quick line goes, oldest first
        private static readonly List<DateTime> quickEnds = new List<DateTime>();

        public static void Init(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            effect = new BasicEffect(device, null);
            effect.VertexColorEnabled = true;
            vdec = new VertexDeclaration(device, VertexPositionColor.VertexElements);
        }

        public static void AddLines(Vector3 from, Vector3 to, Color color)
        {
            lines.Add(new VertexPositionColor(from, color));
            lines.Add(new VertexPositionColor(to, color));
        }

        /// <summary>
        /// The twelve edges of the box: corner i takes max.X, max.Y, max.Z for bits 1, 2, 4 of i,
        /// and an edge joins two corners one bit apart.
        /// </summary>
        public static void AddCube(Vector3 min, Vector3 max, Color color)
        {
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0)
                        AddLines(Corner(min, max, i), Corner(min, max, i | bit), color);
        }

        private static Vector3 Corner(Vector3 min, Vector3 max, int i)
        {
            return new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
        }

        /// <summary>
        /// A vertical mark 10 units high that shows for two seconds, e.g. on a unit's destination.
        /// </summary>
        public static void AddQuickUpLine(Vector3 position)
        {
            quickLines.Add(new VertexPositionColor(position, Color.White));
            quickLines.Add(new VertexPositionColor(position + Vector3.Up * 10, Color.White));
            quickEnds.Add(DateTime.Now + quickLife);
        }

        public static void Render(Matrix view, Matrix projection)
        {
            while (quickEnds.Count > 0 && quickEnds[0] <= DateTime.Now)
            {
                quickEnds.RemoveAt(0);
                quickLines.RemoveRange(0, 2);
            }
            VertexPositionColor[] all = lines.Concat(quickLines).ToArray();
            if (all.Length == 0)
                return;

            effect.View = view;
            effect.Projection = projection;
            device.VertexDeclaration = vdec;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives(PrimitiveType.LineList, all, 0, all.Length / 2);
                pass.End();
            }
            effect.End();
        }
    }
}
