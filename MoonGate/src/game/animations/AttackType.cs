/*
 * Lists five attack classes. GROUNDAIR is its own member, not a flag combination of GROUND and
 * AIR.
 */
namespace MoonGate.game.animations
{
    public enum AttackType
    {
        NAVAL,
        GROUND,
        AIR,
        AMPHIBIOUS,
        GROUNDAIR        
    }
}
