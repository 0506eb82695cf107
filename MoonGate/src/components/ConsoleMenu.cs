/*
 * Runs an in-game debug console that the tilde key opens and closes. Each Update reads the
 * keyboard and appends newly pressed letters, digits and spaces to the command text. On Enter the
 * command is logged and matched against a fixed set of keywords that flip static Settings flags,
 * list the commands, rebuild units or exit the game. Draw works only while the console is open: it
 * copies the current back buffer to a texture, redraws it with the top band tinted gray, then
 * writes the input line and the log over that band. The open state is a static field, so every
 * instance shares it and other code can read it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system;
using MoonGate.system.resources;
using Microsoft.Xna.Framework.Input;
using MoonGate.game;

namespace MoonGate.components
{
    public class ConsoleMenu : DrawableGameComponent
    {
        /// <summary>
        /// Receives a copy of the back buffer on each frame the console is open. It is sized to the
        /// viewport in LoadContent, so LoadContent must run before Draw.
        /// </summary>
        private ResolveTexture2D texture;
        /// <summary>
        /// Text typed since the last Enter. Closing the console does not clear it, so it reappears
        /// when the console is reopened.
        /// </summary>
        private string command = "";
        private string prefix = ">";
        private string line = "------------\n";
        private string logPrefix = "--> ";
        /// <summary>
        /// Greeting that Initialize puts in the log. It also replaces the whole log whenever the
        /// console is closed.
        /// </summary>
        private string message = "Type HELP to begin";
        /// <summary>
        /// Holds only the most recently executed command; pressing Up copies it back, which gives
        /// one level of recall.
        /// </summary>
        private string lastCommand = "";

        private SpriteBatch batch;
        private SpriteFont font;
        public static bool active = false;

        private int width;
        private int height;

        /// <summary>
        /// Previous and current keyboard snapshots. A key counts as pressed only on the frame it
        /// goes from up to down, so holding a key types it once.
        /// </summary>
        private KeyboardState currKey;
        private KeyboardState prevKey;

        private List<String> log = new List<String>();

        //list of keys we want to interpret
        private Keys[] keys = {
            Keys.A,Keys.B,Keys.C,Keys.D,Keys.E,
            Keys.F,Keys.G,Keys.H,Keys.I,Keys.J,
            Keys.K,Keys.L,Keys.M,Keys.N,Keys.O,
            Keys.P,Keys.Q,Keys.R,Keys.S,Keys.T,
            Keys.U,Keys.V,Keys.W,Keys.X,Keys.Y,
            Keys.Z
        };
        /// <summary>
        /// Indexed in parallel with numPadNums, so the index of a matched key is the digit it
        /// types.
        /// </summary>
        private Keys[] topRowNums = {
            Keys.D0,Keys.D1,Keys.D2,Keys.D3,Keys.D4,
            Keys.D5,Keys.D6,Keys.D7,Keys.D8,Keys.D9
        };
        private Keys[] numPadNums = {
            Keys.NumPad0,Keys.NumPad1,Keys.NumPad2,Keys.NumPad3,Keys.NumPad4,
            Keys.NumPad5,Keys.NumPad6,Keys.NumPad7,Keys.NumPad8,Keys.NumPad9
        };
        //constructor and gamecomponent setups
        public ConsoleMenu(Game game)
            : base(game)
        { }
        //Initialize
        public override void Initialize()
        {
            log.Add(message);
            base.Initialize();
        }
        //Called to Load Content and Create SpriteBatch/SpriteFont
        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            font = MGResources.CreateFont("Fonts/Console");
            texture = new ResolveTexture2D(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 1, GraphicsDevice.DisplayMode.Format);

            width = GraphicsDevice.Viewport.Width;
            // Bottom edge of the console band: half the viewport height less 100, for example 200
            // for a 600-pixel viewport.
            height = GraphicsDevice.Viewport.Height / 2 -100 ;

            base.LoadContent();
        }
        //Update. Gets new KeyboardState from the system and checks the input
        public override void Update(GameTime gameTime)
        {
            CheckInput();
			base.Update(gameTime);
        }
        //Draw
        public override void Draw(GameTime gameTime)
        {
            if (active)
            {
                // Copies what has been drawn to the back buffer so far this frame, so the console
                // can be composed over it.
                GraphicsDevice.ResolveBackBuffer(texture);
                batch.Begin();
                 
                batch.Draw(texture, new Rectangle(0, 0, width, GraphicsDevice.Viewport.Height), Color.White);                  //Draw Parts of the screen that the Menu CANNOT have an opacity on.
                // Redraws only the console band from the same copy, tinted gray so the text stays
                // readable. It must follow the full-screen draw, or that draw would cover it.
                batch.Draw(texture, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height), Color.Gray);        //Draw Rect for this objects bounds
                // The separator string ends in a newline. The separator sits at height minus two
                // line heights minus 4, and the prompt with the typed command sits one line below
                // it, for example at 156 and 176 for a 200-pixel band with 20-pixel lines.
                batch.DrawString(font, line + prefix + command,
                                         new Vector2(10, (height) - font.MeasureString(prefix).Y * 2 - 4), Color.White);

                // Entry i is drawn at (height - 34) + i*lineHeight - count*lineHeight, so older
                // entries stack upward above the newest. With height 200, 20-pixel lines and 3
                // entries, they land at 106, 126 and 146.
                for (int i = 0; i < log.Count; i++)
                    batch.DrawString(font, log[i], new Vector2(10, (height - 34) - (font.MeasureString(prefix).Y * -i) - font.MeasureString(prefix).Y * log.Count), Color.Silver);
                //Tell the Render we are Done drawing
                batch.End();
            }
            base.Draw(gameTime);
        }
        //Check the input to see where to put the written character
        /// <summary>
        /// Checks the current recorded keyboard events and converts them 
        /// into printable commands and checks if the command has input enter
        /// </summary>
        private void CheckInput()
        {
            // Runs every frame even while the console is closed, so the tilde edge check and the
            // first keys after opening compare against the previous frame's state.
            prevKey = currKey;
            currKey = Keyboard.GetState();
            if (currKey.IsKeyDown(Keys.OemTilde) && prevKey.IsKeyUp(Keys.OemTilde))
            {
                // Closing resets the log to the greeting but keeps the typed command.
                active = !active;
                if (!active)
                {
                    log.Clear();
                    log.Add(message);
                }
            }
            //if menu is active ;)
            if (active)
            {
                //check keys
                for (int i = 0; i < keys.Length; i++)
                {
                    if (currKey.IsKeyDown(keys[i]) && prevKey.IsKeyUp(keys[i]))
                    {
                        // The enum name of a letter key is its capital letter, for example Keys.A
                        // gives "A".
                        string letter = keys[i].ToString();            //this is done because .net 2 compatibility
                        // Lowercased unless either Shift key is held.
                        if (currKey.IsKeyUp( Keys.LeftShift) && currKey.IsKeyUp(Keys.RightShift))
                            letter = letter.ToLower();

                        command += letter;
                    }
                }
                //check numkeys
                for (int i = 0; i < topRowNums.Length; i++)
                {
                    // Pressing the same digit on the top row and the numpad in one frame adds the
                    // digit only once.
                    if ((currKey.IsKeyDown(topRowNums[i]) && prevKey.IsKeyUp(topRowNums[i]) ) ||
                        (currKey.IsKeyDown(numPadNums[i]) && prevKey.IsKeyUp(numPadNums[i]) )) {
                        command += i.ToString();
                    }
                }
                //check special keys
                if (currKey.IsKeyDown(Keys.Space) && prevKey.IsKeyUp(Keys.Space))
                    if (command != "" && command[command.Length - 1].ToString() != " ") //attempt to fix the output so space doesnt appear double
                        command += " ";
                // Backspace drops the last character and does nothing on empty text.
                if (currKey.IsKeyDown(Keys.Back) && prevKey.IsKeyUp(Keys.Back))
                    if (command != "" && command != prefix)
                        command = command.Remove(command.Length - 1, 1);
                // Replaces whatever is typed with the last executed command.
                if (currKey.IsKeyDown(Keys.Up) && prevKey.IsKeyUp(Keys.Up))
                    command = lastCommand;
                // Empty text is ignored. Otherwise a blank line and the command are logged before
                // ExecuteCommand appends any output, and then the input is cleared.
                if (currKey.IsKeyDown(Keys.Enter) && prevKey.IsKeyUp(Keys.Enter))
                    if (command != "")
                    {
                        lastCommand = command;
                        log.Add("");
                        log.Add(lastCommand);
                        ExecuteCommand();
                        command = "";
                    }
            }            
        }
        //Execute a possible command on the stack
        private void ExecuteCommand()
        {
            // Each check compares case-insensitively, so lowercase typing such as "renderelev 1"
            // matches. The text must both start and end with the keyword, so "help me" does not
            // match. The first matching branch wins, and unmatched text logs an error line.
            if (command.StartsWith("Help", true, null) &&
                command.EndsWith("Help", true, null))
            {
                // HELP only points to COMMANDS, which prints the list below.
                log.Add(logPrefix + "COMMANDS - Displays a list of commands");
            }
            else if (command.StartsWith("Commands", true, null) &&
                command.EndsWith("Commands", true, null))
            {
                log.Add(logPrefix + "renderElev            [0/1] - Show terrain elevation info");
                log.Add(logPrefix + "renderWire            [0/1] - Render scene with wireframe");
                log.Add(logPrefix + "renderBounding        [0/1] - Render bounding spheres");
                log.Add(logPrefix + "debugOutput           [0/1] - Render debugging texts");
                log.Add(logPrefix + "renderAllGOs          [0/1] - Turn on/off LOS for Game Objects");
                log.Add(logPrefix + "renderTerrainDebug    [0/1] - Turn on/off Terrain patches and bboxes");
                log.Add(logPrefix + "reset                       - Reloads units");
                log.Add(logPrefix + "QUIT - Exits the program");
            }
            else if (command.StartsWith("renderElev 1", true, null) &&
                command.EndsWith("renderElev 1", true, null))
                Settings.renderElev = true;
            else if (command.StartsWith("renderElev 0", true, null) &&
                command.EndsWith("renderElev 0", true, null))
                Settings.renderElev = false;
            else if (command.StartsWith("renderWire 1", true, null) &&
                command.EndsWith("renderWire 1", true, null))
                Settings.renderWire = true;
            else if (command.StartsWith("renderWire 0", true, null) &&
                command.EndsWith("renderWire 0", true, null))
                Settings.renderWire = false;
            else if (command.StartsWith("renderBounding 1", true, null) &&
                command.EndsWith("renderBounding 1", true, null))
                Settings.renderBounding = true;
            else if (command.StartsWith("renderBounding 0", true, null) &&
                command.EndsWith("renderBounding 0", true, null))
                Settings.renderBounding = false;
            else if (command.StartsWith("debugOutput 1", true, null) &&
                command.EndsWith("debugOutput 1", true, null))
                Settings.debugOutput = true;
            else if (command.StartsWith("debugOutput 0", true, null) &&
                command.EndsWith("debugOutput 0", true, null))
                Settings.debugOutput = false;
            else if (command.StartsWith("renderAllGOs 1", true, null) &&
                command.EndsWith("renderAllGOs 1", true, null))
                Settings.renderAllGOs = true;
            else if (command.StartsWith("renderAllGOs 0", true, null) &&
                command.EndsWith("renderAllGOs 0", true, null))
                Settings.renderAllGOs = false;
            else if (command.StartsWith("renderTerrainDebug 1", true, null) &&
                command.EndsWith("renderTerrainDebug 1", true, null))
                Settings.renderTerrainDebug = true;
            else if (command.StartsWith("renderTerrainDebug 0", true, null) &&
                command.EndsWith("renderTerrainDebug 0", true, null))
                Settings.renderTerrainDebug = false;
            else if (command.StartsWith("reset", true, null) &&
                command.EndsWith("reset", true, null))
                Reset();
            else if (command.StartsWith("Quit", true, null) &&
                command.EndsWith("Quit", true, null))
                this.Game.Exit();
            else
                log.Add(logPrefix + "Command does not exist");
        }
        /// <summary>
        /// When the user wants to reset, we need to delete all the objects of every player.
        /// Then, we can build the objects of the map again
        /// </summary>
       private void Reset()
        {
            // Adds a DAMAGE command of 9999 to the gateway for every asset of every player, taking
            // each command from the shared pool. Only after all of these are added are the
            // BuildCommands for the map's placed objects added.
            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                foreach (KeyValuePair<int, Moongate.game.objects.GameObject> pair in CMDGateway.players[i].Assets)
                {
                    CMDGateway.AddCommand(MGResources.pool.GetComm(MoonGate.game.CommandType.DAMAGE, 0, pair.Key, 9999));
                }
            }
            //build new description
            Moongate.game.maps.MapDefinition mapDef = new Moongate.game.maps.MapDefinition();
            // mapDef is passed by ref, so LoadFile can replace it with the loaded definition.
            IOManager.LoadFile(Settings.pathMap, ref mapDef);
            foreach (Moongate.game.maps.MapPlayerObject o in mapDef.objects)
            {
                // Each BuildCommand carries the object's player ID, GID, position and rotation as
                // read from the map file.
                CMDGateway.AddCommand(new MoonGate.game.BuildCommand(o.pid, o.gid, o.pos, o.rot));
            }
        }
    }
}
