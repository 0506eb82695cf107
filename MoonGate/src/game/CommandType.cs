/*
 * Lists five command kinds: remove, damage, move, build and attack.
 */
namespace MoonGate.game
{
    public enum CommandType
    {
        REMOVE,
        DAMAGE,
        MOVE,
        BUILD,
        ATTACK
    }
}
