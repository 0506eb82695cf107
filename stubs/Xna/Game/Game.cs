// Stand-in for XNA 3.1: the game runs in a Windows Forms window and shows the device's back buffer there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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
    }

    /// <summary>
    /// Only the form's handle is exposed in this stub; XNA's GameWindow also carries a title,
    /// client bounds and size-change events.
    /// </summary>
    public class GameWindow
    {
        internal GameWindow(Form form)
        {
            Handle = form.Handle;
        }

        public IntPtr Handle { get; }
    }

    internal class GameForm : Form
    {
        internal GraphicsDevice Device;

        public GameForm()
        {
            SetStyle(ControlStyles.Opaque, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Device != null)
            {
                lock (Device.BackBufferLock)
                {
                    e.Graphics.DrawImageUnscaled(Device.BackBuffer, 0, 0);
                }
            }
        }
    }

    public class Game : IDisposable, IMessageFilter
    {
        /// <summary>The game whose window Keyboard and Mouse read.</summary>
        internal static Game Current;
        internal readonly GameForm Form = new GameForm();
        internal readonly HashSet<Input.Keys> PressedKeys = new HashSet<Input.Keys>();
        internal int Wheel;
        private volatile bool exit;
        private bool active;

        public Game()
        {
            Current = this;
            Content = new ContentManager(Services);
            Window = new GameWindow(Form);
            Form.GotFocus += (s, e) => active = true;
            Form.LostFocus += (s, e) => { active = false; lock (PressedKeys) PressedKeys.Clear(); };
            Form.FormClosed += (s, e) => exit = true;
        }

        public GameComponentCollection Components { get; } = new GameComponentCollection();
        public GameServiceContainer Services { get; } = new GameServiceContainer();
        public ContentManager Content { get; }
        public GameWindow Window { get; }
        public bool IsActive => active;
        /// <summary>
        /// Setting this changes nothing in this stub, whereas in XNA it shows or hides the cursor
        /// over the game window.
        /// </summary>
        public bool IsMouseVisible { get; set; }
        /// <summary>
        /// Only stored in this stub: Run makes one Update and one Draw per idle pass with the real
        /// elapsed time, whereas XNA with a fixed time step calls Update at TargetElapsedTime
        /// intervals and catches up with extra updates when behind.
        /// </summary>
        public bool IsFixedTimeStep { get; set; } = true;

        public GraphicsDevice GraphicsDevice =>
            ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService)))?.GraphicsDevice;

        public event EventHandler Exiting;

        public void Exit()
        {
            exit = true;
        }

        /// <summary>
        /// Frames run from Application.Idle: each one invalidates the window, so the message loop paints it and
        /// comes back to Idle without waiting (Mono's DoEvents waits up to 15 ms whenever X events bring no message).
        /// Control.Invoke'd delegates run between frames.
        /// </summary>
        public void Run()
        {
            var manager = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            manager.CreateDevice();
            var pp = GraphicsDevice.PresentationParameters;
            Form.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
            Form.Device = GraphicsDevice;
            Form.Show();
            Initialize();
            var loop = new ApplicationContext();
            var thread = Thread.CurrentThread;
            var clock = Stopwatch.StartNew();
            var last = TimeSpan.Zero;
            EventHandler frame = (s, e) =>
            {
                if (Thread.CurrentThread != thread)
                {
                    return;
                }
                if (exit)
                {
                    loop.ExitThread();
                    return;
                }
                var now = clock.Elapsed;
                var time = new GameTime(now, now - last, now, now - last);
                last = now;
                Update(time);
                if (!exit && manager.BeginDraw())
                {
                    Draw(time);
                    manager.EndDraw();
                    Form.Invalidate();
                }
            };
            Application.Idle += frame;
            Application.AddMessageFilter(this);
            Application.Run(loop);
            Application.RemoveMessageFilter(this);
            Application.Idle -= frame;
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

        /// <summary>The left, right and middle buttons' press and double-click messages.</summary>
        private static readonly int[] ButtonDowns = { 0x201, 0x203, 0x204, 0x206, 0x207, 0x209 };

        /// <summary>
        /// Keeps the pressed keys and the wheel from the messages of every window of the game's thread (as XNA
        /// reads them whichever of them has focus, e.g. the editor window). A pressed mouse button gives the
        /// focus to the window clicked, as a window manager does (there is none under Xvfb).
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            const int KeyDown = 0x100, KeyUp = 0x101, SysKeyDown = 0x104, SysKeyUp = 0x105, MouseWheel = 0x20A;
            if (Array.IndexOf(ButtonDowns, m.Msg) >= 0)
            {
                Form form = Control.FromHandle(m.HWnd)?.FindForm();
                if (form != null && !form.ContainsFocus)
                {
                    form.Focus();
                }
            }
            if (m.Msg == MouseWheel)
            {
                Wheel += (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
            }
            if (m.Msg == KeyDown || m.Msg == KeyUp || m.Msg == SysKeyDown || m.Msg == SysKeyUp)
            {
                var key = ToXna((Keys)(int)m.WParam & Keys.KeyCode);
                lock (PressedKeys)
                {
                    if (m.Msg == KeyDown || m.Msg == SysKeyDown)
                    {
                        PressedKeys.Add(key);
                    }
                    else
                    {
                        PressedKeys.Remove(key);
                    }
                }
            }
            return false;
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
