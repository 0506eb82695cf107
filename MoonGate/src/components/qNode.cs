using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.game.objects;

namespace MoonGate.components
{
    /// <summary>
    /// Quad-tree node of the terrain; only leaves have a patch and scenery objects.
    /// </summary>
    public class qNode
    {
        public BoundingBox bb;
        public TerrainPatch tp;
        public List<EnviroObject> envObjects = new List<EnviroObject>();
    }
}
