/*
 * A frigate enemy that circles the world origin, carries two turrets on its wings, and can be
 * damaged only after both turrets are inactive. The constructor creates the turrets through the
 * executor, using the virtual GetTurretName so subclasses can swap the turret type. After the base
 * update, each Update snaps every active turret to its wing position; once a turret is gone, a
 * smoke plume is spawned there and then kept in place. A fatal hit sets m_dead. The frigate then
 * sets off periodic random explosions and fades out in Render until the death timer runs out. At
 * that point it stops its plumes and deactivates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising {
    public class LobsterFrigate : Enemy {

        /// <summary>
        /// Object-space coordinates for left turret firing origin.
        /// </summary>
        protected Vector3 m_leftTurretPos = Vector3.Zero;

        /// <summary>
        /// Object-space coordinates for right turret firing origin.
        /// </summary>
        protected Vector3 m_rightTurretPos = Vector3.Zero;

        /// <summary>
        /// Length of the death sequence in the same time units as elapsedTime; it sets both when
        /// the frigate deactivates and the Render fade rate.
        /// </summary>
        protected float m_deathLength = 120f;

        /// <summary>
        /// Amount of seconds it waits before making a chain explosion burst.
        /// </summary>
        protected float m_explosionRate = 5f;

        protected ClawTurret m_leftTurret;
        protected ClawTurret m_rightTurret;

        protected Plume m_leftPlume;
        protected Plume m_rightPlume;

        /// <summary>
        /// Recomputed at the end of each Update, so OnCollide checks the value from the latest
        /// Update.
        /// </summary>
        protected bool m_vulnerable;
        protected bool m_dead;

        protected float m_deathTimer;
        protected float m_explosionTimer;

        public Vector3 LeftTurretPosition { get { return m_leftTurretPos; } }
        public Vector3 RightTurretPosition { get { return m_rightTurretPos; } }

        public ClawTurret LeftTurret { get { return m_leftTurret; } }
        public ClawTurret RightTurret { get { return m_rightTurret; } }

        public bool Vulnerable { get { return m_vulnerable; } }

        public LobsterFrigate(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects) {
            var marker1 = Markers[Handle.GetHandle("marker1")];
            var marker2 = Markers[Handle.GetHandle("marker2")];

            m_leftTurretPos = new Vector3(marker1.X, marker1.Y, marker1.Z);
            m_rightTurretPos = new Vector3(marker2.X, marker2.Y, marker2.Z);

            // GetTurretName is virtual and called here in the constructor, so a subclass override
            // decides which turret type is created.
            m_leftTurret = (ClawTurret)(TentacleUprisingMain.Instance.Executor.CreateEntity(GetTurretName()));
            m_rightTurret = (ClawTurret)(TentacleUprisingMain.Instance.Executor.CreateEntity(GetTurretName()));

            m_spawnLength = 60f;

            Health = 4000;

            CollisionGroup = (int)CollisionHandles.Enemy;

            TestCollisionGroups.Add((int)CollisionHandles.Enemy);

            MoveOnCollision = false;
        }

        protected virtual string GetTurretName() {
            return "ClawTurret";
        }

        /// <summary>
        /// Updates the entity.
        /// </summary>
        /// <param name="elapsedTime">The amount of elapsed time since last update.</param>
        public override void Update(float elapsedTime) {
            //circle around the center
            Vector3 center = -this.Position;
            center.Y = 0;
            center.Normalize();

            Velocity = Vector3.Normalize(Vector3.Cross(center, Vector3.Up)) * 0.05f;

            Direction = Vector3.Normalize(Velocity);

            if (m_dead) {
                m_deathTimer += elapsedTime;
                // The timer is clamped at m_explosionRate and reset after each burst, so bursts
                // come once every 5 time units. Elapsed time past the threshold is not carried
                // over.
                m_explosionTimer = System.Math.Min(m_explosionTimer + elapsedTime, m_explosionRate);

                if (m_explosionTimer >= m_explosionRate) {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound("shipexplosion", Matrix.CreateTranslation(Position));
                    var explo = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("Explosion");
                    // Next(-10, 10) returns -10 to 9, so after dividing by 10 each axis offset
                    // lies in -1 to 0.9, times a third of the bounding radius.
                    explo.Position = Position + new Vector3(m_rand.Next(-10, 10), m_rand.Next(-10, 10), m_rand.Next(-10, 10)) / 10 * (BoundingSphere.Radius / 3);
                    explo.MaxParticles = 10;
                    explo.MinSize = 30;
                    explo.MaxSize = 50;
                    explo.Radius = BoundingSphere.Radius / 2;
                    explo.Initialize();
                    m_explosionTimer = 0;
                }
            }

            // The plumes are set to stop looping and to deactivate once their particles are gone,
            // so the smoke fades out rather than vanishing together with the frigate.
            if (m_deathTimer >= m_deathLength) {
                if (m_leftPlume != null) {
                    m_leftPlume.Loop = false;
                    m_leftPlume.DeactivateWhenEmpty = true;
                }
                if (m_rightPlume != null) {
                    m_rightPlume.Loop = false;
                    m_rightPlume.DeactivateWhenEmpty = true;
                }
                Active = false;
            }

            base.Update(elapsedTime);

            // Wing positions are computed after base.Update so the turrets and plumes follow the
            // frigate's position for this frame. The marker offset is scaled and rotated into
            // world space before it is added.
            var leftWingPos = Position + Vector3.Transform(LeftTurretPosition, Scale * Rotation * Orientation);
            if (LeftTurret.Active) {
                LeftTurret.Position = leftWingPos;
                LeftTurret.Scale = Scale;
                LeftTurret.Direction = Direction;
                LeftTurret.Orientation = Orientation;
            } else if (m_leftPlume == null) {
                m_leftPlume = (Plume)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokePlume");
                m_leftPlume.MinSize = 40;
                m_leftPlume.MaxSize = 60;
                m_leftPlume.Initialize();
            } else {
                m_leftPlume.Position = leftWingPos + Direction * 7;
            }


            var rightWingPos = Position + Vector3.Transform(RightTurretPosition, Scale * Rotation * Orientation);
            if (RightTurret.Active) {
                RightTurret.Position = rightWingPos;
                RightTurret.Scale = Scale;
                RightTurret.Direction = Direction;
                RightTurret.Orientation = Orientation;
            } else if (m_rightPlume == null) {
                m_rightPlume = (Plume)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokePlume");
                m_rightPlume.MinSize = 40;
                m_rightPlume.MaxSize = 60;
                m_rightPlume.Initialize();
            } else {
                m_rightPlume.Position = rightWingPos + Direction * 7;
            }

            // The frigate becomes vulnerable only when both turrets are inactive.
            m_vulnerable = !LeftTurret.Active && !RightTurret.Active;
        }

        public override void OnCollide(Entity collidedEnt) {
            if (collidedEnt is PlayerBullet) {
                // Once dead, or while either turret is still active, player bullets do no damage
                // and spawn no smoke.
                if (m_dead) return;
                if (!Vulnerable) return;

                Health -= collidedEnt.Damage;

                if (Health <= 0) m_dead = true;

                var smokeExplo = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokeExplosion");
                smokeExplo.Position = collidedEnt.Position;
                smokeExplo.MaxParticles = 1;
                smokeExplo.Radius = 6f;
                smokeExplo.MinSize = 9;
                smokeExplo.MaxSize = 16;
                smokeExplo.Initialize();
            }
        }

        /// <summary>
        /// Renders a set of effects to the screen via the program manager.
        /// </summary>
        /// <returns>The entry used by the render cycle (mostly for culling).</returns>
        public override RenderEntry Render() {
            // Alpha fades linearly from 1 to 0 over the death sequence, for example deathTimer 60
            // of 120 gives alpha 0.5.
            if (m_dead)
                m_RenderEntry.Alpha = 1f - m_deathTimer / m_deathLength;

            return base.Render();
        }
    }
}
