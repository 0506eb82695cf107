using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.system;
using MoonGate.system.pathfinder;

namespace Moongate.system.pathfinder
{
    /// <summary>The game's entry points to the path grid of the running level (nothing happens before Init).</summary>
    static class PathFindManager
    {
        static PathGrid grid;

        public static void Init(IDynamicTerrain dynter, byte[][] pathMap, int gridSize, int cellSize)
        {
            grid = new PathGrid(pathMap, gridSize, cellSize);
        }

        public static void RegisterPathChange(Vector3 pos, string gid, int mode)
        {
            if (grid != null)
                grid.RegisterPathChange(pos, gid, mode);
        }

        public static bool FindPath(Point startCell, Point endCell, Vector2 startPos, Vector2 endPos,
            ref Curve curveX, ref Curve curveY, ref float time, ref float totalTime)
        {
            return grid != null && grid.FindPath(startCell, endCell, startPos, endPos, curveX, curveY, ref time, ref totalTime);
        }
    }

    /// <summary>
    /// A* over a path grid (cell [x][y] covers world X and Z; cell = gridSize / 2 + world / cellSize).
    /// A cell is free when the terrain is walkable and no registered object stands on it.
    /// </summary>
    class PathGrid
    {
        const byte Opened = 1, Closed = 2;

        readonly byte[][] map;
        readonly int size, cell;
        readonly PathGridNode[] nodes;
        /// <summary>How many registered objects cover each cell; kept apart from the terrain map.</summary>
        readonly int[,] taken;
        /// <summary>
        /// Footprints registered and not yet freed, by position and gid, so registering or freeing
        /// the same object twice (a unit stopping twice, a dying unit hit again) changes nothing.
        /// </summary>
        readonly HashSet<(float, float, string)> registered = new HashSet<(float, float, string)>();

        public PathGrid(byte[][] pathMap, int gridSize, int cellSize)
        {
            map = pathMap;
            size = gridSize;
            cell = cellSize;
            nodes = new PathGridNode[size * size];
            taken = new int[size, size];
        }

        int Cell(float world) { return (int)Math.Floor(world / cell) + size / 2; }
        float Centre(int c) { return (c - size / 2) * cell + cell / 2f; }
        bool Inside(int x, int y) { return x >= 0 && y >= 0 && x < size && y < size; }
        bool Free(int x, int y) { return Inside(x, y) && map[x][y] != 0 && taken[x, y] == 0; }

        /// <summary>
        /// Mode 0 takes the cells under the object's footprint (its model's StarTemplate: half-extent
        /// in world units on X and Z; just the cell under pos without a model), mode 1 frees them.
        /// </summary>
        public void RegisterPathChange(Vector3 pos, string gid, int mode)
        {
            var key = (pos.X, pos.Z, gid);
            if (mode == 0 ? !registered.Add(key) : !registered.Remove(key))
                return;
            GameModel gm = null;
            if (gid != null)
                RenderManager.models.TryGetValue(gid, out gm);
            Point ext = gm == null ? new Point() : gm.StarTemplate;
            for (int x = Math.Max(Cell(pos.X - ext.X), 0); x <= Math.Min(Cell(pos.X + ext.X), size - 1); x++)
                for (int y = Math.Max(Cell(pos.Z - ext.Y), 0); y <= Math.Min(Cell(pos.Z + ext.Y), size - 1); y++)
                    taken[x, y] += mode == 0 ? 1 : -1;
        }

        /// <summary>
        /// Finds a path of free cells (8 neighbours, no corner cutting) and puts it into the curves:
        /// world X and Z of startPos, the centres of the cells between, and endPos, keyed by the
        /// distance travelled; totalTime is the length. False when the end cell is off the grid,
        /// blocked, taken or unreachable.
        /// </summary>
        public bool FindPath(Point start, Point end, Vector2 startPos, Vector2 endPos, Curve curveX, Curve curveY,
            ref float time, ref float totalTime)
        {
            if (!Inside(start.X, start.Y) || !Free(end.X, end.Y))
                return false;
            Array.Clear(nodes, 0, nodes.Length);
            uint first = (uint)(start.X * size + start.Y), goal = (uint)(end.X * size + end.Y);
            nodes[first] = new PathGridNode { Parent = first, Pos = first, PosX = start.X, PosY = start.Y, OpenOrClosed = Opened };
            var open = new List<uint> { first };
            while (open.Count > 0)
            {
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                    if (nodes[open[i]].F < nodes[open[best]].F)
                        best = i;
                PathGridNode n = nodes[open[best]];
                open.RemoveAt(best);
                if (n.Pos == goal)
                {
                    MakeCurves(first, goal, startPos, endPos, curveX, curveY);
                    time = 0;
                    totalTime = curveX.Keys[curveX.Keys.Count - 1].Position;
                    return true;
                }
                nodes[n.Pos].OpenOrClosed = Closed;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int x = n.PosX + dx, y = n.PosY + dy;
                        bool diagonal = dx != 0 && dy != 0;
                        if (!Free(x, y) || diagonal && !(Free(x, n.PosY) && Free(n.PosX, y)))
                            continue;
                        uint p = (uint)(x * size + y);
                        int gone = n.Gone + (diagonal ? 14 : 10);
                        if (nodes[p].OpenOrClosed == Closed || nodes[p].OpenOrClosed == Opened && nodes[p].Gone <= gone)
                            continue;
                        if (nodes[p].OpenOrClosed != Opened)
                            open.Add(p);
                        int hx = Math.Abs(end.X - x), hy = Math.Abs(end.Y - y);
                        nodes[p] = new PathGridNode { Parent = n.Pos, Pos = p, PosX = x, PosY = y, Gone = gone,
                            F = gone + 10 * Math.Max(hx, hy) + 4 * Math.Min(hx, hy), OpenOrClosed = Opened };
                    }
            }
            return false;
        }

        void MakeCurves(uint first, uint goal, Vector2 startPos, Vector2 endPos, Curve curveX, Curve curveY)
        {
            var path = new List<PathReturnNode>();
            for (uint p = goal; p != first; p = nodes[p].Parent)
                path.Insert(0, new PathReturnNode { Pos = p, PosX = nodes[p].PosX, PosY = nodes[p].PosY, Parent = nodes[p].Parent });
            // The start and end cells hold startPos and endPos, so their centres are left out.
            var points = new List<Vector2> { startPos };
            for (int i = 0; i < path.Count - 1; i++)
                points.Add(new Vector2(Centre(path[i].PosX), Centre(path[i].PosY)));
            points.Add(endPos);
            curveX.Keys.Clear();
            curveY.Keys.Clear();
            float distance = 0;
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                    distance += Vector2.Distance(points[i - 1], points[i]);
                curveX.Keys.Add(new CurveKey(distance, points[i].X));
                curveY.Keys.Add(new CurveKey(distance, points[i].Y));
            }
            curveX.ComputeTangents(CurveTangent.Smooth);
            curveY.ComputeTangents(CurveTangent.Smooth);
        }
    }
}
