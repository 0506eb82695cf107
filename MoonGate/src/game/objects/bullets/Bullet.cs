/*
 * Projectiles advance a progress value, time, each frame and rebuild their world matrix for
 * drawing. removeTime marks the time value at which the flight reaches its end. Each constructor
 * calls Init with a BulletDefinition. MortarBullet follows a three-point Curve3D arc keyed by
 * distance. DirectBullet interpolates linearly between raised start and end points, with time
 * running from 0 to 1.
 */
using BoxCollider;
using Microsoft.Xna.Framework;
using MoonGate.game.animations;
using MoonGate.system;
using MoonGate.system.Utils;
using System;
using Moongate.game.players;
namespace Moongate.game.objects.bullets
{
	internal abstract class Bullet
	{	
		protected Matrix orientation = Matrix.Identity;
		public Vector3 position = Vector3.Zero;
		public BulletType btype;
		public CollisionBox cb;
		public int damage;
		public string gmID;
		public int ID;

		protected float MoveDistance;
		protected float moveSpeed;
		public float removeTime;
		public float time;
		public Matrix world;

		public abstract void Init(BulletDefinition bd);
		public abstract void Update(GameTime time);
	}
	internal class MortarBullet : Bullet

	{
		Vector3 middle;
		MoonGate.system.Curve3D trajectory;
		
		Vector3 nextPosition;
		
		public MortarBullet(BulletDefinition bd)
		{
			Init(bd);
		}

		public override void Init(BulletDefinition bd)
		{
			btype = bd.btype;
			gmID = bd.gid;
			
			time = 0;
			cb = bd.cb;
			damage = bd.damage;
			moveSpeed = bd.moveSpeed;
			
			trajectory=new MoonGate.system.Curve3D(CurveLoopType.Linear, CurveLoopType.Linear);
			
			// The start is raised 1 unit before any point or distance is derived from it.
			bd.startPosition.Y=bd.startPosition.Y+1f;
			
			// The apex sits over the XZ midpoint, at an absolute height of half the start-to-end
			// distance. Start (0,1,0) and end (40,1,30) give distance 50 and middle (20,25,15).
			middle.X=bd.startPosition.X+(bd.endPosition.X-bd.startPosition.X)/2f;
			middle.Z=bd.startPosition.Z+(bd.endPosition.Z-bd.startPosition.Z)/2f;
			middle.Y=Vector3.Distance(bd.startPosition,bd.endPosition)*0.5f;
			
		
			// Keys run from 0 to MoveDistance, so with moveSpeed 25 a 50-unit shot reaches the end
			// key after 2 s.
			MoveDistance = Vector3.Distance(bd.startPosition,bd.endPosition);
			removeTime = MoveDistance;
			
			trajectory.AddPoint(bd.startPosition,0f);
			trajectory.AddPoint(middle,removeTime*0.5f);
			trajectory.AddPoint(bd.endPosition,removeTime);
			
			trajectory.SetTangents();

		}

		public override void Update(GameTime gtime)
		{
			// Advances by moveSpeed times elapsed seconds along the curve keys.
			time += (float)(moveSpeed * gtime.ElapsedGameTime.TotalSeconds );
			nextPosition = trajectory.GetPointOnCurve(time);
			
			// Orientation points from the current position toward the next curve point. The world
			// matrix uses the position before it advances, so drawing lags one step behind.
			Vector3 front = nextPosition -position;
                front.Normalize();
                orientation.Forward = front;
                // Builds a basis from the direction of travel: Up is front crossed with Right, and
                // Right is then front crossed with Up.
                orientation.Up = Vector3.Normalize(Vector3.Cross(front, Vector3.Right));
                orientation.Right = Vector3.Normalize(Vector3.Cross(front, orientation.Up));
			world = orientation * Matrix.CreateTranslation(position);
			position = nextPosition;
		}
	}

	internal class DirectBullet : Bullet
	{
		Vector2 endPos = Vector2.Zero;
		float endHeight;
		Vector2 positionCurrent = Vector2.Zero;
		
		Vector2 startPos = Vector2.Zero;
		float startHeight;

		public DirectBullet(BulletDefinition bd)
		{
			Init(bd);
		}



		/// <summary>
		/// Both ends are raised 1 unit. removeTime is 1 because time here is the fraction of the
		/// path covered. The orientation is fixed once, with front pointing from the end toward the
		/// start.
		/// </summary>
		public override void Init(BulletDefinition bd)
		{
			bd.startPosition.Y=bd.startPosition.Y+1f;
			bd.endPosition.Y=bd.endPosition.Y+1f;
			
			btype = bd.btype;
			gmID = bd.gid;
			
			time = 0;
			removeTime = 1f;
			moveSpeed = bd.moveSpeed;
			damage = bd.damage;
			cb=bd.cb;
			
			startHeight = bd.startPosition.Y;
			endHeight= bd.endPosition.Y;
			
			startPos = new Vector2(bd.startPosition.X,bd.startPosition.Z);
			endPos = new Vector2(bd.endPosition.X,bd.endPosition.Z);
			
			Vector2.Distance(ref startPos, ref endPos, out MoveDistance);
			Vector3 front = bd.startPosition- bd.endPosition;
                front.Normalize();
                orientation.Forward = front;
                orientation.Up = Vector3.Normalize(Vector3.Cross(front, Vector3.Right));
                orientation.Right = Vector3.Normalize(Vector3.Cross(front, orientation.Up));
			this.world = orientation * Matrix.CreateTranslation(bd.startPosition);
		}

		public override void Update(GameTime gtime)
		{
			positionCurrent = MathUtils.Linear(startPos, endPos, time);
			position.X=positionCurrent.X;
			position.Y = MathUtils.Linear(startHeight,endHeight, time);
			position.Z=positionCurrent.Y;
			world = orientation * Matrix.CreateTranslation(position);
			// Progress is distance divided by length, so 20 units/s over 40 units at 0.5 s adds
			// 0.25. The position above used the value before this increment.
			time += (float)(moveSpeed*gtime.ElapsedGameTime.TotalSeconds)/MoveDistance;

			
		}
	}
}
