/*
 * Implements a shooting enemy that fades in after spawning and fires bullets on a cooldown with a
 * random chance. Update advances the fire and spawn timers and recomputes the barrel position,
 * which Fire then uses. Fire is not called here; callers or subclasses invoke it. Hits from active
 * player bullets subtract damage and spawn a small smoke burst. At zero or less health they also
 * play an explosion sound, call OnDeath and spawn a larger explosion.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class Enemy : RenderableEntity
    {
        /// <summary>
        /// Cooldown length in the same time units as elapsedTime; Fire needs m_fireTimer to reach
        /// this value.
        /// </summary>
        protected float m_fireRate = 30f;
        public float FireRate { get { return m_fireRate; } set { m_fireRate = value; } }

        protected float m_fireTimer = 0f;
        protected float m_spawnLength = 10f;
        protected float m_spawnTimer = 0f;
        /// <summary>
        /// It must not be zero, since Fire uses it as a modulo divisor.
        /// </summary>
        protected int m_fireChance = 60;
        public int FireChance { get { return m_fireChance; } set { m_fireChance = value; } }

        protected Vector3 m_barrelOffset = Vector3.Zero;

        protected Vector3 m_barrelPos = Vector3.Zero;

        protected System.Random m_rand;

        protected float m_bulletLifetime = 20f;

        public Enemy(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            MoveOnCollision = true;
            MoveOthersOnCollision = true;
            Health = 50;
            CollisionGroup = 2;
            TestCollisionGroups.Add(2);

            // Seeding from the hash code instead of the clock usually gives enemies created in the
            // same moment different random sequences.
            m_rand = new Random(GetHashCode());
        }

        public override void Update(float elapsedTime)
        {
            // Clamping at the fire rate keeps the cooldown from banking extra shots.
            m_fireTimer = Math.Min(m_fireTimer + elapsedTime, m_fireRate);
            if (m_spawnTimer < m_spawnLength)
            {
                m_spawnTimer = Math.Min(m_spawnTimer + elapsedTime, m_spawnLength);
            }

            m_barrelPos = Position + Vector3.Transform(m_barrelOffset, Scale * Rotation * Orientation);
            base.Update(elapsedTime);
        }

        public virtual void Fire()
        {
            // With FireChance 60, each call after the cooldown has about a 1 in 60 chance. A
            // failed roll leaves the timer full, so the roll repeats on the next call.
            if (m_fireTimer >= m_fireRate && m_rand.Next() % FireChance == 0)
            {
                m_fireTimer = 0f;
                EnemyBullet bullet = (EnemyBullet)TentacleUprisingMain.Instance.Executor.CreateEntity("EnemyBullet");
                bullet.Position = m_barrelPos + Direction;
                bullet.Direction = Direction;
                bullet.Velocity = Direction * .8f;
                bullet.BulletLifetime = m_bulletLifetime;
                TentacleUprisingMain.Instance.SoundManager.PlaySound("enemylaser", Matrix.CreateTranslation(Position));
            }
        }

        public override void OnCollide(Entity collidedEnt)
        {
            if (collidedEnt is PlayerBullet && collidedEnt.Active)
            {
                Health -= collidedEnt.Damage;
                if (Health <= 0)
                {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound("shipexplosion", Matrix.CreateTranslation(Position));
                    OnDeath(collidedEnt);
                    ExplosionEmitter e = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("Explosion");
                    e.Position = Position;
                    e.MaxParticles = 12;
                    e.Radius = 3f;
                    e.MinSize = 10;
                    e.MaxSize = 18;
                    e.Initialize();
                }

                ExplosionEmitter explosion = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokeExplosion");
                explosion.Position = Position;
                explosion.MaxParticles = 2;
                explosion.Initialize();
            }
        }

        public override void OnDeath(Entity attacker)
        {
            Active = false;
        }

        public override RenderEntry Render()
        {
            if (m_spawnTimer < m_spawnLength)
            {
                // Alpha rises linearly with the spawn timer, e.g. 5 of 10 time units gives 0.5.
                m_RenderEntry.Alpha = m_spawnTimer / m_spawnLength;
            }
            return base.Render();
        }
    }
}
