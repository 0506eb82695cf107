using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Moongate.game.maps;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.components;
using MoonGate.game.animations;
using MoonGate.game.animations.parts;
using MoonGate.game.animations.weapons;
using Moongate.game.objects;
using Moongate.system.pathfinder;
using MoonGate.system;
using MoonGate.system.resources;

namespace MoonGate.game
{
    /// <summary>
    /// Builds game objects from the game definition file. Prototypes and weapon or part animations
    /// are stored under the same key, which Create uses to find both.
    /// </summary>
    internal class PrototypeFactory
    {
        private readonly Dictionary<string, MGObject> prototypes = new Dictionary<string, MGObject>(100);

        private readonly Dictionary<string, AniMesh[]> animationPrototypes = new Dictionary<string, AniMesh[]>(100);
        private readonly List<AniMesh> clones = new List<AniMesh>(10);

        /// <summary>
        /// Ids start at 1000 and go up by one on each Create, and they are never reused.
        /// </summary>
        private int tempid = 1000;
        
        /// <summary>Initalizes prototypes</summary>
        public void Init(GraphicsDeviceManager graphics, IRTSCamera camcom, IDynamicTerrain dynter)
        {
            var gm = new GameModels();
            Stopwatch time = Stopwatch.StartNew();
            IOManager.LoadFile(Settings.gameDef, ref gm);
            time.Stop();

            Console.WriteLine("IOManager.LoadFile(Settings.gameDef,ref gmodels) : {0}", time.Elapsed);

            time = Stopwatch.StartNew();
            RenderManager.Init(graphics, gm, camcom, dynter);
            time.Stop();
            Console.WriteLine("RenderManager.Init : {0}", time.Elapsed);
            
            time = Stopwatch.StartNew();

            // Entries with an unknown class name are skipped. A duplicate key makes Dictionary.Add
            // throw.
            foreach (ProtoInfo act in gm.prototypes)
            {
                switch (act.classname)
                {
                    case "StandardUnit":
                        prototypes.Add(act.key, new StandardUnit(act.ocategory, act.gid,act.hp,act.cost,act.tbuild,act.sturn,act.smove,(byte)act.los));
                        break;
                    case "HeliUnit":
                        prototypes.Add(act.key, new HeliUnit(act.ocategory, act.gid, act.hp, act.cost, act.tbuild, act.sturn, act.smove,(byte)act.los));
                        break;
                    case "Building":
                        prototypes.Add(act.key, new Building(act.ocategory, act.gid, act.hp, act.cost, act.tbuild, (byte)act.los));
                        break;
                }
            }

            foreach(AnimInfo animinfo in gm.animations){
                // An unknown controller class leaves a null in that slot of the array.
                AniMesh[] amarr = new AniMesh[animinfo.controllers.Count];
                for (int i = 0; i < animinfo.controllers.Count; i++)
                {
                    Controller act = animinfo.controllers[i];
                    switch (act.className)
                    {
                        case "Mlrs":
                            amarr[i] = new Mlrs(act.at, act.fireDst, act.reloadT, act.turnS, act.maxAngle,new Moongate.game.objects.bullets.BulletDefinition(act.bullet.bt, act.bullet.gid, act.bullet.sound, act.bullet.moveSpeed, act.bullet.damage, act.bullet.radius), act.gOffset);
                            break;
                        case "TANK":
                            amarr[i] = new Tank(act.at,act.fireDst,act.reloadT,act.turnS, new Moongate.game.objects.bullets.BulletDefinition(act.bullet.bt, act.bullet.gid, act.bullet.sound, act.bullet.moveSpeed, act.bullet.damage, act.bullet.radius), act.gOffset);
                            break;
                        case "HELI":
                            amarr[i] = new Heli();
                            break;
                        case "TURRET":
                            amarr[i] = new Turret(act.at, act.fireDst, act.reloadT, act.turnS, new Moongate.game.objects.bullets.BulletDefinition(act.bullet.bt, act.bullet.gid, act.bullet.sound, act.bullet.moveSpeed, act.bullet.damage, act.bullet.radius), act.gOffset);
                            break;
                        case "HEAVYFACTORY":
                            amarr[i] = new HeavyFactory();
                            break;
                    }
                }
                animationPrototypes.Add(animinfo.key, amarr);
            }

            time.Stop();
            Console.WriteLine("game object creation : {0}", time.Elapsed);
        }

        /// <summary>Creates GameObjects and its AniMesh associates.</summary>
        public GameObject Create(string name)
        {            
            return this.Create(name,Vector3.Zero,0f);
        }

        /// <summary>Creates GameObject and its AniMesh components.</summary>
        public GameObject Create(string name, Vector3 pos, float rot)
        {
            // A pooled object is reused before a new clone is made. An unknown name with nothing
            // in the pool throws KeyNotFoundException.
            GameObject go = MGResources.pool.GetGO(name);
            if (go == null)
            {
                go = (GameObject) prototypes[name].Clone();
            }
            // The same list is cleared and passed to Init on every call, so Init must copy what it
            // needs before the next Create.
            clones.Clear();
            try
            {
                for(int i = 0;i < animationPrototypes[name].Length;i++)
                {
                    clones.Add(animationPrototypes[name][i].Clone());
                }
            }
            catch (Exception){}

            go.Init(tempid, pos, rot,clones);
            tempid += 1;
            // Tells the pathfinder a new object now occupies its position.
            PathFindManager.RegisterPathChange(go.Pos, go.Gid, 0);
            return go;
        }
    }
}
