using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using Moongate.game.players;

namespace MoonGate.game.objects
{
    /// <summary>A prop that lasts time seconds; PropsManager drops it once that has run out.</summary>
    public class TimedEnviroObject : EnviroObject
    {
        public float time;

        public TimedEnviroObject(string gid, Vector3 pos, Vector3 rot, Vector3 normal, float time)
            : base(gid, pos, rot, normal)
        {
            this.time = time;
        }

        public override void Update(GameTime gtime, IDynamicTerrain dynter, List<VisibleObject> objectsOfInterest)
        {
            time -= (float)gtime.ElapsedGameTime.TotalSeconds;
        }
    }
}
