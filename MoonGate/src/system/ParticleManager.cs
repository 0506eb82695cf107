/*
 * Drives timed explosions. AddExplosion stores a position and duration in a Timer, reusing the
 * first finished Timer before growing the list. Each Update takes the elapsed seconds from every
 * active Timer and emits one explosion particle for it, then passes the camera's matrices to the
 * explosion system.
 */
using System.Collections.Generic;
using MoonGate.components;
using MoonGate.system.particles;
using Microsoft.Xna.Framework;

namespace MoonGate.system
{
    class ParticleManager
    {
        internal enum ParticleType
        {
            TRAIL,
            EXPLOSION
        }

        public static ParticleSystem trail;
        public static ParticleSystem explosion;

        private static List<Timer> particles = new List<Timer>(100);

        internal class Timer
        {
            public float time;
            public Vector3 pos;
            public ParticleType type;

            public Timer(ParticleType type, Vector3 pos, float time)
            {
                this.type = type;
                this.time = time;
                this.pos = pos;
            }
        }

        public static void Update(IRTSCamera camcom, GameTime time)
        {
            foreach (Timer t in particles)
            {
                // Timers at or below zero are idle and stay in the list for reuse. One particle
                // per frame means 0.5 s at 60 fps gives about 30.
                if (t.time > 0)
                {
                    t.time -= (float)time.ElapsedGameTime.TotalSeconds;
                    switch (t.type)
                    {
                        case ParticleType.EXPLOSION:
                            explosion.AddParticle(t.pos, Vector3.Zero);
                            break;
                    }
                }
            }
            // explosion must be assigned before the first Update, since this call runs even with
            // no active timer.
            explosion.SetCamera(camcom.getView, camcom.getProjection);
        }

        public static void AddExplosion(Vector3 pos,float duration)
        {
            foreach (Timer t in particles)
            {
                if (t.time <= 0)
                {
                    t.time = duration;
                    t.pos = pos;
                    t.type = ParticleType.EXPLOSION;
                    return;
                }
            }
            particles.Add(new Timer(ParticleType.EXPLOSION,pos,duration));
        }
    }
}
