/*
 * Sets a building's stats once in its constructor, then each frame drains its command queue and
 * hands the elapsed seconds and the nearby objects to wController.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.game;
using Moongate.game.players;

namespace Moongate.game.objects
{
    /// <summary>
    /// A building never moves: it takes attack orders and updates its controllers (turret,
    /// factory gate) every frame.
    /// </summary>
    internal class Building : GameObject
    {
        public Building(ObjectCategory cat, string gid, int hp, int cost, int btime, byte sightRan)
        {
            ocat = cat;
            this.gid = gid;
            HP = maxHP = hp;
            this.cost = cost;
            buildTime = btime;
            LOS = sightRan;
        }

        public override void Update(GameTime time, IDynamicTerrain dynter, List<VisibleObject> objectsOfInterest)
        {
            // Drains the whole queue each frame; only attack orders take effect, their val2
            // becoming the target, and any other command is dropped.
            while (unitCommands.Count > 0)
            {
                Command cmd = unitCommands.Dequeue();
                if (cmd is AttackCommand)
                    SetTarget(cmd.val2);
            }
            // Runs every frame, with or without orders; actualDirection is passed by ref so the
            // controller can change the building's facing.
            wController.Update(this, (float)time.ElapsedGameTime.TotalSeconds, objectsOfInterest, position, ref actualDirection);
        }
    }
}
