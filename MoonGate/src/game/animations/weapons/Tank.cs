/*
 * Drives a tank turret weapon every frame. Update stores the incoming position and the negated
 * heading, then runs the reload countdown. When there is no target it looks for one once per
 * second; otherwise it checks the current target. With no target and a zero direction it turns
 * rotation.X back toward zero; with a target it turns the gun through TurnGun and, for a forced
 * target, stops the unit once aiming completes. GetBTI hands the resulting turret rotation to the
 * bone transforms.
 */
using Moongate.game.objects;
using Moongate.game.players;
using MoonGate.system.Utils;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Moongate.game.objects.bullets;

namespace MoonGate.game.animations.weapons
{
    class Tank : Weapon
    {
        public Tank(AttackType at, int fireDst, float reloadT, float turnS,
            BulletDefinition bd, Vector3 gOffset)
        {
            atype = at;
            this.bd = bd;
            gunOffset = gOffset;
            fireDist = fireDst;
            reloadTime = reloadT;
            tSpeed = turnS;
            reload = 0;
            startDirection = 0;
        }

        public override void Update(GameObject go, float ElapsedTime,
           ref List<VisibleObject> objectsOfInterest,
            Vector3 position, ref double mainDirection)
        {
            incomPosition.X = position.X;
            incomPosition.Y = position.Y;
            incomPosition.Z = position.Z;

            elapsedTime = ElapsedTime;

            sumRotations = -1 * mainDirection;

            // Reload only counts down while it is below reloadTime. Starting from 0, the first
            // update drives it negative and it is reset to reloadTime.
            if (reload < reloadTime)
            {
                reload -= ElapsedTime;

                if (reload <= 0)
                {
                    reload = reloadTime;
                }
            }

            // Select a target to focus on
            if (target == null)
            {
                updateHold += ElapsedTime;

                // Subtracting 1 keeps the remainder. For example, 0.95 plus a 0.1 frame gives
                // 1.05, so one search runs and 0.05 carries over.
                if (updateHold > 1)
                {
                    updateHold -= 1;
                    FindTarget(objectsOfInterest);
                }
            }
            else
            {
                IsTargetValid();
            }

            if (direction == 0 && target == null)
            {
                currentAngle = rotation.X;
                targetAngle = direction;
                MathUtils.Turn(ref currentAngle, ref targetAngle, tSpeed, ElapsedTime);
                rotation.X = (float)currentAngle;
                direction = targetAngle;
                return;
            }
            else if (target != null) // go after the target
            {
                bool complete = TurnGun(go);

                // The stop call casts to StandardUnit, so go must be one whenever forcedTarget is
                // set.
                if (forcedTarget && complete)
                {
                    //attention, specific cast!!
                    ((StandardUnit)go).StopMoving();
                }
            }
        }

        public override void GetBTI(ref BonesTransformInfo bti)
        {
            bti.Add("b_turret01", rotation, TransformType.ROTATION);
        }
    }
}
