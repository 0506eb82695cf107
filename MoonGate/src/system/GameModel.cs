/*
 * Wraps one loaded model with an optional collision radius and a set of animatable bones, and
 * draws it either at a fixed world matrix or posed per object. The constructor saves each named
 * bone's rest transform. A posed Draw or GetBonePosition reads the object's bone transform list,
 * rebuilds each listed bone from its rest pose, then recomputes the absolute transforms used for
 * drawing. Bone transforms are written onto the model itself, so each posed call leaves its pose
 * for the next caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Moongate.game.objects;
using MoonGate.game.animations;
using BoxCollider;

namespace MoonGate.system
{
    class GameModel
    {
        readonly Model model;
        readonly Matrix[] transforms;
        readonly CollisionBox cbox;
        readonly int cboxRadius;
        readonly ModelBone[] bones;
        readonly Matrix[] bonesTransforms;
        readonly Dictionary<string, int> boneTable;
        /// <summary>
        /// bti, index, type, bone, boneOffset and rot are scratch values overwritten by every posed
        /// draw or bone lookup.
        /// </summary>
        BonesTransformInfo bti;
        public int HBoffset;
        int index;
        TransformType type;
        private Point starTemplate;
        public Point StarTemplate { get { return starTemplate; } set {starTemplate = value; } }
        string bone = "";
        Matrix boneOffset = Matrix.Identity;
        Vector3 rot = Vector3.Zero;
        public Dictionary<ModelMeshPart, Texture2D> effectMapping = new Dictionary<ModelMeshPart, Texture2D>();

        public GameModel(Model m, int radius, string[] boneNames, int HBoffset, Point starTemplate)
        {
            model = m;
            this.HBoffset = HBoffset;
            StarTemplate = starTemplate;
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            GetTextures(model);
            // A radius of zero or less leaves the collision box null and Radius at 0.
            if (radius > 0)
            {
                cbox = new CollisionBox(-radius, radius);
                cboxRadius = radius;
            }

            if (boneNames != null)
            {
                boneTable = new Dictionary<string, int>(10);
                bones = new ModelBone[boneNames.Length];
                bonesTransforms = new Matrix[boneNames.Length];
                // bonesTransforms keeps each bone's rest local transform, so every pose is applied
                // from rest instead of stacking on the last one. boneTable maps a name to its slot
                // in bones, not to the model bone index. A repeated name makes Dictionary.Add
                // throw.
                for (int a = 0; a < boneNames.Length; a++)
                {
                    bones[a] = m.Bones[boneNames[a]];
                    bonesTransforms[a] = bones[a].Transform;
                    boneTable.Add(boneNames[a], a);
                }
            }
        }

        public float Radius
        {
            get { return cboxRadius; }
        }

        public CollisionBox CollisionBox { get { return cbox; } }

        public void GetTextures(Model model)
        {
            // Each effect is cast to BasicEffect, so this must run before any effect is replaced;
            // the render manager builds the GameModel before remapping.
            var dict = new Dictionary<Effect, Texture2D>();
            foreach (var mesh in model.Meshes)
                foreach (BasicEffect effect in mesh.Effects)
                    if (!dict.ContainsKey(effect))
                        dict.Add(effect, effect.Texture);

            // Records each mesh part's current texture, keyed by part, so a replacement shader can
            // still be given it later.
            foreach (var mesh in model.Meshes)
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    effectMapping.Add(meshPart, dict[meshPart.Effect]);
        }

        public void Draw(GraphicsDeviceManager graphics, MoonGate.components.IRTSCamera camcom, Matrix world)
        {
            graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            if (Settings.renderBounding) BoundingSphereRenderer.Render(new BoundingSphere(world.Translation, Radius), camcom.getView, camcom.getProjection);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                    if (effect is BasicEffect)
                    {
                        BasicEffect be = effect as BasicEffect;
                        be.EnableDefaultLighting();
                        be.World = transforms[mesh.ParentBone.Index] * world;
                        be.View = camcom.getView;
                        be.Projection = camcom.getProjection;
                    }
                    else
                    {
                        Texture2D te;
                        // Custom effects get the texture of the mesh's first part only, and their
                        // World is the supplied matrix without the bone transform.
                        effectMapping.TryGetValue(mesh.MeshParts[0], out te);
                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["View"].SetValue(camcom.getView);
                        effect.Parameters["Projection"].SetValue(camcom.getProjection);
                        effect.Parameters["Texture"].SetValue(te);
                    }
                mesh.Draw();
            }
        }

        public void Draw(GraphicsDeviceManager graphics, MoonGate.components.IRTSCamera camcom, GameObject obj, Matrix world)
        {
            // Only the object's position point is tested against the frustum, so a model whose
            // centre is just off-screen is skipped.
            if (camcom.getBoundingFrustum.Contains(obj.Pos) != ContainmentType.Disjoint)
            {
                if (Settings.renderBounding) BoundingSphereRenderer.Render(new BoundingSphere(obj.Pos, Radius), camcom.getView, camcom.getProjection);
                graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

                bti = obj.GetBTI();
                if (bones != null)
                {
                    // Rotation vectors are Euler angles applied Z, then Y, then X in XNA's
                    // row-vector order, and translation uses the vector as is. The offset
                    // multiplies the rest transform from the left, so it acts in the bone's local
                    // frame. Bones not in the list keep whatever Transform was last written.
                    while (bti.HasNext())
                    {
                        boneOffset = Matrix.Identity;
                        bti.Get(ref bone, ref rot, ref type);
                        boneTable.TryGetValue(bone, out index);
                        if (type == TransformType.ROTATION)
                            boneOffset *= Matrix.CreateRotationZ(rot.Z)
                                * Matrix.CreateRotationY(rot.Y)
                                * Matrix.CreateRotationX(rot.X);
                        if (type == TransformType.TRANSLATION)
                            boneOffset *= Matrix.CreateTranslation(rot);

                        bones[index].Transform = boneOffset * bonesTransforms[index];

                    }
                    // Absolute transforms are recomputed once, after all bones are set, so a
                    // parent's change reaches its children.
                    model.CopyAbsoluteBoneTransformsTo(transforms);
                }

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                        if (effect is BasicEffect)
                        {
                            BasicEffect be = effect as BasicEffect;
                            be.EnableDefaultLighting();
                            be.World = transforms[mesh.ParentBone.Index] * world;
                            be.View = camcom.getView;
                            be.Projection = camcom.getProjection;
                        }
                        else
                        {
                            Texture2D te;
                            effectMapping.TryGetValue(mesh.MeshParts[0], out te);
                            // These shaders take a precomposed world-view-projection plus World
                            // and DiffuseTexture, unlike the other Draw overload.
                            effect.Parameters["WorldViewProjection"].SetValue(transforms[mesh.ParentBone.Index] * world * camcom.getView * camcom.getProjection);
                            effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * world);
                            effect.Parameters["DiffuseTexture"].SetValue(te);
                        }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Returns the world position of the first entry whose bone name contains "turret", after
        /// posing that bone. A translation entry leaves it at rest. Throws if no entry matches.
        /// </summary>
        public Vector3 GetBonePosition(GameObject obj, Matrix world)
        {
            bti = obj.GetBTI();
            while (bti.HasNext())
            {
                boneOffset = Matrix.Identity;
                bti.Get(ref bone, ref rot, ref type);
                if (!bone.Contains("turret"))
                    continue;

                boneTable.TryGetValue(bone, out index);
                
                if (type == TransformType.ROTATION)
                    boneOffset *= Matrix.CreateRotationZ(rot.Z)
                        * Matrix.CreateRotationY(rot.Y)
                        * Matrix.CreateRotationX(rot.X);
                
                // As in Draw: the bone's own offset, then its parents, then the object's world.
                bones[index].Transform = boneOffset * bonesTransforms[index];
                model.CopyAbsoluteBoneTransformsTo(transforms);

                // bones[index].Index is the model bone index that transforms is keyed by, unlike
                // index itself.
                return (transforms[bones[index].Index] * world).Translation;
            }
            throw new Exception("pokus o ziskanie kosti neuspesny, ocakava sa ze getBti doda b_turret01");
        }
    }
}
