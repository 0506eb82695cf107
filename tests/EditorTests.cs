/*
 * Tests of the map editor that drive the shared running game through key presses, mouse clicks and
 * direct changes to the editor window's controls, then read the outcome from the terrain, the
 * editor and the players. Every read or change of game state is wrapped in TestGame.Invoke. Edit
 * and Leave bracket most tests: Edit resets the view, opens the editor if it is closed, picks a
 * mode and parks the cursor at (X, Y), and Leave closes the editor again. Private editor fields
 * are read by reflection. The last two tests run a separate copy of the game in its own folder and
 * check the files it writes when Escape quits it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.editor;
using MoonGate.game;
using MoonGate.game.objects;
using MoonGate.system;
using MoonGate.system.Utils;
using Moongate.editor;
using Moongate.game.maps;
using Xunit;

namespace MoonGate.Tests
{
    /// <summary>The map editor, driven through the started game and its editor window.</summary>
    [Collection("Game")]
    public class EditorTests
    {
        // A point of the first view that lies on open ground, away from the units.
        private const int X = 640, Y = 200;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test, and the
        /// "Game" collection keeps these tests from running in parallel with the others in it.
        /// </summary>
        public EditorTests()
        {
            TestGame.Start();
        }

        private static IDynamicTerrain Terrain
        {
            get { return (IDynamicTerrain)TestGame.Game.Services.GetService(typeof(IDynamicTerrain)); }
        }

        /// <summary>
        /// Turns a pixel of the game window into a world point by casting a ray from the camera's
        /// projection and view through that pixel and picking where it meets the terrain.
        /// </summary>
        private static Vector3 Ground(int x, int y)
        {
            return TestGame.Invoke(() =>
            {
                var camera = (IRTSCamera)TestGame.Game.Services.GetService(typeof(IRTSCamera));
                return Terrain.PickTerrain(MathUtils.CalculateCursorRay(TestGame.Game.GraphicsDevice,
                    camera.getProjection, camera.getView, new Vector2(x, y)));
            });
        }

        /// <summary>Turns the editor on (Left Control) and picks a mode in its window.</summary>
        private static void Edit(EditorMode mode)
        {
            // The view is reset first so that the pixel (X, Y) lands on the same ground in every
            // test.
            TestGame.ResetView();
            // Left Control toggles the editor, so it is pressed only when the editor is off;
            // pressing it while the editor is open would close it.
            if (!TestGame.Invoke(() => Editor.Active))
                TestGame.Key("Control_L");
            // Setting SelectedItem raises the combo box's selection-change event, as a user's pick
            // would.
            TestGame.Invoke(() => Control<ComboBox>("modes").SelectedItem = mode);
            TestGame.MoveTo(X, Y);
        }

        private static void Leave()
        {
            if (TestGame.Invoke(() => Editor.Active))
                TestGame.Key("Control_L");
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a wrong name ends in a
        /// NullReferenceException rather than a default value.
        /// </summary>
        private static T Control<T>(string name)
        {
            return (T)typeof(EditorForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Editor.Form);
        }

        /// <summary>
        /// The prop held at the cursor, kept in the static field "env"; the prop test shows it is
        /// null after a right click drops it.
        /// </summary>
        private static EnviroObject Ghost
        {
            get { return (EnviroObject)typeof(Editor).GetField("env", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// Counts the props on every quadtree node that has its tp set, which is the same node
        /// filter that the paint checks use.
        /// </summary>
        private static int Props()
        {
            return TestGame.Invoke(() => Terrain.GetQTree().Where(n => n.tp != null).Sum(n => n.envObjects.Count));
        }

        [Fact]
        public void LeftControlShowsAndHidesTheEditorWindow()
        {
            // This test expects the editor to be closed when it starts: the first press must show
            // the window and the second must hide it.
            TestGame.Key("Control_L");
            Assert.True(TestGame.Invoke(() => Editor.Active && Editor.Form.Visible));
            TestGame.Key("Control_L");
            Assert.False(TestGame.Invoke(() => Editor.Active || Editor.Form.Visible));
        }

        [Fact]
        public void TexturePaintingGivesTheVerticesUnderTheCursorThePickedTexture()
        {
            Edit(EditorMode.TEXTURE_PAINT);
            // Index 2 means the vertex nearest the click should end up with all its weight in the
            // third component, which is Vector4.UnitZ.
            TestGame.Invoke(() => Control<ComboBox>("texture").SelectedIndex = 2);
            Vector3 spot = Ground(X, Y);
            TestGame.Click(X, Y, 1);
            Leave();

            // The vertex nearest the picked ground point is found by squared distance, which
            // orders the vertices the same way as true distance.
            Vector4 weights = TestGame.Invoke(() => Terrain.GetQTree().Where(n => n.tp != null).SelectMany(n => n.tp.vertices)
                .OrderBy(v => Vector3.DistanceSquared(v.Position, spot)).First().TexWeights);
            Assert.Equal(Vector4.UnitZ, weights);
        }

        /// <summary>A click held on the editor window paints nothing behind it; one in the game window paints again.</summary>
        [Fact]
        public void AClickHeldOnTheEditorWindowPaintsNothingAndOneInTheGameWindowPaintsAgain()
        {
            Edit(EditorMode.TEXTURE_PAINT);
            // A texture other than the one the test above paints, so the final click still changes
            // weights where that test has already painted.
            TestGame.Invoke(() => Control<ComboBox>("texture").SelectedIndex = 3);
            Func<Vector4[]> weights = () => TestGame.Invoke(() => Terrain.GetQTree().Where(n => n.tp != null)
                .SelectMany(n => n.tp.vertices).Select(v => v.TexWeights).ToArray());
            Vector4[] before = weights();
            // The editor window's "Units" label, with ground of the game window behind it.
            System.Drawing.Point label = TestGame.Invoke(() => System.Windows.Forms.Control.FromHandle(TestGame.Game.Window.Handle)
                .PointToClient(Editor.Form.Controls[10].PointToScreen(new System.Drawing.Point(100, 10))));
            // Requires ground behind the label, so the unchanged weights below cannot come just
            // from there being no terrain to paint.
            Assert.True(Ground(label.X, label.Y).X > -9999);

            TestGame.Click(label.X, label.Y, 1);
            Assert.Equal(before, weights());
            TestGame.Click(X, Y, 1);
            Leave();
            Assert.NotEqual(before, weights());
        }

        [Fact]
        public void ElevatingRaisesTheGroundWithTheLeftButtonAndLowersItWithTheRight()
        {
            // Button 1 raises the ground and button 3 lowers it, both measured at the same world
            // spot.
            Edit(EditorMode.TERRAIN_ELEVATE);
            Vector3 spot = Ground(X, Y);
            float before = TestGame.Invoke(() => Terrain.GetHeightAt(spot));
            TestGame.Click(X, Y, 1);
            float raised = TestGame.Invoke(() => Terrain.GetHeightAt(spot));
            TestGame.Click(X, Y, 3);
            float lowered = TestGame.Invoke(() => Terrain.GetHeightAt(spot));
            Leave();

            Assert.True(raised > before, raised + " > " + before);
            Assert.True(lowered < raised, lowered + " < " + raised);
        }

        [Fact]
        public void APropPickedInTheFormFollowsTheCursorTurnsIsPlacedDroppedAndPickedUpAgain()
        {
            Edit(EditorMode.EVIRO_PLACEMENT);
            TestGame.Invoke(() => Control<ListBox>("props").SelectedItem = "ROCK");
            // Two frames give the game time to create the held rock and move it under the cursor.
            TestGame.Frames(2);
            Vector3 spot = Ground(X, Y);
            Assert.Equal("ROCK", TestGame.Invoke(() => Ghost.Gid));
            // The held prop only has to sit within 1.5 units of the picked point, not exactly on
            // it.
            Assert.True(Vector3.Distance(spot, TestGame.Invoke(() => Ghost.Pos)) < 1.5f);

            float turn = TestGame.Invoke(() => Ghost.Rot.Y);
            // The "w" key must turn the prop one way about Y and "q" must turn it back.
            TestGame.Key("w");
            float turned = TestGame.Invoke(() => Ghost.Rot.Y);
            Assert.True(turned > turn);
            TestGame.Key("q");
            Assert.True(TestGame.Invoke(() => Ghost.Rot.Y) < turned);

            int props = Props();
            // A left click while holding a prop places a copy, so the count goes up by one; the
            // right click then empties the hand.
            TestGame.Click(X, Y, 1);
            Assert.Equal(props + 1, Props());
            TestGame.Click(X, Y, 3);
            Assert.Null(TestGame.Invoke(() => Ghost));
            TestGame.Click(X, Y, 1);
            Leave();

            // With nothing held, the click took the prop under the cursor back into the hand.
            Assert.Equal(props, Props());
            // The prop picked up again keeps its Gid.
            Assert.Equal("ROCK", TestGame.Invoke(() => Ghost.Gid));
        }

        [Fact]
        public void AUnitPlacedForThePickedPlayerAppearsAndIsListed()
        {
            Edit(EditorMode.UNIT_PLACEMENT);
            TestGame.Invoke(() =>
            {
                // Player index 1 receives the unit, and the list item "Mlrs" must produce a unit
                // whose Gid is "MLRS".
                Editor.Form.CreatedPlayers.SelectedIndex = 1;
                Control<ListBox>("units").SelectedItem = "Mlrs";
            });
            int units = TestGame.Invoke(() => CMDGateway.players[1].Assets.Count);
            int listed = TestGame.Invoke(() => Editor.Form.CreatedObjects.Count);
            Vector3 spot = Ground(X, Y);
            TestGame.Click(X, Y, 1);
            Leave();

            Assert.Equal(units + 1, TestGame.Invoke(() => CMDGateway.players[1].Assets.Count));
            // Only X and Z are compared, so the unit's height does not affect the check.
            Assert.Contains(TestGame.Invoke(() => CMDGateway.players[1].Assets.Values.ToList()),
                go => go.Gid == "MLRS" && Vector2.Distance(new Vector2(go.Pos.X, go.Pos.Z), new Vector2(spot.X, spot.Z)) < 1);
            Assert.Equal(listed + 1, TestGame.Invoke(() => Editor.Form.CreatedObjects.Count));
            // The new list entry comes last and starts with the player index and the unit name.
            Assert.StartsWith("1/Mlrs/", TestGame.Invoke(() => Editor.Form.CreatedObjects[listed].ToString()));
        }

        [Fact]
        public void StorageContainerFilesRoundTripThroughTheStorageDevice()
        {
            // A jagged byte array is written and read back through the storage device and must
            // come back equal element by element.
            byte[][] costs = { new byte[] { 1, 0, 1 }, new byte[] { 0, 1, 1 } };
            TestGame.Invoke(() => IOManager.SaveFile("costs.dat", ref costs));
            byte[][] read = null;
            TestGame.Invoke(() => IOManager.LoadFile("costs.dat", ref read));

            // The flag chooses where FileExists looks: the saved file is found with true and not
            // with false.
            Assert.True(TestGame.Invoke(() => IOManager.FileExists("costs.dat", true)));
            Assert.False(TestGame.Invoke(() => IOManager.FileExists("costs.dat", false)));
            Assert.Equal(costs, read);
        }

        /// <summary>A save that stops on a listed unit's malformed text leaves the map file as it was.</summary>
        [Fact]
        public void ASaveThatStopsOnAMalformedUnitKeepsTheOldMapFile()
        {
            // The map text is kept and written back in the finally block, so the shared map file
            // is restored even if the save does overwrite it.
            string before = File.ReadAllText(Settings.pathMap);
            try
            {
                TestGame.Invoke(() =>
                {
                    // The entry follows the listed-unit format, but "ten" is not a number, so
                    // SaveMap must throw a FormatException; the entry is removed afterwards so
                    // later saves never meet it.
                    int added = Editor.Form.CreatedObjects.Add("1/Mlrs/ten/20/0");
                    try
                    {
                        Assert.Throws<FormatException>(() => Editor.SaveMap());
                    }
                    finally
                    {
                        Editor.Form.CreatedObjects.RemoveAt(added);
                    }
                });
                Assert.True(File.Exists(Settings.pathMap));
                Assert.Equal(before, File.ReadAllText(Settings.pathMap));
            }
            finally
            {
                File.WriteAllText(Settings.pathMap, before);
            }
        }

        /// <summary>
        /// Escape, in a game started from its own folder as a player starts it, writes the
        /// terrain paint and the map; a second start loads both and saves them unchanged.
        /// </summary>
        [Fact]
        public void EscapeSavesPaintAndMapAndTheNextStartLoadsThem()
        {
            // A copy of the game in its own folder, so its saves never touch the shared game's
            // files.
            string dir = TestGame.CopyOfGame();
            string map = Path.Combine(dir, "Content/maps/test/map.dat"), paint = Path.Combine(dir, "Content/maps/test/terrainTex.dat");

            TestGame.RunUntilQuit(dir, "Escape");
            var first = new MapDefinition();
            IOManager.LoadFile(map, ref first);
            Assert.True(File.Exists(paint));
            // The copied test map is expected to save 2 players, 10 objects and 6 props.
            Assert.Equal(2, first.players.Count);
            Assert.Equal(10, first.objects.Count);
            Assert.Equal(6, first.props.Count);
            string savedPaint = File.ReadAllText(paint), savedMap = File.ReadAllText(map);

            // The second run loads what the first saved and must write both files back with
            // identical text.
            TestGame.RunUntilQuit(dir, "Escape");
            Assert.Equal(savedPaint, File.ReadAllText(paint));
            Assert.Equal(savedMap, File.ReadAllText(map));
            // The copy is deleted only when every assertion before this line has passed.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Once the editor window has been clicked, a click in the game window gives it back the
        /// focus, so Escape saves and quits.
        /// </summary>
        [Fact]
        public void EscapeAfterTheEditorWindowWasClickedSavesOnceTheGameWindowIsClicked()
        {
            string dir = TestGame.CopyOfGame();
            string output = TestGame.RunUntilQuit(dir, display =>
            {
                // Each step presses, waits 150 ms, releases, then waits 500 ms so the game can
                // react before the next step.
                Action<string, string> hold = (press, release) =>
                {
                    TestGame.Xdotool(press, display);
                    Thread.Sleep(150);
                    TestGame.Xdotool(release, display);
                    Thread.Sleep(500);
                };
                Action<string> key = name => hold("keydown " + name, "keyup " + name);
                Action<int, int> click = (x, y) => hold("mousemove --sync " + x + " " + y + " mousedown 1", "mouseup 1");
                // The game window's client area starts at (22, 22), the 220 wide editor window's at (44, 44).
                key("Control_L");
                // With the editor window's client area at (44, 44) and 220 wide, this point lies
                // inside it, so that window takes the focus.
                click(150, 81);
                key("Down");
                // The first click in the game window comes while the editor is still open; after
                // Left Control closes it, the second click hands the game window the focus that
                // the Escape key needs.
                click(600, 300);
                key("Control_L");
                click(600, 300);
            }, "Escape");

            Assert.True(File.Exists(Path.Combine(dir, "Content/maps/test/terrainTex.dat")));
            var map = new MapDefinition();
            IOManager.LoadFile(Path.Combine(dir, "Content/maps/test/map.dat"), ref map);
            Assert.Equal(2, map.players.Count);
            // The game's own output must contain "Settings Update" before it quits.
            Assert.Contains("Settings Update", output);
            Directory.Delete(dir, true);
        }
    }
}
