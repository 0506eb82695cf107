/*
 * Keeps a list of point particles that callers feed through AddParticle. Each Update ages and
 * moves them under gravity, then drops those whose age has reached the settings' Duration, and
 * Draw renders the rest as one additive point list whose colour fades with age. LoadContent must
 * run before AddParticle, Update or Draw, since all three read the settings loaded there. Draw
 * uses the matrices last passed to SetCamera.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.system.particles
{
    /// <summary>
    /// Particles that fly and fall for the settings' Duration, drawn as additive points.
    /// </summary>
    public class ParticleSystem : DrawableGameComponent
    {
        internal struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
        }

        private readonly ContentManager content;
        private readonly string settingsName;
        /// <summary>
        /// One generator shared by every AddParticle call, so particles added in the same frame get
        /// different spreads.
        /// </summary>
        private readonly Random random = new Random();
        private ParticleSettings settings;
        private BasicEffect effect;
        private VertexDeclaration vdec;
        private Matrix view;
        private Matrix projection;

        /// <summary>The live particles.</summary>
        internal readonly List<Particle> particles = new List<Particle>();

        /// <summary>
        /// Only stores its arguments; the settings, effect and vertex declaration are created later
        /// in LoadContent.
        /// </summary>
        public ParticleSystem(Game game, ContentManager content, string settingsName)
            : base(game)
        {
            this.content = content;
            this.settingsName = settingsName;
        }

        protected override void LoadContent()
        {
            // Until this runs, settings is null and AddParticle, Update and Draw would throw
            // NullReferenceException.
            settings = content.Load<ParticleSettings>(settingsName);
            effect = new BasicEffect(GraphicsDevice, null);
            // Each point's colour then comes from its vertex, which carries the fading tint
            // computed in Draw.
            effect.VertexColorEnabled = true;
            vdec = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);
            base.LoadContent();
        }

        /// <summary>
        /// Adds a particle unless MaxParticles are alive.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // Once the cap is reached, new particles are dropped, not queued; room frees up only
            // when Update removes expired ones.
            if (particles.Count >= settings.MaxParticles)
                return;
            Vector3 spread = new Vector3(Spread(), Spread(), Spread());
            // For example, EmitterVelocitySensitivity 0.5, emitter velocity (4,0,0) and spread
            // (1,0,0) give (3,0,0); Age starts at 0.
            particles.Add(new Particle { Position = position, Velocity = velocity * settings.EmitterVelocitySensitivity + spread });
        }

        private float Spread()
        {
            // NextDouble is in [0,1), so the result lies in [-RandomVelocity, RandomVelocity); for
            // example, 0.75 with RandomVelocity 2 gives (1.5-1)*2 = 1.
            return (float)(random.NextDouble() * 2 - 1) * settings.RandomVelocity;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < particles.Count; i++)
            {
                // Particle is a struct, so it is copied out, changed and written back at index i;
                // the list holds copies.
                Particle p = particles[i];
                p.Age += dt;
                // Velocity is updated before position, so this step already moves with the new
                // velocity: Gravity (0,-10,0), dt 0.1 and velocity 0 give velocity -1 and a move
                // of -0.1.
                p.Velocity += settings.Gravity * dt;
                p.Position += p.Velocity * dt;
                particles[i] = p;
            }
            // Expired particles go after the move, so Draw only sees Age < Duration and its fade
            // factor stays above zero.
            particles.RemoveAll(p => p.Age >= settings.Duration);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // With no particles, neither the array nor the draw call is made.
            if (particles.Count > 0)
            {
                VertexPositionColor[] points = new VertexPositionColor[particles.Count];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new VertexPositionColor(particles[i].Position, new Color(settings.Tint * (1 - particles[i].Age / settings.Duration)));

                effect.View = view;
                effect.Projection = projection;
                GraphicsDevice.VertexDeclaration = vdec;
                // One/One blending adds each point's colour to what is already drawn, so
                // overlapping particles brighten and drawing order does not matter.
                GraphicsDevice.RenderState.AlphaBlendEnable = true;
                GraphicsDevice.RenderState.SourceBlend = Blend.One;
                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // For a point list, the primitive count equals the number of points.
                    GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, points, 0, points.Length);
                    pass.End();
                }
                effect.End();
                // Turns alpha blending back off so whatever draws next is not added on top.
                GraphicsDevice.RenderState.AlphaBlendEnable = false;
            }
            base.Draw(gameTime);
        }
    }
}
