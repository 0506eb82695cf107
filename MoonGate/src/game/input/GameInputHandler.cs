/*
 * Turns keyboard, mouse and gamepad input into selection and orders for the local human player.
 * HandleInput polls all three devices and runs the keyboard, mouse and gamepad checks in that
 * order. It then saves the states as the previous ones, so every check can tell a new press (down
 * now, up last frame) from a held button. Selection changes go through humanPlayer.SetSelected.
 * Orders are resolved by SendCommand against the terrain point under a ray and queued through
 * CMDGateway.AddCommand as pooled commands. A few keys toggle wire rendering, camera shake and the
 * map editor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MoonGate.components;
using MoonGate.editor;
using MoonGate.gui;
using MoonGate.system;
using MoonGate.system.resources;
using MoonGate.system.Utils;
using BoxCollider;
using Moongate.game.maps;
using Moongate.game.objects;
using Moongate.game.players;
using System.Collections.Generic;
using System;

using MoonGate.game.animations;

namespace MoonGate.game.input
{
    class GameInputHandler
    {
        #region Declarations

        /// <summary>
        /// Supplies the projection and view matrices for every cursor ray and for projecting units
        /// to the screen.
        /// </summary>
        private readonly IRTSCamera camcom;

        /// <summary>
        /// One box is reused for every hit test in SendCommand; its min and max are rewritten for
        /// each object checked.
        /// </summary>
        private readonly CollisionBox cb = new CollisionBox(0,0);

        /// <summary>
        /// Reused by SelectSingleUnit, which overwrites the center and radius for each asset.
        /// </summary>
        private BoundingSphere bs = new BoundingSphere(Vector3.Zero, 0f);

        private readonly IDynamicTerrain dynter;

        readonly GraphicsDeviceManager graphics;

        private readonly GameGui gui;

        private readonly int screenHeight;

        private readonly int screenWidth;

        /// <summary>
        /// Screen point where the current left drag began; a negative X means no drag is in
        /// progress.
        /// </summary>
        Vector2 startDrag = new Vector2(-99, -99);

        /// <summary>
        /// Cached in the constructor; all selection changes go to this player.
        /// </summary>
        private readonly HPlayer humanPlayer;

        private KeyboardState currentKeyboardState;

        private GamePadState currentGamePadState;

        private MouseState currentMouseState;

        /// <summary>
        /// Scratch out target for model lookups; it holds whatever the last TryGetValue left.
        /// </summary>
        private GameModel gm;

        /// <summary>
        /// Scratch out target for asset lookups in SendCommand. TryGetValue sets it to null when
        /// the key is missing, and the loop checks for that.
        /// </summary>
        GameObject go;

        /// <summary>
        /// True while a left-button hold that began outside the minimap is in progress.
        /// </summary>
        bool selectionBox;

        /// <summary>
        /// Previous-frame states, compared with the current ones to detect presses and releases.
        /// </summary>
        private KeyboardState prevKeyboardState;

        private GamePadState prevGamePadState;

        private MouseState prevMouseState;

        #endregion Declarations

        #region Constructor

        public GameInputHandler(IRTSCamera _camcom, IDynamicTerrain _dynter,
            GraphicsDeviceManager _graphics, int _screenwidth, int _screenheight,
            GameGui _gui)
        {
            camcom = _camcom;
            dynter = _dynter;
            graphics = _graphics;
            screenHeight = _screenheight;
            screenWidth = _screenwidth;
            gui = _gui;

            // The cast needs the entry at CMDGateway.hpref to be an HPlayer, so PropsManager.Init
            // must have filled the player list before this runs.
            humanPlayer = (HPlayer)CMDGateway.players[CMDGateway.hpref];
        }

        #endregion Constructor

        #region Public Functions

        /// <summary>
        /// While the console menu is active nothing is polled and the previous states stay frozen.
        /// A button pressed during that time is seen as a new press if it is still held when
        /// polling resumes.
        /// </summary>
        public void HandleInput()
        {
            if (!ConsoleMenu.active)
            {
              currentKeyboardState = Keyboard.GetState();
              currentMouseState = Mouse.GetState();
              currentGamePadState = GamePad.GetState(Settings.pIndex);
              
              CheckKeyboard();
              CheckMouse();
              CheckGamepad();

              // The states are saved only after all checks have run, so each check compares this
              // frame with the last one.
              prevKeyboardState = currentKeyboardState;
              prevMouseState = currentMouseState;
              prevGamePadState = currentGamePadState;
            }  
        }

        /// <summary>
        /// B clears the selection. For a new A press: with nothing selected and the left trigger
        /// released, it picks the unit under the screen center. With the left trigger pulled, it
        /// box-selects the whole screen. Otherwise it sends an order to the screen center.
        /// </summary>
        private void CheckGamepad()
        {
            if (currentGamePadState.Buttons.B == ButtonState.Pressed
            && prevGamePadState.Buttons.B == ButtonState.Released)
            {
                DeselectAllUnits();
            }
            if (humanPlayer.NumOfSelectedUnits == 0 && currentGamePadState.Triggers.Left == 0 && currentGamePadState.Buttons.A == ButtonState.Pressed
            && prevGamePadState.Buttons.A == ButtonState.Released)
            {
                // Integer division gives the center; on a 1280 by 720 screen the ray goes through
                // (640, 360).
                SelectSingleUnit(MathUtils.CalculateCursorRay(graphics.GraphicsDevice, camcom.getProjection,
                    camcom.getView, new Vector2(screenWidth / 2, screenHeight / 2)));
            }
            else if (currentGamePadState.Triggers.Left > 0 && currentGamePadState.Buttons.A == ButtonState.Pressed
             && prevGamePadState.Buttons.A == ButtonState.Released)
            {
                // A window from (0, 0) to the screen size selects every non-building local unit
                // that projects onto the screen.
                SelectUnitsInWindow(camcom, Vector2.Zero, new Vector2(screenWidth, screenHeight));
            }
            else if (currentGamePadState.Buttons.A == ButtonState.Pressed
            && prevGamePadState.Buttons.A == ButtonState.Released)
            {
                SendCommand(MathUtils.CalculateCursorRay(graphics.GraphicsDevice, camcom.getProjection,
                    camcom.getView, new Vector2(screenWidth /2, screenHeight /2)));
            }
        }

        void CheckMouse()
        {
            // This branch fires only when the button was down on both frames, so a drag is tracked
            // from the second frame of a hold. A press seen on one frame only never sets
            // selectionBox and selects nothing on release.
            if (currentMouseState.LeftButton == ButtonState.Pressed && prevMouseState.LeftButton == ButtonState.Pressed)
            {
                if (!gui.MiniMapClicked(currentMouseState.X, currentMouseState.Y))
                {
                    selectionBox = true;

                    if (startDrag.X < 0)
                    {
                        // On the first held frame of a drag, the anchor is recorded and the GUI
                        // box starts at zero size.
                        startDrag.X = currentMouseState.X;
                        startDrag.Y = currentMouseState.Y;

                        gui.selectionbox = true;

                        gui.startDrag.X = gui.stopDrag.X = currentMouseState.X;
                        gui.startDrag.Y = gui.stopDrag.Y = currentMouseState.Y;
                    }
                    else
                    {
                        // On later frames the anchor stays put and the box's far corner follows
                        // the cursor.
                        gui.startDrag.X = startDrag.X;
                        gui.startDrag.Y = startDrag.Y;
                        gui.stopDrag.X = currentMouseState.X;
                        gui.stopDrag.Y = currentMouseState.Y;
                    }

                }
            }
            //Left Button Up
            else if (currentMouseState.LeftButton == ButtonState.Released && prevMouseState.LeftButton == ButtonState.Pressed)
            {
                // Releasing over the minimap skips selection; the drag ends either way.
                if (selectionBox && !gui.MiniMapClicked(currentMouseState.X, currentMouseState.Y))
                {
                    // Compares the box area in pixels. A 20 by 6 drag (120) selects by window,
                    // while 50 by 2 (100) falls through to a single-unit pick at the release
                    // point.
                    if (Math.Abs(startDrag.X - currentMouseState.X) * Math.Abs(startDrag.Y - currentMouseState.Y) > 100)
                        SelectUnitsInWindow(camcom, startDrag,
                            new Vector2(currentMouseState.X, currentMouseState.Y));
                    else
                    {
                        // The time taken by the single-unit pick is printed to the console.
                        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                        SelectSingleUnit(MathUtils.CalculateCursorRay(graphics.GraphicsDevice, camcom.getProjection,
                            camcom.getView, new Vector2(currentMouseState.X, currentMouseState.Y)));
                        sw.Stop();
                        Console.WriteLine("SelectSingleUnit(...) : {0}", sw.Elapsed);
                    }
                }

                gui.selectionbox = selectionBox = false;
                // -9999 is negative, so the next held frame records a fresh anchor.
                startDrag.X = startDrag.Y = -9999;
            }
            //Right Button Down

            if (currentMouseState.RightButton == ButtonState.Pressed && prevMouseState.RightButton == ButtonState.Released)
            {
                // The right button acts on the press edge only, ordering the selected units toward
                // the cursor; the time taken is printed.
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                SendCommand(
                    MathUtils.CalculateCursorRay(graphics.GraphicsDevice, camcom.getProjection,
                        camcom.getView, new Vector2(currentMouseState.X, currentMouseState.Y)));
                sw.Stop();
                Console.WriteLine("SendCommand(...) : {0}", sw.Elapsed);
            }
        }

        /// <summary>
        /// Handles toggles on press edges. In the wire-rendering test &amp;&amp; binds tighter than
        /// ||, so a W press edge or a gamepad Y press edge each toggles it once.
        /// </summary>
        void CheckKeyboard()
        {
            //W -- switch from solid to wire rendering
            if (currentKeyboardState.IsKeyDown(Keys.W) && prevKeyboardState.IsKeyUp(Keys.W)
            || currentGamePadState.IsButtonDown(Buttons.Y) && prevGamePadState.IsButtonUp(Buttons.Y))
            {
                Settings.renderWire = !Settings.renderWire;
            }

            //Q -- shake camera
            if (currentKeyboardState.IsKeyDown(Keys.Q) && prevKeyboardState.IsKeyUp(Keys.Q))
            {
                camcom.CameraShake(0.8f, 3);
            }

            //Spacebar -- dump camera and target position in Console
            if (currentKeyboardState.IsKeyDown(Keys.Space)
                && prevKeyboardState.IsKeyUp(Keys.Space))
            {
                Console.WriteLine(camcom.getCameraPosition + "   " + camcom.getCameraFront);
            }

            //Left Control -- Activate Map Editor
            if (currentKeyboardState.IsKeyDown(Keys.LeftControl) && prevKeyboardState.IsKeyUp(Keys.LeftControl))
            {
                Editor.Active = !Editor.Active;
            }
        }

        #endregion Public Functions

        #region Private Functions

        void DeselectAllUnits()
        {
            // Passes null with the true flag, the same call SelectSingleUnit makes when its ray
            // hits no unit.
            humanPlayer.SetSelected(null, true);
        }

        #region Command Functions

        /*
        * Creates a Command depending on the Ray's first intersection with
        * COLLIDABLE objects (objects with non-zero bounding box) and terrain
        */
        void SendCommand(Ray cursorRay)
        {
            // Every decision below uses this terrain point rather than the ray itself, so an
            // object counts as hit only if the picked point lies inside its box.
            var clkPosition = dynter.PickTerrain(cursorRay);

            // First pass over the objects the human player has in objectsOfInterest; each names
            // its owner's player index and asset key. The first box containing the point turns the
            // click into an attack on that object.
            for (int i = 0; i < CMDGateway.players[CMDGateway.hpref].objectsOfInterest.Count; i++)
            {
                CMDGateway.players[CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].player]
                    .Assets.TryGetValue(CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].assetKey, out go);

                // An object whose asset is gone, or whose model has no collision box, can't be hit.
                if (go == null)
                    continue;
                RenderManager.models.TryGetValue(go.Gid, out gm);
                if (gm.CollisionBox == null)
                    continue;

                // The model's box is only offset by the object's position, with no rotation. For
                // example, Pos (10, 0, 20) and min (-2, 0, -2) give (8, 0, 18).
                cb.min = go.Pos + gm.CollisionBox.min;
                cb.max = go.Pos + gm.CollisionBox.max;

                if (cb.PointInside(clkPosition))
                {
                    Attack(go.Id);
                    return;
                }
            }

            // Second pass: a click inside one of the player's own assets issues no order at all.
            foreach (var asset in CMDGateway.players[CMDGateway.hpref].Assets)
            {
                RenderManager.models.TryGetValue(asset.Value.Gid, out gm);

                if (gm.CollisionBox == null)
                    continue;

                cb.min = asset.Value.Pos + gm.CollisionBox.min;
                cb.max = asset.Value.Pos + gm.CollisionBox.max;
               
                if(cb.PointInside(clkPosition))
                {
                    return;
                }
            }

            // Reached only when no box contained the point, so the click becomes a move.
            Move(clkPosition);
        }

        void Attack(int id)
        {
            // Queues one ATTACK per selected asset of the human player, pairing its Id with the
            // target id; buildings are not filtered here.
            foreach (var asset in CMDGateway.players[CMDGateway.hpref].Assets)
            {
                if(asset.Value.Selected)
                {
                    CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.ATTACK, 
                        asset.Value.Id, id));
                }
            }
        }

        /*
        * Creates a Move Command
        */
        void Move(Vector3 position)
        {
            var moveCommands = new List<MoveCommand>();
            bool clearQueue = true;

            // Holding Left Shift sends the moves with clearQueue false instead of true.
            if(currentKeyboardState.IsKeyDown(Keys.LeftShift))
            {
                clearQueue = false;
            }

            MovingType movingType;
            foreach (var asset in CMDGateway.players[CMDGateway.hpref].Assets)
            {
                // Buildings never get move orders. Helicopters use Linear and every other unit
                // uses PathSmooth. Each destination is the click's X and Z as a 2D point.
                if (asset.Value is Building)
                    continue;
                
                if (asset.Value.Selected)
                {
                    movingType = MovingType.PathSmooth;

                    if (asset.Value is HeliUnit)
                        movingType = MovingType.Linear;

                    moveCommands.Add((MoveCommand)MGResources.pool.GetComm(CommandType.MOVE,
                        asset.Value.Id, movingType, 
                        new Vector2(position.X, position.Z), clearQueue, true));
                }
            }

            // A single unit goes to the exact click point. With none selected, the loop below runs
            // zero times and nothing is queued.
            if (moveCommands.Count == 1)
            {
                CMDGateway.AddCommand(moveCommands[0]);
            }
            else
            {
                for (int i = 0; i < moveCommands.Count; i++)
                {
                    // The offset depends on the list index modulo 8, so index 8 gets the same
                    // offset as index 0. With a click at (100, 50), unit 0 goes to (108, 50), unit
                    // 1 to (92, 50), unit 5 to (92, 42) and unit 6 to (108, 42).
                    switch (i % 8)
                    {
                        case 0:
                            {
                                moveCommands[i].dst += new Vector2(8, 0);
                                break;
                            }
                        case 1:
                            {
                                moveCommands[i].dst -= new Vector2(8, 0);
                                break;
                            }
                        case 2:
                            {
                                moveCommands[i].dst += new Vector2(0, 8);
                                break;
                            }
                        case 3:
                            {
                                moveCommands[i].dst -= new Vector2(0, 8);
                                break;
                            }
                        case 4:
                            {
                                moveCommands[i].dst += new Vector2(8, 8);
                                break;
                            }
                        case 5:
                            {
                                moveCommands[i].dst -= new Vector2(8, 8);
                                break;
                            }
                        case 6:
                            {
                                moveCommands[i].dst += new Vector2(8, -8);
                                break;
                            }
                        case 7:
                            {
                                moveCommands[i].dst -= new Vector2(8, -8);
                                break;
                            }
                    }
                    CMDGateway.AddCommand(moveCommands[i]);
                }
            }
        }

        #endregion Command Functions

        #region Unit Selection Functions

        /*
        * SelectSingleUnit(..) uses input's Ray generating function CalculateCursorRay(..)
        * to create Ray from the cursor. This function continues to use BoundingSphere
        * rather than BoundingBox CheckRayIntersect(..) to create more free space between
        * the units.
        */
        void SelectSingleUnit(Ray cursorRay)
        {
            // Only the first player flagged Local is searched. The first of its assets whose
            // sphere the ray crosses is selected, in dictionary order rather than by distance. If
            // the ray misses all of them, the selection is cleared.
            for (var i = 0; i < CMDGateway.players.Count; i++)
            {
                if (CMDGateway.players[i].Local)
                {
                    foreach (var asset in CMDGateway.players[i].Assets)
                    {
                        RenderManager.models.TryGetValue(asset.Value.Gid, out gm);

                        bs.Center = asset.Value.Pos;

                        bs.Radius = gm.Radius;

                        if (cursorRay.Intersects(bs).HasValue)
                        {
                            humanPlayer.SetSelected(asset.Value, true);
                            return;
                        }
                    }

                    humanPlayer.SetSelected(null, true);
                    break;
                }
            }
        }

        /*
        * Selects VisibleObjects whose Vector3(X,Y,Z) after transformation from 
        * 3D to 2D is inRange(min,max), where min and max are constructed from 
        * STARTDRAG and STOPDRAG variables;
        */
        void SelectUnitsInWindow(IRTSCamera camcom, Vector2 startDrag, Vector2 stopDrag)
        {
            // Window selection replaces the old selection; each match is then added with the false
            // flag, unlike the single pick.
            DeselectAllUnits();
            // startDrag and stopDrag here are parameters that shadow the fields, so whatever
            // SafeSquare changes stays local. The range test below only passes when startDrag is
            // the smaller corner on both axes.
            MathUtils.SafeSquare(ref startDrag, ref stopDrag);

            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                if (CMDGateway.players[i].Local)
                {
                    foreach (var asset in CMDGateway.players[i].Assets)
                    {
                        if (asset.Value is Building)
                            continue;

                        // Projects the unit's world position to viewport pixels with an identity
                        // world matrix; only the X and Y of the result are tested.
                        var screenSpace = graphics.GraphicsDevice.Viewport.Project(asset.Value.Pos,
                                camcom.getProjection, camcom.getView,
                                Matrix.Identity);
                        if (screenSpace.X >= startDrag.X
                            && screenSpace.X <= stopDrag.X
                            && screenSpace.Y >= startDrag.Y
                            && screenSpace.Y <= stopDrag.Y)
                        {
                            humanPlayer.SetSelected(asset.Value, false);
                        }
                    }
                    // As in SelectSingleUnit, players after the first Local one are not searched.
                    break;
                }
            }
        }

        #endregion Unit Selection Functions

        #endregion Private Functions

        #region Extended functionality...

        /// <summary>
        /// Reports a held key or button from the last polled states with no edge test, so it stays
        /// true every frame while held.
        /// </summary>
        public bool IsPressed(Keys key, Buttons button)
        {
            return currentKeyboardState.IsKeyDown(key) ||
                    currentGamePadState.IsButtonDown(button);
        }

        #endregion
    }
}
