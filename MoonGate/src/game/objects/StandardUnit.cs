/*
 * Concrete unit behaviour run once per frame. Update first handles a pending command when
 * haltEverything is set. Otherwise it counts down any collision stun, or moves according to
 * movingStatus: along the path curves (PathSmooth), in a straight line (Linear), or not at all, in
 * which case it chases or queues follow-ups. The weapon controller then updates and may change
 * actualDirection. Motion keeps a 2D positionCurrent whose Y holds world Z, and writes the 3D
 * position with its height taken from the terrain.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.game;
using MoonGate.game.animations;
using MoonGate.system;
using MoonGate.system.resources;
using MoonGate.system.Utils;
using Moongate.game.objects.bullets;
using Moongate.game.players;
namespace Moongate.game.objects
{
	internal class StandardUnit : Unit

	{
		#region Fields
		float ElapsedTime;
		float newX;
		float newY;
		#endregion

		#region Methods

		/// <summary>
		/// The 2D positions copied here are overwritten when Init calls SetPos.
		/// </summary>
		public StandardUnit(ObjectCategory cat, string gid, int hp, int cost, int btime, float tspeed, float mspeed, byte sightRan)
		{
			ocat = cat;
			this.gid = gid;
			HP = maxHP = hp;
			this.cost = cost;
			buildTime = btime;
			turnSpeed = tspeed;
			moveSpeed = mspeed;
			actualDirection = 0;
			this.LOS=sightRan;
			positionCurrent.X = position.X;
			positionCurrent.Y = position.Z;
			positionPrevious = positionCurrent;



		}


		public override void Update(GameTime gtime, IDynamicTerrain dynter, List<VisibleObject> objectsOfInterest)
		{
			ElapsedTime = (float)gtime.ElapsedGameTime.TotalSeconds;
			// When no move is in progress (time 0), positionPrevious is brought up to
			// positionCurrent, so a finished step no longer shows as movement.
			if (time == 0 && positionCurrent != positionPrevious)
			{
				positionPrevious = positionCurrent;
			}
			// A frame that handles a command returns early and skips both movement and the weapon
			// update.
			if (haltEverything)
			{
				ProcessNextCommand(dynter);
				return;
			}

			// disabledTime is set by a collision in UnitCollision. Movement pauses until it counts
			// down. For example, 0.5 s of stun at 0.1 s frames lasts five frames, and it is
			// clamped at 0. The weapon update still runs.
			if(disabledTime>0){
				disabledTime-=ElapsedTime;
				if(disabledTime<0)disabledTime=0;
			}else{
				switch(movingStatus)
				{
					case MovingType.Linear: MoveLinear(dynter); break;
					case MovingType.PathSmooth: MovePath(dynter); break;
					case MovingType.None: MoveNot(); break;	
				}
			}
			wController.Update(this, ElapsedTime, objectsOfInterest, position, ref actualDirection);
		}

		/// <summary>
		/// On its first frame it places the unit at positionStart and keeps the current facing.
		/// After that it turns toward direction, and while the gap exceeds 0.2 rad it only rotates.
		/// Once roughly aligned, time advances by moveSpeed times elapsed seconds along the curves
		/// until it reaches totalTime, as set by FindPath. Each step aims direction at the new
		/// curve point, using atan2(dx, dz).
		/// </summary>
		private void MovePath(IDynamicTerrain dynter)
		{
		    Vector3 backup;
			if (firstMoveUpdate)
			{
				firstMoveUpdate = false;
				positionPrevious = positionCurrent;
				positionCurrent = positionStart;
				position = new Vector3(positionCurrent.X, dynter.GetHeightAt(new Vector2(positionCurrent.X, positionCurrent.Y)),
										positionCurrent.Y);
				direction = rotation.Y = (float) actualDirection;
			}
			else{
				MathUtils.Turn(ref actualDirection, ref direction, turnSpeed, ElapsedTime);
				if (Math.Abs(MathUtils.WrapAngle(direction - actualDirection)) > 0.2f)
				{
					rotation.Y = (float) actualDirection;
				}
				else
				{
					time += moveSpeed * ElapsedTime;
					if (time < totalTime)
					{
						newX = curveX.Evaluate(time);
						newY = curveY.Evaluate(time);
						direction = Math.Atan2(newX - position.X, newY - position.Z);
						positionPrevious = positionCurrent;
						positionCurrent.X = newX;
						positionCurrent.Y = newY;
						backup=position;
						position.X = positionCurrent.X;
						position.Y = dynter.GetHeightAt(new Vector2(positionCurrent.X, positionCurrent.Y));
						position.Z = positionCurrent.Y;
						// On a collision the 3D position goes back to its previous value. If the
						// unit is blocked within 20 units (in XZ) of the curve's end point, it
						// settles where it is and stops moving.
						if(CheckForCollision()){
							position = backup;
							if(Vector2.Distance(new Vector2(position.X,position.Z),new Vector2(curveX.Evaluate(totalTime), curveY.Evaluate(totalTime)))<20){
								disabledTime=0;
								DestinationMarker=position;
								StopMoving();
							}
						}
					}
					else
					{
						// The path is finished once time reaches totalTime.
						StopMoving();
					}
				}
			}
		}

		/// <summary>
		/// Here time is a 0 to 1 fraction of the straight segment from positionStart to
		/// positionDestination. Each step adds moveSpeed times elapsed divided by MoveDistance. For
		/// example, distance 100, speed 20 and 0.5 s add 0.1. Movement waits while the facing is
		/// more than 0.3 rad off.
		/// </summary>
		private void MoveLinear(IDynamicTerrain dynter)
		{
			if (firstMoveUpdate)
			{
				firstMoveUpdate = false;
				positionPrevious = positionCurrent;
				positionCurrent = MathUtils.Linear(positionStart, positionDestination, time);
				position = new Vector3(positionCurrent.X,
				                       dynter.GetHeightAt(new Vector2(positionCurrent.X,
				                                                                                      positionCurrent.Y)),
				                       positionCurrent.Y);
			}
			else
			{
				MathUtils.Turn(ref actualDirection, ref direction, turnSpeed, ElapsedTime);
				if ((Math.Abs(MathUtils.WrapAngle(direction - actualDirection)) > 0.3f))
				{
					return;
				}
				positionPrevious = positionCurrent;
				positionCurrent = MathUtils.Linear(positionStart, positionDestination, time);
				// The position comes from time before this frame's increment, so the unit lags one
				// step behind the parameter.
				position = new Vector3(positionCurrent.X,
				                       dynter.GetHeightAt(new Vector2(positionCurrent.X,
				                                                                                      positionCurrent.Y)),
				                       positionCurrent.Y);
				time += moveSpeed * ElapsedTime / MoveDistance;
				// At time 1 or more the unit snaps exactly to the destination, so it never
				// overshoots.
				if (time >= 1)
				{
					StopMoving();
					positionPrevious = positionCurrent;
					positionCurrent = positionDestination;
					position = new Vector3(positionCurrent.X,
					                       dynter.GetHeightAt(new Vector2(positionCurrent.X,
					                                                                                      positionCurrent.Y)),
					                       positionCurrent.Y);
				}
			}
		}
		
		/// <summary>
		/// Idle behaviour. With a live target, it drops a target that has vanished. It queues a
		/// smooth path move to the target's XZ position while the distance exceeds the weapon
		/// range. Without a target, any pending commands raise haltEverything so the next Update
		/// takes them.
		/// </summary>
		void MoveNot() {
			if(targetID!=-1 && enemyPlayerID!=-1){
				GameObject target;
				CMDGateway.players[enemyPlayerID].Assets.TryGetValue(targetID, out target);
				if(target==null){
					targetID = -1;
					enemyPlayerID = -1;
				}else{
					if(Vector3.Distance(position, target.Pos)>wController.GetRange()){
						CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.MOVE,id,MovingType.PathSmooth,new Vector2(target.Pos.X,target.Pos.Z),true,false));
					}
				}
			}else{
				if(unitCommands.Count>0){
					haltEverything = true;
				}
			} 
		}
		#endregion



	}
}
