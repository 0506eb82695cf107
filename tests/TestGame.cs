using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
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
    public class GameCollection : ICollectionFixture<GameCollection.Shutdown>
    {
        /// <summary>Ends the started game once the collection's tests have run.</summary>
        public class Shutdown : IDisposable
        {
            public void Dispose()
            {
                TestGame.Stop();
            }
        }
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
        private static Thread thread;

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
                thread = new Thread(() =>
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
                Until(() => Invoke(() =>
                {
                    if (loading.GetValue(Game) == null)
                        return true;
                    // The last frame was drawn while loading, unless none has been drawn yet.
                    Bitmap shot = Shot();
                    if ((shot.GetPixel(0, 0).ToArgb() & 0xFFFFFF) == 0)
                        return false;
                    LoadingShot = shot;
                    return true;
                }), 300);
                Invoke(() => Game.Components.Add(counter = new FrameCounter(Game)));
                Until(() => counter.Updates > 2, 60);
                CuesAtStart = Invoke(() => Cues().FindAll(c => c.IsPlaying).ConvertAll(c => c.Name).ToArray());
            }
        }

        /// <summary>Exits the started game, as its window's close does, and waits for its loop to end.</summary>
        public static void Stop()
        {
            if (Game == null)
                return;
            Invoke(() => Game.Exit());
            thread.Join(30000);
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
            return Invoke(() => Shot());
        }

        private static Bitmap Shot()
        {
            GraphicsDevice device = Game.GraphicsDevice;
            int w = device.PresentationParameters.BackBufferWidth, h = device.PresentationParameters.BackBufferHeight;
            var texture = new ResolveTexture2D(device, w, h, 1, SurfaceFormat.Color);
            device.ResolveBackBuffer(texture);
            var pixels = new XColor[w * h];
            texture.GetData(pixels);
            var shot = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData data = shot.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(Array.ConvertAll(pixels, c => (int)c.PackedValue), 0, data.Scan0, pixels.Length);
            shot.UnlockBits(data);
            return shot;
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

        public static string Xdotool(string args, string display = null)
        {
            var info = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
            if (display != null)
                info.EnvironmentVariables["DISPLAY"] = display;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>A copy of the game's output folder (the program and its Content/) in a new temporary folder.</summary>
        public static string CopyOfGame()
        {
            string dir = Path.Combine(Path.GetTempPath(), "moongate-" + Guid.NewGuid().ToString("N"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, file.Substring(bin.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        /// <summary>
        /// Starts the game from the folder, as a player starts it, on an X display of its own, and
        /// once the level has loaded presses the keys (xdotool names) one after another, again and
        /// again, until it quits. Returns what it printed after the level had loaded.
        /// </summary>
        public static string RunUntilQuit(string dir, params string[] keys)
        {
            return RunUntilQuit(dir, null, keys);
        }

        /// <summary>As above, with first given the game's display before the keys are pressed.</summary>
        public static string RunUntilQuit(string dir, Action<string> first, params string[] keys)
        {
            // Xvfb picks a free display and writes its number once it is ready.
            var server = new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process xvfb = Process.Start(server))
            {
                try
                {
                    string display = ":" + xvfb.StandardOutput.ReadLine().Trim();
                    Until(() => Xdotool("getmouselocation", display) != "", 30);
                    var info = new ProcessStartInfo("mono", "MoonGate.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
                    info.EnvironmentVariables["DISPLAY"] = display;
                    Process game;
                    for (int attempt = 1; ; attempt++)
                    {
                        game = Process.Start(info);
                        string line;
                        while ((line = game.StandardOutput.ReadLine()) != null && !line.StartsWith("PropsManager.Init"))
                        {
                        }
                        if (line != null || attempt == 3)
                            break;
                        // Now and then, on a busy machine, Mono fails to open the new display: start it again.
                        game.WaitForExit();
                        game.Dispose();
                    }
                    using (game)
                    {
                        Thread.Sleep(2000);
                        first?.Invoke(display);
                        string window = Xdotool("search --onlyvisible --name .*", display).Split('\n')[0];
                        for (int round = 0; round < 10 && !game.HasExited; round++)
                            foreach (string key in keys)
                            {
                                Xdotool("windowfocus --sync " + window, display);
                                Xdotool("keydown " + key, display);
                                Thread.Sleep(150);
                                Xdotool("keyup " + key, display);
                                Thread.Sleep(150);
                            }
                        Assert.True(game.WaitForExit(30000), "the game did not quit");
                        Assert.Equal(0, game.ExitCode);
                        return game.StandardOutput.ReadToEnd();
                    }
                }
                finally
                {
                    // Ended gently so that it removes its socket before another server takes its display.
                    Process.Start("kill", xvfb.Id.ToString()).WaitForExit();
                    xvfb.WaitForExit();
                }
            }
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
