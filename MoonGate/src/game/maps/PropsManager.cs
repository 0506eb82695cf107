/*
 * Loads the map and keeps timed environment objects alive. Init reads the map file and adds one
 * player per map entry to CMDGateway.players, recording the human's index in hpref. It mirrors
 * players and units into the editor form, queues a BuildCommand per object, places props on the
 * terrain and, when enabled, draws the pathfinding grid as colored markers. Update and Draw then
 * run each frame over the objects added through AddTimed, dropping each one whose time has run
 * out.
 */
using MoonGate.components;
using Moongate.game.objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system;
using MoonGate.system.Utils;
using MoonGate.editor;
using Moongate.game.players;
using MoonGate.game;
using System.Collections.Generic;
using MoonGate.game.objects;

namespace Moongate.game.maps
{
	static class PropsManager
	{
        /// <summary>
        /// Timed objects registered through AddTimed; the 50 is only the starting capacity.
        /// </summary>
        private static List<TimedEnviroObject> timedEnviro = new List<TimedEnviroObject>(50);
			static IDynamicTerrain dynter;
       
        //Read map file and add units & props
        public static void Init(IDynamicTerrain _dynter)
        {
            dynter = _dynter;

            var md = new MapDefinition();
            IOManager.LoadFile(Settings.pathMap, ref md);

            // Each map player gets its position in md.players as its index. If several are human,
            // hpref ends up on the last one.
            var i = 0;
            foreach (MapPlayer mp in md.players)
            {
                if (mp.human)
                {
                    CMDGateway.players.Add(new HPlayer(i, mp.name, true, mp.teamColor,
                        dynter.getTerrainSize(), dynter.getRenderedTerrainSizeR()));

                    CMDGateway.hpref = i;
                }
                else
                {
                    CMDGateway.players.Add(new AIPlayer(i, mp.name, false, mp.teamColor,
                        dynter.getTerrainSize(), dynter.getRenderedTerrainSizeR()));
                }
                i++;
            }

            //Draw players in editor
            foreach (var player in CMDGateway.players)
            {
                Editor.Form.CreatedPlayers.Items.Add(player.Name);
            }

            Editor.Form.Players = CMDGateway.players;
            Editor.Form.CreatedPlayers.SelectedIndex = 0;

            foreach (var obj in md.objects)
            {
                // Units are queued as BuildCommands rather than created directly, and each is also
                // stored in the editor.
                CMDGateway.AddCommand(new BuildCommand( obj.pid, obj.gid,
                    obj.pos, obj.rot));

                Editor.Form.StoreUnit(obj.pid, obj.gid, obj.pos, obj.rot);
            }

            foreach (var env in md.props)
            {
                dynter.AddEnviroObject(0, new EnviroObject(env.gid,
                    env.position, env.rotation, dynter.GetNormalAt(env.position)));
            }

            int stepX, stepY;
            float tSize_x, tSize_y, render_x, render_y;
            int x,y;
            float height;

            if (Settings.renderPathfinding)
            {
                tSize_x = dynter.getTerrainSize().X;
                tSize_y = dynter.getTerrainSize().Y;
                render_x = dynter.getRenderedTerrainSizeR().X;
                render_y = dynter.getRenderedTerrainSizeR().Y;

                // Gives the world distance covered by one pathMap cell. With tSize_x 64, render_x
                // 4 and aStarDivision 32, the world width is 256 and stepX is 8, so ix / stepX
                // indexes cells 0 to 31.
                stepX = (int)(tSize_x * render_x / Settings.aStarDivision);
                stepY = (int)(tSize_y * render_y / Settings.aStarDivision);

                for (var ix = 0; ix < (tSize_x * render_x); ix += stepX)
                {
                    for (var iy = 0; iy < (tSize_y * render_y); iy += stepY)
                    {
                        // Steps start at the world's low corner, half the world size below 0.
                        x = (int)(ix - tSize_x * render_x / 2);
                        y = (int)(iy - tSize_y * render_y / 2);

                        height = dynter.GetHeightAt(new Vector2(x, y));

                        // A zero cell draws a red 4-unit post at that point's terrain height; any
                        // other value draws a green one.
                        if(CMDGateway.pathMap[ix / stepX][iy / stepY] == 0)
                            LineManager.AddLines(new Vector3(x, height, y),
                            new Vector3(x, height + 4, y), Color.Red);
                        else
                            LineManager.AddLines(new Vector3(x, height, y),
                            new Vector3(x, height + 4, y), Color.Green);
                    }
                }
            }
        }

        public static void AddTimed(TimedEnviroObject tEnv)
        {
            timedEnviro.Add(tEnv);
        }

        public static void Update(GameTime gameTime, 
            List<VisibleObject> ofInterest)
        {
            // Walks backwards so that RemoveAt does not shift an unvisited element into the
            // current index.
            for (int i = timedEnviro.Count - 1; i >= 0; i--)
            {
                timedEnviro[i].Update(gameTime, dynter, ofInterest);

                // An object is removed once its time reaches zero or below, right after the Update
                // that got it there.
                if (timedEnviro[i].time <= 0)
                {
                    timedEnviro.RemoveAt(i);
                }
            }
        }

        public static void Draw()
        {
            for (int i = 0; i < timedEnviro.Count; i++)
            {
                // Every live timed object is submitted for rendering again each frame.
                RenderManager.AddToRender(timedEnviro[i]);
            }
        }
	}
}
