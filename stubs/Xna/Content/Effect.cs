// Stand-in for XNA 3.1: an effect keeps its parameters, techniques and passes; Begin/End draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : IDisposable
    {
        /// <summary>
        /// Built from lists of parameters and techniques; XNA's Effect is built from compiled
        /// effect code.
        /// </summary>
        internal Effect(GraphicsDevice graphicsDevice, IList<EffectParameter> parameters, IList<EffectTechnique> techniques)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection(parameters);
            Techniques = new EffectTechniqueCollection(techniques);
            if (techniques.Count > 0)
                CurrentTechnique = techniques[0];
        }

        public GraphicsDevice GraphicsDevice { get; }
        public EffectParameterCollection Parameters { get; }
        public EffectTechniqueCollection Techniques { get; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
        /// <summary>
        /// Frees nothing in this stub, whereas XNA's Effect releases its device resources on
        /// Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class EffectParameterCollection : ReadOnlyCollection<EffectParameter>
    {
        internal EffectParameterCollection(IList<EffectParameter> list) : base(list) { }

        /// <summary>Null for a name the effect does not declare, as in XNA.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                foreach (EffectParameter p in this)
                    if (p.Name == name)
                        return p;
                return null;
            }
        }
    }

    public sealed class EffectTechniqueCollection : ReadOnlyCollection<EffectTechnique>
    {
        internal EffectTechniqueCollection(IList<EffectTechnique> list) : base(list) { }

        public EffectTechnique this[string name]
        {
            get
            {
                foreach (EffectTechnique t in this)
                    if (t.Name == name)
                        return t;
                return null;
            }
        }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name, IList<EffectPass> passes)
        {
            Name = name;
            Passes = new EffectPassCollection(passes);
        }

        public string Name { get; }
        public EffectPassCollection Passes { get; }
    }

    public sealed class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection(IList<EffectPass> list) : base(list) { }
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public void Begin() { }
        public void End() { }
    }

    /// <summary>
    /// An empty class here; in XNA, effects sharing a pool share the values of their shared
    /// parameters.
    /// </summary>
    public sealed class EffectPool
    {
    }
}
