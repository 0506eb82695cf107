/*
 * Turns keyboard and mouse state into editor actions chosen by the current EditorMode. HandleInput
 * runs once per frame: it reads both devices, checks the keyboard and then the mouse, and saves
 * both states so the next frame can tell a new press from a held one. Painting and elevating act
 * on every frame a button is held. Placing, removing and building units act only on the frame a
 * button goes down. The selected environment object is passed by reference so that placing or
 * cancelling it changes the caller's object.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Moongate.game.maps;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MoonGate.components;
using MoonGate.game.objects;
using MoonGate.system.Utils;

namespace MoonGate.editor
{
    internal class EditorInputHandler
    {
        #region Variables

        private readonly IRTSCamera camcom;
        private readonly IDynamicTerrain dynter;
        private readonly GraphicsDeviceManager graphics;
        private KeyboardState currentKeyboardState;

        // The press of Left Control that opens the editor was the game's input handler's; it is
        // not a new press here.
        private KeyboardState prevKeyboardState = new KeyboardState(Keys.LeftControl);

        public MouseState currentMouseState;
        private MouseState prevMouseState;

        #endregion

        #region Public methods

        public EditorInputHandler(GraphicsDeviceManager _graphics,IRTSCamera _camcom,IDynamicTerrain _dynter)
        {
            camcom = _camcom;
            dynter = _dynter;
            graphics = _graphics;
        }

        /// <summary>
        /// id, gid and rot describe the unit to build and are read only in UNIT_PLACEMENT. The
        /// keyboard is checked before the mouse, so a rotation applied this frame is already on env
        /// when a click places it.
        /// </summary>
        public void HandleInput(ref EditorMode mode, ref EnviroObject env,int id,string gid,float rot)
        {
            currentKeyboardState = Keyboard.GetState();
            currentMouseState = Mouse.GetState();
            CheckKeyboard(mode,ref env);
            CheckMouse(mode, ref env,id,gid,rot);
            prevKeyboardState = currentKeyboardState;
            prevMouseState = currentMouseState;
        }

        #endregion

        private void CheckKeyboard(EditorMode mode, ref EnviroObject env)
        {
            // Only the frame Left Control goes down toggles the editor, so holding the key does
            // not flip Editor.Active every frame.
            if (currentKeyboardState.IsKeyDown(Keys.LeftControl) && prevKeyboardState.IsKeyUp(Keys.LeftControl))
            {
                Editor.Active = !Editor.Active;
            }
            // While held, W and Q change the held object's Y rotation by 0.05 per frame, so turn
            // speed follows the frame rate.
            if (mode == EditorMode.EVIRO_PLACEMENT)
            {
                if (env != null)
                {
                    Vector3 rot;
                    if (currentKeyboardState.IsKeyDown(Keys.W))
                    {
                        rot = env.Rot;
                        rot.Y = rot.Y + 0.05f;
                        env.Rot = rot;
                    }
                    if (currentKeyboardState.IsKeyDown(Keys.Q))
                    {
                        rot = env.Rot;
                        rot.Y = rot.Y - 0.05f;
                        env.Rot = rot;
                    }
                }
            }
        }
        
        private void CheckMouse(EditorMode mode, ref EnviroObject env, int unitID, string unitGID,  float unitRot)
        {
            if (mode == EditorMode.TEXTURE_PAINT)
            {
                if (currentMouseState.LeftButton == ButtonState.Pressed)
                {

                    // Each painted frame's TerrainPaint time is printed to the console.
                    var time = Stopwatch.StartNew();
                    Editor.TerrainPaint(new Vector2(currentMouseState.X, currentMouseState.Y));
                    time.Stop();
                    Console.WriteLine("public void TerrainPaint( ... ) : {0}", time.Elapsed);
                }
            }
            else if (mode == EditorMode.TERRAIN_ELEVATE)
            {
                // Left raises the ground under the cursor and right lowers it, on every frame held.
                if (currentMouseState.LeftButton == ButtonState.Pressed)
                    Editor.TerrainMorph(new Vector2(currentMouseState.X, currentMouseState.Y), 0);
                else if (currentMouseState.RightButton == ButtonState.Pressed)
                    Editor.TerrainMorph(new Vector2(currentMouseState.X, currentMouseState.Y), 1);
            }
            else if (mode == EditorMode.EVIRO_PLACEMENT)
            {
                // What a click does depends on whether an object is held. With none, right calls
                // RemoveEnviro with false and left calls it with true. With one, right drops it
                // unplaced and left places it. The else-if chain lets at most one branch run per
                // frame.
                if (env == null && currentMouseState.RightButton == ButtonState.Pressed &&
                         prevMouseState.RightButton == ButtonState.Released)
                {
                        Editor.RemoveEnviro(new Vector2(currentMouseState.X, currentMouseState.Y), false);
                }
                else if (env != null && currentMouseState.RightButton == ButtonState.Pressed && prevMouseState.RightButton == ButtonState.Released)
                {
                    env = null;
                }
                else if (env != null && currentMouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
                {
                    // The Gid is saved before env goes to the terrain. A fresh object with that
                    // Gid, at the origin, then replaces it, so the user can keep placing copies
                    // while env no longer refers to the placed one.
                    string gid = env.Gid;
                    dynter.AddEnviroObject(0, env);
                    env = new EnviroObject(gid, Vector3.Zero, Vector3.Up, Vector3.Up);
                }
                else if (env == null && currentMouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Released)
                {
                    Editor.RemoveEnviro(new Vector2(currentMouseState.X, currentMouseState.Y), true);
                }                
            }else if (mode == EditorMode.UNIT_PLACEMENT)
            {
                // A build needs a new left click, no open editor form and a non-empty gid. The
                // cursor is cast as a ray through the camera's view and projection. The X and Z of
                // the terrain hit become the 2D map position, which is sent both as a BuildCommand
                // and to Editor.Form.StoreUnit.
                if (!Editor.FormActive && currentMouseState.LeftButton == ButtonState.Pressed &&
                    prevMouseState.LeftButton == ButtonState.Released && !String.IsNullOrEmpty(unitGID))
                {
                    var mousePosition = new Vector2(currentMouseState.X, currentMouseState.Y);
                    Ray cursorRay = MathUtils.CalculateCursorRay(
                        graphics.GraphicsDevice, camcom.getProjection, camcom.getView,
                        mousePosition);
                    var pos = dynter.PickTerrain(cursorRay);
                    var build = new MoonGate.game.BuildCommand(unitID, unitGID, new Vector2(pos.X, pos.Z), unitRot);
                    MoonGate.game.CMDGateway.AddCommand(build);
                    Editor.Form.StoreUnit(unitID, unitGID, new Vector2(pos.X, pos.Z), unitRot);
                }
            }
        }

        
        /// <summary>
        /// Reports whether key is down in the keyboard state read by the last HandleInput.
        /// </summary>
        public bool IsPressed(Keys key, Buttons button)
        {
            return currentKeyboardState.IsKeyDown(key);
        }
    }
}
