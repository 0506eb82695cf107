// Stand-in for XNA 3.1: the game runs in a Windows Forms window and shows the device's back buffer there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            services.Add(type, provider);
        }

        public object GetService(Type type)
        {
            services.TryGetValue(type, out object provider);
            return provider;
        }

        public void RemoveService(Type type)
        {
            services.Remove(type);
        }
    }

    public class GameWindow
    {
        private readonly Form form;

        internal GameWindow(Form form)
        {
            this.form = form;
            Handle = form.Handle;
        }

        public IntPtr Handle { get; }

        public Rectangle ClientBounds
        {
            get
            {
                var p = form.PointToScreen(System.Drawing.Point.Empty);
                return new Rectangle(p.X, p.Y, form.ClientSize.Width, form.ClientSize.Height);
            }
        }
    }

    public class Game : IDisposable
    {
        /// <summary>The game whose window Keyboard and Mouse read.</summary>
        internal static Game Current;
        internal readonly Form Form = new Form { KeyPreview = true };
        internal readonly HashSet<Input.Keys> PressedKeys = new HashSet<Input.Keys>();
        internal int Wheel;
        private volatile bool exit;
        private bool active;

        public Game()
        {
            Current = this;
            Content = new ContentManager(Services);
            Window = new GameWindow(Form);
            Form.KeyDown += (s, e) => { lock (PressedKeys) PressedKeys.Add(ToXna(e.KeyCode)); };
            Form.KeyUp += (s, e) => { lock (PressedKeys) PressedKeys.Remove(ToXna(e.KeyCode)); };
            Form.MouseWheel += (s, e) => Wheel += e.Delta;
            Form.Activated += (s, e) => active = true;
            Form.Deactivate += (s, e) => { active = false; lock (PressedKeys) PressedKeys.Clear(); };
            Form.FormClosed += (s, e) => exit = true;
        }

        public GameComponentCollection Components { get; } = new GameComponentCollection();
        public GameServiceContainer Services { get; } = new GameServiceContainer();
        public ContentManager Content { get; }
        public GameWindow Window { get; }
        public bool IsActive => active;
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; } = true;

        public GraphicsDevice GraphicsDevice =>
            ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService)))?.GraphicsDevice;

        public event EventHandler Exiting;

        public void Exit()
        {
            exit = true;
        }

        public void Run()
        {
            var manager = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            manager.CreateDevice();
            var pp = GraphicsDevice.PresentationParameters;
            Form.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
            Form.Show();
            Form.Activate();
            Initialize();
            var clock = Stopwatch.StartNew();
            var last = TimeSpan.Zero;
            while (!exit)
            {
                Application.DoEvents();
                var now = clock.Elapsed;
                var time = new GameTime(now, now - last, now, now - last);
                last = now;
                Update(time);
                if (!exit && manager.BeginDraw())
                {
                    Draw(time);
                    manager.EndDraw();
                    Present();
                }
            }
            Exiting?.Invoke(this, EventArgs.Empty);
            UnloadContent();
            if (!Form.IsDisposed)
            {
                Form.Close();
            }
        }

        /// <summary>Initialises every component, then loads the content.</summary>
        protected virtual void Initialize()
        {
            for (int i = 0; i < Components.Count; i++)
            {
                Components[i]?.Initialize();
            }
            Components.InitializeOnAdd = true;
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (var c in Components.OfType<IUpdateable>().OrderBy(c => c.UpdateOrder).ToList())
            {
                if (c.Enabled)
                {
                    c.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (var c in Components.OfType<IDrawable>().OrderBy(c => c.DrawOrder).ToList())
            {
                if (c.Visible)
                {
                    c.Draw(gameTime);
                }
            }
        }

        public void Dispose()
        {
            foreach (var c in Components.OfType<IDisposable>().ToList())
            {
                c.Dispose();
            }
            Form.Dispose();
        }

        private void Present()
        {
            var image = GraphicsDevice.BackBuffer;
            lock (image)
            {
                using (var g = Form.CreateGraphics())
                {
                    g.DrawImageUnscaled(image, 0, 0);
                }
            }
        }

        /// <summary>Windows Forms reports Shift, Control and Alt without their side: they count as the left keys.</summary>
        private static Input.Keys ToXna(Keys key)
        {
            switch (key)
            {
                case Keys.ShiftKey: return Input.Keys.LeftShift;
                case Keys.ControlKey: return Input.Keys.LeftControl;
                case Keys.Menu: return Input.Keys.LeftAlt;
                default: return (Input.Keys)key;
            }
        }
    }
}
