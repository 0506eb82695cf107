/*
 * Spins the two rotor bones of a weapon: Update advances the angle with elapsed time, and GetBTI
 * hands both rotations to the bone transform info.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moongate.game.players;
using Moongate.game.objects;

namespace MoonGate.game.animations.weapons
{
    class Heli : Weapon
    {
        private Vector3 rotation2 = Vector3.Zero;
        public Heli()
        {
          
        }

        public override void Update(GameObject go, float ElapsedTime, ref List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
            rotation.X += 25.0f * ElapsedTime;
            // The second rotor gets the same angle, but about Y instead of X.
            rotation2.Y = rotation.X;
        }

        public override void GetBTI(ref BonesTransformInfo bti)
        {
            bti.Add("b_rotor01", rotation, TransformType.ROTATION);
            bti.Add("b_rotor02", rotation2, TransformType.ROTATION);
        }
    }
}
