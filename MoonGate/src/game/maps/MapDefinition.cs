using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Moongate.game.objects.bullets;
using MoonGate.system;
using Moongate.game.objects;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.system.audio;
using MoonGate.game.animations;

namespace Moongate.game.maps
{
    /// <summary>
    /// Root of a saved map, serialized as a whole; the public fields and the parameterless
    /// constructor keep it serializable.
    /// </summary>
    [System.Serializable]
    public class MapDefinition
    {
        public string mapName;
        public string mapDescription;

        public List<MapPlayer> players;
        public List<MapPlayerObject> objects; //Player units, all human player units are selectable by editor       
        public List<IOManager.SerialEnviro> props;//Map non-player static objects, rocks, trees etc.

        public MapDefinition()
        { }
    }

    /// <summary>
    /// Model, prototype and animation tables loaded together; the types in the lists are linked
    /// only by string keys and gids.
    /// </summary>
    [System.Serializable]
    public class GameModels{
        public List<ModelInfo> models;
        public List<ProtoInfo> prototypes;
        public List<AnimInfo> animations;

        public GameModels()
        { }
    }

    /// <summary>
    /// pid is the owning player's index in MapDefinition.players.
    /// </summary>
    [System.Serializable]
    public struct MapPlayerObject
    {      
        public int pid;
        public string gid;
        public Vector2 pos;
        public float rot;
    }

    [System.Serializable]
    public struct MapPlayer
    {       
        public string name;
        public bool human;
        public Color teamColor;
    }

        [System.Serializable]
    public struct ModelInfo
    {
        public string path;
        public int bs;
        public string[] bones;
        public int HBoffset;
        public Point starTemplate;
        public RenderMethod method;
    }

    [System.Serializable]
    public struct ProtoInfo
    {
        public string key;
        public string classname;
        public ObjectCategory ocategory;
        public string gid;
        public int hp;        
        public int cost;//cost when building them
        /// <summary>
        /// Time needed to build this unit.
        /// </summary>
        public int tbuild;//it takes time to build units 
        public float sturn;
        public float smove;
        /// <summary>
        /// Line of sight, counted in tiles, not world units.
        /// </summary>
        public int los;//space in tiles
    }

    [System.Serializable]
    public struct AnimInfo
    {
        public string key;
        public List<Controller> controllers;
    }

    [System.Serializable]
    public struct Controller
    {        
        public string className;
        public AttackType at;//classification according to weapon
        public int fireDst;//when after fire directed towards target
        public float reloadT; //reload time second

        public float turnS;//relative turn speed in radians per second 
        public float maxAngle;
        public BulletStruct bullet;
        /// <summary>
        /// Offset of the weapon from the model origin, where its bullets start.
        /// </summary>
        public Vector3 gOffset;//weapon offset from model injection
    }

    /// <summary>
    /// Unlike the other structs here, this one has no [Serializable] attribute.
    /// </summary>
    public struct BulletStruct
    {
        public BulletType bt;
        public string gid;
        public SoundTrack sound;
        
        public float moveSpeed;
        public int damage;
        public int radius;
    }


}
