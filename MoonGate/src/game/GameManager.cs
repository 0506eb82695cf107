/*
 * Sets up and drives one loaded level. Initialize points Settings at the level's map files and
 * registers the camera, terrain, FPS, quad, particle and console components. LoadContent then
 * builds the terrain, GUI, command gateway, path finder, editor and props, in an order where each
 * step reads what earlier steps produced. Each Update rebuilds, for every player, the list of
 * other players' assets standing on cells that player sees; unit updates and the human player's
 * Draw pass both read those lists. Escape saves the map and environment, prints timing averages
 * and exits.
 */
namespace Moongate.game
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Moongate.game.maps;
    using Moongate.game.objects;
    using Moongate.game.objects.bullets;
    using Moongate.game.players;
    using Moongate.system.pathfinder;
    using MoonGate;
    using MoonGate.components;
    using MoonGate.editor;
    using MoonGate.game;
    using MoonGate.game.input;
    using MoonGate.gui;
    using MoonGate.system;
    using MoonGate.system.audio;
    using MoonGate.system.particles;
    using MoonGate.system.resources;
    using MoonGate.system.Utils;
    using Lotus.Threading;

    /// <summary>
    /// Must be used as Initialize, then LoadContent, then repeated Update and Draw, because
    /// LoadContent works on the camera, terrain and quad renderer that Initialize creates.
    /// </summary>
    class GameManager
    {
        private MoonGateGame game;
        private GraphicsDeviceManager graphics;
        private IRTSCamera camcom;
        private IDynamicTerrain dynter;

        /// <summary>
        /// Level triggers; checked only when a unit crosses into a new visibility-map cell, and
        /// advanced once per Update.
        /// </summary>
        private Triggers myTriggers = new Triggers();
        /// <summary>
        /// Set in LoadContent to half the visibility map's width plus one. It is used both as the
        /// divisor from world units to cells and as the offset that moves the world origin to the
        /// map centre.
        /// </summary>
        private float size = 0.0f;

        public GameManager(MoonGateGame game)
        {
            this.game = game;
            this.graphics = game.graphics;
        }

        private RTSCameraComponent camera;
        private DynamicTerrain terrain;
        private QuadRendererComponent quadRenderer;
        private GameGui gui;
        private GameInputHandler inputHandler;


        public void Initialize(string levelName)
        {
            // Both paths point into the level's own folder under Content/maps, so each level needs
            // its map.dat and terrainTex.dat there.
            Settings.pathMap = "Content/maps/"+levelName+"/map.dat";
            Settings.pathTerrainColor = "Content/maps/"+levelName+"/terrainTex.dat";

            String[] textureList = new String[4];
            String[] textureListSplat = new String[4];

            // The two arrays are index-aligned: entry n of textureListSplat is the normal map for
            // entry n of textureList, and both are handed to the terrain together.
            textureList[0] = "textures/terrain/Dirt";
            textureList[1] = "textures/terrain/Grass";
            textureList[2] = "textures/terrain/Rock";
            textureList[3] = "textures/terrain/Snow2";

            textureListSplat[0] = "textures/terrain/DirtNormal";
            textureListSplat[1] = "textures/terrain/GrassNormal";
            textureListSplat[2] = "textures/terrain/RockNormal";
            textureListSplat[3] = "textures/terrain/Snow2Normal";

            // Content-relative asset name of the height map, without the Content/ prefix the two
            // Settings paths carry.
            string hf = "maps/"+levelName+"/heightMap";

            camera = new RTSCameraComponent(game);
            camcom = camera;

            game.Components.Add(camera);

            // height map
            terrain = new DynamicTerrain(game, camcom, textureList, textureListSplat, hf, "shaders/BumpMapTerrain");
            terrain.Position = Vector3.Zero;
            terrain.LightPosition = new Vector3(0, 50, -10);
            terrain.DrawOrder = 0;
            // dynter is the same terrain object seen through IDynamicTerrain, and everything after
            // Initialize works through it.
            dynter = terrain;

            game.Components.Add(terrain);

            game.Components.Add(new FPSCounterComponent(game));
            quadRenderer = new QuadRendererComponent(game);
            game.Components.Add(quadRenderer);

            // Only the explosion system is created here; the trail system added next is whatever
            // ParticleManager already holds.
            ParticleManager.explosion = new ParticleSystem(game, game.Content, "ExplosionSettings");

            game.Components.Add(ParticleManager.trail);
            game.Components.Add(ParticleManager.explosion);

            game.Components.Add(new ConsoleMenu(game));

            MGResources.Init(game.Content, graphics);
        }

        public void LoadContent()
        {
            // Each timed step starts a fresh Stopwatch and writes its elapsed time to the console.
            Stopwatch stopWatch = Stopwatch.StartNew();
            BillboardManager.Init(graphics, quadRenderer);
            stopWatch.Stop();
            Console.WriteLine("BillboardManager.Init : {0}", stopWatch.Elapsed);
            LineManager.Init(graphics.GraphicsDevice);
            BoundingSphereRenderer.InitializeGraphics(graphics.GraphicsDevice, 15);

            stopWatch = Stopwatch.StartNew();
            GameSound.Init();
            stopWatch.Stop();
            Console.WriteLine("GameSound.Init : {0}", stopWatch.Elapsed);

            stopWatch = Stopwatch.StartNew();
            IOManager.Init();
            stopWatch.Stop();
            Console.WriteLine("IOManager.Init : {0}", stopWatch.Elapsed);

            // The terrain must be built before gui.Init, which reads its size. It must also be
            // built before the gateway, path finder, editor and props receive it.
            dynter.BuildTerrain();

            stopWatch = Stopwatch.StartNew();
            gui = new GameGui(new Vector2(Settings.screenWidth, Settings.screenHeight));
            gui.Init(dynter.getTerrainSize(), camcom, graphics);
            stopWatch.Stop();
            Console.WriteLine("gui.Init : {0}", stopWatch.Elapsed);

            // CMDGateway.Init has to run before PathFindManager.Init, which takes
            // CMDGateway.pathMap. It must also run before size is derived from player 0's
            // visibility map.
            CMDGateway.Init(graphics, dynter, camcom);

            stopWatch = Stopwatch.StartNew();
            PathFindManager.Init(dynter, CMDGateway.pathMap, Settings.aStarDivision, 8);
            stopWatch.Stop();
            Console.WriteLine("PathFindManager.Init : {0}", stopWatch.Elapsed);

            Editor.Init(camcom, dynter, graphics);

            stopWatch = Stopwatch.StartNew();
            PropsManager.Init(dynter);
            stopWatch.Stop();
            Console.WriteLine("PropsManager.Init : {0}", stopWatch.Elapsed);

            inputHandler = new GameInputHandler(camcom, dynter, graphics, Settings.screenWidth, Settings.screenHeight, gui);

            // GetUpperBound(0) is the last index, and integer division happens before the +1. For
            // a 128-wide map this gives 127/2 + 1 = 64. It needs at least one player to exist
            // after CMDGateway.Init.
            size = CMDGateway.players[0].visibilityMap.GetUpperBound(0)/2 +1;
            GameSound.Play(SoundTrack.Music01);
        }

        /// <summary>
        /// Reused cell-coordinate buffers, overwritten for every asset in UpdateGameObjects instead
        /// of being allocated per asset.
        /// </summary>
        private Vector2 oldPosTranslated = Vector2.Zero;
        private Vector2 newPosTranslated = Vector2.Zero;

        /// <summary>
        /// Order matters here. Input and AI act first, and visibility lists are cleared and rebuilt
        /// before any asset update reads them. CMDGateway.Flush runs last, after every system has
        /// run this frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            HandleInput();

            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                if (CMDGateway.players[i] is AIPlayer)
                {
                    ((AIPlayer)CMDGateway.players[i]).UpdateAI(gameTime);
                }
            }

            // jesli jakis player przestal widziec obiekt to ten obiekt
            // nie bedzie dodany do renderingu - czyszczenie tablic
            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                CMDGateway.players[i].objectsOfInterest.Clear();
            }

            // szukanie unitow, ktore sa w zasiegu kazdego gracza - przez co dany
            // gracz jest w stanie zobaczyc unita i dorzucenie go do render-listy
            UpdateGameObjects();
            UpdateUnits(gameTime);
            myTriggers.Update(gameTime);
            BulletManager.Update(gameTime);
            // Props receive only the human player's list, selected by CMDGateway.hpref.
            PropsManager.Update(gameTime, CMDGateway.players[CMDGateway.hpref].objectsOfInterest);
            GameSound.Update();
            Editor.Update(gameTime);
            CMDGateway.Flush(gameTime);
        }

        /// <summary>
        /// Shared out target for the TryGetValue lookup in Draw.
        /// </summary>
        private GameObject go;

        /// <summary>
        /// Maps each asset of each player to a visibility-map cell. It adds VisibleObject(owner
        /// index, asset key) to every other player whose OnTile value for that cell is above zero.
        /// An asset can thus land in several players' lists, but never in its owner's.
        /// </summary>
        private void UpdateGameObjects()
        {
            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                foreach (KeyValuePair<int, GameObject> obj in CMDGateway.players[i].Assets)
                {
                    if (obj.Value is Unit)
                    {
                        // odpowiednia przepustowosc - update
                        oldPosTranslated.X = (int)(size + ((Unit)obj.Value).PositionPrevious.X/size);
                        oldPosTranslated.Y = (int)(size + ((Unit)obj.Value).PositionPrevious.Y/size);
                        newPosTranslated.X = (int)(size + ((Unit)obj.Value).PositionCurrent.X/size);
                        newPosTranslated.Y = (int)(size + ((Unit)obj.Value).PositionCurrent.Y/size);

                        // Moves this unit's line-of-sight footprint in its owner's map from the
                        // previous cell to the current one, using the asset's LOS value.
                        CMDGateway.players[i].SetLocalLOS(oldPosTranslated, newPosTranslated, obj.Value.LOS);

                        // Triggers are checked only on the frame a unit changes cell, not while it
                        // stays inside one.
                        if (newPosTranslated != oldPosTranslated)
                        {
                            myTriggers.Check(newPosTranslated, obj.Value.Pos);
                        }
                    }
                    else if (obj.Value is Building)
                    {
                        // Only the current cell is computed here, from Pos.X and Pos.Z, whereas
                        // units use the X and Y of their position vectors.
                        newPosTranslated.X = (int) (size + obj.Value.Pos.X/size);
                        newPosTranslated.Y = (int) (size + obj.Value.Pos.Z/size);
                    }

                    for (int j = 0; j < CMDGateway.players.Count; j++)
                    {
                        // OnTile takes row then column, hence Y before X.
                        if (j != i &&
                            (
                                CMDGateway.players[j].OnTile(newPosTranslated.Y, newPosTranslated.X) >
                                0
                                )
                            )
                        {
                            CMDGateway.players[j].objectsOfInterest.Add(new VisibleObject(i, obj.Key));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every asset updates with its own owner's objectsOfInterest, which UpdateGameObjects has
        /// just filled. Each call's duration is appended to Settings.unitU for the average printed
        /// on exit.
        /// </summary>
        private void UpdateUnits(GameTime gameTime)
        {
            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                foreach (KeyValuePair<int, GameObject> obj in CMDGateway.players[i].Assets)
                {
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    obj.Value.Update(gameTime, dynter, CMDGateway.players[i].objectsOfInterest);
                    stopWatch.Stop();
                    Settings.unitU.Add(stopWatch.Elapsed);
                }
            }
        }



        public void Draw(GameTime gameTime)
        {
            // Opaque state is set for the terrain and models, which are drawn before props,
            // bullets, billboards, particles and the GUI.
            this.game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.game.GraphicsDevice.RenderState.DepthBufferEnable = true;

            // draw map
            dynter.Draw();

            LineManager.Render(camcom.getView, camcom.getProjection);

            // draw game objects
            if (Settings.renderAllGOs)
            {
                // jesli chcemy wygenerowac obraz do roznicowania wizualizacji LOS
                for (int i = 0; i < CMDGateway.players.Count; i++)
                {
                    // Team colour is a single RenderManager setting, so it is set before each
                    // player's batch of assets is submitted.
                    RenderManager.TeamColor = CMDGateway.players[i].TeamColor.ToVector3();
                    foreach (var obj in CMDGateway.players[i].Assets)
                    {
                        RenderManager.AddToRender(obj.Value);
                    }
                }
            } else
            {
                RenderManager.TeamColor = CMDGateway.players[CMDGateway.hpref].TeamColor.ToVector3();
                // rysowanie tego co HUMAN player posiada plus to co widzi
                foreach (var obj in CMDGateway.players[CMDGateway.hpref].Assets)
                {
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    RenderManager.AddToRender(obj.Value);
                    stopWatch.Stop();
                    Settings.unitD.Add(stopWatch.Elapsed);
                }

                // Each entry names the owning player by index and the asset by key, and the asset
                // is looked up again. If the key is no longer in Assets, TryGetValue leaves go
                // null and the entry is skipped.
                for (int i = 0; i < CMDGateway.players[CMDGateway.hpref].objectsOfInterest.Count; i++)
                {
                    RenderManager.TeamColor = CMDGateway.players[CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].player].TeamColor.ToVector3();
                    CMDGateway.players[CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].player].Assets.TryGetValue(CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].assetKey, out go);
                    if (go != null)
                        RenderManager.AddToRender(go);
                }
            }

            PropsManager.Draw();
            BulletManager.Draw();

            // rendering billboard for every unit
            BillboardManager.Draw(graphics, camcom);

            ParticleManager.Update(camcom, gameTime);

            Editor.Draw();
                
            // The in-game GUI is not drawn while the editor is active.
            if (!Editor.Active)
            {
                // 2D interface render post camera!
                gui.Draw();
            }
        }

        /// <summary>
        /// Input goes to either the game input handler or the editor, never both. The Escape check
        /// afterwards always asks inputHandler, even in editor mode.
        /// </summary>
        private void HandleInput()
        {
            if (!Editor.Active)
            {
                inputHandler.HandleInput();
            }
            else
            {
                Editor.HandleInput();
            }

            // Acts only while the window is active. Resources and render data are disposed, and
            // the environment and map are saved. The averages of Settings.unitU and unitD are then
            // printed and the game exits.
            if (game.IsActive && inputHandler.IsPressed(Keys.Escape, Buttons.Back))
            {
                MGResources.Dispose();
                RenderManager.Dispose();
                dynter.SaveEnvironment();
                Editor.SaveMap();
                TimeSpan ts = TimeSpan.Zero;
                foreach (var t in Settings.unitU)
                {
                    ts += t;
                }
                Console.WriteLine("Settings Update "+ (ts.TotalMilliseconds / Settings.unitU.Count));
                ts = TimeSpan.Zero;
                foreach (var t in Settings.unitD)
                {
                    ts += t;
                }
                Console.WriteLine("Settings Draw"+(ts.TotalMilliseconds/ Settings.unitD.Count));
                game.Exit();
            }
        }
    }
}
