/*
 * Small data classes describing orders for game objects: removing, damaging, moving, building and
 * attacking. Each constructor only fills fields. GameObject.AddCommand queues the command,
 * clearing the queue or the target as a MoveCommand's flags ask. Unit.ProcessNextCommand later
 * dequeues it, pathing to a MoveCommand's dst or targeting an AttackCommand's val2.
 */
using Microsoft.Xna.Framework;
using Moongate.game.objects;

namespace MoonGate.game
{
	/// <summary>
	/// val1 and val2 carry the source and target object IDs for the ID-based commands;
	/// AttackCommand's val2 is the object to attack.
	/// </summary>
	public abstract class Command {
        #region Fields

        /// <summary>
        /// Only the second MoveCommand constructor sets this; every other command keeps 0.
        /// </summary>
        public float time;
        public int val1;
        public int val2;

        #endregion
    }

    public class RemoveCommand : Command {
        public RemoveCommand(int from, int to) {
            val1 = from;
            val2 = to;
        }
    }

    public class DamageCommand : Command {
        public int amount;

        public DamageCommand(int from, int to, int amount) {
            val1 = from;
            val2 = to;
            this.amount = amount;
        }
    }

    public class MoveCommand : Command {
    	/// <summary>
    	/// clear empties the unit's queue and interrupts movement. clearTarget drops the current
    	/// attack target.
    	/// </summary>
    	public bool clearTarget=true;
        public bool clear;
        /// <summary>
        /// X is world X and Y is world Z, as ProcessNextCommand reads it.
        /// </summary>
        public Vector2 dst;
        public MovingType movetype;
        /// <summary>
        /// MoveCommand names its unit here and leaves val1 and val2 at 0.
        /// </summary>
        public int uid;
        public MoveCommand(int uid, MovingType mt, Vector2 dest, bool clear,bool clrTarget)
        {
        	this.clearTarget=clrTarget;
            movetype = mt;
            this.uid = uid;
            dst = dest;
            this.clear = clear;
        }
        public MoveCommand(int uid, MovingType mt, Vector2 dest, bool clear,bool clrTarget,float time)
        {
        	this.clearTarget=clrTarget;
            movetype = mt;
            this.uid = uid;
            dst = dest;
            this.clear = clear;
            this.time = time;
        }
    }
    /// <summary>
    /// Only val1 is set, to pid; pos stays at the origin and rot at 0 unless the longer
    /// constructors supply them.
    /// </summary>
    public class BuildCommand : Command {
		public BuildCommand(int pid, string name)
		{
			val1 = pid;
			this.name = name;
		}
		public BuildCommand(int pid, string name, Vector2 pos)
		{
			val1 = pid;
			this.name = name;
			this.pos = pos;
		}
		public BuildCommand(int pid, string name, Vector2 pos, float rotation)
		{
			val1 = pid;
			this.name = name;
			this.pos = pos;
			rot = rotation;
		}
		
		string name;
		Vector2 pos = new Vector2(0f,0f);
		float rot = 0f;
		
		public string getName {
			get { return name; }
		}
		
		public Vector2 Pos {
			get { return pos; }
		}
		
		public float Rot {
			get { return rot; }
		}
		
        }
    
    public class AttackCommand : Command {
        public AttackCommand(int from, int to) {
            val1 = from;
            val2 = to;
        }
    }
}
