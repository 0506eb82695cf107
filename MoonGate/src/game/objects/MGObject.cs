/*
 * Abstract base for game objects, holding a numeric id, a string gid, position, rotation, scale
 * and a world matrix. Subclasses supply the behaviour: moving, rotating, cloning, and a per-frame
 * Update that receives game time, a dynamic terrain and a list of visible objects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Moongate.game.players;
using MoonGate.components;

namespace Moongate.game.objects
{
    // a simple object
    public abstract class MGObject
    {
        #region Protected Fields

        protected string gid;
        protected int id;
        protected Matrix orientation;
        protected Vector3 position = Vector3.Zero;
        protected Vector3 rotation = Vector3.Zero;
        /// <summary>
        /// Scale starts at one on every axis, so a new object keeps its size; position and rotation
        /// start at zero.
        /// </summary>
        protected Vector3 scale = Vector3.One;

        #endregion Protected Fields

        #region Public Fields

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Pos has no setter, so outside code moves an object only through SetPos.
        /// </summary>
        public Vector3 Pos
        {
            get { return position; }
        }

        public Vector3 Rot
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 Sca
        {
            get { return scale; }
        }

        public string Gid
        {
            get { return gid; }
            set { gid = value; }
        }

        /// <summary>
        /// Nothing in this class rebuilds world from position, rotation or scale.
        /// </summary>
        public Matrix world;

        #endregion Public Fields

        public abstract void SetPos(Vector3 position);

        public abstract void SetRot(Vector3 rotation);

        public abstract MGObject Clone();

        public abstract void Update(GameTime time, IDynamicTerrain dynter,
            List<VisibleObject> objectsOfInterest);
    }
}
