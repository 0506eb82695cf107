/*
 * End-to-end tests that drive the running game on its own thread through TestGame. Each test
 * resets the view, then feeds in mouse clicks, drags, keys or queued commands, and checks the
 * players' assets, selections, sight lists, or screenshot pixels. Game state is read inside
 * TestGame.Invoke, and time passes through TestGame.Frames or TestGame.Until, so most steps follow
 * the pattern "queue, let frames run, read back". Build and Kill both go through the command queue
 * of CMDGateway and wait two frames. Most tests that build units kill them again in a finally
 * block, so later tests in the "Game" collection start from the map's own units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MoonGate.components;
using MoonGate.game;
using MoonGate.game.animations;
using MoonGate.game.animations.weapons;
using MoonGate.system;
using MoonGate.system.audio;
using MoonGate.system.resources;
using Moongate.game.maps;
using Moongate.game.objects;
using Moongate.game.objects.bullets;
using Moongate.game.players;
using Xunit;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace MoonGate.Tests
{
    /// <summary>
    /// The game's core on the started level `test`. Spots are picked on the
    /// level's open ground: the human base is around (-100, 20), the AI's around (85, 20), a steep
    /// hill stands at (-60, 8). Units a test builds it also destroys.
    /// </summary>
    [Collection("Game")]
    public class CoreTests
    {
        static IRTSCamera Camera => (IRTSCamera)TestGame.Game.Services.GetService(typeof(IRTSCamera));
        static IDynamicTerrain Terrain => (IDynamicTerrain)TestGame.Game.Services.GetService(typeof(IDynamicTerrain));
        static HPlayer Human => (HPlayer)CMDGateway.players[CMDGateway.hpref];
        /// <summary>
        /// The first player that is not an HPlayer; First throws if the level has no such player.
        /// </summary>
        static Player Ai => CMDGateway.players.First(p => !(p is HPlayer));
        static int AiIndex => CMDGateway.players.IndexOf(Ai);

        [Fact]
        public void TheLevelLoadsBothPlayersUnitsAndTheProps()
        {
            TestGame.ResetView();
            var map = new MapDefinition();
            // The expected state is read from the map file on disk, not from the game, so a loader
            // that drops or alters entries is caught.
            IOManager.LoadFile(Settings.pathMap, ref map);
            TestGame.Invoke(() =>
            {
                Assert.Equal(map.players.Count, CMDGateway.players.Count);
                for (int i = 0; i < map.players.Count; i++)
                {
                    Assert.Equal(map.players[i].name, CMDGateway.players[i].Name);
                    Assert.Equal(map.players[i].human, CMDGateway.players[i] is HPlayer);
                    Assert.Equal(map.players[i].teamColor, CMDGateway.players[i].TeamColor);
                }
                AssertUnitsAsOnMap(map);
                // Props are gathered from every non-null node of the terrain's quadtree, so a prop
                // stored in two nodes would make the count too high.
                var props = Terrain.GetQTree().Where(n => n != null).SelectMany(n => n.envObjects).ToList();
                Assert.Equal(map.props.Count, props.Count);
                foreach (var prop in map.props)
                    Assert.Contains(props, e => e.Gid == prop.gid && e.Pos == prop.position && RenderManager.models.ContainsKey(e.Gid));
            });
        }

        [Fact]
        public void AClickOrADragBoxSelectsAndThePanelShowsNamesAndHealth()
        {
            TestGame.ResetView();
            GameObject[] tanks = TestGame.Invoke(() => Human.Assets.Values.Where(a => a.Gid == "TANK").Take(2).ToArray());
            Point a = OnScreen(tanks[0].Pos), b = OnScreen(tanks[1].Pos);
            Bitmap none = TestGame.Screenshot();
            // With nothing selected, the panel area shows neither the white name text nor the tan
            // health text.
            Assert.False(Shows(none, System.Drawing.Color.White, 185, 480, 550, 600) || Shows(none, System.Drawing.Color.Tan, 185, 480, 550, 600));

            // Button 1 is the left button here and 3 the right one, as the right-click tests bear
            // out.
            TestGame.Click(a.X, a.Y, 1);
            Assert.Equal(new[] { tanks[0] }, TestGame.Invoke(() => Human.selectedUnits.ToArray()));
            Assert.True(tanks[0].Selected);
            Bitmap one = TestGame.Screenshot();
            // With one unit selected, the name shows in the left strip and the health text to its
            // right.
            Assert.True(Shows(one, System.Drawing.Color.White, 181, 530, 255, 575) && Shows(one, System.Drawing.Color.Tan, 255, 530, 420, 575));

            // The box is padded by 20 pixels round both tanks, so both screen centres fall inside
            // it.
            var box = Rectangle.FromLTRB(Math.Min(a.X, b.X) - 20, Math.Min(a.Y, b.Y) - 20, Math.Max(a.X, b.X) + 20, Math.Max(a.Y, b.Y) + 20);
            TestGame.Drag(box.Left, box.Top, box.Right, box.Bottom);
            TestGame.Invoke(() =>
            {
                // The expected selection is worked out from screen positions at check time,
                // buildings left out. Any other unit that happens to fall in the box is expected
                // too, not only the two tanks.
                var inBox = Human.Assets.Values.Where(u => !(u is Building) && box.Contains(OnScreenNow(u.Pos))).ToList();
                Assert.Contains(tanks[1], inBox);
                Assert.Equal(inBox.OrderBy(u => u.Id), Human.selectedUnits.OrderBy(u => u.Id));
                Assert.Equal(inBox.Count, Human.NumOfSelectedUnits);
                // Each own asset's Selected flag must match whether it is in the box, so no unit
                // outside it stays selected.
                Assert.All(Human.Assets.Values, u => Assert.Equal(inBox.Contains(u), u.Selected));
            });
            Bitmap two = TestGame.Screenshot();
            // A group selection is checked with rectangles that differ from the single-unit ones.
            Assert.True(Shows(two, System.Drawing.Color.White, 181, 505, 245, 580) && Shows(two, System.Drawing.Color.Tan, 245, 505, 420, 580));
        }

        [Fact]
        public void ARightClickOnGroundMovesTheGroupRoundBlockedGroundAndShiftQueues()
        {
            TestGame.ResetView();
            // Two tanks next to the human base, on the near side of the hill from the target.
            Unit a = (Unit)Build(CMDGateway.hpref, "Tank", -85, -25), b = (Unit)Build(CMDGateway.hpref, "Tank", -69, -30);
            try
            {
                Point sa = OnScreen(a.Pos), sb = OnScreen(b.Pos);
                TestGame.Drag(Math.Min(sa.X, sb.X) - 20, Math.Min(sa.Y, sb.Y) - 20, Math.Max(sa.X, sb.X) + 20, Math.Max(sa.Y, sb.Y) + 20);
                Assert.Equal(new GameObject[] { a, b }, TestGame.Invoke(() => Human.selectedUnits.OrderBy(u => u.Id).ToArray()));

                // The straight way to the target crosses the hill's blocked cells.
                Vector3 target = Ground(-30, 40);
                // The line is sampled at 50 points, at fractions 0 to 0.98 of the way. One blocked
                // sample is enough to make the move need path-finding.
                Assert.Contains(Enumerable.Range(0, 50), i => !Walkable(Vector3.Lerp(a.Pos, target, i / 50f)));
                Point st = OnScreen(target);
                TestGame.Click(st.X, st.Y, 3);
                // The markers are read straight after the click, before either unit has moved.
                Vector3 first = TestGame.Invoke(() => a.DestinationMarker), other = TestGame.Invoke(() => b.DestinationMarker);
                Assert.Equal(MovingType.PathSmooth, TestGame.Invoke(() => a.GetMovingType()));
                Assert.Equal(MovingType.PathSmooth, TestGame.Invoke(() => b.GetMovingType()));
                // The group spreads out round the clicked point.
                Assert.Equal(16, Math.Abs(first.X - other.X), 2);
                Assert.Equal(first.Z, other.Z, 2);
                // The first unit's destination stays within 14 world units of the clicked ground
                // point.
                Assert.True(Vector2.Distance(new Vector2(first.X, first.Z), new Vector2(target.X, target.Z)) < 14, "first destination " + first);

                Point s2 = OnScreen(Ground(-60, 55));
                // Holding left Shift makes the right click queue a second order instead of
                // replacing the first.
                WithLeftShift(() => TestGame.Click(s2.X, s2.Y, 3));
                // The queued order waits while the unit still follows its first path.
                Assert.Equal(1, TestGame.Invoke(() => a.GetNumCommands()));
                Assert.Equal(MovingType.PathSmooth, TestGame.Invoke(() => a.GetMovingType()));

                // The closest approach is tracked on every poll, because with an order queued the
                // unit need not stop at its first destination.
                float nearestToFirst = float.MaxValue;
                TestGame.Until(() => TestGame.Invoke(() =>
                {
                    // Every poll checks that neither unit stands on a blocked cell while walking
                    // round the hill.
                    foreach (Unit u in new[] { a, b })
                        Assert.True(Walkable(u.Pos), "walked onto blocked ground at " + u.Pos);
                    nearestToFirst = Math.Min(nearestToFirst, Vector3.Distance(a.Pos, first));
                    // Done only when both units have an empty queue and no movement; Until gives
                    // up after its limit of 120.
                    return a.GetNumCommands() == 0 && a.GetMovingType() == MovingType.None
                        && b.GetNumCommands() == 0 && b.GetMovingType() == MovingType.None;
                }), 120);
                Assert.True(nearestToFirst < 20, "came no nearer than " + nearestToFirst + " to " + first);
                Vector3 second = TestGame.Invoke(() => a.DestinationMarker);
                // The final marker is the queued destination, so the unit must end near it.
                Assert.True(Vector3.Distance(a.Pos, second) < 20, "stopped at " + a.Pos + " short of " + second);
                Assert.True(Vector2.Distance(new Vector2(second.X, second.Z), new Vector2(-60, 55)) < 14, "second destination " + second);
            }
            finally
            {
                // The finally block kills both tanks even when an assertion fails, so they do not
                // disturb later tests.
                Kill(a);
                Kill(b);
            }
        }

        [Fact]
        public void ARightClickOnASeenEnemyAttacksItUntilItIsRemovedWithAnExplosion()
        {
            TestGame.ResetView();
            GameObject tank = Build(CMDGateway.hpref, "Tank", -85, 58);
            GameObject factory = Build(AiIndex, "Factory", -45, 58);
            Vector3 start = tank.Pos, spot = factory.Pos;
            try
            {
                // Two frames let sight be worked out for the new units.
                TestGame.Frames(2);
                // The factory is in the human's sight list, which makes a right click on it an
                // attack.
                Assert.Contains(TestGame.Invoke(() => Human.objectsOfInterest.ToArray()), v => v.assetKey == factory.Id);
                // Seen, but out of every weapon's reach: nobody fires at it unordered.
                Thread.Sleep(1500);
                // Health still 1 after the wait shows that nothing fired at the factory unordered.
                Assert.Equal(1f, TestGame.Invoke(() => factory.Health));

                Point st = OnScreen(tank.Pos), sf = OnScreen(factory.Pos);
                TestGame.Click(st.X, st.Y, 1);
                Assert.Equal(new[] { tank }, TestGame.Invoke(() => Human.selectedUnits.ToArray()));
                TestGame.Click(sf.X, sf.Y, 3);
                // The test waits until the AI's assets no longer hold the factory's id, which is
                // the removal.
                TestGame.Until(() => TestGame.Invoke(() => !Ai.Assets.ContainsKey(factory.Id)), 60);

                // The tank has moved more than one unit from where it was built, so it had to come
                // into range first.
                Assert.True(Vector3.Distance(tank.Pos, start) > 1, "the tank closed in");
                Assert.True(factory.Health <= 0);
                // The position was taken before the removal, and an explosion must have been
                // spawned exactly there.
                Assert.True(TestGame.Invoke(() => Explosions().Any(t => t.pos == spot)));
            }
            finally
            {
                Kill(tank);
                Kill(factory);
            }
        }

        [Fact]
        public void SightDecidesWhatEachSideSeesAndTheAiAttacksWhatItSees()
        {
            TestGame.ResetView();
            TestGame.Invoke(() =>
            {
                // At the start, neither side has any of the other's units in its sight list.
                Assert.DoesNotContain(Ai.objectsOfInterest, v => v.player == CMDGateway.hpref);
                Assert.DoesNotContain(Human.objectsOfInterest, v => v.player == AiIndex);
            });

            // The outpost is put close to the AI base, inside its sight.
            GameObject outpost = Build(CMDGateway.hpref, "Factory", 42, 18);
            try
            {
                TestGame.Frames(2);
                TestGame.Invoke(() =>
                {
                    Assert.Contains(Ai.objectsOfInterest, v => v.player == CMDGateway.hpref && v.assetKey == outpost.Id);
                    // The outpost sees the AI turret next to it, not the AI factory further on.
                    int turret = Ai.Assets.Values.Single(u => u.Gid == "TURRET").Id, factory = Ai.Assets.Values.Single(u => u.Gid == "FACTORY").Id;
                    Assert.Contains(Human.objectsOfInterest, v => v.assetKey == turret);
                    Assert.DoesNotContain(Human.objectsOfInterest, v => v.assetKey == factory);
                });

                // The AI has to damage the outpost within the limit, then remove it within a
                // longer one.
                TestGame.Until(() => TestGame.Invoke(() => outpost.Health < 1), 30);
                TestGame.Until(() => TestGame.Invoke(() => !Human.Assets.ContainsKey(outpost.Id)), 60);
            }
            finally
            {
                Kill(outpost);
            }
        }

        [Fact]
        public void TheMiniMapMarksOwnUnitsSeenEnemiesAndTheCameraAndAClickMovesIt()
        {
            TestGame.ResetView();
            GameObject enemy = Build(AiIndex, "Factory", -45, 58);
            TestGame.Frames(2);
            // The screenshot is taken before the kill, so the enemy's mark is still drawn; its Pos
            // stays readable afterwards.
            Bitmap shot = TestGame.Screenshot();
            Kill(enemy);
            // World units per minimap pixel. For example, a terrain size of 300 gives a ratio of
            // 4, and an enemy at world x -100 is then drawn at 73 - 25 + 2 = 48.
            float ratio = TestGame.Invoke(() => Terrain.getTerrainSize().X / 150f * 2f);
            int h = Settings.screenHeight;
            // Enemy marks use the offsets 73 and h - 77; own units use 75 and h - 75 below. Each
            // sample is taken 2 pixels in from the offset.
            Func<Vector3, Point> mark = p => new Point((int)(73 + p.X / ratio) + 2, (int)(h - 77 + p.Z / ratio) + 2);

            Assert.Equal(Rgb(System.Drawing.Color.Red), Rgb(shot.GetPixel(mark(enemy.Pos).X, mark(enemy.Pos).Y)));
            GameObject unseen = TestGame.Invoke(() => Ai.Assets.Values.First(u => u.Gid == "TANK"));
            // An AI tank the human does not see must not be drawn red.
            Assert.NotEqual(Rgb(System.Drawing.Color.Red), Rgb(shot.GetPixel(mark(unseen.Pos).X, mark(unseen.Pos).Y)));
            foreach (GameObject own in TestGame.Invoke(() => Human.Assets.Values.ToArray()))
            {
                Point p = new Point((int)(75 + own.Pos.X / ratio) + 2, (int)(h - 75 + own.Pos.Z / ratio) + 2);
                // Own units within 5 pixels of the enemy mark are skipped, since the red mark may
                // cover them.
                if (Math.Abs(p.X - mark(enemy.Pos).X) > 5 || Math.Abs(p.Y - mark(enemy.Pos).Y) > 5)
                    Assert.Equal(Rgb(System.Drawing.Color.WhiteSmoke), Rgb(shot.GetPixel(p.X, p.Y)));
            }
            // The camera's mark darkens the radar under it (black at half alpha).
            Vector3 eye = TestGame.Invoke(() => Camera.getCameraPosition);
            Point cam = new Point((int)(75 + eye.X / ratio) + 1, (int)(h - 75 + eye.Z / ratio) + 1);
            System.Drawing.Color marked = shot.GetPixel(cam.X, cam.Y), radar = shot.GetPixel(cam.X - 4, cam.Y);
            // Each channel under the camera mark must be at most 70 % of the radar pixel 4 pixels
            // to its left.
            Assert.True(marked.R <= radar.R * 0.7 && marked.G <= radar.G * 0.7 && marked.B <= radar.B * 0.7);

            TestGame.Click(100, h - 100, 1);
            Vector3 moved = TestGame.Invoke(() => Camera.getCameraPosition);
            // The click lies 100 - 75 = 25 pixels right of and 25 pixels above the minimap origin,
            // so the camera moves to 25·ratio and -25·ratio. Its height stays the same.
            Assert.Equal(25 * ratio, moved.X, 2);
            Assert.Equal(-25 * ratio, moved.Z, 2);
            Assert.Equal(eye.Y, moved.Y, 2);
            // The camera has moved, so the view is reset for the next test.
            TestGame.ResetView();
        }

        [Fact]
        public void TheConsoleResetRebuildsTheUnitsFromTheMap()
        {
            TestGame.ResetView();
            int[] before = TestGame.Invoke(() => CMDGateway.players.SelectMany(p => p.Assets.Keys).ToArray());
            // Grave opens the console, the command is typed and entered, and grave closes it
            // again.
            TestGame.Key("grave");
            TestGame.Type("reset");
            TestGame.Key("Return");
            TestGame.Key("grave");
            Assert.False(ConsoleMenu.active);
            TestGame.Frames(2);

            var map = new MapDefinition();
            IOManager.LoadFile(Settings.pathMap, ref map);
            TestGame.Invoke(() =>
            {
                // No asset key from before the reset survives, so every unit was built anew.
                Assert.DoesNotContain(CMDGateway.players.SelectMany(p => p.Assets.Keys), k => before.Contains(k));
                AssertUnitsAsOnMap(map);
            });
        }

        [Fact]
        public void AUnitHitTwiceInOneFlushIsRemovedOnceAndItsLaterOrdersAreDropped()
        {
            TestGame.ResetView();
            GameObject u = Build(CMDGateway.hpref, "Tank", -140, 120);
            TestGame.Invoke(() =>
            {
                // Two lethal hits are queued for the same unit before any flush.
                CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.DAMAGE, 0, u.Id, 9999));
                CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.DAMAGE, 0, u.Id, 9999));
                // A move and an attack are queued after the hits, in the same flush.
                CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.MOVE, u.Id, MovingType.PathSmooth, new Vector2(-140, 140), true, true));
                CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.ATTACK, u.Id, u.Id));
                CMDGateway.Flush(new GameTime());
                // The removals that the hits ordered ran in the same flush, after the orders.
                Assert.False(Human.Assets.ContainsKey(u.Id));
                // Exactly one explosion with positive time at the unit's position, so the unit was
                // removed once and not twice.
                Assert.Single(Explosions(), t => t.pos == u.Pos && t.time > 0);
            });
        }

        [Fact]
        public void ASelectedUnitThatDiesLeavesTheSelection()
        {
            TestGame.ResetView();
            GameObject a = Build(CMDGateway.hpref, "Tank", -160, 80), b = Build(CMDGateway.hpref, "Tank", -160, 100);
            TestGame.Invoke(() =>
            {
                // Both calls add to the selection: the check after the kill expects b still
                // selected, so false here does not deselect b.
                Human.SetSelected(a, true);
                Human.SetSelected(b, false);
            });
            Kill(a);
            TestGame.Invoke(() =>
            {
                Assert.Equal(new[] { b }, Human.selectedUnits.ToArray());
                Assert.Equal(1, Human.NumOfSelectedUnits);
                Assert.False(a.Selected);
            });
            Kill(b);
            // Once b dies too, the selection count drops to zero.
            Assert.Equal(0, TestGame.Invoke(() => Human.NumOfSelectedUnits));
        }

        [Fact]
        public void APooledBulletIsReinitialisedForItsNextShotAndKeptToItsKind()
        {
            // A fresh pool, separate from MGResources.pool, so the game's bullets play no part.
            var pool = new ResourcePool();
            // Every update steps the bullet by 0.1 seconds.
            var step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1), TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
            var shot = new BulletDefinition(BulletType.BULLET, "SHELL", SoundTrack.None, 50, 10, 2);
            shot.Set(Vector3.Zero, new Vector3(10, 0, 0));
            Bullet spent = pool.GetBul(shot);
            // Updating until its time reaches removeTime spends the bullet, as in a finished shot.
            while (spent.time < spent.removeTime)
                spent.Update(step);
            // The spent bullet goes back into the pool under its own type.
            pool.Add(spent.btype, spent);
            var shell = new BulletDefinition(BulletType.MORTAR, "MORTARSHELL", SoundTrack.None, 40, 40, 4);
            shell.Set(Vector3.Zero, new Vector3(0, 0, 30));
            // A spare mortar bullet waits in the pool beside it.
            pool.Add(BulletType.MORTAR, pool.GetBul(shell));

            var next = new BulletDefinition(BulletType.BULLET, "SHELL", SoundTrack.None, 50, 30, 3);
            next.Set(new Vector3(100, 5, 100), new Vector3(120, 5, 100));
            Bullet again = pool.GetBul(next);
            // The same object is handed out again for the next direct shot.
            Assert.Same(spent, again);
            Assert.Equal(0f, again.time);
            // Time is reset, and the damage comes from the new definition, not the old one.
            Assert.Equal(30, again.damage);
            again.Update(step);
            // After one step the bullet is at the new origin's coordinates, not near where the
            // spent shot ended.
            Assert.Equal(100f, again.position.X, 2);
            Assert.Equal(100f, again.position.Z, 2);
            // The spare mortar shell is not handed out for a direct shot.
            Assert.IsType<DirectBullet>(pool.GetBul(next));
        }

        /// <summary>
        /// A lowered launcher that finds a target with its hull already aimed raises fully first
        /// and fires only then.
        /// </summary>
        [Fact]
        public void ALoweredLauncherThatFindsATargetRaisesFullyBeforeItFires()
        {
            TestGame.ResetView();
            GameObject factory = Build(AiIndex, "Factory", -45, 58);
            try
            {
                TestGame.Invoke(() =>
                {
                    // Any existing MLRS serves as the carrier; the launcher under test is built
                    // fresh below.
                    var carrier = (StandardUnit)Human.Assets.Values.First(u => u.Gid == "MLRS");
                    var launcher = new Mlrs(AttackType.GROUND, 1000, 1, 1, 0.5f, new BulletDefinition(BulletType.BULLET, "SHELL", SoundTrack.None, 50, 0, 1), Vector3.Zero);
                    var seen = new List<VisibleObject> { new VisibleObject(AiIndex, factory.Id) };
                    Vector3 at = carrier.Pos;
                    // The hull angle is atan2 of the x and z offsets, so the hull already faces
                    // the factory.
                    double hull = Math.Atan2(factory.Pos.X - at.X, factory.Pos.Z - at.Z);
                    // Shots are counted through BulletManager's private static bullet list.
                    var bullets = (List<Bullet>)typeof(BulletManager).GetField("bullets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    int before = bullets.Count;

                    // Over a second: the search runs and finds the factory.
                    launcher.Update(carrier, 1.5f, ref seen, at, ref hull);
                    Assert.Equal(before, bullets.Count);
                    int updates = 1;
                    // Steps of 0.01 are taken until one bullet appears, at most 200 of them;
                    // updates counts the first call as well.
                    for (; bullets.Count == before && updates < 200; updates++)
                        launcher.Update(carrier, 0.01f, ref seen, at, ref hull);
                    Assert.Equal(before + 1, bullets.Count);
                    // Raising to 0.5 takes 50 steps of 0.01.
                    Assert.True(updates > 50, "fired after " + updates + " updates");
                });
            }
            finally
            {
                Kill(factory);
            }
        }

        /// <summary>A unit ordered to attack what no path reaches stays where it is, and the game goes on.</summary>
        [Fact]
        public void AnAttackOnATargetNoPathReachesIsGivenUpAndTheGameGoesOn()
        {
            TestGame.ResetView();
            Unit tank = (Unit)Build(CMDGateway.hpref, "Tank", -85, 58);
            GameObject factory = Build(AiIndex, "Factory", 60, 100);
            // A deep copy of the path map, so its rows can be restored after the test.
            byte[][] open = TestGame.Invoke(() => CMDGateway.pathMap.Select(row => (byte[])row.Clone()).ToArray());
            bool running = false;
            try
            {
                TestGame.Invoke(() =>
                {
                    // Zero marks a cell blocked (Walkable treats 1 as open), so no path reaches
                    // the factory.
                    foreach (byte[] row in CMDGateway.pathMap)
                        Array.Clear(row, 0, row.Length);
                    CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.ATTACK, tank.Id, factory.Id));
                });
                // Times out if the game thread is stuck looking for a path.
                TestGame.Frames(10);
                // Set only once the frames have run. If the game thread is stuck, the cleanup
                // below, which needs it through Invoke, is skipped.
                running = true;
                Assert.Equal(MovingType.None, TestGame.Invoke(() => tank.GetMovingType()));
            }
            finally
            {
                if (running)
                {
                    TestGame.Invoke(() =>
                    {
                        // The rows are restored in place, because the game keeps the same row
                        // arrays.
                        for (int i = 0; i < open.Length; i++)
                            open[i].CopyTo(CMDGateway.pathMap[i], 0);
                    });
                    Kill(tank);
                    Kill(factory);
                }
            }
        }

        /// <summary>
        /// A sight square moved further than its size on one axis, or on both, is taken off whole
        /// where it was and put on whole where it is; one that starts past the map's far edge
        /// changes nothing.
        /// </summary>
        [Fact]
        public void ASightSquareMovedClearOfItselfIsTakenOffAndPutOnWhole()
        {
            TestGame.Start();
            TestGame.Invoke(() =>
            {
                // Start is kept so the visibility map can be put back as it was.
                byte[,] map = Human.visibilityMap, start = (byte[,])map.Clone();
                // Tiles 8..12 on both axes round (10, 10) for a sight of 5; map[y, x].
                Func<int, int, int, int, int> inside = (x, y, cx, cy) => x >= cx - 2 && x <= cx + 2 && y >= cy - 2 && y <= cy + 2 ? 1 : 0;
                try
                {
                    // The square round (10, 10) is put on by hand, so the first move has counts to
                    // take off.
                    for (int y = 8; y <= 12; y++)
                        for (int x = 8; x <= 12; x++)
                            map[y, x]++;
                    // The first move is 2 on x and 7 on y, clear of itself on one axis; the second
                    // is 6 on both axes.
                    foreach (int[] move in new[] { new[] { 10, 10, 12, 17 }, new[] { 12, 17, 18, 23 } })
                    {
                        var before = (byte[,])map.Clone();
                        Human.SetLocalLOS(new Vector2(move[0], move[1]), new Vector2(move[2], move[3]), 5);
                        for (int y = 0; y < 32; y++)
                            for (int x = 0; x < 32; x++)
                                Assert.Equal(before[y, x] - inside(x, y, move[0], move[1]) + inside(x, y, move[2], move[3]), map[y, x]);
                    }

                    var edge = (byte[,])map.Clone();
                    // A square that starts at x 250 lies past the far edge, and the map must stay
                    // unchanged.
                    Human.SetLocalLOS(new Vector2(250, 0), 1, true);
                    Assert.Equal(edge, map);
                }
                finally
                {
                    // Array.Copy goes through both two-dimensional arrays in row order, so the
                    // whole map is restored.
                    Array.Copy(start, map, start.Length);
                }
            });
        }

        /// <summary>A right click goes past a seen object whose asset is gone: the selected unit still moves.</summary>
        [Fact]
        public void ARightClickGoesPastASeenObjectWhoseAssetIsGone()
        {
            TestGame.ResetView();
            Unit tank = (Unit)Build(CMDGateway.hpref, "Tank", -85, -25);
            try
            {
                Vector3 target = Ground(-85, -5);
                TestGame.Invoke(() =>
                {
                    Human.SetSelected(tank, true);
                    // A sight entry with asset key -1, which no asset has, stands for an object
                    // that is gone.
                    Human.objectsOfInterest.Add(new VisibleObject(AiIndex, -1));
                    object input = OfGameManager("inputHandler");
                    // The private SendCommand is called with a ray straight down from 100 above
                    // the target, as a right click there would give.
                    input.GetType().GetMethod("SendCommand", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(input, new object[] { new Ray(target + new Vector3(0.5f, 100, 0.5f), Vector3.Down) });
                });
                TestGame.Frames(2);
                Assert.Equal(MovingType.PathSmooth, TestGame.Invoke(() => tank.GetMovingType()));
            }
            finally
            {
                Kill(tank);
            }
        }

        /// <summary>A drag released over the minimap ends there: no box stays, and the next click selects one unit.</summary>
        [Fact]
        public void ADragReleasedOverTheMiniMapEndsThere()
        {
            TestGame.ResetView();
            // The drag starts in the world view and is released over the minimap.
            TestGame.Drag(400, 300, 100, Settings.screenHeight - 100);
            var gui = (MoonGate.gui.GameGui)OfGameManager("gui");
            // No selection box is left open after the release.
            Assert.False(TestGame.Invoke(() => gui.selectionbox));

            TestGame.ResetView();
            GameObject tank = TestGame.Invoke(() => Human.Assets.Values.First(a => a.Gid == "TANK"));
            Point at = OnScreen(tank.Pos);
            TestGame.Click(at.X, at.Y, 1);
            Assert.Equal(new[] { tank }, TestGame.Invoke(() => Human.selectedUnits.ToArray()));
        }

        /// <summary>
        /// A model listed twice is loaded once; a turret's bone position is the bone under the
        /// object's world matrix, and the shared model's bone keeps its own transform.
        /// </summary>
        [Fact]
        public void ModelsAreKeptOnceByFileNameAndABonePositionLeavesTheirBonesAlone()
        {
            TestGame.Start();
            var defs = new GameModels();
            IOManager.LoadFile(Settings.gameDef, ref defs);
            ModelInfo tankModel = defs.models.First(m => m.path.EndsWith("/Tank"));
            // The tank model is listed twice, so loading has to meet the same file name twice.
            defs.models = new List<ModelInfo> { tankModel, tankModel };
            TestGame.Invoke(() =>
            {
                GameModel kept = RenderManager.models["TANK"];
                // Init runs again with that list, and the model already kept under TANK must stay
                // the same instance.
                RenderManager.Init(TestGame.Game.graphics, defs, Camera, Terrain);
                Assert.Same(kept, RenderManager.models["TANK"]);

                GameObject tank = Human.Assets.Values.First(u => u.Gid == "TANK");
                Vector3 muzzle = RenderManager.GetBonePosition(tank);
                // The turret bone is 2.5 from the unit's position, matching the bone's own
                // translation.
                Assert.Equal(2.5f, Vector3.Distance(muzzle, tank.Pos), 3);
                // A freshly created model's bone still holds its 2.5 translation, so
                // GetBonePosition did not change the shared bones.
                Assert.Equal(new Vector3(0, 2.5f, 0), MGResources.CreateModel("MODELS/TANK").Bones["b_turret01"].Transform.Translation);
            });
        }

        /// <summary>Each player holds exactly the map's units for it, where the map puts them.</summary>
        static void AssertUnitsAsOnMap(MapDefinition map)
        {
            var gm = new GameModels();
            IOManager.LoadFile(Settings.gameDef, ref gm);
            for (int i = 0; i < CMDGateway.players.Count; i++)
            {
                // Map objects belong to a player by pid, matched to the player's index.
                var units = map.objects.Where(o => o.pid == i).ToList();
                var assets = CMDGateway.players[i].Assets.Values;
                Assert.Equal(units.Count, assets.Count);
                foreach (var o in units)
                {
                    // A map object's gid is a prototype key; the unit carries the prototype's gid
                    // instead.
                    string gid = gm.prototypes.Single(p => p.key == o.gid).gid;
                    // The map position's X and Y become world X and Z, with the height taken from
                    // the terrain.
                    Vector3 at = new Vector3(o.pos.X, Terrain.GetHeightAt(o.pos), o.pos.Y);
                    Assert.Contains(assets, u => u.Gid == gid && Vector3.Distance(u.Pos, at) < 0.01f);
                }
            }
        }

        /// <summary>The first view of the level, nothing selected, the pointer in the middle.</summary>
        /// <summary>Builds a prototype through the command queue and returns the new object.</summary>
        static GameObject Build(int player, string name, float x, float z)
        {
            TestGame.Invoke(() => CMDGateway.AddCommand(new BuildCommand(player, name, new Vector2(x, z))));
            TestGame.Frames(2);
            // The new object is taken to be the one with the highest Id, which holds as long as
            // ids grow.
            return TestGame.Invoke(() => CMDGateway.players[player].Assets.Values.OrderBy(a => a.Id).Last());
        }

        /// <summary>A field of the game's GameManager, which holds the gui and its input handler.</summary>
        static object OfGameManager(string field)
        {
            // The game manager and its fields are private, so they are read through reflection.
            object manager = typeof(MoonGateGame).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestGame.Game);
            return manager.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        static void Kill(GameObject go)
        {
            // One hit of 9999 kills the object; the two frames let its removal run.
            TestGame.Invoke(() => CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.DAMAGE, 0, go.Id, 9999)));
            TestGame.Frames(2);
        }

        static Vector3 Ground(float x, float z)
        {
            return TestGame.Invoke(() => new Vector3(x, Terrain.GetHeightAt(new Vector2(x, z)), z));
        }

        static bool Walkable(Vector3 p)
        {
            // Cells are 8 world units wide, shifted by 32. For example, x -85 and z -25 give
            // floor(-10.625) + 32 = 21 and floor(-3.125) + 32 = 28.
            return CMDGateway.pathMap[(int)Math.Floor(p.X / 8) + 32][(int)Math.Floor(p.Z / 8) + 32] == 1;
        }

        static Point OnScreen(Vector3 p)
        {
            return TestGame.Invoke(() => OnScreenNow(p));
        }

        /// <summary>Where the camera shows a world point, on the game thread.</summary>
        static Point OnScreenNow(Vector3 p)
        {
            // The identity world matrix projects the point as given; the result is in screen
            // pixels.
            Vector3 s = TestGame.Game.GraphicsDevice.Viewport.Project(p, Camera.getProjection, Camera.getView, Matrix.Identity);
            return new Point((int)Math.Round(s.X), (int)Math.Round(s.Y));
        }

        static List<ParticleManager.Timer> Explosions()
        {
            // The private static particle list of ParticleManager, read through reflection.
            return (List<ParticleManager.Timer>)typeof(ParticleManager)
                .GetField("particles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Whether the rectangle holds text of about that colour (the panel's names are White, its "HP n %" Tan).</summary>
        static bool Shows(Bitmap shot, System.Drawing.Color text, int left, int top, int right, int bottom)
        {
            for (int x = left; x < right; x++)
                for (int y = top; y < bottom; y++)
                {
                    System.Drawing.Color c = shot.GetPixel(x, y);
                    // Near means a summed channel difference below 40; for example, a pixel of
                    // (250, 250, 250) is 15 from White and counts.
                    if (Math.Abs(c.R - text.R) + Math.Abs(c.G - text.G) + Math.Abs(c.B - text.B) < 40)
                        return true;
                }
            return false;
        }

        static int Rgb(System.Drawing.Color c)
        {
            // Alpha is masked off, so colours compare by RGB only.
            return c.ToArgb() & 0xFFFFFF;
        }

        static void WithLeftShift(Action action)
        {
            // The game window is focused and synced first, so the key press reaches the game.
            TestGame.Xdotool("windowfocus --sync " + TestGame.Invoke(() => TestGame.Game.Window.Handle.ToInt64()));
            TestGame.Xdotool("keydown Shift_L");
            // Two frames let the game pick up Shift as held before the action runs.
            TestGame.Frames(2);
            try { action(); }
            finally
            {
                // Shift is released even if the action throws, so later input is not shifted.
                TestGame.Xdotool("keyup Shift_L");
                TestGame.Frames(2);
            }
        }
    }
}
