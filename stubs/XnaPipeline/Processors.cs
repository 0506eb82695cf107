// Stand-in for XNA 3.1's content pipeline: the stock processors convert materials only (no geometry, no building, no compiling).
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace Microsoft.Xna.Framework.Content.Pipeline.Processors
{
    /// <summary>The processed model; the stand-in keeps only its materials.</summary>
    public class ModelContent
    {
        public List<MaterialContent> Materials { get; } = new List<MaterialContent>();
    }

    public class ModelProcessor : ContentProcessor<NodeContent, ModelContent>
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            ModelContent model = new ModelContent();
            ProcessNode(input, context, model);
            return model;
        }

        void ProcessNode(NodeContent node, ContentProcessorContext context, ModelContent model)
        {
            if (node is MeshContent mesh)
            {
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    geometry.Material = ConvertMaterial(geometry.Material, context);
                    model.Materials.Add(geometry.Material);
                }
            }
            foreach (NodeContent child in node.Children)
                ProcessNode(child, context, model);
        }

        protected virtual MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            return context.Convert<MaterialContent, MaterialContent>(material, "MaterialProcessor");
        }
    }

    public class MaterialProcessor : ContentProcessor<MaterialContent, MaterialContent>
    {
        public override MaterialContent Process(MaterialContent input, ContentProcessorContext context)
        {
            // Returns the same material object unchanged, whereas XNA's MaterialProcessor builds
            // the material's textures through the context.
            return input;
        }
    }
}
