/*
 * Runs the ReplacementFX processor on a small tree: a root, a child, and under it a mesh whose one
 * geometry has a basic material with a texture. The test checks that the processor finds the
 * nested mesh and swaps its material, on the geometry itself, for an effect material using
 * ReplaceColor.fx that keeps the texture. The swapped material must be the only one in the output.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using ReplacementPipeline;
using ReplacementPipelineExample;
using Xunit;

namespace MoonGate.Tests
{
    public class PipelineTests
    {
        [Fact]
        public void ReplacementFXGivesMaterialsTheReplaceColorEffectAndKeepsTheirTextures()
        {
            MeshContent mesh = new MeshContent();
            mesh.Geometry.Add(new GeometryContent { Material = new BasicMaterialContent { Texture = new ExternalReference<TextureContent>("textures/tank.png") } });
            NodeContent root = new NodeContent();
            root.Children.Add(new NodeContent());
            // The mesh sits two levels down, so the processor must walk children rather than look
            // only at the root.
            root.Children[0].Children.Add(mesh);

            MaterialContent output = Assert.Single(new ReplacementFX().Process(root, new HostContext()).Materials);

            EffectMaterialContent material = Assert.IsType<EffectMaterialContent>(output);
            // The output material is the same object now set on the geometry.
            Assert.Same(material, mesh.Geometry[0].Material);
            Assert.Equal("shaders/ReplaceColor.fx", material.Effect.Filename);
            Assert.Equal("textures/tank.png", Assert.Single(material.Textures).Value.Filename);
        }
    }
}
