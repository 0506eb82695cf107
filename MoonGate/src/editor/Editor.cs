/*
 * Keeps the map editor's state in static fields and routes work between the editor form, the input
 * handler and the terrain. Init must run first: it stores the camera, terrain and graphics
 * manager, creates the form, wires its mode, ghost and unit callbacks, and builds the input
 * handler. While the editor is active, Update moves a held environment object to the terrain point
 * under the mouse, and Draw shows the form and queues that object for rendering; while inactive,
 * Draw hides the form. Paint, morph and remove turn a screen position into a camera ray for the
 * terrain. SaveMap writes props, players and created units to the map file.
 */
using System;
using MoonGate;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.game.objects;
using MoonGate.system;
using MoonGate.system.resources;
using MoonGate.system.Utils;
using System.Collections.Generic;
using Moongate.editor;
using System.Windows.Forms;
using Moongate.game.maps;
using Moongate.game.players;
using MoonGate.components;

namespace MoonGate.editor
{
    /**
     * Used to edit terrain and enviroobjects
     */
    public static class Editor
    {
        static IRTSCamera _camcom;
        static IDynamicTerrain _dynter;
        static GraphicsDeviceManager _graphics;
        /// <summary>
        /// Starts in texture painting. The form changes it through ChangeModeCallbackFn, and the
        /// input handler can change it through the ref in HandleInput.
        /// </summary>
        static EditorMode mode = EditorMode.TEXTURE_PAINT;
        static bool active = false;

        //input handler
        static EditorInputHandler inputHandler;

        public static bool Active { get { return active; } set { active = value; } }
        public static bool FormActive { get { return form.FormActivated; } }
        public static EditorForm Form { get { return form; } }

        //add new enviro stuff
        static EnviroObject env;
        /// <summary>
        /// Unit placement values set by the form's add-unit callback and handed to the input
        /// handler on each HandleInput call.
        /// </summary>
        static int unitID;
        static string unitGID;
        static float unitRot;
        
        static Moongate.editor.EditorForm form;

        /**
	     * Set members used to place and adjust the terrain
	     */
        public static void Init(IRTSCamera camcom, IDynamicTerrain dynter, GraphicsDeviceManager graphics)
        {

            _camcom = camcom;
            _dynter = dynter;
            _graphics = graphics;
            form = new EditorForm();
            form.changeModeCallback = ChangeModeCallbackFn;
            form.addGhostCallback = AddGhostCallbackFn;
            form.addUnitCallback = AddUnitCallbackFn;
            inputHandler = new EditorInputHandler(graphics, camcom, dynter);
        }
        /**
         * Update
         */
        public static void Update(GameTime gtime)
        {
            if (!active) return;
            if (mode == EditorMode.EVIRO_PLACEMENT)
            {
                if (env != null)
                {
                    // Builds a ray from the mouse position through the current projection and
                    // view, and places the object where that ray hits the terrain.
                    env.SetPos(_dynter.PickTerrain(MathUtils.CalculateCursorRay(_graphics.GraphicsDevice, _camcom.getProjection, _camcom.getView, new Vector2(inputHandler.currentMouseState.X, inputHandler.currentMouseState.Y))));
                }
            }
        }
        public static void Draw()
        {
            if (!active)
            {
                // Called every frame, so the form's visibility follows the active flag.
                form.Hide();
            }
            else
            {
                form.Show();
                if (mode == EditorMode.EVIRO_PLACEMENT)
                {
                    if (env != null)
                    {
                        RenderManager.AddToRender(env);
                    }
                }
            }
        }
        
