using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Moongate.game;
using MoonGate.system;
using MoonGate.system.Utils;

namespace MoonGate
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class MoonGateGame : Game
    {
        public GraphicsDeviceManager graphics;
        GameManager gameManager;

        //Threading
        private Thread loadingContentThread;

        // This is to draw the "Loading" string
        SpriteBatch spriteBatch;
        SpriteFont statusFont;
        Texture2D loading;

        public MoonGateGame()
        {
            // The GamerServicesComponent is needed for Guide calls such as the storage selector in
            // IOManager.Init.
            this.Components.Add(new GamerServicesComponent(this));

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Settings.screenWidth;
            graphics.PreferredBackBufferHeight = Settings.screenHeight;

            // Vsync is off and so is the fixed time step, so updates run as fast as possible and
            // all timing has to come from elapsed time.
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.IsFullScreen = false;

            // First, get the current device formats
            graphics.PreferredDepthStencilFormat = GraphicUtils.SelectStencilMode();

            // After that, lets try to catch anymode, depth, and aa issues
            graphics.PreparingDeviceSettings +=
                new System.EventHandler<PreparingDeviceSettingsEventArgs>(
                    GraphicUtils.graphics_PreparingNVPerfSettings);

            // Lets now apply the msaa quality
            // Not needed to add in prepare device event because antialias modes will
            // be the same within the card due that I catch all graphic exceptions
            if (Settings.antiAliasValue != Settings.antiAliasing.NONE)
            {
                graphics.PreferMultiSampling = true;

                // A second PreparingDeviceSettings handler is added only when antialiasing is on.
                // Both handlers run in the order they were added.
                graphics.PreparingDeviceSettings +=
                    new System.EventHandler<PreparingDeviceSettingsEventArgs>(
                        GraphicUtils.graphics_PreparingDeviceSettings);
            }
            else
            {
                graphics.PreferMultiSampling = false;
            }

            IsFixedTimeStep = false;

            IsMouseVisible = true;

            // This is the CORE of the engine!
            gameManager = new GameManager(this);

            // The new settings are applied before the game manager starts.
            graphics.ApplyChanges();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // This runs before base.Initialize, so the game manager is set up before the
            // components are.
            gameManager.Initialize("test");

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // This is to draw the "Loading" string
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The font and loading texture are loaded on the main thread before the worker starts,
            // because Draw needs them while loading is going on.
            statusFont = Content.Load<SpriteFont>("fonts/Gunplay");
            loading = Content.Load<Texture2D>("textures/gui/loading");

            // Content is loaded on a background thread so Draw can keep showing the loading screen
            // in the meantime.
            loadingContentThread = new Thread(delegate()
                {
                    // Abort the loading if the game exits before it completes
                    Exiting += delegate(object sender, EventArgs e)
                    {
                        // This handler is added inside the thread, so it is only hooked up once
                        // loading has started. The field is read once, as the thread may clear it.
                        loadingContentThread?.Abort();
                    };

                    gameManager.LoadContent();

                    // Get the xna managed stuff too
                    base.LoadContent();

                    // Make a note that we are done with this thread
                    loadingContentThread = null;

                });

            loadingContentThread.Name = "Loading Thread";
            loadingContentThread.Priority = ThreadPriority.Normal;
            loadingContentThread.Start();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Game logic waits until the loading thread has cleared the field to null.
            if (loadingContentThread == null)
            {
                gameManager.Update(gameTime);
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            float time = (float)gameTime.TotalGameTime.TotalSeconds;
            if (loadingContentThread != null)        // Are we loading new content? If so, just draw the loading screen and return
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(loading, Vector2.Zero, Color.White);
                // One dot is added per second after "Loading", and PadRight never makes it
                // shorter. Example: at 3 s it shows "Loading...", with the 7 letters padded to 10
                // characters.
                spriteBatch.DrawString(statusFont, ("Loading".PadRight(7 + (int)time, '.')), new Vector2(100, 100), Color.Gray);
                spriteBatch.End();
                return;
            }
            
            gameManager.Draw(gameTime);
            // We still want to work with XNA normal render functions
            base.Draw(gameTime);
        }
    }
}
