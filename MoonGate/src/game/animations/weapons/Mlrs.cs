/*
 * Drives a rocket launcher that must be raised before it can aim and fire. A four-state machine
 * steps the elevation up and down by a fixed amount per Update call and lowers the launcher
 * whenever its unit moves. It searches for targets once more than 1.0 of elapsed time has built
 * up, and turns the caller's direction toward the target before firing. GetBTI exposes the
 * resulting rotation as a bone transform.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Moongate.game.objects;
using Moongate.game.objects.bullets;
using MoonGate.system.Utils;

#endregion Using Directives

namespace MoonGate.game.animations.weapons
{
    internal class Mlrs : Weapon
    {
        /// <summary>
        /// DOWN and UP are resting states; the two MOVING states change the angle on each Update
        /// until a limit is reached.
        /// </summary>
        private enum eMLRS
        {
            DOWN,
            MOVING_UP,
            UP,
            MOVING_DOWN
        }

        /// <summary>
        /// Elevation at which raising stops; angle moves between 0 and this value.
        /// </summary>
        private readonly float mxAngle; 
        private float angle;
        private eMLRS status = eMLRS.DOWN;
        private StandardUnit unit;

        public Mlrs(AttackType at, int fireDst, float reloadT, float turnS, float maxAngle, BulletDefinition bd, Vector3 gOffset)
        {
            atype = at;
            this.bd = bd;
            gunOffset = gOffset;

            mxAngle = maxAngle;

            fireDist = fireDst;
            reloadTime = reloadT;
            tSpeed = turnS;
            reload = 0.0f;

            startDirection = 0.0f;
        }





        /// <summary>
        /// Most branches return early. The aim-and-fire step at the end is reached only with the
        /// launcher UP and a target either just found or still valid.
        /// </summary>
        public override void Update(GameObject go, float ElapsedTime, ref System.Collections.Generic.List<Moongate.game.players.VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
            unit = go as StandardUnit;
            // A moving unit forces lowering. If the launcher is already DOWN, the rest of Update
            // is skipped, including the reload countdown.
            if (unit.GetMovingType() != MovingType.None)
            {
                // jesli cos jest ruszone to wtedy jest na 
                // pewno schowana
                if (status == eMLRS.DOWN)
                    return;
                status = eMLRS.MOVING_DOWN;
            }

            incomPosition.X = position.X;
            incomPosition.Y = position.Y;
            incomPosition.Z = position.Z;

            elapsedTime = ElapsedTime;

            // Reload counts down only while it is below reloadTime, and snaps back to reloadTime
            // once it reaches zero.
            if (reload < reloadTime)
            {
                reload -= ElapsedTime;
                if (reload <= 0.0f)
                {
                    reload = reloadTime;
                }
            }

            if (status == eMLRS.MOVING_UP)
            {
                // update położenia hmmm :P
                if (angle < mxAngle)
                {
                    // Steps by a fixed 0.01 per call, not scaled by time, so raising to a 0.5
                    // limit takes about 50 Updates. rotation.Y tracks angle for GetBTI.
                    angle += 0.01f;
                    rotation.Y += 0.01f;
                    return;
                }
                else
                {
                    status = eMLRS.UP;
                }
            }
            else if (status == eMLRS.MOVING_DOWN)
            {
                if (angle > 0.0f)
                {
                    angle -= 0.01f;
                    rotation.Y -= 0.01f;
                    return;
                }
                else
                {
                    // A fully lowered launcher drops its target, so the next search starts fresh.
                    status = eMLRS.DOWN;
                    target = null;
                }
            }

            if (target == null)
            {
                updateHold += ElapsedTime;
                if (updateHold > 1.0f) // co jakis czas 
                {
                    // Subtracting 1 instead of resetting keeps the overshoot, so searches stay
                    // about 1.0 of elapsed time apart.
                    updateHold -= 1;
                    // Firing waits until the launcher is fully UP, and no search without a
                    // target fires.
                    if (FindTarget(objectsOfInterest))
                    {
                        if (status != eMLRS.UP)
                        {
                            status = eMLRS.MOVING_UP;
                            return;
                        }
                    }
                    else
                    {
                        if (status == eMLRS.DOWN)
                            return;
                        status = eMLRS.MOVING_DOWN;
                        return;
                    }
                }
                else
                    return;
            }
            else
            {
                if (status != eMLRS.UP)
                {
                    status = eMLRS.MOVING_UP;
                    return;
                }
                else if (!IsTargetValid())
                {
                    status = eMLRS.MOVING_DOWN;
                    return;
                }
            }

            // Fires only when the wrapped difference between mainDirection and direction is under
            // 0.05. mainDirection is then snapped exactly; otherwise it is turned at tSpeed.
            if (System.Math.Abs(MathUtils.WrapAngle(mainDirection - direction)) < 0.05f)
            {
                mainDirection = direction;
                Fire(go, targetGO);
            }
            else
            {
                MathUtils.Turn(ref mainDirection, ref direction, tSpeed, elapsedTime);
            }
        }

        /// <summary>
        /// Reports the launcher elevation as a rotation of the b_turret01 bone.
        /// </summary>
        public override void GetBTI(ref BonesTransformInfo bti)
        {
            // wykorzystuje b_turret01 jako kolesko WTF :)
            bti.Add("b_turret01", rotation, TransformType.ROTATION);
        }
    }
}
