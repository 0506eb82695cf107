/*
 * Movement and command handling shared by units. ProcessNextCommand turns a MoveCommand into a
 * path-finder curve or a straight-line move, and an AttackCommand into a target plus a stop.
 * CheckForCollision tests three probe points ahead of the unit against the collision boxes of
 * nearby models. StopMoving ends motion. For ground units, the path finder is told 1 when a
 * resting unit starts a move, and 0 when it stops or no path is found.
 */
using System;
using BoxCollider;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.game;
using MoonGate.game.animations;
using MoonGate.game.objects;
using MoonGate.system;
using MoonGate.system.resources;
using MoonGate.system.Utils;
using Moongate.system.pathfinder;
using Moongate.game.players;
namespace Moongate.game.objects
{
	internal abstract class Unit:GameObject
	{
		/// <summary>
		/// A scratch box refilled for every collision test. cp1 to cp3, sx, cx, gm and go are
		/// likewise overwritten on each call.
		/// </summary>
		protected CollisionBox cb = new CollisionBox(0f, 0f);
		protected MovingType movingStatus = MovingType.None;
		protected bool firstMoveUpdate = true;

		#region Fields
		Vector3 cp1;
		Vector3 cp2;
		Vector3 cp3;
		double cx;
		protected double direction;
		protected int EXP;

		protected GameModel gm;
		protected GameObject go;
		protected MoveCommand lastMC;
		protected float MoveDistance;
		protected float moveSpeed;
		/// <summary>
		/// These 2D positions store world X in X and world Z in Y.
		/// </summary>
		protected Vector2 positionCurrent;
		protected Vector2 positionDestination;
		protected Vector2 positionPrevious;
		protected Vector2 positionStart;
		double sx;
		protected float time;
		protected float totalTime;
		protected float turnSpeed;
		#endregion

		#region Properties
		public Vector2 PositionCurrent
		{
			get { return positionCurrent; }
			set { positionCurrent = value; }
		}

		public Vector2 PositionPrevious
		{
			get { return positionPrevious; }
		}

		protected double Direction
		{
			get { return direction; }
			set { direction = value; }
		}
		public double ActualDirection
		{
			get{ 
				return actualDirection;
			}
		}
		#endregion

		#region Methods

		public MovingType GetMovingType()
		{
			return movingStatus;
		}

		/// <summary>
		/// Keeps the 3D position, the 2D current and start positions, and the previous position
		/// equal, so a teleport shows no movement step.
		/// </summary>
		public override void SetPos(Vector3 position)
		{
			this.position = position;
			positionCurrent = new Vector2(position.X, position.Z);
			positionStart = new Vector2(position.X, position.Z);
			positionPrevious = PositionCurrent;
		}


