/*
 * Counts the frames drawn and, once a second of game time has gathered, stores that count, which
 * Draw writes at the top-left in white while Settings.debugOutput is on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system;
using MoonGate.system.resources;

namespace MoonGate.components
{
    /// <summary>
    /// Counts the frames drawn each second and shows the last count while Settings.debugOutput is on.
    /// </summary>
    public class FPSCounterComponent : DrawableGameComponent
    {
        private SpriteBatch batch;
        private SpriteFont font;
        private int frames;
        /// <summary>
        /// Stays 0 until the first full second has gathered.
        /// </summary>
        private int fps;
        private double seconds;

        public FPSCounterComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = MGResources.CreateFont("fonts/Debug");
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // Counting happens in Draw, so the figure is frames drawn, not updates, and it keeps
            // counting while the text is hidden.
            frames++;
            seconds += gameTime.ElapsedGameTime.TotalSeconds;
            if (seconds >= 1)
            {
                fps = frames;
                frames = 0;
                // Subtracting one instead of zeroing keeps the overshoot: 1.02 s gathered leaves
                // 0.02 s toward the next second, so the periods don't drift.
                seconds -= 1;
            }
            if (Settings.debugOutput)
            {
                batch.Begin();
                batch.DrawString(font, "FPS: " + fps, new Vector2(10, 10), Color.White);
                batch.End();
            }
            base.Draw(gameTime);
        }
    }
}
