using Microsoft.Xna.Framework;

namespace Moongate.game
{
    /// <summary>
    /// Map triggers. The map format defines none, so there is nothing to update or set off.
    /// </summary>
    class Triggers
    {
        public void Update(GameTime gameTime)
        {
        }

        /// <summary>Called when a unit enters a new sight tile.</summary>
        public void Check(Vector2 tile, Vector3 pos)
        {
        }
    }
}
