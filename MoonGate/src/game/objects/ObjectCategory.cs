/*
 * Classifies game objects as ground, air or naval.
 */
namespace Moongate.game.objects
{
    public enum ObjectCategory
    {
        GROUND,
        AIR,
        NAVAL
    }
}
