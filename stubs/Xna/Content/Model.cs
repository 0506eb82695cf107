// Stand-in for XNA 3.1: a model keeps its bones and meshes; drawing a mesh draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; }
        public ModelMeshCollection Meshes { get; }
        public ModelBone Root { get { return Bones[0]; } }

        /// <summary>Absolute = local * parent's absolute; parents come before their children.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    public sealed class ModelBone
    {
        internal readonly List<ModelBone> children = new List<ModelBone>();

        internal ModelBone(string name, int index, ModelBone parent)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = Matrix.Identity;
            Children = new ModelBoneCollection(children);
            if (parent != null)
                parent.children.Add(this);
        }

        public string Name { get; }
        public int Index { get; }
        public ModelBone Parent { get; }
        public ModelBoneCollection Children { get; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }

        /// <summary>Throws KeyNotFoundException for an unknown name, as XNA does.</summary>
        public ModelBone this[string boneName]
        {
            get
            {
                foreach (ModelBone bone in this)
                    if (bone.Name == boneName)
                        return bone;
                throw new KeyNotFoundException(boneName);
            }
        }
    }

    public sealed class ModelMesh
    {
        readonly List<Effect> effects = new List<Effect>();

        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere, Effect effect)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            Effects = new ModelEffectCollection(effects);
            // A mesh here always has exactly one part, holding the given effect; meshes loaded by
            // XNA can have several parts, one per material.
            MeshParts = new ModelMeshPartCollection(new[] { new ModelMeshPart(this, effect) });
            UpdateEffects();
        }

        public string Name { get; }
        public ModelBone ParentBone { get; }
        public BoundingSphere BoundingSphere { get; }
        public ModelEffectCollection Effects { get; }
        public ModelMeshPartCollection MeshParts { get; }

        public void Draw() { }

        internal void UpdateEffects()
        {
            effects.Clear();
            foreach (ModelMeshPart part in MeshParts)
                if (!effects.Contains(part.Effect))
                    effects.Add(part.Effect);
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }

        public ModelMesh this[string meshName]
        {
            get
            {
                foreach (ModelMesh mesh in this)
                    if (mesh.Name == meshName)
                        return mesh;
                throw new KeyNotFoundException(meshName);
            }
        }
    }

    public sealed class ModelMeshPart
    {
        readonly ModelMesh mesh;
        Effect effect;

        internal ModelMeshPart(ModelMesh mesh, Effect effect)
        {
            this.mesh = mesh;
            this.effect = effect;
        }

        /// <summary>Replacing the effect updates the mesh's Effects.</summary>
        public Effect Effect
        {
            get { return effect; }
            set
            {
                effect = value;
                mesh.UpdateEffects();
            }
        }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list) : base(list) { }
    }
}
