using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace MoonGate.system.IOManager
{
    /// <summary>
    /// Saved map prop, used in MapDefinition.props; gid names its model, scl is its scale.
    /// </summary>
    [Serializable]
    public class SerialEnviro
    {
        public string gid;
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scl;

        public SerialEnviro() { }
    }
}
