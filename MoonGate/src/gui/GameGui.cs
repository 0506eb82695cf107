/*
 * Draws the in-game overlay on top of the scene: a selection rectangle while dragging, a panel
 * with the selected units' gid and health, the minimap and a build version label. The constructor
 * stores the screen size, creates the minimap and reads the version once from the running
 * assembly. Init must run before Draw, because it creates the sprite batch and loads the fonts and
 * textures that Draw uses. Callers set the public startDrag, stopDrag and selectionbox fields to
 * control the rectangle.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MoonGate.components;
using MoonGate.system.Utils;

using MoonGate.system.resources;
using MoonGate.system;

using MoonGate.game;
using Moongate.game.players;

namespace MoonGate.gui
{
    class GameGui
    {
        private Vector2 screenSize;
        private MiniMap mmap;

        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        private SpriteFont gunplay;
        private SpriteFont debugFont;
        private Texture2D pixel;
        private Texture2D unitsInfo;

        /// <summary>
        /// Drag corners in screen pixels. DrawSelection passes both by ref to MathUtils.SafeSquare,
        /// so they can change during a draw.
        /// </summary>
        public Vector2 startDrag;
        public Vector2 stopDrag;

        private string version;
        public bool selectionbox;

        public GameGui(Vector2 screenSize)
        {
            this.screenSize = screenSize;
            mmap = new MiniMap(screenSize);
            // The version is read from the executing assembly once, so the label stays fixed for
            // the session.
            version = "Build "+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The terrain size and camera go only to the minimap. The graphics device is needed here
        /// to create the sprite batch.
        /// </summary>
        public void Init(Vector2 tsize, IRTSCamera camcom, GraphicsDeviceManager graphics)
        {            
            mmap.Init(tsize, camcom);

            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            spriteFont = MGResources.CreateFont("fonts/Console");
            debugFont = MGResources.CreateFont("fonts/Debug");
            pixel = MGResources.CreateTexture("textures/gui/selection");

            unitsInfo = MGResources.CreateTexture("textures/gui/unitinfo");
            gunplay = MGResources.CreateFont("fonts/Gunplay");
        }

        /// <summary>
        /// Hands the screen-coordinate hit test to the minimap.
        /// </summary>
        public bool MiniMapClicked(int x, int y)
        {
            return mmap.Clicked(x, y);
        }

        public void Draw()
        {
            // Every overlay part shares this one batch. Later draws appear on top, so the version
            // text is drawn last.
            spriteBatch.Begin();            

            if (selectionbox) DrawSelection();              
            DrawUnitInfo(spriteBatch);
            mmap.Draw(spriteBatch);
            
            // The label sits at a fixed x of 900 and does not depend on screenSize.
            spriteBatch.DrawString(spriteFont, version, new Vector2(900, 10), Color.Black);
            spriteBatch.End();
        }

        private void DrawSelection()
        {
            // With debug output on, this prints the drag corners as they were before SafeSquare
            // runs.
            if (Settings.debugOutput)
            {
                spriteBatch.DrawString(spriteFont, "From " + startDrag + " To " + stopDrag, new Vector2(30, 80), Color.Black);
            }

            // SafeSquare gets both corners by ref before the edges are measured from them. Each
            // edge stretches the selection texture: a scale of (width, 1) gives a one-pixel
            // horizontal line, and (1, height) a vertical one. For corners (100,50) and (300,200),
            // the top edge starts at (100,50) with scale (200,1), and the right edge starts at
            // (300,50) with scale (1,150).
            MathUtils.SafeSquare(ref startDrag, ref stopDrag);

            //Horizontal top
            spriteBatch.Draw(pixel, startDrag, null, Color.White, 0, Vector2.Zero, new Vector2((stopDrag.X - startDrag.X), 1), SpriteEffects.None, 0);

            //Vertical left
            spriteBatch.Draw(pixel, startDrag, null, Color.White, 0, Vector2.Zero, new Vector2(1, (stopDrag.Y - startDrag.Y)), SpriteEffects.None, 0);
            //Vertical right
            spriteBatch.Draw(pixel, new Vector2(startDrag.X + (stopDrag.X-startDrag.X),startDrag.Y), null, Color.White, 0, Vector2.Zero, new Vector2(1, (stopDrag.Y - startDrag.Y)), SpriteEffects.None, 0);

            //Horizontal bot
            spriteBatch.Draw(pixel, new Vector2(startDrag.X, startDrag.Y + (stopDrag.Y - startDrag.Y)), null, Color.White, 0, Vector2.Zero, new Vector2((stopDrag.X - startDrag.X), 1), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Casts the entry at CMDGateway.hpref in CMDGateway.players to HPlayer, so that entry must
        /// be an HPlayer. It lists at most the first six selected units.
        /// </summary>
        private void DrawUnitInfo(SpriteBatch spriteBatch)
        {
            HPlayer p = (HPlayer)CMDGateway.players[CMDGateway.hpref];

            // Nothing is drawn when no unit is selected.
            if (p.NumOfSelectedUnits == 0)
                return;

            // The panel background is placed 100 px above the bottom edge, so every row below
            // follows the screen height.
            spriteBatch.Draw(unitsInfo, new Vector2(150, screenSize.Y-100), Color.White);        

            // A single unit gets one row 60 px above the bottom. With more units, the list uses
            // three rows at 80, 60 and 40 px above the bottom, in two columns.
            if (p.NumOfSelectedUnits == 1)
            {
                spriteBatch.DrawString(gunplay, p.selectedUnits[0].Gid, new Vector2(180, screenSize.Y-60), Color.White);
                // Health is multiplied by 100 and truncated, so it is read as a fraction: 0.756
                // shows as "HP 75 %".
                spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[0].Health*100) + " %", new Vector2(260, screenSize.Y-60), Color.Tan);
            }
            else
            {
                if (p.NumOfSelectedUnits > 0)
                {
                    spriteBatch.DrawString(gunplay, p.selectedUnits[0].Gid, new Vector2(170, screenSize.Y - 80), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[0].Health * 100) + " %", new Vector2(250, screenSize.Y - 80), Color.Tan);
                }
                // Each guard adds the next unit only if that many are selected. For example, four
                // selected units fill the first column and the top row of the second.
                if (p.NumOfSelectedUnits > 1)
                {
                    spriteBatch.DrawString(gunplay, p.selectedUnits[1].Gid, new Vector2(170, screenSize.Y - 60), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[1].Health * 100) + " %", new Vector2(250, screenSize.Y - 60), Color.Tan);
                }
                if (p.NumOfSelectedUnits > 2)
                {
                    spriteBatch.DrawString(gunplay, p.selectedUnits[2].Gid, new Vector2(170, screenSize.Y - 40), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[2].Health * 100) + " %", new Vector2(250, screenSize.Y - 40), Color.Tan);
                }
                if (p.NumOfSelectedUnits > 3)
                {
                    // Units four to six fill the second column, with names at x=340 and health at
                    // x=420.
                    spriteBatch.DrawString(gunplay, p.selectedUnits[3].Gid, new Vector2(340, screenSize.Y - 80), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[3].Health * 100) + " %", new Vector2(420, screenSize.Y - 80), Color.Tan);
                }
                if (p.NumOfSelectedUnits > 4)
                {
                    spriteBatch.DrawString(gunplay, p.selectedUnits[4].Gid, new Vector2(340, screenSize.Y - 60), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[4].Health * 100) + " %", new Vector2(420, screenSize.Y - 60), Color.Tan);
                }
                if (p.NumOfSelectedUnits > 5)
                {
                    spriteBatch.DrawString(gunplay, p.selectedUnits[5].Gid, new Vector2(340, screenSize.Y - 40), Color.White);
                    spriteBatch.DrawString(gunplay, "HP " + (int)(p.selectedUnits[5].Health * 100) + " %", new Vector2(420, screenSize.Y - 40), Color.Tan);                    
                }
            }

        }

    }
}
