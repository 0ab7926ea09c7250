/*
 * Provides the particle types and the explosion-style emitters. Particle counts its own lifetime
 * and deactivates once past it. When fading, it lowers alpha with the square of the elapsed
 * lifetime, and ExplosionParticle also grows over its life. ExplosionEmitter emits such particles
 * scattered around its position. SmokeTrail and Plume reuse its EmitNext, override position, size,
 * lifetime or velocity, and switch to looping emission.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class ExplosionEmitter : ParticleEmitter
    {
        protected float m_radius = 1.5f;
        public float Radius { get { return m_radius; } set { m_radius = value; } }

        protected int m_minSize = 4;
        public int MinSize { get { return m_minSize; } set { m_minSize = value; } }

        protected int m_maxSize = 9;
        public int MaxSize { get { return m_maxSize; } set { m_maxSize = value; } }

        public ExplosionEmitter(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            // One-shot burst: with Loop off, the particles created at Initialize are the only
            // ones, and the emitter deactivates once they are all gone.
            Loop = false;
            Interval = 0.01f;
            DeactivateWhenEmpty = true;
        }

        public override Particle EmitNext()
        {
            ExplosionParticle p = new ExplosionParticle(m_RenderEntry.Models, m_RenderEntry.Textures, m_RenderEntry.Effects);
            // Next(-5, 5) yields -5 to 4 per axis, so offsets run from -0.5 to 0.4 times Radius;
            // with Radius 3 that is -1.5 to 1.2.
            p.Position = Position + new Vector3(m_rand.Next(-5, 5), m_rand.Next(-5, 5), m_rand.Next(-5, 5)) / 10f * Radius;
            p.Velocity = Vector3.Zero;
            TentacleUprisingMain.Instance.Renderer.AddRenderable(p);
            TentacleUprisingMain.Instance.GameState.NewEntities.Add(p);

            // Next excludes its upper bound, so the defaults 4 and 9 give sizes from 0.4 to 0.8.
            float size = (float)m_rand.Next(MinSize, MaxSize) / 10f;
            p.Height = size;
            p.Width = size;
            p.Fade = true;
            p.LifeTime = 15f;
            
            // Zero acceleration overrides the gravity set by the Particle constructor, so
            // explosion particles hang in place.
            p.Acceleration = new Vector3(0f, 0f, 0f);

            return p;
        }
    }

    public class Particle : RenderableEntity
    {
        protected float m_trailFactor;
        public float TrailFactor { get { return m_trailFactor; } set { m_trailFactor = Math.Max(0f, value); } }

        protected bool m_fade;
        public bool Fade { get { return m_fade; } set { m_fade = value; } }

        protected bool m_lit;
        public bool Lit { get { return m_lit; } set { m_lit = value; } }

        protected float m_lifetime = 10f;
        public float LifeTime { get { return m_lifetime; } set { m_lifetime = Math.Max(0f, value); } }

        protected float m_width = 1f;
        public float Width { get { return m_width; } set { m_width = Math.Max(0f, value); } }

        protected float m_height = 1f;
        public float Height { get { return m_height; } set { m_height = Math.Max(0f, value); } }

        protected float m_lifeTimer;

        public Particle(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            Acceleration = new Vector3(0f, -Defaults.Instance.Gravity, 0f);
            EnableCollision = false;
        }

        public override void Update(float elapsedTime)
        {
            // This is checked before the timer advances, so a particle stays active for one more
            // update after it passes its lifetime.
            if (m_lifeTimer > LifeTime)
            {
                Active = false;
            }

            m_lifeTimer += elapsedTime;

            base.Update(elapsedTime);
        }

        public override RenderEntry Render()
        {
            m_RenderEntry.QuadHeight = Height;
            m_RenderEntry.QuadWidth = Width;
            m_RenderEntry.QuadPosX = Position.X;
            m_RenderEntry.QuadPosY = Position.Y;
            m_RenderEntry.QuadPosZ = Position.Z;
            if (Fade)
            {
                float portion = (m_lifeTimer / LifeTime);
                // Alpha falls quadratically: at half the lifetime it is 1 - 0.25 = 0.75, reaching
                // 0 at the full lifetime.
                m_RenderEntry.Alpha = (1f - portion * portion);
            }
            else
            {
                m_RenderEntry.Alpha = 1f;
            }

            return base.Render();
        }
    }

    public class ExplosionParticle : Particle
    {
        protected float m_rotationDir = -1f;

        public ExplosionParticle(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
        }

        public override void Update(float elapsedTime)
        {
            // Scale grows linearly from 1 to 4 across the lifetime; halfway through it is 2.5.
            Scale = Matrix.CreateScale(1f + (m_lifeTimer / m_lifetime) * 3f);
            base.Update(elapsedTime);
        }
    }

    public class SmokeTrail : ExplosionEmitter
    {
        public SmokeTrail(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            // These settings replace the one-shot values set by the ExplosionEmitter constructor.
            Loop = true;
            Interval = 1f;
            DeactivateWhenEmpty = false;
            MaxParticles = 50;
        }

        public override Particle EmitNext()
        {
            Particle p = base.EmitNext();
            // Resetting to the emitter position drops the random scatter applied by the base.
            p.Position = Position;
            p.Width = .7f;
            p.Height = .7f;
            p.LifeTime = 4f;
            return p;
        }
    }

    public class Plume : ExplosionEmitter
    {
        public Plume(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            MaxParticles = 4; 
            Interval = 5f;
            Loop = true;
            DeactivateWhenEmpty = false;
        }

        public override Particle EmitNext()
        {
            Particle p = base.EmitNext();
            p.Position = Position;
            p.LifeTime = 10f;
            // Rises at a steady 0.18 velocity; the base zeroed acceleration, so that speed holds
            // for the whole lifetime.
            p.Velocity = Vector3.Up * .18f;
            return p;
        }
    }
}
