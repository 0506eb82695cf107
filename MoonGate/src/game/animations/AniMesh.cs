/*
 * Abstract animated mesh part of a unit. GameObject.Init hands each one to the unit's
 * AnimationController through AddWeapon, and subclasses supply bone transforms, per-frame
 * updating, a range and a target given as player index and unit ID.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Moongate.game.objects;
using Moongate.game.players;
using MoonGate.system.resources;

namespace MoonGate.game.animations
{
	public abstract class AniMesh
	{
		protected bool forcedTarget = false;
		
		public abstract void GetBTI(ref BonesTransformInfo bti);
		public abstract void Update(GameObject go, float ElapsedTime, ref List<VisibleObject> objectsOfInterest, Vector3 position, ref double mainDirection);
		public abstract int GetRange();
		public abstract void SetTarget(int player, int unit);
		
		
		/// <summary>
		/// Shallow copy: reference fields are shared with the original.
		/// </summary>
		public AniMesh Clone()
		{
			return (AniMesh) this.MemberwiseClone();
		}


	}
}
