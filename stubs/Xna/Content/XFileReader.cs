// Stand-in for XNA 3.1's X importer: reads a text .x file's frames (bones), meshes (positions, for the bounding sphere only) and texture names; faces, normals and animations are skipped.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    sealed class XFileReader
    {
        readonly ContentManager content;
        readonly string folder;
        readonly List<string> tokens = new List<string>();
        readonly List<ModelBone> bones = new List<ModelBone>();
        readonly List<(string name, ModelBone bone, BoundingSphere sphere, string texture)> meshes =
            new List<(string, ModelBone, BoundingSphere, string)>();
        int pos;

        /// <param name="folder">The .x asset's folder, where its textures are looked for first.</param>
        public XFileReader(ContentManager content, string folder)
        {
            this.content = content;
            this.folder = folder;
        }

        public Model Read(string text)
        {
            // Drop the header line and comments; ';' and ',' only separate values.
            text = Regex.Replace(text.Substring(text.IndexOf('\n') + 1), "(//|#).*", "");
            foreach (Match m in Regex.Matches(text, "\"[^\"]*\"|[{}]|[^\\s{};,\"]+"))
                tokens.Add(m.Value);
            Block(null);

            if (bones.Count == 0)
                bones.Add(new ModelBone("Root", 0, null));
            var result = new List<ModelMesh>();
            foreach (var mesh in meshes)
            {
                var effect = new BasicEffect(content.GraphicsDevice, null);
                if (mesh.texture != null)
                {
                    effect.Texture = content.Load<Texture2D>(TextureAsset(mesh.texture));
                    effect.TextureEnabled = true;
                }
                result.Add(new ModelMesh(mesh.name, mesh.bone ?? bones[0], mesh.sphere, effect));
            }
            return new Model(bones, result);
        }

        string TextureAsset(string file)
        {
            string name = Path.ChangeExtension(file.Replace('\\', '/'), null);
            string local = string.IsNullOrEmpty(folder) ? name : folder + "/" + name;
            return content.Find(local, ".png") != null ? local : name;
        }

        /// <summary>
        /// Reads objects up to the block's closing brace and returns the last texture file named
        /// in it (outside nested frames).
        /// </summary>
        string Block(ModelBone bone)
        {
            string texture = null;
            while (pos < tokens.Count)
            {
                string t = tokens[pos++];
                if (t == "}")
                    break;
                if (t == "{")
                    Skip();
                // A reference, a value or a GUID: nothing to read.
                if (!char.IsLetter(t[0]) && t[0] != '_')
                    continue;
                string name = tokens[pos] == "{" ? "" : tokens[pos++];
                pos++;
                switch (t)
                {
                    case "Frame":
                        var frame = new ModelBone(name, bones.Count, bone);
                        bones.Add(frame);
                        Block(frame);
                        break;
                    case "FrameTransformMatrix":
                        bone.Transform = new Matrix
                        {
                            M11 = Number(), M12 = Number(), M13 = Number(), M14 = Number(),
                            M21 = Number(), M22 = Number(), M23 = Number(), M24 = Number(),
                            M31 = Number(), M32 = Number(), M33 = Number(), M34 = Number(),
                            M41 = Number(), M42 = Number(), M43 = Number(), M44 = Number()
                        };
                        Skip();
                        break;
                    case "Mesh":
                        meshes.Add((name, bone, Sphere(), Block(bone)));
                        break;
                    case "TextureFilename":
                        texture = tokens[pos++].Trim('"');
                        Skip();
                        break;
                    case "template":
                        Skip();
                        break;
                    default:
                        texture = Block(bone) ?? texture;
                        break;
                }
            }
            return texture;
        }

        /// <summary>Reads the vertex count and positions; the sphere is centred on their box.</summary>
        BoundingSphere Sphere()
        {
            var points = new Vector3[(int)Number()];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Vector3(Number(), Number(), Number());
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            var sphere = new BoundingSphere((min + max) / 2, 0);
            foreach (Vector3 p in points)
                sphere.Radius = System.Math.Max(sphere.Radius, Vector3.Distance(sphere.Center, p));
            return sphere;
        }

        float Number()
        {
            return float.Parse(tokens[pos++], CultureInfo.InvariantCulture);
        }

        /// <summary>Skips to the close of the block just opened.</summary>
        void Skip()
        {
            for (int depth = 1; depth > 0; pos++)
                depth += tokens[pos] == "{" ? 1 : tokens[pos] == "}" ? -1 : 0;
        }
    }
}
