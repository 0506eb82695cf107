// Stand-in for XNA 3.1: game components and their collection (no change events).
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        void Draw(GameTime gameTime);
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }
        public bool Enabled { get; set; } = true;
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Disposing here only runs the overrides; in XNA it also takes the component out of
        /// Game.Components and raises Disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        private bool initialized;

        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public bool Visible { get; set; } = true;
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;

        /// <summary>As in XNA, the component loads its content here, once.</summary>
        public override void Initialize()
        {
            base.Initialize();
            if (!initialized)
            {
                initialized = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            UnloadContent();
            base.Dispose(disposing);
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    /// <summary>Once the game runs, a component added is initialised at once; a null one is kept and passed over.</summary>
    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal bool InitializeOnAdd;

        protected override void InsertItem(int index, IGameComponent item)
        {
            // The same component can be added twice here and is then initialised again; XNA throws
            // ArgumentException for a duplicate.
            base.InsertItem(index, item);
            if (InitializeOnAdd && item != null)
            {
                item.Initialize();
            }
        }
    }
}
