// Stand-in for XNA 3.1: BasicEffect's settings are plain properties; it has one technique with one pass.
namespace Microsoft.Xna.Framework.Graphics
{
    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device, new EffectParameter[0], new[] { new EffectTechnique("BasicEffect", new[] { new EffectPass("P0") }) })
        {
        }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }

        public void EnableDefaultLighting()
        {
            // Here this only sets LightingEnabled; XNA's EnableDefaultLighting also configures
            // three directional lights and ambient light.
            LightingEnabled = true;
        }
    }
}
