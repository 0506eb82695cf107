using Microsoft.Xna.Framework;

namespace MoonGate.system.particles
{
    /// <summary>
    /// A particle system's settings, read from content (name.xml).
    /// </summary>
    public class ParticleSettings
    {
        public int MaxParticles = 100;
        /// <summary>Seconds each particle lives.</summary>
        public float Duration = 1;
        /// <summary>How much of the emitter's velocity a particle takes.</summary>
        public float EmitterVelocitySensitivity = 1;
        /// <summary>Largest random speed added on each axis.</summary>
        public float RandomVelocity;
        public Vector3 Gravity;
        /// <summary>Colour of a new particle; it fades to black as it ages.</summary>
        public Vector3 Tint = Vector3.One;
    }
}
