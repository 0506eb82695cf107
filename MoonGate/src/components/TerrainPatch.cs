using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.components
{
    /// <summary>
    /// One drawable square of terrain: its vertices are kept so the editor can change and re-upload them.
    /// </summary>
    public class TerrainPatch
    {
        public VertexMultitextured[] vertices;
        public VertexBuffer vb;
        public IndexBuffer ib;
    }
}
