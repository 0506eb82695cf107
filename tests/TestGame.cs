using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system.audio;
using Xunit;
using XColor = Microsoft.Xna.Framework.Graphics.Color;

namespace MoonGate.Tests
{
    /// <summary>Test classes that use the started game share it and never run at the same time.</summary>
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    /// <summary>
    /// One game for all tests, started as Program.Main starts it, on its own thread, in the test
    /// output folder (which holds Content/). Needs an X display; input goes through xdotool.
    /// </summary>
    public static class TestGame
    {
        private static readonly object startLock = new object();
        private static Control window;
        private static FrameCounter counter;

        public static MoonGateGame Game { get; private set; }

        /// <summary>The names of the cues playing once the level had loaded.</summary>
        public static string[] CuesAtStart { get; private set; }

        /// <summary>A frame shown while the level was still loading.</summary>
        public static Bitmap LoadingShot { get; private set; }

        public static void Start()
        {
            lock (startLock)
            {
                if (Game != null)
                    return;
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                var made = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    var game = new MoonGateGame();
                    Game = game;
                    made.Set();
                    game.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                made.WaitOne();
                Until(() => Game.Window.Handle != IntPtr.Zero && Control.FromHandle(Game.Window.Handle) != null, 60);
                window = Control.FromHandle(Game.Window.Handle);
                Until(() => window.IsHandleCreated && window.Visible, 60);
                FieldInfo loading = typeof(MoonGateGame).GetField("loadingContentThread", BindingFlags.NonPublic | BindingFlags.Instance);
                Until(() =>
                {
                    Bitmap shot = Screenshot();
                    if (loading.GetValue(Game) == null)
                        return true;
                    if ((shot.GetPixel(0, 0).ToArgb() & 0xFFFFFF) == 0 && LoadingShot == null)
                        return false;
                    if (LoadingShot == null)
                        LoadingShot = shot;
                    return false;
                }, 300);
                Invoke(() => Game.Components.Add(counter = new FrameCounter(Game)));
                Until(() => counter.Updates > 2, 60);
                CuesAtStart = Invoke(() => Cues().FindAll(c => c.IsPlaying).ConvertAll(c => c.Name).ToArray());
            }
        }

        /// <summary>The cues the game's sound manager holds.</summary>
        public static List<Cue> Cues()
        {
            object sound = typeof(GameSound).GetField("soundManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return (List<Cue>)sound.GetType().GetField("cues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
        }

        /// <summary>Puts the camera back where the level starts it, the pointer mid-screen, and selects nothing.</summary>
        public static void ResetView()
        {
            Start();
            MoveTo(MoonGate.system.Settings.screenWidth / 2, MoonGate.system.Settings.screenHeight / 2);
            Invoke(() =>
            {
                var camera = (MoonGate.components.RTSCameraComponent)Game.Services.GetService(typeof(MoonGate.components.IRTSCamera));
                camera.cameraPosition = new Vector3(-140, 73, 38);
                camera.cameraFront = new Vector3(0.5848334f, -0.7775874f, -0.230928f);
                ((Moongate.game.players.HPlayer)MoonGate.game.CMDGateway.players[MoonGate.game.CMDGateway.hpref]).SetSelected(null, true);
            });
            Frames(2);
        }

        /// <summary>Runs the action on the game thread, between two frames.</summary>
        public static void Invoke(Action action)
        {
            Exception error = null;
            window.Invoke((MethodInvoker)delegate
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            if (error != null)
                throw new Exception("on the game thread: " + error.Message, error);
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until n more updates have run.</summary>
        public static void Frames(int n)
        {
            long target = counter.Updates + n;
            Until(() => counter.Updates >= target, 60);
        }

        /// <summary>Polls until the condition holds, failing after the given seconds.</summary>
        public static void Until(Func<bool> condition, double seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("the game did not get there in time");
                Thread.Sleep(20);
            }
        }

        /// <summary>The last frame the game drew, read back through ResolveBackBuffer.</summary>
        public static Bitmap Screenshot()
        {
            return Invoke(() =>
            {
                GraphicsDevice device = Game.GraphicsDevice;
                int w = device.PresentationParameters.BackBufferWidth, h = device.PresentationParameters.BackBufferHeight;
                var texture = new ResolveTexture2D(device, w, h, 1, SurfaceFormat.Color);
                device.ResolveBackBuffer(texture);
                var pixels = new XColor[w * h];
                texture.GetData(pixels);
                var shot = new Bitmap(w, h);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        XColor c = pixels[x + y * w];
                        shot.SetPixel(x, y, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B));
                    }
                return shot;
            });
        }

        /// <summary>Presses a button (1 left, 3 right) at a point of the window's client area, holding it for a few frames.</summary>
        public static void Click(int x, int y, int button)
        {
            MoveTo(x, y);
            Xdotool("mousedown " + button);
            Frames(3);
            Xdotool("mouseup " + button);
            Frames(3);
        }

        public static void Drag(int x1, int y1, int x2, int y2)
        {
            MoveTo(x1, y1);
            Xdotool("mousedown 1");
            Frames(3);
            MoveTo((x1 + x2) / 2, (y1 + y2) / 2);
            Frames(3);
            MoveTo(x2, y2);
            Frames(3);
            Xdotool("mouseup 1");
            Frames(3);
        }

        public static void MoveTo(int x, int y)
        {
            System.Drawing.Point p = Invoke(() => window.PointToScreen(new System.Drawing.Point(x, y)));
            // --sync waits for the pointer to move, which it doesn't when it is already there.
            if (p != Cursor.Position)
                Xdotool("mousemove --sync " + p.X + " " + p.Y);
            Frames(2);
        }

        /// <summary>Holds a key (an xdotool key name such as "grave", "Return", "Control_L") for a few frames.</summary>
        public static void Key(string name)
        {
            Focus();
            Xdotool("keydown " + name);
            Frames(3);
            Xdotool("keyup " + name);
            Frames(3);
        }

        /// <summary>Types letters, digits and spaces one key at a time.</summary>
        public static void Type(string text)
        {
            foreach (char c in text)
                Key(c == ' ' ? "space" : char.IsUpper(c) ? "shift+" + char.ToLower(c) : c.ToString());
        }

        private static void Focus()
        {
            Xdotool("windowfocus --sync " + Invoke(() => window.Handle.ToInt64()));
        }

        private static void Xdotool(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        private class FrameCounter : GameComponent
        {
            public long Updates;

            public FrameCounter(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                Updates++;
            }
        }
    }
}
