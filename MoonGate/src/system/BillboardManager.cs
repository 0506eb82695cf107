using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.components;

namespace MoonGate.system
{
    /// <summary>
    /// Health bars over selected objects: queued while the scene is drawn, then drawn on the screen
    /// in one go.
    /// </summary>
    static class BillboardManager
    {
        private const int BarWidth = 40;
        private const int BarHeight = 4;
        private static QuadRendererComponent quads;
        // X, Y, Z: where the bar's centre is in the world; W: the health, 0 to 1
        private static readonly List<Vector4> bars = new List<Vector4>();

        public static void Init(GraphicsDeviceManager graphics, QuadRendererComponent qrc)
        {
            quads = qrc;
        }

        /// <summary>
        /// Queues a bar offset units above position.
        /// </summary>
        public static void AddHealthBar(Vector3 position, float health, int offset)
        {
            bars.Add(new Vector4(position.X, position.Y + offset, position.Z, health));
        }

        /// <summary>
        /// The green part's length is the health; the rest of the bar is red.
        /// </summary>
        public static void Draw(GraphicsDeviceManager graphics, IRTSCamera camcom)
        {
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            quads.Begin();
            foreach (Vector4 bar in bars)
            {
                Vector3 p = viewport.Project(new Vector3(bar.X, bar.Y, bar.Z), camcom.getProjection, camcom.getView, Matrix.Identity);
                // A depth outside 0..1 is behind the camera or past the far plane
                if (p.Z < 0 || p.Z > 1)
                    continue;
                Rectangle r = new Rectangle((int)p.X - BarWidth / 2, (int)p.Y - BarHeight / 2, BarWidth, BarHeight);
                quads.Render(r, Color.Red);
                r.Width = (int)(BarWidth * bar.W);
                quads.Render(r, Color.Green);
            }
            quads.End();
            bars.Clear();
        }
    }
}
