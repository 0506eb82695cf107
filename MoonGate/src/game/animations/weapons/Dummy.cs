/*
 * Supplies a weapon that does nothing. Its update, target-setting and bone-transform methods all
 * have empty bodies. A unit holding it changes no state and adds no entries to the
 * BonesTransformInfo it is given.
 */
using System.Collections.Generic;

using Moongate.game.objects;
using Moongate.game.players;
using Microsoft.Xna.Framework;

namespace MoonGate.game.animations.weapons
{
    class Dummy : Weapon
    {
        public Dummy() { }

        public override void Update(GameObject go, float ElapsedTime, ref List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
        }

        public override void SetTarget(int player, int unit)
        {
        }

        public override void GetBTI(ref BonesTransformInfo bti)
        {
        }
    }
}
