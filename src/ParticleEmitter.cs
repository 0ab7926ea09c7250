/*
 * Manages a list of particles for one emitter. Initialize creates a full batch at once, and each
 * Update drops inactive particles. While looping and below the cap, Update then emits at most one
 * new particle per interval; a non-looping emitter deactivates once it is empty. The emitter can
 * follow an attached entity and becomes inactive with it, taking its particles down too. Each
 * emitted particle is registered with the renderer and with the game state's NewEntities list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class ParticleEmitter : RenderableEntity
    {
        protected List<Particle> m_particles = new List<Particle>();
        public List<Particle> Particles { get { return m_particles; } set { m_particles = value; } }

        protected int m_maxParticles;
        /// <summary>
        /// Clamped so that negative values become zero, in which case Initialize creates nothing.
        /// </summary>
        public int MaxParticles { get { return m_maxParticles; } set { m_maxParticles = Math.Max(0, value); } }

        protected bool m_loop;
        public bool Loop { get { return m_loop; } set { m_loop = value; } }

        protected bool m_deactivateWhenEmpty = true;
        public bool DeactivateWhenEmpty { get { return m_deactivateWhenEmpty; } set { m_deactivateWhenEmpty = value; } }

        protected float m_interval;
        public float Interval { get { return m_interval; } set { m_interval = value; } }

        protected Entity m_attachedEnt;
        public Entity AttachedEntity { get { return m_attachedEnt; } set { m_attachedEnt = value; } }

        protected System.Random m_rand = new Random();
        protected float m_intervalTimer;

        public ParticleEmitter(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            EnableCollision = false;
            Acceleration = Vector3.Zero;
            // The emitter itself is not drawn; only its particles are.
            Visible = false;
        }

        public virtual void Initialize()
        {
            if (Particles != null)
            {
                // Clearing first makes Initialize restart the emitter with exactly MaxParticles
                // fresh particles.
                Particles.Clear();
                for (int i = 0; i < MaxParticles; ++i)
                {
                    Particles.Add(EmitNext());
                }
            }

            // Starting the timer full means the interval check passes on the first Update.
            m_intervalTimer = Interval;
        }

        public virtual Particle EmitNext()
        {
            Particle p = new Particle(m_RenderEntry.Models, m_RenderEntry.Textures, m_RenderEntry.Effects);
            p.Position = Position;
            // Random direction scaled by 1/8 to 1/32, so speed is 0.125 down to about 0.031 per
            // update. Next(-10, 10) can yield all zeros, which Normalize would turn into NaN, so
            // those are drawn again.
            Vector3 direction;
            do
            {
                direction = new Vector3(m_rand.Next(-10, 10), m_rand.Next(-10, 10), m_rand.Next(-10, 10));
            }
            while (direction == Vector3.Zero);
            p.Velocity = (Vector3.Normalize(direction) / ((float)m_rand.Next(1,5) * 8f));

            TentacleUprisingMain.Instance.Renderer.AddRenderable(p);
            TentacleUprisingMain.Instance.GameState.NewEntities.Add(p);

            return p;
        }

        public override void Update(float elapsedTime)
        {
            m_intervalTimer += elapsedTime;

            if (AttachedEntity != null)
            {
                Position = AttachedEntity.Position;
                if (AttachedEntity.Active == false)
                {
                    // An inactive emitter then marks all its particles inactive in the loop below.
                    Active = false;
                }
            }

            if (Particles != null)
            {
                List<Particle> deadParticles = new List<Particle>();

                foreach (Particle particle in Particles)
                {
                    if (Active == false)
                    {
                        particle.Active = false;
                    }

                    if (particle.Active == false)
                    {
                        deadParticles.Add(particle);
                    }
                }

                // Removal happens after enumeration because a List cannot change while it is being
                // iterated.
                foreach (Particle deadParticle in deadParticles)
                {
                    Particles.Remove(deadParticle);
                }

                // At most one particle per interval: with Interval 1 and updates of 0.4, emission
                // happens every third update.
                if (Particles.Count < MaxParticles && Loop && m_intervalTimer >= Interval)
                {
                    Particles.Add(EmitNext());
                }
                else if (Particles.Count == 0 && Loop == false && DeactivateWhenEmpty)
                {
                    Active = false;
                }

                // The timer resets only after reaching the interval, which also keeps the timing
                // steady while the list is full.
                if (m_intervalTimer >= Interval)
                {
                    m_intervalTimer = 0f;
                }   
            }

            base.Update(elapsedTime);
        }
    }
}
