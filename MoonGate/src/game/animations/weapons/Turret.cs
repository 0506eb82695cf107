using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moongate.game.objects;
using Moongate.game.players;
using MoonGate.system.Utils;
using MoonGate.system;

using Moongate.game.objects.bullets;

namespace MoonGate.game.animations.weapons
{
    // A weapon that turns its turret towards the target and fires when reloaded
    class Turret : Weapon
    {
        /// <summary>
        /// The reload counter starts at 0, so the first Update sets it to reloadTime and the turret
        /// is ready at once.
        /// </summary>
        public Turret(AttackType at, int fireDst, float reloadT, float turnS, BulletDefinition bd, Vector3 gOffset)
        {
            this.bd = bd;
            this.atype = at;
            this.gunOffset = gOffset;
            this.fireDist = fireDst;
            this.reloadTime = reloadT;
            this.tSpeed = turnS;
            this.reload = 0f;
            this.startDirection = 0f;
        }

        public override void Update(GameObject go, float ElapsedTime, ref List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
            // Count down the reload timer until the weapon is ready again
            if (this.reload < this.reloadTime)
            {
                // The counter runs down from below reloadTime. When it reaches zero or less it
                // snaps back to reloadTime, which means ready. Example: reloadTime 2, fire at 2,
                // then after 2 s it is 2 again.
                this.reload -= ElapsedTime;

                if (this.reload <= 0f)
                {
                    this.reload = this.reloadTime;
                }
            }

            if (this.target == null)
            {
                // Look for a target in range
                for (int i = 0; i < objectsOfInterest.Count; ++i)
                {
                    // The go parameter is overwritten here, so the caller's value is not used in
                    // this branch.
                    CMDGateway.players[objectsOfInterest[i].player].Assets.TryGetValue(objectsOfInterest[i].assetKey, out go);

                    if (!ShootCompatibility(this.atype, go.GetCategory))
                    {
                        continue;
                    }

                    if (Vector3.Distance(position, go.Pos) <= this.fireDist)
                    {
                        this.target = objectsOfInterest[i];
                        this.targetsLastPos = go.Pos;
                        this.direction = Math.Atan2(go.Pos.X - position.X, go.Pos.Z - position.Z);
                        this.myLastPos = position;
                        // This returns right after picking a target, so the turret waits until the
                        // next update to start turning toward it.
                        return;
                    }
                }
            }
            else
            {
                CMDGateway.players[this.target.player].Assets.TryGetValue(this.target.assetKey, out go);

                // The target is gone
                if (go == null)
                {
                    this.target = null;
                    this.forcedTarget = false;
                    this.direction = 0.0;
                    return;
                }

                // If the target or our own position has changed, aim again
                if (this.targetsLastPos != go.Pos || position != this.myLastPos)
                {
                    // A forced target keeps being tracked even out of range. Only an automatic
                    // target is released when it leaves range.
                    if (Vector3.Distance(position, go.Pos) <= this.fireDist || this.forcedTarget)
                    {
                        this.targetsLastPos = go.Pos;
                        this.direction = Math.Atan2(go.Pos.X - position.X, go.Pos.Z - position.Z);
                        this.myLastPos = position;
                    }
                    else if (!this.forcedTarget)
                    {
                        this.target = null;
                        this.direction = 0.0;
                    }
                }
            }

            // Without a target the turret turns back to rest; a target lying exactly along +Z
            // (direction 0.0) is aimed at like any other.
            if (this.target == null)
            {
                // No target, turn back to the rest position
                this.currentAngle = this.rotation.X;
                this.targetAngle = this.direction;
                // Turn can change targetAngle, so it is written back into direction afterward.
                MathUtils.Turn(ref this.currentAngle, ref this.targetAngle, this.tSpeed, ElapsedTime);
                this.rotation.X = (float)this.currentAngle;
                this.direction = this.targetAngle;
            }
            else if (Math.Abs(MathUtils.WrapAngle(this.rotation.X - this.direction)) <= .05f)
            {
                // Aimed at the target, fire if reloaded and still in range
                if (!this.forcedTarget && this.reload != this.reloadTime)
                    return;

                if (this.forcedTarget && (this.reload != this.reloadTime || Vector3.Distance(position, go.Pos) > this.fireDist))
                    return;

                // The bullet starts at the turret position, not at a bone position, and heads to
                // the target's position looked up fresh from the asset table.
                this.bd.Set(position, CMDGateway.players[this.target.player].Assets[this.target.assetKey].Pos);
                BulletManager.AddBullet(this.bd);
                // This drops reload below reloadTime so the countdown begins on the next frame.
                this.reload -= ElapsedTime;
            }
            else
            {
                // Keep turning towards the target
                this.currentAngle = this.rotation.X;
                this.targetAngle = this.direction;
                MathUtils.Turn(ref this.currentAngle, ref this.targetAngle, this.tSpeed, ElapsedTime);
                this.rotation.X = (float)this.currentAngle;
                this.direction = this.targetAngle;
            }
        }

        public override void GetBTI(ref BonesTransformInfo bti)
        {
            // The bone name has to match the bone in the model exactly, or the rotation goes
            // nowhere.
            bti.Add("b_turret01", this.rotation, TransformType.ROTATION);
        }
    }
}
