/*
 * Homing missile built on the player bullet. Its constructor records the enemies in the game state
 * and creates a smoke trail. Each Update first searches for the nearest active enemy, then steers
 * toward where that enemy is heading. If the target goes inactive, the missile flies on. Once the
 * missile is inactive, the trail stops looping and is released.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TentacleUprising
{
    public class PlayerMissile : PlayerBullet
    {
        protected float m_detectDistSq = 25; //squared distance that missile will see enemies from
        /// <summary>
        /// Filled once in the constructor, so enemies that appear later are never chosen as
        /// targets.
        /// </summary>
        protected List<Enemy> m_enemies = new List<Enemy>();
        protected MissileState m_state;
        protected Enemy m_target;
        protected SmokeTrail m_smokeTrail;
        public PlayerMissile(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            foreach (Entity ent in TentacleUprisingMain.Instance.GameState.Entities)
            {
                if (ent is Enemy)
                    m_enemies.Add((Enemy)ent);
            }
            m_collisionSound = "missileexplosion";
            Damage = 50;
            MaxSpeed = 1;
            // Update moves the trail to this same offset every frame, so this first placement
            // holds only until then.
            m_smokeTrail = (SmokeTrail)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokeTrail");
            m_smokeTrail.Position = Position - Direction * .5f;
            m_smokeTrail.Initialize();
        }

        public override void Update(float elapsedTime)
        {
            switch (m_state)
            {
                case MissileState.FindingTarget:
                    // Chooses the living enemy with the smallest squared distance; with none the
                    // missile stays in this state and searches again next frame.
                    Enemy target = null; float lastLength = float.MaxValue;
                    foreach (Enemy enemy in m_enemies)
                    {
                        float length = Vector3.DistanceSquared(Position, enemy.Position);
                        if (enemy.Active && length < lastLength)
                        {
                            target = enemy;
                            lastLength = length;
                        }
                    }
                    if (target != null)
                    {
                        m_target = target;
                        m_state = MissileState.Seeking;
                    }
                    break;
                case MissileState.Seeking:
                    // No case handles LostTarget, so this switch never changes Acceleration again
                    // after the target is lost.
                    if (m_target == null || !m_target.Active)
                        m_state = MissileState.LostTarget;
                    else
                    {
                        // The aim point is three velocity steps ahead of the target. For example,
                        // a missile at the origin and a target at (10,0,0) moving at (1,0,0) give
                        // an aim point of (13,0,0) and an acceleration of (5,0,0).
                        Acceleration = Vector3.Normalize((m_target.Position + m_target.Velocity * 3) - Position) * 5;
                        // Pointing Direction along the velocity keeps the trail offset behind the
                        // actual flight path.
                        Direction = Velocity;
                    }
                    break;
            }
            m_smokeTrail.Position = Position - Direction * .5f;
            base.Update(elapsedTime);
            // Base Update may have just ended the lifetime, so the trail is told to fade out and
            // the reference is dropped, which makes this run only once.
            if (!Active)
            {
                m_smokeTrail.Loop = false;
                m_smokeTrail.DeactivateWhenEmpty = true;
                m_smokeTrail = null;
            }
        }

        public override void OnCollide(Entity collidedEnt)
        {
            // Update nulls the trail after deactivation, so this guard keeps a later collision
            // from touching it.
            if (m_smokeTrail != null)
            {
                m_smokeTrail.Loop = false;
                m_smokeTrail.DeactivateWhenEmpty = true;
            }
            base.OnCollide(collidedEnt);
        }

        protected enum MissileState
        {
            FindingTarget = 0,
            Seeking,
            LostTarget
        }
    }
}