        /**
         * EDITOR INPUT CODE
         **/
        public static void PickUpEnviro(string gid, Vector3 rot)
        {
            // Replaces any held object. The new object starts at the origin until Update moves it
            // under the cursor.
            env = new EnviroObject(gid, Vector3.Zero, rot, Vector3.Up);
            env.Rot = rot;
        }
        public static void HandleInput()
        {

            // mode and env are passed by ref, so the handler can switch mode or replace or drop
            // the held object; the unit values are passed by copy.
            inputHandler.HandleInput(ref mode, ref env,unitID, unitGID, unitRot);
        }
        public static void RemoveEnviro(Vector2 position, bool notify)
        {
            _dynter.RemoveEnviroObject(0,MathUtils.CalculateCursorRay(_graphics.GraphicsDevice,
                _camcom.getProjection,
                _camcom.getView, position), notify);
        }
        public static void TerrainPaint(Vector2 position)
        {
            // Skipped while the form is activated, so clicks on the form do not paint the terrain
            // behind it.
            if (form.FormActivated)
                return;
            // Brush size and texture index are read from the form on each call.
            _dynter.TerrainPaint(0,form.BrushSize,form.TextureIndex,
                MathUtils.CalculateCursorRay(_graphics.GraphicsDevice,
                    _camcom.getProjection,
                    _camcom.getView, position));

        }
        public static void TerrainMorph(Vector2 position, byte morphMode)
        {
            if (form.FormActivated)
                return;
            _dynter.TerrainMorph(0, morphMode, MathUtils.CalculateCursorRay(_graphics.GraphicsDevice,
                _camcom.getProjection, _camcom.getView, position));
        }
        private static void ChangeModeCallbackFn(EditorMode newMode)
        {
            Editor.mode = newMode;
        }
        private static void AddGhostCallbackFn(string gid)
        {
            env = new EnviroObject(gid, Vector3.Zero, Vector3.Up, Vector3.Up);
        }
        private static void AddUnitCallbackFn(int id, string gid, float rot)
        {
            unitID = id;
            unitGID = gid;
            unitRot = rot;
        }
        public static void SaveMap()
        {
            //Save enviroobjects to file
            MapDefinition mapDef = new MapDefinition();
            List<IOManager.SerialEnviro> props = new List<IOManager.SerialEnviro>();
            IOManager.SerialEnviro prop;
            // Walks every quadtree node and copies each environment object's GID, position and
            // rotation. prop is a value type, so each Add stores its own copy even though the
            // variable is reused.
            for (int i=0; i<_dynter.GetQTree().Length;i++)
                if (_dynter.GetQTree()[i].envObjects.Count > 0)
                    for (int j = 0; j < _dynter.GetQTree()[i].envObjects.Count; j++)
                    {
                        prop.gid = _dynter.GetQTree()[i].envObjects[j].Gid;
                        prop.position = _dynter.GetQTree()[i].envObjects[j].Pos;
                        prop.rotation = _dynter.GetQTree()[i].envObjects[j].Rot;

                        props.Add(prop);
                    }
            //Save and Load Players
            List<MapPlayer> players = new List<MapPlayer>();
            MapPlayer player;
            foreach (Player p in game.CMDGateway.players)
            {
                player = new MapPlayer();
                player.name = p.Name;
                // The player's local flag is saved as the human flag.
                player.human = p.Local;
                player.teamColor = p.TeamColor;
                players.Add(player);
            }
            //Save units also
            List<MapPlayerObject> units = new List<MapPlayerObject>();
            MapPlayerObject unit;
            string[] split;
            foreach (Object o in Form.CreatedObjects)
            {
                unit = new MapPlayerObject();
                // Each created object's text must read "playerId/gid/x/y/rot"; a missing field
                // throws IndexOutOfRange, and a non-numeric one throws FormatException before
                // anything is saved, and the old map file is kept. Example: "1/tank/10.5/20/90"
                // gives pid 1, pos (10.5, 20), rot 90.
                split = o.ToString().Split('/');
                unit.pid = int.Parse(split[0]);             //PlayerID
                unit.gid = split[1];                        //GID
                unit.pos = new Vector2(float.Parse(split[2]), float.Parse(split[3]));               //Pos
                unit.rot = float.Parse(split[4]);                  //Rot
                units.Add(unit);
            }

            mapDef.players = players;
            mapDef.objects = units;
            mapDef.props = props;
            
            //save it, once every step above has worked
            IOManager.DeleteFile(Settings.pathMap);
            IOManager.SaveFile(Settings.pathMap, mapDef);
        }
    }
}
