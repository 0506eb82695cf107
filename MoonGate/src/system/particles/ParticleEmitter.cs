/*
 * Emits particles at a steady rate along a moving path. Each Update spreads particles evenly in
 * time between the previous and new positions, gives them the velocity of that move, and carries
 * leftover time forward so the rate holds across uneven frames.
 */
using Microsoft.Xna.Framework;

namespace MoonGate.system.particles
{
    public class ParticleEmitter
    {
        
        private ParticleSystem particleSystem;

        
        private float timeBetweenParticles;

        private Vector3 previousPosition;

        private float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            // A rate of zero makes this infinity, and the loop in Update then never emits.
            timeBetweenParticles = 1 / particlesPerSecond;
            previousPosition = initialPosition;
        }
        
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new System.ArgumentNullException("gameTime");
            
            float dt = (float) gameTime.ElapsedGameTime.TotalSeconds;

            // A zero-length frame is skipped, since dividing by dt would give infinite velocity,
            // but the position is still stored.
            if (dt > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / dt;

                float timeToSpend = timeLeftOver + dt;

                float currentTime = -timeLeftOver;

                
                // Example at 10 per second (0.1 s apart), with 0.05 s left over and a 0.16 s
                // frame: timeToSpend is 0.21 and currentTime starts at -0.05. Two particles go
                // out, at mu about 0.31 and 0.94, leaving 0.01 for the next call. The strict test
                // holds back a particle whose time lands exactly at the end.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    // Work out the optimal position.
                    float mu = currentTime / dt;

                    Vector3 position = Vector3.Lerp(previousPosition,
                                                             newPosition,
                                                             mu);

                    particleSystem.AddParticle(position, velocity);
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }
    }
}
