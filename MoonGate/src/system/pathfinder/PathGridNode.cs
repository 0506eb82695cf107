using Microsoft.Xna.Framework;

namespace MoonGate.system.pathfinder
{public struct PathGridNode
    {       
        /// <summary>
        /// Parent is the Pos of the node this one was reached from; following these links back
        /// gives the path.
        /// </summary>
        public uint Parent;
        public uint Pos;
        public int PosX;
        public int PosY;

        /// <summary>
        /// F is the total estimated cost used to order the open list; Gone is the cost spent so far
        /// from the start.
        /// </summary>
        public int F;
        public int Gone;

        public byte OpenOrClosed;
    };
}
