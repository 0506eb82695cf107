using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.system
{
    /// <summary>
    /// Draws a bounding sphere as three circles, one about each axis.
    /// </summary>
    static class BoundingSphereRenderer
    {
        private static GraphicsDevice device;
        private static BasicEffect effect;
        private static VertexDeclaration vdec;
        // Unit circles as a line list
        private static VertexPositionColor[] circles;

        /// <summary>
        /// resolution is the number of segments of each circle.
        /// </summary>
        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int resolution)
        {
            device = graphicsDevice;
            effect = new BasicEffect(device, null);
            effect.VertexColorEnabled = true;
            vdec = new VertexDeclaration(device, VertexPositionColor.VertexElements);

            circles = new VertexPositionColor[3 * 2 * resolution];
            for (int i = 0; i < 2 * resolution; i++)
            {
                // Vertex i is the start (even i) or the end (odd i) of segment i / 2
                float angle = (i / 2 + i % 2) * MathHelper.TwoPi / resolution;
                float c = (float)Math.Cos(angle);
                float s = (float)Math.Sin(angle);
                circles[i] = new VertexPositionColor(new Vector3(c, s, 0), Color.White);
                circles[i + 2 * resolution] = new VertexPositionColor(new Vector3(c, 0, s), Color.White);
                circles[i + 4 * resolution] = new VertexPositionColor(new Vector3(0, c, s), Color.White);
            }
        }

        public static void Render(BoundingSphere sphere, Matrix view, Matrix projection)
        {
            effect.World = Matrix.CreateScale(new Vector3(sphere.Radius, sphere.Radius, sphere.Radius)) * Matrix.CreateTranslation(sphere.Center);
            effect.View = view;
            effect.Projection = projection;
            device.VertexDeclaration = vdec;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives(PrimitiveType.LineList, circles, 0, circles.Length / 2);
                pass.End();
            }
            effect.End();
        }
    }
}
