using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moongate.game.objects;
using Moongate.game.players;
using MoonGate.system.Utils;
using MoonGate.system;

using Moongate.game.objects.bullets;
using Microsoft.Xna.Framework.Audio;

namespace MoonGate.game.animations.weapons
{
    // Abstract to define the main core of all weapons funcionality
    abstract class Weapon : AniMesh
    {
        protected Vector3 incomPosition = Vector3.Zero;
        protected AttackType atype;
        protected BulletDefinition bd;
        protected double direction;
        protected float elapsedTime;
        protected int fireDist;
        protected Vector3 gunOffset;
        protected Vector3 myLastPos;
        protected float myLerp;
        protected float reload;
        protected float reloadTime;
        protected float startDirection;
        protected double sumRotations;
        protected VisibleObject target;
        protected GameObject targetGO;
        protected Vector3 targetsLastPos;
        protected double targetAngle;
        protected float tSpeed;
        protected float updateHold;
        protected double currentAngle;
        protected Vector3 rotation = Vector3.Zero;

        /// <summary>
        /// Returns true only when the weapon's attack type can hit the target's category.
        /// AMPHIBIOUS covers ground and naval, GROUNDAIR covers ground and air, and any pairing not
        /// listed is refused.
        /// </summary>
        public bool ShootCompatibility(AttackType at, ObjectCategory oc)
        {
            if (at == AttackType.GROUND && oc == ObjectCategory.GROUND)
                return true;
            else if (at == AttackType.AIR && oc == ObjectCategory.AIR)
                return true;
            else if (at == AttackType.NAVAL && oc == ObjectCategory.NAVAL)
                return true;
            else if (at == AttackType.AMPHIBIOUS && (oc == ObjectCategory.GROUND || oc == ObjectCategory.NAVAL))
                return true;
            else if (at == AttackType.GROUNDAIR && (oc == ObjectCategory.GROUND || oc == ObjectCategory.AIR))
                return true;
            else
                return false;
        }

        // This function set all your "bullet controller" fields with the necesseary objects and variables
        public override void SetTarget(int player, int ID)
        {
            // A player or ID of -1 clears the forced target, so the weapon goes back to picking
            // its own targets.
            if (player == -1 || ID == -1)
            {
                target = null;
                this.forcedTarget = false;
            }
            else
            {
                this.forcedTarget = true;

                // An existing VisibleObject is reused and changed in place, so every holder of
                // that reference sees the new player and ID.
                if (target == null)
                {
                    target = new VisibleObject(player, ID);
                }
                else
                {
                    target.player = player;
                    target.assetKey = ID;
                }
            }
        }

        // Return the range of the weapon
        public override int GetRange() 
        {
            return this.fireDist;
        }

        // Find a target to attack
        protected bool FindTarget(List<VisibleObject> objectsOfInterest)
        {
            // Look for a defined target
            for (int i = 0; i < objectsOfInterest.Count; ++i)
            {
                // The out parameter overwrites targetGO for each candidate, so after a miss it
                // holds the last object checked, not a chosen target.
                CMDGateway.players[objectsOfInterest[i].player].Assets.TryGetValue(objectsOfInterest[i].assetKey, out this.targetGO);

                if (!ShootCompatibility(this.atype, this.targetGO.GetCategory))
                {
                    continue;
                }

                // Distance is measured from incomPosition, which must already hold this update's
                // position or the range test uses an old one.
                if (Vector3.Distance(this.incomPosition, targetGO.Pos) <= this.fireDist)
                {
                    target = objectsOfInterest[i];
                    this.targetsLastPos = this.targetGO.Pos;
                    // Atan2 takes X first and Z second, so the angle is measured from the +Z axis
                    // toward +X. A target straight along +X gives pi/2.
                    this.direction = Math.Atan2(targetGO.Pos.X - this.incomPosition.X, this.targetGO.Pos.Z - this.incomPosition.Z);
                    this.myLastPos = this.incomPosition;
                    return true;
                }
            }
            return false;
        }

        // This function check if the target is still valid and do the necesseary "Actions" in case is not
        protected bool IsTargetValid()
        {
            // This refreshes targetGO from the asset table on every call, so Fire and TurnGun see
            // the object as it is now.
            CMDGateway.players[target.player].Assets.TryGetValue(target.assetKey, out this.targetGO);

            // if null, return back
            if (this.targetGO == null)
            {
                target = null;
                this.forcedTarget = false;
                this.direction = 0.0f;
                return false;
            }

            // If the target and where you are at last update has CHANGED
            if (targetsLastPos != targetGO.Pos || this.incomPosition != myLastPos)
            {
                // A forced target is followed at any distance. Only an automatically
                // chosen target is dropped once it leaves range.
                if (Vector3.Distance(this.incomPosition, targetGO.Pos) <= fireDist || this.forcedTarget)
                {
                    this.targetsLastPos = this.targetGO.Pos;
                    this.direction = Math.Atan2(targetGO.Pos.X - this.incomPosition.X, this.targetGO.Pos.Z - this.incomPosition.Z);
                    this.myLastPos = this.incomPosition;
                    return true;
                }
                else
                {
                    if (!forcedTarget)
                    {
                        target = null;
                        this.direction = 0.0f;
                        return false;
                    }
                }
            }
            

            // When nothing has moved, the cached direction is kept and the target stays valid.
            return true;
        }
        
        // Help to Turn the gun to the target
        protected bool TurnGun(GameObject sourceGO)
        {
            // 0.05 rad (about 2.9 degrees) is the aim tolerance. The difference is wrapped, so
            // angles that differ by a full turn still count as aligned.
            if (Math.Abs(MathUtils.WrapAngle(this.rotation.X - (this.sumRotations + this.direction))) <= .05f)
            {
                // Set Rotation X to the specified angle (fixes problems)
                rotation.X = (float)(this.sumRotations + this.direction);

                // if theres some Fire delay and if it cant shoot, then dont lock the rotation
                return this.Fire(sourceGO, this.targetGO);
            }
            else
            {
                // Variables are Doubles, but rotation is float, so need to save them, and convert the
                // rotation var into a temporal one, this prevents the game from locking up at Turn();
                this.currentAngle = rotation.X;
                // sumRotations is added because the gun's angle also includes the rotation of
                // whatever carries it.
                this.targetAngle = this.sumRotations + this.direction;
                MathUtils.Turn(ref this.currentAngle, ref this.targetAngle, this.tSpeed, this.elapsedTime);
                rotation.X = (float)currentAngle;

                return false;
            }
        }

        // Shoot with the bullet sending informations to the desired place, only locked to Reload Timer.
        protected bool Fire(GameObject sourceGO, GameObject targetGO)
        {
            // Not locking or reloading and successfull
            // Note: Reloading is final and locked
            if (!this.forcedTarget && this.reload != this.reloadTime)
            {
                // Firing needs reload to be exactly equal to reloadTime. Any value below it means
                // the weapon is still reloading.
                return false;
            }
            // Locking and reloading and successfull
            else if (this.forcedTarget && (this.reload != this.reloadTime || Vector3.Distance(this.incomPosition, targetGO.Pos) > this.fireDist)) 
            {
                // A forced target can be out of range, so range is checked again here before
                // firing at it.
                return false;
            }
            else
            {
                this.bd.Set(RenderManager.GetBonePosition(sourceGO), targetGO.Pos);
                BulletManager.AddBullet(this.bd);
                // Taking off a little time puts reload just below reloadTime, which starts the
                // countdown in Update on the next frame.
                this.reload -= this.elapsedTime;
                return true;
            }
        }
    }
}
