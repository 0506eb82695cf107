/*
 * Holds a returned path node: its Pos, its X and Y, and the Parent it links to.
 */
using Microsoft.Xna.Framework;

namespace MoonGate.system.pathfinder
{

    public struct PathReturnNode
    {        
        public uint Pos;
        public int PosX;
        public int PosY;

        public uint Parent;        
    }

}
