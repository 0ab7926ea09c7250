/*
 * Abstract base for automatic turrets. While there is no active target, Update scans
 * GameState.Entities every m_checkRate units of time for the nearest Enemy within Range. Once it
 * holds a target, it counts m_fireTimer up to m_fireRate and calls the subclass's Fire. Subclasses
 * aim first and then call base.Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public abstract class Tower : RenderableEntity
    {
        protected float m_fireTimer;
        protected float m_checkTimer;

        protected float m_range = 40.0f;
        protected float m_fireRate = 10.0f;
        protected float m_checkRate = 20.0f;

        protected Entity m_target;

        public float Range
        {
            get
            {
                return m_range;
            }
            set
            {
                m_range = value;
            }
        }

        public float FireRate
        {
            get
            {
                return m_fireRate;
            }
            set
            {
                m_fireRate = value;
            }
        }

        public Entity Target
        {
            get
            {
                return m_target;
            }
            set
            {
                m_target = value;
            }
        }

        public Tower(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            // Starting the check timer full makes the first Update scan at once.
            m_checkTimer = m_checkRate;
        }

        public override void Update(float elapsedTime)
        {
            // Check for enemies in range
            if (Target == null || !Target.Active)
            {
                // The timer is capped, so a long frame cannot trigger more than one scan.
                m_checkTimer = Math.Min(m_checkTimer + elapsedTime, m_checkRate);

                if (m_checkTimer >= m_checkRate)
                {
                    m_checkTimer = 0.0f;

                    // Scan for enemies :D
                    Enemy closestEnemy = null;

                    float closestDistSquared = float.MaxValue;
                    float curDistSquared;

                    foreach (Entity e in TentacleUprisingMain.Instance.GameState.Entities)
                    {
                        // It's an enemy
                        if (e is Enemy)
                        {
                            curDistSquared = Vector3.DistanceSquared(Position, e.Position);

                            // It's closer and within range
                            if (curDistSquared < closestDistSquared && curDistSquared <= Range * Range)
                            {
                                closestEnemy = (Enemy)e;
                                closestDistSquared = curDistSquared;
                            }
                        }
                    }

                    // If nothing is in range, Target keeps its old value, which may be null or
                    // inactive, so scanning resumes on the next cycle.
                    if (closestEnemy != null)
                    {
                        Target = closestEnemy;
                    }
                }
            }
            else
            {
                // The fire timer advances only while a target is held. It starts at zero, so the
                // first shot comes after m_fireRate.
                m_fireTimer = Math.Min(m_fireTimer + elapsedTime, m_fireRate);

                if (m_fireTimer >= m_fireRate)
                {
                    // Fire may clear Target, as LaserTower does when the target is out of range.
                    // The timer is reset either way.
                    Fire();
                    m_fireTimer = 0.0f;
                }
            }

            base.Update(elapsedTime);
        }

        protected abstract void Fire();
    }
}
