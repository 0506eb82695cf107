/*
 * Builds an in-memory node tree holding one mesh, whose single material is a BasicMaterialContent
 * referring to a texture, and runs ReplacementFX on it with HostContext. It then prints the type
 * of the first material in the result, its effect file and every texture. HostContext answers the
 * processor's Convert calls by finding a processor class by name through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using ReplacementPipeline;

namespace ReplacementPipelineExample
{
    /// <summary>The host's context: runs the processor named by its class name, found among the loaded processors.</summary>
    public class HostContext : ContentProcessorContext
    {
        /// <summary>
        /// Processors are searched for only in the assembly holding ReplacementFX and in XNA's
        /// assembly holding ModelProcessor.
        /// </summary>
        static readonly Assembly[] loaded = { typeof(ReplacementFX).Assembly, typeof(ModelProcessor).Assembly };

        public override TOutput Convert<TInput, TOutput>(TInput input, string processorName)
        {
            // Types are matched by simple name and input/output types; if none fits, First throws
            // InvalidOperationException.
            Type type = loaded.SelectMany(a => a.GetTypes())
                .First(t => t.Name == processorName && typeof(ContentProcessor<TInput, TOutput>).IsAssignableFrom(t));
            // A fresh processor is made per call and given this context, so any Convert it makes
            // resolves the same way; the type needs a public parameterless constructor.
            return ((ContentProcessor<TInput, TOutput>)Activator.CreateInstance(type)).Process(input, this);
        }
    }

    static class Program
    {
        static void Main()
        {
            MeshContent mesh = new MeshContent { Name = "tank" };
            BasicMaterialContent material = new BasicMaterialContent { Texture = new ExternalReference<TextureContent>("textures/tank.png") };
            mesh.Geometry.Add(new GeometryContent { Material = material });
            NodeContent root = new NodeContent();
            root.Children.Add(mesh);

            MaterialContent output = new ReplacementFX().Process(root, new HostContext()).Materials[0];
            Console.WriteLine(mesh.Name + ": " + output.GetType().Name);
            // If the first material is not an EffectMaterialContent, this cast throws
            // InvalidCastException.
            Console.WriteLine("  effect: " + ((EffectMaterialContent)output).Effect.Filename);
            foreach (var texture in output.Textures)
                Console.WriteLine("  texture " + texture.Key + ": " + texture.Value.Filename);
        }
    }
}
