/*
 * Pairs a player ID with the key of one of that player's assets; the constructor sets both public
 * fields.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MoonGate.game.objects;
using MoonGate;
using MoonGate.system;

namespace Moongate.game.players
{
    public class VisibleObject
    {
        public int assetKey; //visible assets
        public int player;  //player ID
        public VisibleObject(int player, int assetKey)
        {
            this.assetKey = assetKey;
            this.player = player;
        }
    }
}
