using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

/**
 * This is generally used for debugging purpose only
 * */
namespace MoonGate.system
{
    /// <summary>
    /// Mutable static fields shared by the whole game; console commands change the render flags at
    /// runtime.
    /// </summary>
    static class Settings
    {
        /// <summary>
        /// Values are the multisample counts, so a cast to int gives the sample number directly.
        /// </summary>
        public enum antiAliasing
        {
            NONE = 0,
            TWO_SAMPLES = 2,
            FOUR_SAMPLES = 4
        };
        public static string gameDef = "Content/gamedef/gamedef.dat";//path to gamedef.dat xml file
        /// <summary>
        /// No default value; it must be assigned before the editor saves or the console resets,
        /// because both pass it straight to IOManager.
        /// </summary>
        public static string pathMap;
        public static string pathTerrainColor;
        /// <summary>
        /// Starting window size; the console reads its own size from the viewport instead.
        /// </summary>
        public static int screenWidth = 1000;                        //screen width of game
        public static int screenHeight = 600;                        //screen height of game
        public static PlayerIndex pIndex = PlayerIndex.One;
        public static List<TimeSpan> unitD = new List<TimeSpan>();
        public static List<TimeSpan> unitU = new List<TimeSpan>();

        /**
         * Render elevation (useful for debugging)
         */
        public static bool renderElev = false;
        /**
         * Render terrain/units with wireframe (useful for debugging)
         */
        public static bool renderWire = false;
        /**
         * Render bounding spheres (useful for debugging)
         */
        public static bool renderBounding = false;
        /**
         * Render Mouse Debugging
         */
        public static bool renderMouseDebug = false;
        /**
         * Render Terrain Debugging
         */
        public static bool renderTerrainDebug = false;
        /**
         * Render tree debugging
         */
        public static bool renderVisibilityDebug = false;
        /**
         * Render pathfinding nodes
         */
        public static bool renderPathfinding = false;
        /**
         * Makes debug output on the UI
         */
        public static bool debugOutput = true;
        /**
         * Pauses the state of updates in the game
         */
        public static bool gamePaused = false;
        /**
         * Antialiasing value of game
         */
        public static antiAliasing antiAliasValue = antiAliasing.NONE;
        /**
         * Whether to show all GO LOS
         */
        public static bool renderAllGOs = false;
        /**
         * How big the patch grid is for terrain calculations
         */
        public static int terrainPatchSize = 32;
        /**
         *  How big is the division to be performed in the terrain for pathfinding and movement
         * bigger value = smaller squares * */
        public static int aStarDivision = 64;
        /**
         * Movement remaining threshold on units
         */
        public static float movementDisabled = 0.50f;
    }
}
