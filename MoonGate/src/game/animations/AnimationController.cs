/*
 * Combines a unit's attached animated meshes into one controller. Targeting and per-frame updates
 * go to every mesh in the order they were added, the unit's range is the smallest mesh range, and
 * bone transforms from all meshes are merged into one shared BonesTransformInfo.
 */
using System.Collections.Generic;
using Moongate.game.players;
using Microsoft.Xna.Framework;
using Moongate.game.objects;

namespace MoonGate.game.animations
{
    public class AnimationController
    {
        readonly List<AniMesh> aniMeshes;
        BonesTransformInfo bti = new BonesTransformInfo();

        public AnimationController()
        {
            aniMeshes = new List<AniMesh>(5);
        }

        public void AddWeapon(AniMesh weapon)
        {
            aniMeshes.Add(weapon);
        }

        public int GetRange()
        {
            // Takes the minimum over all meshes, and gives 9999 when none were added. Example:
            // meshes with ranges 300 and 150 give 150.
            int r = 9999;
            for (int a = 0; a < aniMeshes.Count; a++)
                if (aniMeshes[a].GetRange() < r)
                    r = aniMeshes[a].GetRange();

            return r;
        }

        public void SetTarget(int player, int targetID)
        {
            for (int a = 0; a < aniMeshes.Count; a++)
                aniMeshes[a].SetTarget(player, targetID);
        }

        public BonesTransformInfo GetBTI()
        {
            // The same bti object is cleared and refilled on every call, so a result kept from an
            // earlier call changes with it.
            bti.Clear();
            for (int a = 0; a < aniMeshes.Count; a++)
                aniMeshes[a].GetBTI(ref bti);

            return bti;
        }

        public void Update(GameObject go, float ElapsedTime, List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection)
        {
            for(int a=0; a<aniMeshes.Count;a++){
                aniMeshes[a].Update(go, ElapsedTime, ref objectsOfInterest, position, ref mainDirection);
            }
        }
    }
}
