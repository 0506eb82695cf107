/*
 * Draws rectangles by stretching one loaded texture over each and tinting it with the given
 * colour; callers bracket any number of Render calls with Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system.resources;

namespace MoonGate.components
{
    /// <summary>
    /// Draws plain coloured rectangles on the screen, between Begin and End.
    /// </summary>
    public class QuadRendererComponent : DrawableGameComponent
    {
        private SpriteBatch batch;
        private Texture2D pixel;

        public QuadRendererComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            pixel = MGResources.CreateTexture("textures/gui/selection");
            base.LoadContent();
        }

        public void Begin()
        {
            batch.Begin();
        }

        /// <summary>
        /// Only valid between Begin and End, since it adds to the open sprite batch; there is no
        /// Draw override, so nothing shows unless a caller brackets the calls.
        /// </summary>
        public void Render(Rectangle rectangle, Color color)
        {
            batch.Draw(pixel, rectangle, color);
        }

        public void End()
        {
            batch.End();
        }
    }
}
