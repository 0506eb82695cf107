// Stand-in for XNA 3.1's content pipeline: the content types the processors use, holding data only.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Content.Pipeline.Graphics
{
    public abstract class TextureContent : ContentItem
    {
    }

    public class EffectContent : ContentItem
    {
    }

    public class TextureReferenceDictionary : Dictionary<string, ExternalReference<TextureContent>>
    {
    }

    public class MaterialContent : ContentItem
    {
        public TextureReferenceDictionary Textures { get; } = new TextureReferenceDictionary();
    }

    public class BasicMaterialContent : MaterialContent
    {
        public ExternalReference<TextureContent> Texture
        {
            get { return Textures.TryGetValue("Texture", out var texture) ? texture : null; }
            set { Textures["Texture"] = value; }
        }
    }

    public class EffectMaterialContent : MaterialContent
    {
        public ExternalReference<EffectContent> Effect { get; set; }
    }

    public class NodeContentCollection : List<NodeContent>
    {
    }

    public class NodeContent : ContentItem
    {
        public NodeContentCollection Children { get; } = new NodeContentCollection();
    }

    public class GeometryContent : ContentItem
    {
        public MaterialContent Material { get; set; }
    }

    public class GeometryContentCollection : List<GeometryContent>
    {
    }

    public class MeshContent : NodeContent
    {
        public GeometryContentCollection Geometry { get; } = new GeometryContentCollection();
    }
}