		/// <summary>
		/// Requires at least one queued command, since Dequeue on an empty queue throws. Callers
		/// only reach it through haltEverything, which AddCommand sets after enqueueing, or which
		/// MoveNot sets when Count &gt; 0.
		/// </summary>
		protected void ProcessNextCommand(IDynamicTerrain dynter)
		{
			haltEverything = false;
			Command cmd = unitCommands.Dequeue();
			if (cmd is MoveCommand)
			{
				MoveCommand mc = (MoveCommand) cmd;
				lastMC = mc;
				// Maps world coordinates to path-grid cells with the world origin at the grid
				// centre. For example, an upper bound of 127 gives centreCell 64. A terrain X size
				// of 256 with a rendered factor of 4 gives cellSize 1024/127 = 8. Then X = -80
				// maps to cell 64 - 10 = 54.
				int centreCell = (CMDGateway.pathMap.GetUpperBound(0) + 1) / 2;
				int cellSize = (int) (dynter.getTerrainSize().X * dynter.getRenderedTerrainSizeR().X /
				                      CMDGateway.pathMap.GetUpperBound(0));
				int ssx = (int) (centreCell + positionCurrent.X / cellSize);
				int ssz = (int) (centreCell + positionCurrent.Y / cellSize);
				int esx = (int) (centreCell + mc.dst.X / cellSize);
				int esz = (int) (centreCell + mc.dst.Y/ cellSize);
				if(movingStatus==MovingType.None&&ocat==ObjectCategory.GROUND)Moongate.system.pathfinder.PathFindManager.RegisterPathChange(position,gid,1);
				if (mc.movetype == MovingType.PathSmooth)
				{
					int d = 0;
					int dfactor = 1;
					// Chasing a target whose cell may be blocked: step the goal cell outward in a
					// square spiral (+x, +z, -x, -z with a growing step) until a path is found, or
					// the goal cell leaves the path grid.
					if (targetID != -1 && enemyPlayerID != -1) {
						// Stays inside the jagged pathMap, whose rows may differ in length.
						while (esx >= 0 && esz >= 0 && esx < CMDGateway.pathMap.Length && esz < CMDGateway.pathMap[esx].Length) {
							if(Moongate.system.pathfinder.PathFindManager.FindPath(new Point(ssx, ssz), new Point(esx, esz),
							                   positionCurrent, mc.dst, ref curveX, ref curveY, ref time, ref totalTime)){
								movingStatus=MovingType.PathSmooth;
		                   		destinationMarker.X = mc.dst.X;
		                   		destinationMarker.Y = dynter.GetHeightAt(new Vector2(mc.dst.X,  mc.dst.Y));
		                   		destinationMarker.Z = mc.dst.Y;
		                   		// Only the chase branch passes the marker to
		                   		// LineManager.AddQuickUpLine.
		                   		LineManager.AddQuickUpLine(destinationMarker);
								break;
							}
							// The goal offset grows each step. From cell (10,10) the tries go
							// (11,10), (11,12), (8,12), (8,8), (13,8), and so on. The curve is
							// still requested toward mc.dst.
							if (d % 4 == 0) {
								esx+=dfactor;
								dfactor++;
							}
							if (d % 4 == 1) {
								esz+=dfactor;
								dfactor++;
							}
							if (d % 4 == 2) {
								esx-=dfactor;
								dfactor++;
							}
							if (d % 4 == 3) {
								esz-=dfactor;
								dfactor++;
							}
							d++;
						}
						// If the search leaves the grid without a path and the unit is still at
						// rest, the path finder flag goes back to 0.
						if(movingStatus==MovingType.None&&ocat == ObjectCategory.GROUND) Moongate.system.pathfinder.PathFindManager.RegisterPathChange(position, gid, 0);
					}else{
						if (PathFindManager.FindPath(new Point(ssx, ssz), new Point(esx, esz),
		                   positionCurrent, mc.dst, ref curveX, ref curveY, ref time, ref totalTime))
		                {
		                	movingStatus = MovingType.PathSmooth;
		                   	destinationMarker.X = mc.dst.X;
		                   	destinationMarker.Y = dynter.GetHeightAt(new Vector2(mc.dst.X,  mc.dst.Y));
		                   	destinationMarker.Z = mc.dst.Y;
		                }
		                else
		                {
		                   if(movingStatus==MovingType.None&&ocat == ObjectCategory.GROUND) Moongate.system.pathfinder.PathFindManager.RegisterPathChange(position, gid, 0);
		                }
					}
				}
				else
				{
					// Non-smooth moves ignore the path grid and head straight for the destination.
					LinearMove(positionCurrent, mc.dst);
					destinationMarker.X = mc.dst.X;
					destinationMarker.Y = dynter.GetHeightAt(new Vector2(mc.dst.X,  mc.dst.Y));
					destinationMarker.Z = mc.dst.Y;
				}
			}
			if (cmd is AttackCommand) { 
				// After a stop, the unit is idle, so MoveNot approaches the target next frame if
				// it is out of weapon range.
				SetTarget(cmd.val2);
				StopMoving();
			}
		}
		/// <summary>
		/// Checks the local (hpref) player's own assets first, then the other players' assets
		/// listed in its objectsOfInterest. It returns on the first hit.
		/// </summary>
		protected bool CheckForCollision()
		{
			foreach(var asset in CMDGateway.players[CMDGateway.hpref].Assets) {
				if(UnitCollision(asset.Value))return true;
			}
			int i;
			for(i=0;i<CMDGateway.players[CMDGateway.hpref].objectsOfInterest.Count;i++){
				// TryGetValue leaves go null when the asset is gone, and the null check below
				// skips it.
				CMDGateway.players[CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].player].Assets.TryGetValue(CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].assetKey,out go);
				if(go!=null&&UnitCollision(go))return true;
			}
			return false;
		}
		/// <summary>
		/// Ignores itself, stunned objects and models without a collision box. It offsets the other
		/// model's box by that object's position. The probes sit 0.5 above the unit: one 10 units
		/// straight ahead, and two 5 units ahead at plus and minus 45 degrees. Sin gives X and cos
		/// gives Z, matching the atan2(dx, dz) headings. Facing 0 puts cp1 at (x, y+0.5, z+10). A
		/// hit stuns this unit for Settings.movementDisabled.
		/// </summary>
		private bool UnitCollision(GameObject go){
			if(go.disabledTime>0||id==go.Id)return false;
			RenderManager.models.TryGetValue(go.Gid,out gm);
			if(gm==null||gm.CollisionBox==null)return false;
			cb.min=go.Pos+gm.CollisionBox.min;
			cb.max=go.Pos+gm.CollisionBox.max;
			
			sx = Math.Sin(actualDirection);
			cx = Math.Cos(actualDirection);
			cp3.Y = cp2.Y=cp1.Y=position.Y + 0.5f;
			cp1.X = position.X + (float)sx * 10;
			cp1.Z = position.Z + (float)cx * 10;
			sx = Math.Sin(actualDirection + MathHelper.PiOver4);
			cx = Math.Cos(actualDirection + MathHelper.PiOver4);
			cp2.X = position.X + (float)sx * 5;
			cp2.Z = position.Z + (float)cx * 5;
			sx = Math.Sin(actualDirection - MathHelper.PiOver4);
			cx = Math.Cos(actualDirection - MathHelper.PiOver4);
			cp3.X = position.X + (float)sx * 5;
			cp3.Z = position.Z + (float)cx * 5;
			if(cb.PointInside(cp1)||cb.PointInside(cp2)||cb.PointInside(cp3)){
				disabledTime=Settings.movementDisabled;
				return true;
			}
			return false;
		}
		public void StopMoving()
		{
			movingStatus = MovingType.None;
			// Resetting time matters because StandardUnit treats time 0 as not mid-move.
			time = 0;
			if(ocat == ObjectCategory.GROUND)Moongate.system.pathfinder.PathFindManager.RegisterPathChange(position,gid,0);
		}

		protected void LinearMove(Vector2 startPos, Vector2 endPos)
		{
			movingStatus = MovingType.Linear;
			time = 0;
			positionStart = startPos;
			positionDestination = endPos;
			Vector2.Distance(ref positionStart, ref positionDestination, out MoveDistance);
			// Gives the heading as atan2(dx, dz), wrapped into [0, 2π). A move from (0,0) to
			// (-10,0) gives -π/2, which wraps to 3π/2.
			direction = (float) Math.Atan2(endPos.X - startPos.X, endPos.Y - startPos.Y);
			if (direction < 0)
			{
				direction += MathHelper.TwoPi;
			} else if (direction > Math.PI * 2)
			{
				direction -= MathHelper.TwoPi;
			}
		}
		#endregion
	}
}
