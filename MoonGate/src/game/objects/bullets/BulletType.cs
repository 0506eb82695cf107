/*
 * Lists six projectile kinds and the two states of a rocket, ACTIVATING and SEEKING.
 */
namespace Moongate.game.objects.bullets
{
    public enum BulletType
    {
        BULLET,
        EXPLOSIVE,
        FIRE,
        MORTAR,
        ROCKET,
        SILO
    }

    public enum RocketBulletState
    {
        ACTIVATING,
        SEEKING
    }
}
