/*
 * An XNA content-pipeline model processor sends each material through a second processor, which
 * swaps its effect for the ReplaceColor.fx shader, keeps its textures and passes the result to the
 * standard MaterialProcessor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace ReplacementPipeline
{
    public class ReplacementFX : ModelProcessor
    {
        // Replace the standard ModelProcessor's ConvertMaterial method 
        // with a derived ModelProcessor that adds our custom material processor
        protected override MaterialContent ConvertMaterial(MaterialContent material,
            ContentProcessorContext context)
        {
            // The processor is named by a string matching the class name below, so renaming that
            // class breaks this call.
            return context.Convert<MaterialContent, MaterialContent>
                (material, "MaterialCustomEffectProcessor");
        }
    }

    public class MaterialCustomEffectProcessor : MaterialProcessor
    {
        public override MaterialContent Process(MaterialContent input,
            ContentProcessorContext context)
        {
            // Only the textures are carried over; any other settings on the input material are
            // dropped.
            EffectMaterialContent output = new EffectMaterialContent();
            output.Effect = new ExternalReference<EffectContent>("shaders/ReplaceColor.fx");
            // copy the textures over to our new material
            foreach (KeyValuePair<string, ExternalReference<TextureContent>> texture in input.Textures)
                output.Textures.Add(texture.Key, texture.Value);
                
            // The standard MaterialProcessor then builds the referenced effect and textures.
            return context.Convert<MaterialContent, MaterialContent>(output, "MaterialProcessor");
        }
    }
}
