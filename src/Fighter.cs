/*
 * Drives an enemy fighter through a state machine. Patrol flies straight until it finds a Ship
 * target. It then picks Swoop or Tailgate at random once the target is within aggro range or the
 * fighter strays out of bounds. Swooping alternates between diving at the target while firing and
 * retreating until it is far away again; Tailgate runs the same logic. Below 40 health a smoke
 * trail is attached behind the fighter, and on death the trail is set to stop and fade out.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class Fighter : Enemy
    {
        protected float m_speed = .1f;
        public float Speed { get { return m_speed; } set { m_speed = value; } }

        protected Entity m_target;
        public Entity Target { get { return m_target; } set { m_target = value; } }

        protected FighterState m_state;
        public FighterState State { get { return m_state; } set { m_state = value; } }

        protected SwoopingState m_swoopState;
        public SwoopingState SwoopingState { get { return m_swoopState; } set { m_swoopState = value; } }

        protected float m_aggroRange = 120f;
        public float AggroRange { get { return m_aggroRange; } set { m_aggroRange = value; } }

        protected float m_swoopRange = 10f;
        public float SwoopRange { get { return m_swoopRange; } set { m_swoopRange = value; } }

        protected float m_spreadRange = 4f;
        public float SpreadRange { get { return m_spreadRange; } set { m_spreadRange = value; } }

        protected SmokeTrail m_smokeTrail;

        public Fighter(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
        }

        public override void Update(float elapsedTime)
        {
            if (State == FighterState.Patrol)
            {
                PatrolState();
            }
            else if (State == FighterState.Swoop)
            {
                SwoopState();
            }
            else if (State == FighterState.Tailgate)
            {
                TailgateState();
            }
            else if (State == FighterState.Evade)
            {
                EvadeState();
            }

            // The trail is created only once. On the update it is created it keeps its default
            // position, and it starts following on the next update.
            if (m_smokeTrail == null && Health < 40 && Active)
            {
                m_smokeTrail = (SmokeTrail)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokeTrail");
                m_smokeTrail.Initialize();
            }
            else if (m_smokeTrail != null)
            {
                // The trail sits 1.5 units behind the fighter along its facing direction.
                m_smokeTrail.Position = Position - Direction * 1.5f;
            }

            base.Update(elapsedTime);
        }

        public virtual void PatrolState()
        {
            Velocity = Direction * Speed;

            if (Target == null)
            {
                // Targets the first Ship found in the entity list; if none exists, the search
                // repeats every update.
                foreach (Entity ent in TentacleUprisingMain.Instance.GameState.Entities)
                {
                    if (ent is Ship)
                    {
                        Target = ent;
                        break;
                    }
                }
            }
            else
            {
                // Squared distances avoid a square root, so the default range 120 compares against
                // 14400. The coordinate limits also force an attack when the fighter wanders too
                // far.
                if (Vector3.DistanceSquared(Target.Position, Position) <= AggroRange * AggroRange ||
                    Math.Abs(Position.X) > 300f || Math.Abs(Position.Y) > 100f || Math.Abs(Position.Z) > 300f)
                {
                    // A new clock-seeded Random is created for each switch; an even result picks
                    // Swoop and an odd one picks Tailgate.
                    Random selector = new Random();
                    State = (selector.Next() % 2 == 0) ? FighterState.Swoop : FighterState.Tailgate;
                }
            }
        }

        public virtual void SwoopState()
        {
            if (Target == null)
            {
                State = FighterState.Patrol;
                return;
            }

            float distSq = Vector3.DistanceSquared(Position, Target.Position);
            Vector3 dir = Vector3.Normalize(Target.Position - Position);
            if (SwoopingState == SwoopingState.Diving)
            {
                // Acceleration accumulates each update rather than being set, so the pull toward
                // the target builds up the longer the dive lasts.
                Acceleration += dir * .05f;
                Fire();
                if (distSq <= SwoopRange * SwoopRange)
                {
                    SwoopingState = SwoopingState.Retreat;
                }
            }
            else // retreating
            {
                Acceleration -= dir * .05f;
                if (distSq >= AggroRange * AggroRange)
                {
                    SwoopingState = SwoopingState.Diving;
                }
            }

            // Normalizing a zero velocity yields NaN, and any comparison with NaN is false, so
            // Direction is kept when the fighter is not moving.
            Vector3 velDir = Vector3.Normalize(Velocity);
            if (velDir.LengthSquared() > .00001f)
            {
                Direction = velDir;
            }
        }

        public virtual void TailgateState()
        {
            SwoopState();
        }

        public virtual void EvadeState()
        {

        }

        public override void OnDeath(Entity attacker)
        {
            if (m_smokeTrail != null)
            {
                // Stopping the loop and enabling deactivation lets existing smoke particles fade
                // before the trail removes itself.
                m_smokeTrail.Loop = false;
                m_smokeTrail.DeactivateWhenEmpty = true;
            }
            base.OnDeath(attacker);
        }
    }
}
