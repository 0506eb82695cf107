/*
 * Drives the running game shared through TestGame and checks what it draws and computes. The
 * checks cover the loading screen, terrain heights, normals, picking and collision (against the
 * height map read separately), the path map and quad tree, camera moves from pointer input sent
 * with xdotool, health bars, the FPS count, particles and console commands. Screenshots are judged
 * by counting pixels inside a rectangle that pass a colour test. Most tests start from Start or
 * ResetView, and those that change a setting, the view or a unit put it back, in finally blocks
 * where an assertion could throw. Two tests run a separate copy of the game and wait for it to
 * quit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.components;
using MoonGate.game;
using MoonGate.system;
using MoonGate.system.particles;
using Moongate.game.objects;
using Moongate.game.players;
using Xunit;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using XColor = Microsoft.Xna.Framework.Graphics.Color;

namespace MoonGate.Tests
{
    /// <summary>
    /// The started level `test`: loading screen, terrain, camera, health
    /// bars, FPS, particles and the console. The world spans -256..256 (a 256 map, 2 units a
    /// sample); the human base is around (-100, 20).
    /// </summary>
    [Collection("Game")]
    public class TerrainTests
    {
        /// <summary>
        /// The services are cast to their concrete types to reach members the interfaces lack.
        /// </summary>
        static RTSCameraComponent Camera => (RTSCameraComponent)TestGame.Game.Services.GetService(typeof(IRTSCamera));
        static DynamicTerrain Terrain => (DynamicTerrain)TestGame.Game.Services.GetService(typeof(IDynamicTerrain));
        static HPlayer Human => (HPlayer)CMDGateway.players[CMDGateway.hpref];
        static ConsoleMenu TheConsole => TestGame.Game.Components.OfType<ConsoleMenu>().Single();
        // The screen above the minimap (whose enemy marks are red too)
        static Rectangle Scene => new Rectangle(0, 0, Settings.screenWidth, Settings.screenHeight - 180);

        [Fact]
        public void QuitInTheConsoleExitsTheGame()
        {
            // A copy runs in its own directory, so quitting it leaves the shared game running. The
            // keys open the console, type quit and enter it.
            string dir = TestGame.CopyOfGame();
            TestGame.RunUntilQuit(dir, "grave", "q", "u", "i", "t", "Return");
            Directory.Delete(dir, true);
        }

        /// <summary>A height map of another size than 256 builds its terrain too: the level loads and Escape saves and quits.</summary>
        [Fact]
        public void AHeightMapOfAnotherSizeBuildsAndTheGamePlays()
        {
            string dir = TestGame.CopyOfGame();
            string path = Path.Combine(dir, "Content/maps/test/heightMap.png");
            Bitmap half;
            // The loaded bitmap is disposed before Save because GDI+ keeps an image's file locked
            // while the image is open.
            using (var map = new Bitmap(path))
                half = new Bitmap(map, 128, 128);
            using (half)
                half.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            // Escape should make the game log a settings update before it exits.
            Assert.Contains("Settings Update", TestGame.RunUntilQuit(dir, "Escape"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheLoadingScreenShowsWhileTheLevelLoads()
        {
            TestGame.Start();
            Bitmap shot = TestGame.LoadingShot;
            Assert.NotNull(shot);
            // The loading texture is read on the game thread, and only its first pixel is used:
            // the screen corner must match it in red, green and blue, with alpha ignored.
            XColor loading = TestGame.Invoke(() =>
            {
                var texture = TestGame.Game.Content.Load<Texture2D>("textures/gui/loading");
                var pixels = new XColor[texture.Width * texture.Height];
                texture.GetData(pixels);
                return pixels[0];
            });
            System.Drawing.Color corner = shot.GetPixel(5, 5);
            Assert.Equal(new[] { loading.R, loading.G, loading.B }, new[] { corner.R, corner.G, corner.B });
            // "Loading" and its dots, in gray at (100, 100)
            Assert.True(Count(shot, new Rectangle(100, 95, 150, 35), c => c.R > 80 && Math.Abs(c.R - c.G) < 12 && Math.Abs(c.G - c.B) < 12) > 20);
        }

        [Fact]
        public void TheTerrainBuildsFromTheHeightMapAndAnswersHeightNormalPickAndCollision()
        {
            TestGame.Start();
            // The map's heights are its red channel less its lowest, scaled to 0..30 by the range, times the 2-unit spacing;
            // world (X, Z) reads map pixel (column (Z + 256) / 2, row (X + 256) / 2).
            var map = new Bitmap("Content/maps/test/heightMap.png");
            // Reads the whole 256 by 256 map: i % 256 is the column and i / 256 is the row.
            int[] reds = Enumerable.Range(0, 256 * 256).Select(i => (int)map.GetPixel(i % 256, i / 256).R).ToArray();
            // Heights span 0..30 samples, times 2 units, so 60 units over the red range. A range
            // of 200 gives 0.3, and a pixel 100 above the lowest gives 30.
            float scale = 60f / (reds.Max() - reds.Min());
            TestGame.Invoke(() =>
            {
                Assert.Equal(new Vector2(256, 256), Terrain.getTerrainSize());
                foreach (int x in new[] { -200, -60, 0, 38, 170 })
                    foreach (int z in new[] { -180, 8, 20, 96 })
                    {
                        float ground = Terrain.GetHeightAt(new Vector2(x, z));
                        // For x = -60, z = 8 this reads column (8 + 256) / 2 = 132, row (-60 +
                        // 256) / 2 = 98.
                        Assert.Equal((map.GetPixel((z + 256) / 2, (x + 256) / 2).R - reds.Min()) * scale, ground, 3);

                        Vector3 normal = Terrain.GetNormalAt(new Vector3(x, ground, z));
                        Assert.Equal(1, normal.Length(), 3);
                        Assert.True(normal.Y > 0);

                        // The ray starts half a unit off the sample in X and Z, yet the hit must
                        // be the sample point itself.
                        Vector3 hit = Terrain.PickTerrain(new Ray(new Vector3(x + 0.5f, 200, z + 0.5f), Vector3.Down));
                        Assert.Equal(new Vector3(x, ground, z), hit);

                        // Below the ground collides. Two units above does not with radius 0, but
                        // does once the radius of 3 reaches the ground.
                        Assert.True(Terrain.Collision(new Vector3(x, ground - 1, z), 0));
                        Assert.False(Terrain.Collision(new Vector3(x, ground + 2, z), 0));
                        Assert.True(Terrain.Collision(new Vector3(x, ground + 2, z), 3));
                    }
                // A ray pointing up misses, and the miss comes back with X = -9999.
                Assert.Equal(-9999, Terrain.PickTerrain(new Ray(new Vector3(0, 200, 0), Vector3.Up)).X);
                // The last two samples of either axis as well
                foreach (int e in new[] { 252, 254 })
                {
                    // World 252 and 254 read indices 254 and 255, the map's last two, with 0
                    // reading index 128.
                    Assert.Equal((map.GetPixel(128, (e + 256) / 2).R - reds.Min()) * scale, Terrain.GetHeightAt(new Vector2(e, 0)), 3);
                    Assert.Equal((map.GetPixel((e + 256) / 2, 128).R - reds.Min()) * scale, Terrain.GetHeightAt(new Vector2(0, e)), 3);
                }

                // Path map: 64 x 64 cells of 8 units, open ground and too steep ground both present
                Assert.Equal(64, CMDGateway.pathMap.Length);
                Assert.All(CMDGateway.pathMap, row => Assert.Equal(64, row.Length));
                Assert.Contains(CMDGateway.pathMap.SelectMany(r => r), c => c == 0);
                Assert.Contains(CMDGateway.pathMap.SelectMany(r => r), c => c == 1);
                // The human base at (-100, 20) is cell (156 / 8, 276 / 8) = (19, 34), and it must
                // be open.
                Assert.Equal(1, CMDGateway.pathMap[(-100 + 256) / 8][(20 + 256) / 8]);

                // Quad tree: 64 leaves of 32 x 32 cells with their patch, each on its box's ground
                qNode[] leaves = Terrain.GetQTree().Where(n => n.tp != null).ToArray();
                // 512 units in 8 units per cell gives 64 cells, split 8 by 8 into leaves of 32
                // cells. Each patch has 33 vertices a side because neighbours share their edge
                // row.
                Assert.Equal(64, leaves.Length);
                foreach (qNode leaf in leaves)
                {
                    Assert.Equal(33 * 33, leaf.tp.vertices.Length);
                    Assert.All(leaf.tp.vertices, v => Assert.True(Inside(leaf.bb, v.Position), v.Position + " outside " + leaf.bb.Min + leaf.bb.Max));
                }
            });
        }

        [Fact]
        public void TheCameraPansTurnsZoomsAndShakes()
        {
            TestGame.ResetView();
            Vector3 start = TestGame.Invoke(() => Camera.getCameraPosition);
            // The camera's forward direction is flattened onto the ground and normalised, to
            // compare pan and turn directions against.
            Vector3 ahead = TestGame.Invoke(() => Vector3.Normalize(new Vector3(Camera.cameraFront.X, 0, Camera.cameraFront.Z)));

            // Pointer on the top edge: the camera moves ahead, level
            TestGame.MoveTo(Settings.screenWidth / 2, 4);
            TestGame.Frames(5);
            TestGame.MoveTo(Settings.screenWidth / 2, Settings.screenHeight / 2);
            Vector3 moved = TestGame.Invoke(() => Camera.getCameraPosition) - start;
            Assert.Equal(0, moved.Y, 3);
            Assert.True(moved.Length() > 1, "panned " + moved);
            // A dot product of 1 with the forward direction means the pan went straight ahead.
            Assert.Equal(1, Vector3.Dot(Vector3.Normalize(moved), ahead), 3);

            // Wheel: the camera rises
            Vector3 before = TestGame.Invoke(() => Camera.getCameraPosition);
            // The window is focused first so that the click (X11 button 4, wheel up) reaches the
            // game.
            TestGame.Xdotool("windowfocus --sync " + TestGame.Invoke(() => TestGame.Game.Window.Handle.ToInt64()));
            TestGame.Xdotool("click 4");
            TestGame.Frames(5);
            Vector3 after = TestGame.Invoke(() => Camera.getCameraPosition);
            Assert.True(after.Y > before.Y, "rose from " + before + " to " + after);
            Assert.Equal(before.X, after.X, 3);
            Assert.Equal(before.Z, after.Z, 3);

            // Middle button held while the pointer moves right: the camera turns, in place
            TestGame.Xdotool("mousedown 2");
            try
            {
                // (it turns by the frame's time whenever the pointer has moved, so it moves in steps)
                for (int step = 1; step <= 8; step++)
                    TestGame.MoveTo(Settings.screenWidth / 2 + 15 * step, Settings.screenHeight / 2);
            }
            finally
            {
                TestGame.Xdotool("mouseup 2");
            }
            TestGame.Frames(2);
            Vector3 front = TestGame.Invoke(() => Camera.getCameraFront);
            // A dot product below 1 shows the forward direction has changed, while the next line
            // shows the position did not.
            Assert.True(Vector3.Dot(Vector3.Normalize(new Vector3(front.X, 0, front.Z)), ahead) < 0.9999f, "turned " + front);
            Assert.Equal(after, TestGame.Invoke(() => Camera.getCameraPosition));

            // A shake moves the camera about on the ground plane, then stops where it started
            TestGame.Invoke(() => Camera.CameraShake(0.3f, 5));
            Vector3 shaken = after;
            // The assignment inside the condition keeps the first changed position for the Y
            // check.
            TestGame.Until(() => (shaken = TestGame.Invoke(() => Camera.getCameraPosition)) != after, 0.3);
            Assert.Equal(after.Y, shaken.Y);
            // After 400 ms X and Z must be back where they were, and 10 more frames must leave
            // them unchanged.
            Thread.Sleep(400);
            TestGame.Frames(2);
            Vector3 still = TestGame.Invoke(() => Camera.getCameraPosition);
            Assert.Equal(after.X, still.X, 3);
            Assert.Equal(after.Z, still.Z, 3);
            TestGame.Frames(10);
            Assert.Equal(still, TestGame.Invoke(() => Camera.getCameraPosition));
            TestGame.ResetView();
        }

        [Fact]
        public void AHealthBarFollowsASelectedUnitAndItsLengthIsTheHealth()
        {
            TestGame.ResetView();
            GameObject tank = TestGame.Invoke(() => Human.Assets.Values.First(a => a.Gid == "TANK"));
            // maxHP is private, so it is read by reflection.
            int maxHP = (int)typeof(GameObject).GetField("maxHP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tank);
            TestGame.Invoke(() =>
            {
                // The camera sits 60 units back along its own view direction, which puts the tank
                // in front of it.
                Camera.cameraPosition = tank.Pos - Camera.cameraFront * 60;
                Human.SetSelected(tank, true);
                // The test expects Health to read back as a fraction. With maxHP 150, 150 / 4 = 37
                // gives 0.247, so 40 * 0.247 = 9 green pixels; hence the range 9..10.
                tank.Health = maxHP / 4;
            });
            TestGame.Frames(2);
            int green = (int)(40 * tank.Health);
            Point bar = BarCentre(tank);
            Bitmap shot = TestGame.Screenshot();
            // 40 pixels long: green for the health (about a quarter), red for the rest; a pixel or two
            // at each end blends with its neighbours
            Assert.InRange(green, 9, 10);
            // Counts a 50-pixel row centred on the bar, with 2 pixels of slack for blended ends.
            // Green and red together should make the 40-pixel bar.
            Assert.InRange(Count(shot, new Rectangle(bar.X - 25, bar.Y, 50, 1), IsBarGreen), green - 2, green + 2);
            Assert.InRange(Count(shot, new Rectangle(bar.X - 25, bar.Y, 50, 1), c => IsBarGreen(c) || IsBarRed(c)), 38, 42);
            // The bar spans about -20..+20 around its centre, and green fills from the left end,
            // so 16 left of centre is green.
            Assert.True(IsBarGreen(shot.GetPixel(bar.X - 16, bar.Y)));

            // Slides the camera 15 units sideways, along the ground-plane perpendicular of its
            // view, so the bar must shift on screen and leave its old spot empty.
            TestGame.Invoke(() => Camera.cameraPosition += new Vector3(-Camera.cameraFront.Z, 0, Camera.cameraFront.X) * 15);
            TestGame.Frames(2);
            Point moved = BarCentre(tank);
            Assert.True(Math.Abs(moved.X - bar.X) > 30, "bar moved from " + bar + " to " + moved);
            shot = TestGame.Screenshot();
            Assert.InRange(Count(shot, new Rectangle(moved.X - 25, moved.Y, 50, 1), IsBarGreen), green - 2, green + 2);
            Assert.Equal(0, Count(shot, new Rectangle(bar.X - 25, bar.Y - 5, 50, 10), c => IsBarGreen(c) || IsBarRed(c)));

            TestGame.Invoke(() =>
            {
                tank.Health = maxHP;
                Human.SetSelected(null, true);
            });
            TestGame.Frames(2);
            Assert.Equal(0, Count(TestGame.Screenshot(), Scene, IsBarGreen));
            TestGame.ResetView();
        }

        [Fact]
        public void TheFpsCountShowsTheFramesOfTheLastSecondWhileDebugOutputIsOn()
        {
            TestGame.Start();
            FPSCounterComponent counter = TestGame.Game.Components.OfType<FPSCounterComponent>().Single();
            // fps is private, so it is read by reflection.
            FieldInfo fps = typeof(FPSCounterComponent).GetField("fps", BindingFlags.NonPublic | BindingFlags.Instance);
            // A full second of frames with nothing holding the game thread
            Thread.Sleep(1000);
            var watch = Stopwatch.StartNew();
            TestGame.Frames(100);
            // The frame rate measured here must be within a factor of 2 of the count shown.
            double rate = 100 / watch.Elapsed.TotalSeconds;
            int shown = TestGame.Invoke(() => (int)fps.GetValue(counter));
            Assert.InRange(shown, rate / 2, rate * 2);

            var text = new Rectangle(10, 10, 100, 20);
            // With debug output on, white text appears near the top-left corner.
            Assert.True(Count(TestGame.Screenshot(), text, c => c.R > 200 && c.G > 200 && c.B > 200) > 10);

            TestGame.Invoke(() => Settings.debugOutput = false);
            TestGame.Frames(2);
            try
            {
                Assert.Equal(0, Count(TestGame.Screenshot(), text, c => c.R > 100));
            }
            finally
            {
                // Debug output is turned back on for later tests, even if the check fails.
                TestGame.Invoke(() => Settings.debugOutput = true);
            }
        }

        [Fact]
        public void AnExplosionAddsParticlesForItsTimeAndTheyDieOut()
        {
            TestGame.Start();
            // 1000 units up and counted within 100 units, so particles elsewhere in the level are
            // not counted.
            var spot = new Vector3(0, 1000, 0);
            Func<int> near = () => TestGame.Invoke(() => ParticleManager.explosion.particles.Count(p => Vector3.Distance(p.Position, spot) < 100));
            Assert.Equal(0, near());
            TestGame.Invoke(() => ParticleManager.AddExplosion(spot, 0.3f));
            TestGame.Frames(5);
            Assert.True(near() > 0);
            // Once none are left near the spot, 10 more frames must add none.
            TestGame.Until(() => near() == 0, 10);
            TestGame.Frames(10);
            Assert.Equal(0, near());
        }

        [Fact]
        public void AParticleEmitterFeedsTheSystemAtItsRateAlongItsPath()
        {
            TestGame.Start();
            var from = new Vector3(0, 2000, 0);
            var to = new Vector3(11, 2000, 0);
            var emitter = new ParticleEmitter(ParticleManager.explosion, 4, from);
            TestGame.Invoke(() =>
            {
                var particles = ParticleManager.explosion.particles;
                int before = particles.Count;
                // 1.1 s at 4 a second: four particles, 0.25 s apart along the way
                var step = TimeSpan.FromSeconds(1.1);
                emitter.Update(new GameTime(TimeSpan.Zero, step, TimeSpan.Zero, step), to);
                // New particles are expected at the end of the list, after the count taken before.
                Assert.Equal(new[] { 2.5f, 5f, 7.5f, 10f }, particles.Skip(before).Select(p => (float)Math.Round(p.Position.X, 3)));
                Assert.All(particles.Skip(before), p => Assert.Equal(2000, p.Position.Y));
            });
        }

        [Fact]
        public void TheConsoleOpensOverTheGameAndAnswersHelpCommandsAndUnknownCommands()
        {
            TestGame.ResetView();
            // This is where the open console's text appears. It must show no red before the
            // console opens and some after.
            var line = new Rectangle(0, 140, 300, 60);
            Assert.Equal(0, Count(TestGame.Screenshot(), line, c => c.R > 100));
            TestGame.Key("grave");
            Assert.True(ConsoleMenu.active);
            Assert.True(Count(TestGame.Screenshot(), line, c => c.R > 100) > 10);
            try
            {
                Assert.Equal("--> COMMANDS - Displays a list of commands", Run("help").Single());
                List<string> commands = Run("commands");
                // The commands list is expected to log exactly 8 lines.
                Assert.Equal(8, commands.Count);
                Assert.Contains(commands, l => l.Contains("renderElev") && l.Contains("Show terrain elevation info"));
                Assert.Contains(commands, l => l.Contains("renderBounding") && l.Contains("Render bounding spheres"));
                Assert.Contains(commands, l => l.Contains("QUIT"));
                Assert.Equal("--> Command does not exist", Run("jump").Single());
            }
            finally
            {
                // The console is closed again even if a check fails, so later tests see it shut.
                TestGame.Key("grave");
            }
            Assert.False(ConsoleMenu.active);
        }

        [Fact]
        public void TheConsoleRenderFlagsShowTheElevationAndDrawBoundingSpheres()
        {
            TestGame.ResetView();
            var elevation = new Rectangle(10, 38, 300, 24);
            Assert.Equal(0, Count(TestGame.Screenshot(), elevation, c => c.R > 100));
            // The sphere renderer's effect is private and static. Its world matrix is reset to
            // identity, and two frames must leave it so, showing nothing draws spheres while the
            // flag is off.
            BasicEffect sphere = (BasicEffect)typeof(BoundingSphereRenderer).GetField("effect", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            TestGame.Invoke(() => sphere.World = Matrix.Identity);
            TestGame.Frames(2);
            Assert.Equal(Matrix.Identity, sphere.World);

            TestGame.Key("grave");
            try
            {
                Run("renderElev 1");
                Run("renderBounding 1");
            }
            finally
            {
                TestGame.Key("grave");
            }
            try
            {
                Assert.True(Settings.renderElev && Settings.renderBounding);
                Assert.True(Count(TestGame.Screenshot(), elevation, c => c.R > 200 && c.G > 200 && c.B > 200) > 10);
                // The last sphere drawn is a drawn model's, scaled to its radius
                Matrix world = TestGame.Invoke(() => sphere.World);
                Assert.NotEqual(Matrix.Identity, world);
                // A sphere's world matrix carries its scale in M11, so M11 must equal one model's
                // radius.
                Assert.Contains(TestGame.Invoke(() => RenderManager.models.Values.Select(m => m.Radius).ToArray()), r => Math.Abs(r - world.M11) < 1e-3);
            }
            finally
            {
                // Both flags are turned off inside finally, so later tests render normally.
                TestGame.Key("grave");
                Run("renderElev 0");
                Run("renderBounding 0");
                TestGame.Key("grave");
            }
            Assert.False(Settings.renderElev || Settings.renderBounding);
            TestGame.Frames(2);
            Assert.Equal(0, Count(TestGame.Screenshot(), elevation, c => c.R > 100));
        }

        // Faults that terrain, camera and console rest on

        [Fact]
        public void EveryTerrainPatchLiesOnTheGroundTheHeightQueryGives()
        {
            TestGame.Start();
            TestGame.Invoke(() =>
            {
                // Vertices within 4 units of the map's outer edge are skipped.
                foreach (qNode leaf in Terrain.GetQTree().Where(n => n.tp != null))
                    foreach (VertexMultitextured v in leaf.tp.vertices.Where(v => Math.Abs(v.Position.X) < 250 && Math.Abs(v.Position.Z) < 250))
                        Assert.Equal(Terrain.GetHeightAt(new Vector2(v.Position.X, v.Position.Z)), v.Position.Y, 3);
            });
        }

        [Fact]
        public void NormalsLeanAwayFromRisingGroundOnBothAxes()
        {
            TestGame.Start();
            TestGame.Invoke(() =>
            {
                Func<float, float, float> h = (x, z) => Terrain.GetHeightAt(new Vector2(x, z));
                var spots = new List<Vector2>();
                // Spots lie every 4 units, offset by 1 so each falls between two height samples.
                for (int x = -240; x <= 240; x += 4)
                    for (int z = -240; z <= 240; z += 4)
                        spots.Add(new Vector2(x + 1, z + 1));
                // The steepest spots along X and along Z
                Vector2 sx = spots.OrderByDescending(p => Math.Abs(h(p.X + 2, p.Y) - h(p.X - 2, p.Y))).First();
                Vector2 sz = spots.OrderByDescending(p => Math.Abs(h(p.X, p.Y + 2) - h(p.X, p.Y - 2))).First();
                Vector3 nx = Terrain.GetNormalAt(new Vector3(sx.X, 0, sx.Y));
                Vector3 nz = Terrain.GetNormalAt(new Vector3(sz.X, 0, sz.Y));
                Assert.Equal(-Math.Sign(h(sx.X + 2, sx.Y) - h(sx.X - 2, sx.Y)), Math.Sign(nx.X));
                Assert.Equal(-Math.Sign(h(sz.X, sz.Y + 2) - h(sz.X, sz.Y - 2)), Math.Sign(nz.Z));
            });
        }

        [Fact]
        public void NoHealthBarIsDrawnForAUnitBehindTheCamera()
        {
            TestGame.ResetView();
            GameObject tank = TestGame.Invoke(() => Human.Assets.Values.First(a => a.Gid == "TANK"));
            TestGame.Invoke(() =>
            {
                // The camera sits 40 units past the tank along its view, so the tank is behind it,
                // and no bar may appear anywhere in the scene.
                Camera.cameraPosition = tank.Pos + Camera.cameraFront * 40;
                Human.SetSelected(tank, true);
            });
            TestGame.Frames(2);
            Assert.Equal(0, Count(TestGame.Screenshot(), Scene, c => IsBarGreen(c) || IsBarRed(c)));
            TestGame.ResetView();
        }

        [Fact]
        public void TheElevationReadoutKeepsTheGameRunningWithTheCameraOffTheMap()
        {
            TestGame.ResetView();
            TestGame.Invoke(() =>
            {
                Settings.renderElev = true;
                // X 400 lies beyond the map's edge at 256, with the elevation readout on.
                Camera.cameraPosition = new Vector3(400, 73, -300);
            });
            try
            {
                TestGame.Frames(5);
                // The frames finishing with the camera still past 256 shows the game kept running
                // there.
                Assert.True(TestGame.Invoke(() => Camera.getCameraPosition.X) > 256);
            }
            finally
            {
                TestGame.Invoke(() => Settings.renderElev = false);
            }
            TestGame.ResetView();
        }

        /// <summary>Types a command into the open console and returns the lines it logged.</summary>
        static List<string> Run(string command)
        {
            // The log is private, so it is read by reflection and only on the game thread.
            var log = (List<string>)typeof(ConsoleMenu).GetField("log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TheConsole);
            int before = TestGame.Invoke(() => log.Count);
            TestGame.Type(command);
            TestGame.Key("Return");
            List<string> lines = TestGame.Invoke(() => log.Skip(before).ToList());
            // Each command logs a blank line and then its echo, matched ignoring case, before its
            // output lines, which are what this returns.
            Assert.Equal("", lines[0]);
            Assert.Equal(command, lines[1], ignoreCase: true);
            return lines.Skip(2).ToList();
        }

        static bool Inside(BoundingBox box, Vector3 p)
        {
            // Only X and Z are compared; Y is ignored.
            return p.X >= box.Min.X && p.X <= box.Max.X && p.Z >= box.Min.Z && p.Z <= box.Max.Z;
        }

        static Point BarCentre(GameObject go)
        {
            return TestGame.Invoke(() =>
            {
                int offset = RenderManager.models[go.Gid].HBoffset;
                // The bar's centre is the unit's position raised by its model's health-bar offset,
                // projected with the game's view and projection.
                Vector3 s = TestGame.Game.GraphicsDevice.Viewport.Project(go.Pos + Vector3.Up * offset, Camera.getProjection, Camera.getView, Matrix.Identity);
                return new Point((int)s.X, (int)s.Y);
            });
        }

        static bool IsBarGreen(System.Drawing.Color c) { return c.G > 40 && c.G > c.R && c.B < 30; }

        static bool IsBarRed(System.Drawing.Color c) { return c.R > 60 && c.R > 2 * c.G && c.B < 30; }

        static int Count(Bitmap shot, Rectangle area, Func<System.Drawing.Color, bool> match)
        {
            int n = 0;
            // The area is clipped to the screenshot, so a rectangle reaching off screen counts
            // only its visible part instead of throwing.
            for (int x = Math.Max(area.Left, 0); x < Math.Min(area.Right, shot.Width); x++)
                for (int y = Math.Max(area.Top, 0); y < Math.Min(area.Bottom, shot.Height); y++)
                    if (match(shot.GetPixel(x, y)))
                        n++;
            return n;
        }
    }
}
