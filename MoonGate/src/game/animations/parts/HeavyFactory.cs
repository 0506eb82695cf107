/*
 * Animates the "brana" bone of a factory model back and forth. Update moves an offset up and
 * slightly toward -Z until Y reaches 20, then back until Y reaches 0, and GetBTI hands that offset
 * to the bone transforms as a translation. The part takes no target and reports a range of 9999.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moongate.game.objects;
using Moongate.game.players;

namespace MoonGate.game.animations.parts
{
    class HeavyFactory : AniMesh
    {

        bool up;
        Vector3 translat = Vector3.Zero;
        public HeavyFactory()
        {
            up = true;
        }

        public override int GetRange()
        {
            return 9999;
        }

        public override void SetTarget(int player, int unit)
        {
        }

        public override void Update(GameObject go, float ElapsedTime, ref List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
            if (up)
            {
                // Each climb takes 4 units of ElapsedTime (20/5), so Z ends at about -3 (4×0.75).
                // The test runs before the step, so Y can pass 20, or drop below 0, by one step.
                if (translat.Y < 20)
                {
                    translat.Y += ElapsedTime * 5f;
                    translat.Z -= ElapsedTime * 0.75f;
                }
                else
                {
                    up = false;
                }
            }
            else
            {
                if (translat.Y > 0)
                {
                    translat.Y -= ElapsedTime * 5f;
                    translat.Z += ElapsedTime * 0.75f;
                }
                else
                {
                    up = true;
                }
            }
                        
        }

        public override void GetBTI(ref BonesTransformInfo bti)
        {
            bti.Add("brana", translat, TransformType.TRANSLATION);
        }
    }
}
