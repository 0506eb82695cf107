/*
 * Keeps a static registry of GameModels keyed by upper-case file name and turns game objects into
 * draw calls. Init must run first: it stores the device, camera and terrain, loads the
 * colour-replacement shader, and loads each listed model. Each draw or bone query looks up the
 * object's model, builds a world matrix from orientation and position, and passes it to GameModel.
 * DEBUG is defined so the Debug.Assert calls, which also fetch the model, stay compiled.
 */
#define DEBUG

using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using MoonGate;
using MoonGate.components;
using Moongate.game.objects;
using Moongate.game.objects.bullets;
using MoonGate.game.objects;
using MoonGate.system.Utils;
using MoonGate.system.resources;
using Moongate.game.maps;

namespace MoonGate.system
{
    class RenderManager
    {
        /// <summary>
        /// One GameModel per file name serves every object that uses it.
        /// </summary>
        public static Dictionary<string, GameModel> models = new Dictionary<string, GameModel>(50);
        static IRTSCamera camcom;
        static IDynamicTerrain dynter;
        static GameModel gm;
        static GraphicsDeviceManager graphics;
        static Unit unit;
        static Effect replacementEffect;

        public static void Init(GraphicsDeviceManager _graphics, GameModels gmodels, IRTSCamera _camcom, IDynamicTerrain _dynter)
        {
            dynter = _dynter;
            graphics = _graphics;
            camcom = _camcom;

            replacementEffect = MGResources.CreateEffect("shaders/ReplaceColor");
            foreach (ModelInfo info in gmodels.models)
            {
                Load(info);
            }
        }

        static void Load(ModelInfo info)
        {
            // The key is the text after the last '/', upper-cased: "models/units/Tank" gives
            // "TANK". Two paths ending in the same name share the first loaded model.
            string fname = info.path.Remove(0, info.path.LastIndexOf('/') + 1).ToUpper();
            if (!models.ContainsKey(fname))
            {
                Microsoft.Xna.Framework.Graphics.Model model = MGResources.CreateModel(info.path.ToUpper());
                GameModel gm = new GameModel(model, info.bs, info.bones, info.HBoffset, info.starTemplate);
                // Remap runs after the GameModel is built, because GetTextures needs the original
                // BasicEffects.
                Remap(model, info.method);
                models.Add(fname, gm);
            }
        }

        public static void AddToRender(Bullet bullet)
        {
            // The TryGetValue inside the assert is what sets gm; the call is only compiled because
            // DEBUG is defined.
            Debug.Assert(models.TryGetValue(bullet.gmID, out gm), "Neznamy kluc jednotky");
            gm.Draw(graphics, camcom, bullet.world);
        }

        public static void AddToRender(EnviroObject gobject)
        {
            Debug.Assert(models.TryGetValue(gobject.Gid, out gm), "Neznamy kluc jednotky");
            gm.Draw(graphics, camcom, gobject.world);
        }

        public static void AddToRender(GameObject gobject)
        {
            Debug.Assert(models.TryGetValue(gobject.Gid, out gm), "Neznamy kluc jednotky");

            if (gobject.Selected)
            {
                models.TryGetValue(gobject.Gid, out gm);
                BillboardManager.AddHealthBar(gobject.Pos, gobject.Health, gm.HBoffset);
            }

            // Objects that are neither Unit nor Building get only the health bar when selected.
            if (gobject is Unit)
            {
                unit = (Unit)gobject;
                
                Matrix orientation;
                // Ground units are tilted to the terrain normal under their position; others stay
                // upright.
                if(unit.GetCategory==ObjectCategory.GROUND)
                    orientation = MathUtils.CreateOrientation((float)unit.ActualDirection, dynter.GetNormalAt(gobject.Pos));
                else
                    orientation = MathUtils.CreateOrientation((float)unit.ActualDirection, Vector3.Up);

                gm.Draw(graphics, camcom, gobject, orientation * Matrix.CreateTranslation(gobject.Pos));

                // A selected unit also draws the MOVEPOINT model at its destination, which needs a
                // model with that file name loaded.
                if (unit.Selected)
                {
                    Debug.Assert(models.TryGetValue("MOVEPOINT", out gm), "Neznamy kluc jednotky");
                    gm.Draw(graphics, camcom, Matrix.CreateTranslation(gobject.DestinationMarker));
                }
            }
            else if (gobject is Building)
            {
                gm.Draw(graphics, camcom, gobject, Matrix.Identity * Matrix.CreateTranslation(gobject.Pos));
            }
        }

        public static Vector3 GetBonePosition(GameObject gobject)
        {
            Debug.Assert(models.TryGetValue(gobject.Gid, out gm), "Neznamy kluc jednotky");
            // The world matrix is built as in AddToRender so the bone position matches the drawn
            // pose; other types fall back to identity.
            Matrix orientation = Matrix.Identity;

            if (gobject is Unit)
            {
                unit = (Unit)gobject;

                if (unit.GetCategory == ObjectCategory.GROUND)
                    orientation = MathUtils.CreateOrientation((float)unit.ActualDirection, dynter.GetNormalAt(gobject.Pos));
                else
                    orientation = MathUtils.CreateOrientation((float)unit.ActualDirection, Vector3.Up);

                orientation = orientation * Matrix.CreateTranslation(gobject.Pos);
            }
            else if (gobject is Building)
            {
                orientation = Matrix.Identity * Matrix.CreateTranslation(gobject.Pos);
            }

            return gm.GetBonePosition(gobject, orientation);
        }

        public static void Dispose()
        {
            // Only empties the registry; the models and the shader are not disposed here.
            models.Clear();
        }

        public static void Remap(Microsoft.Xna.Framework.Graphics.Model model, RenderMethod method)
        {
            // BASIC keeps the model's own effects, and any method other than RCOLOR also changes
            // nothing.
            if (method == RenderMethod.BASIC)
                return;

            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    switch (method)
                    {
                        case RenderMethod.RCOLOR:
                            // Every RCOLOR part shares this one effect instance.
                            meshPart.Effect = replacementEffect;
                            break;
                        default:
                            break;
                    }


        }

        /// <summary>
        /// Sets TargetColor on the single shared replacement effect, so it applies to every RCOLOR
        /// model drawn until it is set again.
        /// </summary>
        public static Vector3 TeamColor
        {
            set { replacementEffect.Parameters["TargetColor"].SetValue(value); }
        }
    }
}
