using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.system.Utils;
using Moongate.game.objects;
using Moongate.game.players;

namespace MoonGate.game.objects
{
    /// <summary>
    /// A prop (rock, tree) standing on the terrain: its world matrix follows its position, its
    /// rotation about Y and the ground normal it was placed on.
    /// </summary>
    public class EnviroObject : MGObject
    {
        readonly Vector3 normal;

        public EnviroObject(string gid, Vector3 pos, Vector3 rot, Vector3 normal)
        {
            this.gid = gid;
            this.normal = normal;
            position = pos;
            rotation = rot;
            UpdateWorld();
        }

        /// <summary>Hides MGObject.Rot so that turning the prop (the editor does) also turns its world matrix.</summary>
        public new Vector3 Rot
        {
            get { return rotation; }
            set { SetRot(value); }
        }

        public override void SetPos(Vector3 pos)
        {
            position = pos;
            UpdateWorld();
        }

        public override void SetRot(Vector3 rot)
        {
            rotation = rot;
            UpdateWorld();
        }

        public override MGObject Clone()
        {
            return (MGObject)MemberwiseClone();
        }

        public override void Update(GameTime time, IDynamicTerrain dynter, List<VisibleObject> objectsOfInterest)
        {
        }

        void UpdateWorld()
        {
            world = MathUtils.CreateOrientation(rotation.Y, normal) * Matrix.CreateTranslation(position);
        }
    }
}
