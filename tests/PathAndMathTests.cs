/*
 * Checks PathGrid.FindPath on hand-built 8 by 8 byte maps, where 0 blocks a cell and 1 leaves it
 * open. Each search starts at cell (1, 1), world (-20, -20), and fills one curve for world X and
 * one for world Z over time. RegisterPathChange marks an object's footprint as taken (last
 * argument 0) or freed (1), and a taken end cell makes the search fail. The last test covers
 * MathUtils.Turn and WrapAngle.
 */
using System;
using Microsoft.Xna.Framework;
using Moongate.system.pathfinder;
using MoonGate.system.Utils;
using Xunit;

namespace MoonGate.Tests
{
    /// <summary>
    /// The path finder's rules on its own 8 x 8 grid of 8-unit cells (world -32..32), apart from the
    /// running game's grid; and the short-way turn that units and weapons rest on.
    /// </summary>
    public class PathAndMathTests
    {
        /// <summary>
        /// Passed as the model name in every footprint change.
        /// </summary>
        const string NoModel = "NO MODEL";

        static byte[][] OpenMap()
        {
            // The map is indexed [x][z], the same order CellOf's results are used in.
            var map = new byte[8][];
            for (int x = 0; x < 8; x++)
                map[x] = new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 };
            return map;
        }

        /// <summary>
        /// World to cell index: -20 gives floor(-2.5) + 4 = 1, and 21 gives floor(2.625) + 4 = 6.
        /// </summary>
        static int CellOf(float world) { return (int)Math.Floor(world / 8) + 4; }

        static bool Find(PathGrid grid, Point end, Vector2 endPos, out Curve x, out Curve y, out float totalTime)
        {
            x = new Curve();
            y = new Curve();
            // Starting time at -1 shows FindPath set it to 0 on success and left it alone on
            // failure.
            float time = -1;
            totalTime = -1;
            bool found = grid.FindPath(new Point(1, 1), end, new Vector2(-20, -20), endPos, x, y, ref time, ref totalTime);
            Assert.Equal(found ? 0 : -1, time);
            return found;
        }

        [Fact]
        public void PathGoesRoundAWallAndEndsAtTheEndPosition()
        {
            byte[][] map = OpenMap();
            // Blocks column 4 for Z cells 0 to 5, so the path from Z cell 1 must climb to cell 6
            // or 7 and come back.
            for (int z = 0; z < 6; z++)
                map[4][z] = 0;
            var end = new Vector2(21, -19);
            Curve x, y;
            float total;
            Assert.True(Find(new PathGrid(map, 8, 8), new Point(6, 1), end, out x, out y, out total));

            Assert.Equal(-20, x.Evaluate(0), 3);
            Assert.Equal(-20, y.Evaluate(0), 3);
            Assert.Equal(end.X, x.Evaluate(total), 3);
            Assert.Equal(end.Y, y.Evaluate(total), 3);
            // The wall leaves only rows 6 and 7 (world Z 16..32) open, far beyond the straight 41 units.
            Assert.True(total > 80, "path length " + total);
            // Samples 201 points along the curves, so a bend that cuts through the wall between
            // waypoints would land on a 0 cell.
            for (float t = 0; t <= total; t += total / 200)
                Assert.NotEqual(0, map[CellOf(x.Evaluate(t))][CellOf(y.Evaluate(t))]);
        }

        [Fact]
        public void BlockedOffGridOrUnreachableEndGivesFalse()
        {
            byte[][] map = OpenMap();
            // Blocks the end cell (3, 1) itself. Among the later searches, (8, 1) and (1, -1) lie
            // outside indices 0..7, (6, 6) is enclosed, and (3, 6) remains reachable.
            map[3][1] = 0;
            // Cell (6, 6) walled in on all sides.
            for (int dx = -1; dx <= 1; dx++)
                for (int dz = -1; dz <= 1; dz++)
                    if (dx != 0 || dz != 0)
                        map[6 + dx][6 + dz] = 0;
            var grid = new PathGrid(map, 8, 8);
            Curve x, y;
            float total;
            Assert.False(Find(grid, new Point(3, 1), new Vector2(-4, -20), out x, out y, out total));
            Assert.False(Find(grid, new Point(8, 1), new Vector2(36, -20), out x, out y, out total));
            Assert.False(Find(grid, new Point(1, -1), new Vector2(-20, -36), out x, out y, out total));
            Assert.False(Find(grid, new Point(6, 6), new Vector2(20, 20), out x, out y, out total));
            Assert.True(Find(grid, new Point(3, 6), new Vector2(-4, 20), out x, out y, out total));
        }

        [Fact]
        public void TakenFootprintBlocksUntilEveryObjectOnItIsFreed()
        {
            var grid = new PathGrid(OpenMap(), 8, 8);
            var endCell = new Point(6, 1);
            var endPos = new Vector2(20, -20);
            // A (20, -20) and B (22, -18) both fall in end cell (6, 1): 22 / 8 floors to 2 + 4 =
            // 6, and -18 / 8 floors to -3 + 4 = 1.
            var a = new Vector3(20, 3, -20);
            var b = new Vector3(22, 3, -18);
            Curve x, y;
            float total;

            grid.RegisterPathChange(a, NoModel, 0);
            Assert.False(Find(grid, endCell, endPos, out x, out y, out total));
            grid.RegisterPathChange(b, NoModel, 0);
            grid.RegisterPathChange(a, NoModel, 1);
            // Freeing A twice (a unit hit again as it dies) must not free B's cell.
            grid.RegisterPathChange(a, NoModel, 1);
            Assert.False(Find(grid, endCell, endPos, out x, out y, out total));
            grid.RegisterPathChange(b, NoModel, 1);
            Assert.True(Find(grid, endCell, endPos, out x, out y, out total));
        }

        [Fact]
        public void TurnGoesTheShortWayRoundAndLandsOnTarget()
        {
            // From 3 to -3 the direct way is 6 radians down, but the short way crosses pi upward,
            // only 2pi - 6 ≈ 0.28. With these arguments one step is 0.1, so current rises to 3.1.
            double current = 3.0, target = -3.0;
            MathUtils.Turn(ref current, ref target, 0.1f, 1f);
            Assert.Equal(3.1, current, 4);
            for (int i = 0; i < 5; i++)
                MathUtils.Turn(ref current, ref target, 0.1f, 1f);
            // The steps cross pi and wrap, and the last one lands exactly on -3 instead of
            // overshooting; the target is left as it was.
            Assert.Equal(-3.0, current);
            Assert.Equal(-3.0, target);

            current = -1.0;
            MathUtils.Turn(ref current, ref target, 0.5f, 1f);
            // From -1 to -3 the short way is down, so one step of 0.5 gives -1.5.
            Assert.Equal(-1.5, current, 4);
            // 3pi/2 lies beyond pi and wraps to -pi/2.
            Assert.Equal(-Math.PI / 2, MathUtils.WrapAngle(3 * Math.PI / 2), 6);
        }
    }
}
