/*
 * Tracks one player's game objects and a grid that counts, for each tile, how many sight squares
 * cover it. Because covers are counted, squares from several objects overlap without undoing each
 * other, and a nonzero count means at least one square covers the tile. AddAsset registers an
 * object and adds its square through the world-position overload of SetLocalLOS. The other
 * overload shifts an existing square between two tile positions by changing only the strips that
 * enter or leave it. OnTile reads the grid, and subclasses decide how assets are removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Moongate.game.objects;

namespace Moongate.game.players
{
    /// <summary>
    /// This component bundles the gameobjects belonging to this player.
    /// </summary>
    public abstract class Player
    {
        public string Name { get => name; set => name = value; }
        public int ID
        {
            get { return id; }
        }
        public bool Local
        {
            get { return local; }
        }
        public Color TeamColor
        {
            get { return teamColor; }
            set { teamColor = value; }
        }

        public Dictionary<int, GameObject> Assets
        {
            get { return assets; }
        }

        /// <summary>
        /// Truncates both floats to ints and returns the count at row y, column x. A negative
        /// coordinate, or one at or past GetUpperBound(0) of the grid, returns 0 instead of
        /// indexing. For example, OnTile(3.9f, 7.2f) reads visibilityMap[3, 7].
        /// </summary>
        public byte OnTile(float y, float x)
        {
            if (y < 0 || x < 0 || y >= visibilityMap.GetUpperBound(0) || x >= visibilityMap.GetUpperBound(0))
                return 0;
            return visibilityMap[(int)y, (int)x];
        }

        
        /// <summary>
        /// Moves a square of side r from oldPos to newPos, with X and Y truncated straight to tile
        /// indices. It decrements tiles that leave the square and increments tiles that enter it,
        /// so counts added by other objects stay as they are. Each write is skipped when the tile
        /// lies outside 0 to GetUpperBound(0) - 1, so parts of a square off the grid change
        /// nothing.
        /// </summary>
        public void SetLocalLOS(Vector2 oldPos, Vector2 newPos, byte r)
        {
            // Positions that differ only in their fractions pass this test, but they truncate to
            // the same tiles, so every strip below then has zero width.
            if (oldPos == newPos)
                return;

            int oldX = (int)oldPos.X, oldY = (int)oldPos.Y, newX = (int)newPos.X, newY = (int)newPos.Y;
            // These are the top-left corners of the old and new squares. Because r / 2 is integer
            // division, an even r puts one more tile before the position than after it: r = 4 at
            // position 10 covers tiles 8 to 11, while r = 5 covers 8 to 12.
            int xStartOld = oldX - r / 2, xStartNew = newX - r / 2,
                yStartOld = oldY - r / 2, yStartNew = newY - r / 2;
            int i, j;

            // no intersection?
            if (Math.Abs(oldX - newX) >= r || Math.Abs(oldY - newY) >= r)
            {
                // When the squares are at least r apart on either axis, the whole old square is
                // removed and a whole new one is added.
                for (i = xStartOld; i < xStartOld + r; ++i)
                    for (j = yStartOld; j < yStartOld + r; ++j)
                    {
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]--;
                    }

                // The old-start variables are reused here and now hold the new square's corner,
                // the same values as xStartNew and yStartNew.
                xStartOld = newX - r / 2;
                yStartOld = newY - r / 2;
                for (i = xStartOld; i < xStartOld + r; ++i)
                    for (j = yStartOld; j < yStartOld + r; ++j)
                    {
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]++;
                    }
            }
            else if (newY - oldY > 0)
            // vertical movement?
            {
                // hide top
                for (i = xStartOld; i < xStartOld + r; ++i)
                    for (j = yStartOld; j < yStartOld + (newY - oldY); ++j)
                    {
                        // Worked example: r = 5, old (10,10), new (10,12) gives yStartOld 8 and
                        // yStartNew 10. This loop decrements rows 8 and 9, which lie in the old
                        // square (rows 8 to 12) but not the new one (rows 10 to 14). The next loop
                        // increments rows 13 and 14.
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]--;
                    }
                // show bottom
                for (i = xStartNew; i < xStartNew + r; ++i)
                    for (j = yStartNew + r - (newY - oldY); j < yStartNew + r; ++j)
                    {
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]++;
                    }

                // horizontal movement as well?
                if (newX - oldX > 0)
                {
                    // hide left part below
                    for (i = xStartOld; i < xStartOld + (newX - oldX); ++i)
                        for (j = yStartOld + (newY - oldY); j < yStartOld + r; ++j)
                        {
                            // The full-width top and bottom strips are already done, so only the
                            // rows the squares share are left, from yStartOld + (newY - oldY) to
                            // the old bottom. Moving from (10,10) to (12,12) with r = 5 decrements
                            // columns 8 and 9 of rows 10 to 12. The next loop increments columns
                            // 13 and 14 of the same rows.
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]--;
                        }
                    // show right part above
                    for (i = xStartNew + r - (newX - oldX); i < xStartNew + r; ++i)
                        for (j = yStartNew; j < yStartNew + r - (newY - oldY); ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]++;
                        }
                }
                else
                // hide right part below
                {
                    // For a step to the left, the columns leaving are the old square's rightmost
                    // oldX - newX, and the columns entering are the new square's leftmost, in the
                    // same shared rows.
                    for (i = xStartOld + r - (oldX - newX); i < xStartOld + r; ++i)
                        for (j = yStartOld + (newY - oldY); j < yStartOld + r; ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]--;
                        }
                    // show left part above
                    for (i = xStartNew; i < xStartNew + (oldX - newX); ++i)
                        for (j = yStartNew; j < yStartNew + r - (newY - oldY); ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]++;
                        }
                }
            }
            else
            // no vertical movement, north
            {
                // show top
                for (i = xStartNew; i < xStartNew + r; ++i)
                    for (j = yStartNew; j < yStartNew + (oldY - newY); ++j)
                    {
                        // This branch handles upward and purely horizontal moves. The top oldY -
                        // newY rows of the new square are added and the same number of bottom rows
                        // of the old square removed. For a horizontal move that count is zero, and
                        // only the column strips below do any work.
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]++;
                    }
                // hide bottom
                for (i = xStartOld; i < xStartOld + r; ++i)
                    for (j = yStartOld + r - (oldY - newY); j < yStartOld + r; ++j)
                    {
                        if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                            visibilityMap[j, i]--;
                    }

                // horizontal movement as well?
                if (newX - oldX > 0)
                {
                    // hide left part above
                    for (i = xStartOld; i < xStartOld + (newX - oldX); ++i)
                        for (j = yStartOld; j < yStartOld + r - (oldY - newY); ++j)
                        {
                            // Here the shared rows start at the old square's top, yStartOld, and
                            // run for r - (oldY - newY) rows.
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]--;
                        }
                    // show right part below
                    for (i = xStartNew + r - (newX - oldX); i < xStartNew + r; ++i)
                        for (j = yStartNew - (newY - oldY); j < yStartNew + r; ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]++;
                        }
                }
                else
                // hide right part above
                {
                    for (i = xStartOld + r - (oldX - newX); i < xStartOld + r; ++i)
                        for (j = yStartNew - (newY - oldY); j < yStartNew + r; ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]--;
                        }
                    // show left part below
                    for (i = xStartNew; i < xStartNew + (oldX - newX); ++i)
                        for (j = yStartOld; j < yStartOld + r - (oldY - newY); ++j)
                        {
                            if (j >= 0 && i >= 0 && j < visibilityMap.GetUpperBound(0) && i < visibilityMap.GetUpperBound(0))
                                visibilityMap[j, i]++;
                        }
                }
            }
        }

        /// <summary>
        /// Adds one to, or removes one from, the count of every tile in a square of side r around a
        /// world position. Counts saturate at 255 and stop at 0. The position becomes tile indices
        /// by dividing by 16, adding 16 and truncating, so X = 320 becomes tile 36. Vector2 is a
        /// struct, so the caller's value is unchanged.
        /// </summary>
        public void SetLocalLOS(Vector2 newPos, byte r, bool add)
        {
            newPos.X = (int)(16f + newPos.X / 16f);
            newPos.Y = (int)(16f + newPos.Y / 16f);


            int xStart = (int)(newPos.X - r / 2), yStart = (int)(newPos.Y - r / 2);
            // Clamping only the start moves the square instead of trimming it. A centre at tile 1
            // with r = 6 starts at 0 instead of -2 and still covers six tiles.
            xStart = (int)MathHelper.Max(0, xStart);
            yStart = (int)MathHelper.Max(0, yStart);

            // One r serves both axes, so shrinking it for the x edge or the y edge narrows the
            // square on both axes. A start past the edge leaves no square at all.
            if (xStart + r > visibilityMap.GetUpperBound(0) - 1)
            {
                // Example: with GetUpperBound(0) = 127 and xStart = 120, r = 10 would reach past
                // 126, so r becomes 6 and the loop covers tiles 120 to 125.
                r = (byte)MathHelper.Max(0, visibilityMap.GetUpperBound(0) - 1 - xStart);
            }
            if (yStart + r > visibilityMap.GetUpperBound(0) - 1)
            {
                r = (byte)MathHelper.Max(0, visibilityMap.GetUpperBound(0) - 1 - yStart);
            }

            for (int x = xStart; x < xStart + r; ++x)
                for (int y = yStart; y < yStart + r; ++y)
                {

                    // Saturating at byte.MaxValue stops a count of 255 from wrapping to 0 on
                    // another add. On remove, a count already at 0 is left alone.
                    if (add && visibilityMap[y, x] <= byte.MaxValue - 1)
                    {
                        if (y >= 0 && x >= 0 && y < visibilityMap.GetUpperBound(0) && x < visibilityMap.GetUpperBound(0))
                            visibilityMap[y, x]++;
                    }
                    else if (!add && visibilityMap[y, x] > 0)
                    {
                        if (y >= 0 && x >= 0 && y < visibilityMap.GetUpperBound(0) && x < visibilityMap.GetUpperBound(0))
                            visibilityMap[y, x]--;
                    }
                }

        }

        /// <summary>
        /// Registers go under its Id and adds its sight square at once. Dictionary.Add throws
        /// ArgumentException for an Id already present, before the map changes. The object's X and
        /// Z world coordinates become the map's X and Y.
        /// </summary>
        public void AddAsset(GameObject go)
        {
            assets.Add(go.Id, go);
            SetLocalLOS(new Vector2(go.Pos.X, go.Pos.Z), go.LOS, true);
        }

        /// <summary>
        /// Each concrete player type implements removal, and the meaning of the bool result is set
        /// there.
        /// </summary>
        public abstract bool RemoveAsset(int id);

        protected int id;
        /// <summary>
        /// Keyed by GameObject.Id; the capacity of 200 only presizes the table.
        /// </summary>
        protected Dictionary<int, GameObject> assets = new Dictionary<int, GameObject>(200);
        protected bool local;
        protected Color teamColor;
        protected int size;
        protected Vector2 terrainDimension;
        protected Vector2 terrainRenderDimension;

        /// <summary>
        /// Cover counts indexed [row, column]. Both SetLocalLOS overloads write it and OnTile reads
        /// it. A byte holds at most 255 overlapping squares per tile.
        /// </summary>
        public byte[,] visibilityMap;
        public List<VisibleObject> objectsOfInterest = new List<VisibleObject>(50);
        string name;
        #region ctor
        protected Player(int id, string name, bool local_player, Color color, Vector2 dimension, Vector2 rdimension)
        {
            this.id = id;
            local = local_player;
            teamColor = color;
            Name = name;
            // Each side is the terrain dimension times the render dimension, divided by 16, the
            // same 16 the world-position overload of SetLocalLOS divides by. For example,
            // dimension.X 64 and rdimension.X 32 give 128 rows. The first index comes from the X
            // values.
            visibilityMap = new byte[(int)((dimension.X * rdimension.X) / 16), (int)((dimension.Y * rdimension.Y) / 16)];
            terrainDimension = dimension;
            terrainRenderDimension = rdimension;
            // With 128 rows GetUpperBound(0) is 127, so size is 63 + 1 = 64.
            size = (visibilityMap.GetUpperBound(0) / 2) + 1;
        }
        #endregion
    }
}
