/*
 * The player's ship. Each Update reads the InputManager to adjust throttle, strafe, yaw and pitch,
 * then rebuilds the basis and moves the ship inside a fixed box. It also drives the camera and the
 * sound listener, fires paired shots on cooldown timers, toggles the tractor beam, advances the
 * repair timer, places the cockpit, beam and stick, and refreshes the HUD. OnCollide bounces the
 * ship off a Landmass and takes damage from an EnemyBullet, pausing the game once health reaches
 * zero. Setting TowerHandle starts a repair cycle that DoneRepairing reports as finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class Ship : RenderableEntity
    {
        // Things
        protected float m_fireTimer;
        /// <summary>
        /// Fire timers count elapsed time up to their rates; a shot is allowed only once a timer
        /// has reached its rate.
        /// </summary>
        protected float m_fireMissileTimer;
        protected float m_repairTimer;
        protected bool m_repairing;

        // Movement
        protected Matrix m_basis = Matrix.Identity;

        protected float m_yaw;
        protected float m_pitch;

        protected float m_strafe;
        protected float m_throttle;

        /// <summary>
        /// Yaw and pitch as they stood before this update's pointer input.
        /// </summary>
        protected float m_oldYaw;
        protected float m_oldPitch;

        /// <summary>
        /// Both Throttle and Strafe are clamped to plus or minus this value.
        /// </summary>
        protected float m_maxThrottle = 0.4f;

        /// <summary>
        /// Radians per unit of pointer delta, and throttle or strafe change per unit of stick input
        /// per update.
        /// </summary>
        protected float m_turnSpeed = 0.01f;
        protected float m_throttleAccel = 0.003f;

        // Inputs
        protected Handle m_fireHandle = Handle.GetHandle("Fire");
        protected Handle m_fireMissileHandle = Handle.GetHandle("FireMissile");
        protected Handle m_tractorBeamHandle = Handle.GetHandle("TractorBeam");
        protected Handle m_afterburnerHandle = Handle.GetHandle("Afterburner");
        protected Handle m_invertHandle = Handle.GetHandle("InvertY");
        protected bool m_inverted = false;

        // Limits
        protected float m_fireRate = 2.0f;
        /// <summary>
        /// Missiles recharge 50 times slower than bullets, in the same time units as elapsedTime.
        /// </summary>
        protected float m_fireMissileRate = 100.0f;
        protected float m_repairRate = 80.0f;

        protected int m_maxHealth = 500;

        // Other Objects
        protected TractorBeam m_tractorBeam;
        protected Cockpit m_cockpit;
        protected TentacleStick m_tentacleStick;

        protected HUD m_hud;
        protected UISet m_gameOverMenu;

        // Tower
        protected Handle m_towerHandle;

        public Matrix Basis
        {
            get
            {
                return m_basis;
            }
        }

        public float Throttle
        {
            get
            {
                return m_throttle;
            }
            set
            {
                // Clamps to [-0.4, 0.4]: setting 0.5 stores 0.4.
                m_throttle = Math.Max(-m_maxThrottle, Math.Min(value, m_maxThrottle));
            }
        }

        public float Yaw
        {
            get
            {
                return m_yaw;
            }
            set
            {
                // WrapAngle keeps the angle in [-π, π]. Pitch wraps the same way rather than
                // stopping, so pitching continuously carries the view over the top.
                m_yaw = MathHelper.WrapAngle(value);
            }
        }

        public float Pitch
        {
            get
            {
                return m_pitch;
            }
            set
            {
                m_pitch = MathHelper.WrapAngle(value);
            }
        }

        public float Strafe
        {
            get
            {
                return m_strafe;
            }
            set
            {
                // Uses the same limit as Throttle.
                m_strafe = MathHelper.Clamp(value, -m_maxThrottle, m_maxThrottle);
            }
        }

        public TractorBeam TractorBeam
        {
            get
            {
                return m_tractorBeam;
            }
            set
            {
                m_tractorBeam = value;
            }
        }

        public Cockpit Cockpit
        {
            get
            {
                return m_cockpit;
            }
            set
            {
                m_cockpit = value;
            }
        }

        public TentacleStick TentacleStick
        {
            get
            {
                return m_tentacleStick;
            }
            set
            {
                m_tentacleStick = value;
            }
        }

        public float RepairTimer
        {
            get
            {
                return m_repairTimer;
            }
        }

        public float RepairRate
        {
            get
            {
                return m_repairRate;
            }
        }

        public float MissileTimer
        {
            get
            {
                return m_fireMissileTimer;
            }
        }

        public float MissileRate
        {
            get
            {
                return m_fireMissileRate;
            }
        }

        public int MaxHealth
        {
            get
            {
                return m_maxHealth;
            }
        }

        public bool DoneRepairing
        {
            get
            {
                // True only while a tower handle is set and the timer has climbed to m_repairRate.
                return m_repairing && m_repairTimer >= m_repairRate;
            }
        }

        public Handle TowerHandle
        {
            get
            {
                return m_towerHandle;
            }
            set
            {
                m_towerHandle = value;
                // A non-null handle starts a repair cycle from zero; null ends it, and Update then
                // holds the timer at the full rate.
                m_repairing = !(m_towerHandle == null);
                m_repairTimer = 0.0f;
            }
        }

        public Ship(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            // Direction must not be parallel to Up, or the cross product is zero and cannot be
            // normalized. The result is stored as Right, and Up is rebuilt perpendicular to both.
            Vector3 left = Vector3.Normalize(Vector3.Cross(Direction, Vector3.Up));
            Vector3 up = Vector3.Normalize(Vector3.Cross(left, Direction));

            m_basis.Forward = Direction;
            m_basis.Up = up;
            m_basis.Right = left;
            m_basis.Translation = Vector3.Zero;

            // Put the camera into place
            ((OverheadCamera)TentacleUprisingMain.Instance.Camera).Target = this;
            ((OverheadCamera)TentacleUprisingMain.Instance.Camera).Distance = 0.0f;
            ((OverheadCamera)TentacleUprisingMain.Instance.Camera).Angle = Vector2.Zero;

            // Both timers start full, so the first shot of each kind is available at once.
            m_fireTimer = m_fireRate;
            m_fireMissileTimer = m_fireMissileRate;

            // Ship Parts
            m_tractorBeam = (TractorBeam)TentacleUprisingMain.Instance.Executor.CreateEntity("TractorBeam");
            // Gives the beam a reference back to this ship.
            m_tractorBeam.Ship = this;

            m_cockpit = (Cockpit)TentacleUprisingMain.Instance.Executor.CreateEntity("Cockpit");
            m_tentacleStick = (TentacleStick)TentacleUprisingMain.Instance.Executor.CreateEntity("TentacleStick");

            // HUD
            m_hud = new HUD();
            m_hud.Enabled = true;

            // Game over menu
            m_gameOverMenu = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(
                Handle.GetHandle("Content/Config/ui.xml")).UISetMap[Handle.GetHandle("GameOverMenu")];

            // Hidden until OnCollide finds health at zero or below.
            m_gameOverMenu.Visible = false;

            // Ship settings
            MaxSpeed = 0.7f;
            // The hull itself is not drawn; the cockpit is a separate entity placed each Update.
            Visible = false;

            // Update builds the orientation itself from yaw and pitch, and moves the ship directly
            // instead of using physics.
            CalculateOrientation = false;
            EnablePhysics = false;
            EnableCollision = true;
            MoveOnCollision = true;

            Health = MaxHealth;

            CollisionGroup = CollisionGroupHandle.Player;
            // Collisions are tested only against the Enemy group.
            TestCollisionGroups.Add(CollisionGroupHandle.Enemy);

            BoundingSphere = new CollisionSphere(Vector3.Zero, 0.5f);
        }

        public override void OnCollide(Entity collidedEnt)
        {
            // Running into terrain should act like a bounce
            if (collidedEnt is Landmass)
            {
                // Reversing both speeds sends the ship back the way it came: a throttle of 0.3
                // becomes -0.3.
                Throttle *= -1.0f;
                Strafe *= -1.0f;
                TentacleUprisingMain.Instance.SoundManager.PlaySound("laserhit");
            }
            else if (collidedEnt is EnemyBullet)
            {
                // Health can go below zero. At zero or less the game-over menu is shown and both
                // the executor and the game phase are paused.
                Health -= collidedEnt.Damage;

                m_hud.Flash();

                // Oh noes, game over m(
                if (Health <= 0)
                {
                    m_gameOverMenu.Visible = true;
                    TentacleUprisingMain.Instance.Executor.Paused = true;

                    TentacleUprisingMain.Instance.GameState.Phase = GamePhase.Paused;
                }
            }

            base.OnCollide(collidedEnt);
        }

        public override void Update(float elapsedTime)
        {
            // Get the manager and controls.
            InputManager im = TentacleUprisingMain.Instance.InputManager;

            // Update motion if active
            Throttle += im.MoveY * m_throttleAccel;

            m_oldYaw = Yaw;
            m_oldPitch = Pitch;

            // The InvertY toggle flips the vertical pointer axis.
            float yDelta = m_inverted ? -im.PointerDelta.Y : im.PointerDelta.Y;

            // Moving the pointer right lowers the yaw.
            Yaw -= im.PointerDelta.X * m_turnSpeed;
            Pitch -= yDelta * m_turnSpeed;

            Strafe += im.MoveX * m_throttleAccel;

            // Update orientation and direction
            m_basis = Matrix.CreateFromYawPitchRoll(Yaw, Pitch, 0.0f);
            Orientation = m_basis;

            Direction = m_basis.Forward;
            Direction.Normalize();

            // Velocity is not scaled by elapsedTime, so throttle and strafe are distances per
            // update.
            Velocity = Direction * Throttle + m_basis.Right * Strafe;

            // Update position
            m_oldPosition = Position;
            // Each axis is reverted on its own when it leaves the box of ±300 on X and Z and ±100
            // on Y. Pushing against a wall therefore still slides the ship along it.
            Position += Velocity;

            if (Math.Abs(Position.X) > 300.0f)
            {
                m_position.X = OldPosition.X;
            }

            if (Math.Abs(Position.Y) > 100.0f)
            {
                m_position.Y = OldPosition.Y;
            }

            if (Math.Abs(Position.Z) > 300.0f)
            {
                m_position.Z = OldPosition.Z;
            }

            // Update orientation and position of camera
            ((OverheadCamera)TentacleUprisingMain.Instance.Camera).Basis = m_basis;
            // The listener gets the ship's rotation first, then its translation.
            TentacleUprisingMain.Instance.SoundManager.ListenerBasis = m_basis * Matrix.CreateTranslation(Position);

            // Update inversion
            if (im.GetActionState(m_invertHandle) == InputManager.ActionState.Tap)
            {
                m_inverted = !m_inverted;
            }

            // Update fire
            m_fireTimer = Math.Min(m_fireTimer + elapsedTime, m_fireRate);
            m_fireMissileTimer = Math.Min(m_fireMissileTimer + elapsedTime, m_fireMissileRate);

            // Any state other than None fires, so holding the key repeats at m_fireRate.
            if (im.GetActionState(m_fireHandle) != InputManager.ActionState.None
                && m_fireTimer >= m_fireRate)
            {
                m_fireTimer = 0.0f;

                // i takes -1 and 1: one bullet 2 units to each side of the nose, both 2 units
                // ahead.
                for (int i = -1; i < 2; i += 2)
                {
                    PlayerBullet b = (PlayerBullet)TentacleUprisingMain.Instance.Executor.CreateEntity("PlayerBullet");
                    b.Position = Position + m_basis.Right * i * 2 + Direction * 2;
                    // Bullets move 2 per update against 0.4 for missiles, and both last 20.
                    b.Velocity = Direction * 2;
                    b.Direction = Direction;
                    b.BulletLifetime = 20.0f;
                }

                TentacleUprisingMain.Instance.SoundManager.PlaySound("laser");
            }

            if (im.GetActionState(m_fireMissileHandle) != InputManager.ActionState.None
                && m_fireMissileTimer >= m_fireMissileRate)
            {
                m_fireMissileTimer = 0.0f;

                for (int i = -1; i < 2; i += 2)
                {
                    PlayerMissile b = (PlayerMissile)TentacleUprisingMain.Instance.Executor.CreateEntity("PlayerMissile");
                    b.Position = Position + m_basis.Right * i * 2 + Direction * 2;
                    b.Velocity = Direction * (float)0.40f;
                    b.Direction = Direction;
                    b.BulletLifetime = 20.0f;
                }

                TentacleUprisingMain.Instance.SoundManager.PlaySound("missile");
            }

            // Check tractor beam
            if (im.GetActionState(m_tractorBeamHandle) != InputManager.ActionState.None)
            {
                TractorBeam.Enabled = true;
            }
            else
            {
                TractorBeam.Enabled = false;
            }

            // Repair
            if (m_repairing)
            {
                // Outside repair the timer sits at the full rate, so RepairTimer reads complete.
                m_repairTimer = Math.Min(m_repairRate, m_repairTimer + elapsedTime);
            }
            else
            {
                m_repairTimer = m_repairRate;
            }

            // Position cockpit and turrets
            TractorBeam.Position = Position + Direction * 1.0f;

            Cockpit.Position = Position + Direction * 0.85f;
            Cockpit.Orientation = m_basis;

            // Position tentacle stick
            float maxStickAngle = (float)Math.PI / 20.0f;

            // Pointer deltas under 0.5 are ignored; larger ones are scaled by 0.05. A delta of 4
            // gives 0.2 rad, which is clamped to π/20, about 0.157.
            float yAngle = Math.Abs(im.PointerDelta.X) >= 0.5f ? im.PointerDelta.X * 0.05f : 0.0f;
            float xAngle = Math.Abs(im.PointerDelta.Y) >= 0.5f ? im.PointerDelta.Y * 0.05f : 0.0f;

            TentacleStick.Position = Position + Direction * 0.8f;
            // Stick tilt is applied in ship space, with the vertical tilt negated.
            TentacleStick.Rotation = Matrix.CreateFromYawPitchRoll(
                MathHelper.Clamp(yAngle, -maxStickAngle, maxStickAngle),
                MathHelper.Clamp(-xAngle, -maxStickAngle, maxStickAngle),
                0.0f) * this.m_basis;

            // The HUD reads the ship after all of this update's changes.
            m_hud.Update(this);

            base.Update(elapsedTime);
        }
    }
}
