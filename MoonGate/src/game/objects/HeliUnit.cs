namespace Moongate.game.objects
{
    /// <summary>
    /// A helicopter: a StandardUnit of category AIR (as the game definition gives it), which
    /// GameInputHandler moves in straight lines and its weapons handle as a StandardUnit.
    /// </summary>
    internal class HeliUnit : StandardUnit
    {
        public HeliUnit(ObjectCategory cat, string gid, int hp, int cost, int btime, float tspeed, float mspeed, byte sightRan)
            : base(cat, gid, hp, cost, btime, tspeed, mspeed, sightRan)
        {
        }
    }
}
