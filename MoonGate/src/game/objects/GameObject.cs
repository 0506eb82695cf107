/*
 * Base game-object state: health, cost, build time, sight range, a queued list of commands, a
 * current target and a weapon animation controller. Init must run before the other methods,
 * because it creates the command queue, the curves and the controller that SetTarget, AddCommand
 * and GetNumCommands use. AddCommand queues orders and raises haltEverything so that a subclass's
 * Update takes the next command. SetTarget finds the owning player of the target through
 * CMDGateway.players. DamageObject lowers HP and, at zero or below, queues a REMOVE command
 * through CMDGateway. Update does nothing here.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.game;
using MoonGate.game.objects;
using MoonGate.game.animations;
using MoonGate.components;
using Moongate.game.objects.bullets;
using Moongate.game.players;

namespace Moongate.game.objects
{
	public class GameObject:MGObject {
		#region Fields
		protected int buildTime;
		protected int cost;
		protected Curve curveX;
		protected Curve curveY;
		protected double actualDirection;
		/// <summary>
		/// Starts at (-9999, -9999, -9999) and keeps that value until a move sets it.
		/// </summary>
		protected Vector3 destinationMarker = new Vector3(-9999, -9999, -9999);
		public float disabledTime = 0f;
		protected int enemyPlayerID = -1;
		/// <summary>
		/// When true, a subclass's Update handles the next queued command instead of moving.
		/// AddCommand sets it, and Unit.ProcessNextCommand clears it.
		/// </summary>
		protected bool haltEverything = false;
		protected int HP;
		public byte LOS;
		protected int maxHP;
		protected ObjectCategory ocat;
		protected bool selected;
		protected int targetID = -1;
		protected Queue<Command> unitCommands;
		protected AnimationController wController;
		#endregion
		#region Properties
		public ObjectCategory GetCategory
		{
			get { return ocat; }
		}
		public Vector3 DestinationMarker
		{
			get { return destinationMarker; }
			set { destinationMarker = value; }
		}

		public bool Selected
		{
			get { return selected; }
			set { selected = value; }
		}
		public float Health
		{
			// The getter returns a fraction, so HP 30 of maxHP 120 gives 0.25. The setter writes
			// the value, truncated, straight into HP, so setting 50.9f makes HP 50.
			get { return HP / (float) maxHP; }
			set { HP = (int) value; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Builds the world matrix from orientation, a Y rotation of rot and a translation to pos.
		/// It also sets actualDirection and rotation.Y to rot, so the facing starts consistent.
		/// </summary>
		public void Init(int id, Vector3 pos, float rot, List<AniMesh> aniMeshes)
		{
			curveX = new Curve();
			curveY = new Curve();
			unitCommands = new Queue<Command>();
			wController = new AnimationController();
			if (aniMeshes != null)
			{
				for (int i = 0; i < aniMeshes.Count; i++)
				{
					wController.AddWeapon(aniMeshes[i]);
				}
			}
			Id = id;
			actualDirection = rot;
			rotation.Y = rot;
			SetPos(pos);
			world = orientation * Matrix.CreateRotationY(rot)
			        * Matrix.CreateTranslation(pos);
		}
		/// <summary>
		/// Scans every player's assets. If more than one holds ID, the last one wins. If none holds
		/// it, both ids go back to -1, and the controller then gets (-1, -1).
		/// </summary>
		public void SetTarget(int ID){
			targetID = ID;
			enemyPlayerID = -1;
			for (int i = 0; i < CMDGateway.players.Count; i++) {
				if(CMDGateway.players[i].Assets.ContainsKey(ID)){
					enemyPlayerID = i;
				}
			}
			if (enemyPlayerID==-1) {
				targetID=-1;
			}
			wController.SetTarget(enemyPlayerID,targetID);
		}
		public BonesTransformInfo GetBTI(){
			return wController.GetBTI();
		}
		public int GetNumCommands()
		{
			return unitCommands.Count;
		}
		public override MGObject Clone()
		{
			// MemberwiseClone is shallow, so the clone shares this object's queue, curves and
			// animation controller.
			return (MGObject) MemberwiseClone();
		}
		
		/// <summary>
		/// A move with clearTarget drops the current target. A move with clear empties the queue
		/// before it is enqueued, so it becomes the only pending order. Both clear and attack
		/// commands set haltEverything, so the next Update handles them at once.
		/// </summary>
		public void AddCommand(Command cmd)
		{
			if (cmd is MoveCommand)
			{
				MoveCommand mc = cmd as MoveCommand;
				if (mc.clearTarget && (targetID != -1 || enemyPlayerID!=-1)) {
					targetID = -1;
					enemyPlayerID = -1;
					wController.SetTarget(-1, -1);
				}
				if(mc.clear){
					unitCommands.Clear();
					haltEverything = true;
				}
			}
			if (cmd is AttackCommand) {
				haltEverything = true;
			}
			unitCommands.Enqueue(cmd);
		}
		public void DamageObject(int from, int value)
		{
			HP -= value;
			if (HP <= 0) {
				CMDGateway.AddCommand(MoonGate.system.resources.MGResources.pool.GetComm(CommandType.REMOVE, from, Id));
				// Ground objects also report their cell to the path finder, passing 1 with their
				// position and gid.
				if(ocat==ObjectCategory.GROUND)Moongate.system.pathfinder.PathFindManager.RegisterPathChange(position,gid,1);
			}
		}
		/// <summary>
		/// Sets only the 3D position. Unit overrides this to keep its 2D positions in step.
		/// </summary>
		public override void SetPos(Vector3 pos)
		{
			position = pos;
		}

		public override void SetRot(Vector3 rot)
		{
			rotation = rot;
		}
		public override void Update(GameTime time, IDynamicTerrain dynter, List<VisibleObject> objectsOfInterest)
		{
		}

		#endregion
	}
}
