/*
 * Builds game objects from prototypes that Init loads once. Init reads the game definition into
 * GameModels and sets up the renderer from it. It then turns each entry into a unit or building
 * prototype, and each animation entry into an array of parts under the same kind of key. Create
 * takes an object from the resource pool or clones its prototype, clones its parts, gives it the
 * next id and reports its position to the path finder. Init must run before Create, and an object
 * gets parts only if both dictionaries hold its name.
 */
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
    internal class PrototypeFactory
    {
        /// <summary>
        /// Create hands out only clones or pooled objects, never these instances.
        /// </summary>
        private readonly Dictionary<string, MGObject> prototypes = new Dictionary<string, MGObject>(100);

        private readonly Dictionary<string, AniMesh[]> animationPrototypes = new Dictionary<string, AniMesh[]>(100);
        /// <summary>
        /// Scratch list reused by every Create: it is cleared and refilled each call, so the list
        /// passed to go.Init is the same object each time and is changed by the next Create.
        /// </summary>
        private readonly List<AniMesh> clones = new List<AniMesh>(10);

        /// <summary>
        /// Ids start at 1000 and grow by one per Create, whether the object came from the pool or
        /// from a clone.
        /// </summary>
        private int nextId = 1000;
        
        /// <summary>Initializes prototypes</summary>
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

            foreach (ProtoInfo proto in gm.prototypes)
            {
                // Class names that match no case are skipped silently. A repeated key makes
                // Dictionary.Add throw.
                switch (proto.classname)
                {
                    case "StandardUnit":
                        prototypes.Add(proto.key, new StandardUnit(proto.ocategory, proto.gid,proto.hp,proto.cost,proto.tbuild,proto.sturn,proto.smove,(byte)proto.los));
                        break;
                    case "HeliUnit":
                        prototypes.Add(proto.key, new HeliUnit(proto.ocategory, proto.gid, proto.hp, proto.cost, proto.tbuild, proto.sturn, proto.smove,(byte)proto.los));
                        break;
                    case "Building":
                        prototypes.Add(proto.key, new Building(proto.ocategory, proto.gid, proto.hp, proto.cost, proto.tbuild, (byte)proto.los));
                        break;
                }
            }

            foreach(AnimInfo animinfo in gm.animations){
                AniMesh[] aniMeshes = new AniMesh[animinfo.controllers.Count];
                for (int i = 0; i < animinfo.controllers.Count; i++)
                {
                    Controller controller = animinfo.controllers[i];
                    // An unknown controller class leaves its slot null. Mlrs, Tank and Turret each
                    // get their own BulletDefinition built from the controller's bullet data, and
                    // Mlrs also takes maxAngle.
                    switch (controller.className)
                    {
                        case "Mlrs":
                            aniMeshes[i] = new Mlrs(controller.at, controller.fireDst, controller.reloadT, controller.turnS, controller.maxAngle,new Moongate.game.objects.bullets.BulletDefinition(controller.bullet.bt, controller.bullet.gid, controller.bullet.sound, controller.bullet.moveSpeed, controller.bullet.damage, controller.bullet.radius), controller.gOffset);
                            break;
                        case "TANK":
                            aniMeshes[i] = new Tank(controller.at,controller.fireDst,controller.reloadT,controller.turnS, new Moongate.game.objects.bullets.BulletDefinition(controller.bullet.bt, controller.bullet.gid, controller.bullet.sound, controller.bullet.moveSpeed, controller.bullet.damage, controller.bullet.radius), controller.gOffset);
                            break;
                        case "HELI":
                            aniMeshes[i] = new Heli();
                            break;
                        case "TURRET":
                            aniMeshes[i] = new Turret(controller.at, controller.fireDst, controller.reloadT, controller.turnS, new Moongate.game.objects.bullets.BulletDefinition(controller.bullet.bt, controller.bullet.gid, controller.bullet.sound, controller.bullet.moveSpeed, controller.bullet.damage, controller.bullet.radius), controller.gOffset);
                            break;
                        case "HEAVYFACTORY":
                            aniMeshes[i] = new HeavyFactory();
                            break;
                    }
                }
                animationPrototypes.Add(animinfo.key, aniMeshes);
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
            // A pooled object is used first. Clone is reached only when the pool returns null, and
            // a name with no prototype then throws KeyNotFoundException.
            GameObject go = MGResources.pool.GetGO(name);
            if (go == null)
            {
                go = (GameObject) prototypes[name].Clone();
            }
            clones.Clear();
            // Any exception while cloning parts is swallowed, including a missing animation entry
            // or a null slot. The object then gets the parts cloned before the failure, possibly
            // none.
            try
            {
                for(int i = 0;i < animationPrototypes[name].Length;i++)
                {
                    clones.Add(animationPrototypes[name][i].Clone());
                }
            }
            catch (Exception){}

            go.Init(nextId, pos, rot,clones);
            nextId += 1;
            PathFindManager.RegisterPathChange(go.Pos, go.Gid, 0);
            return go;
        }
    }
}
