/*
 * Entity for a ship's tractor beam that picks up tower remains and places towers on landmasses
 * once the beam has held a target long enough. Enabling it shows it, turns collision on and starts
 * a looping sound. OnCollide calls DoneCasting for targets ahead of the ship, which flags casting
 * for that step; Update grows m_castTimer toward m_castRate only while the flag is set, then
 * clears it, and resets the timer while the beam is disabled. Render fades the beam in as the
 * timer fills.
 */
namespace TentacleUprising
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;

    public class TractorBeam : RenderableEntity
    {
        /// <summary>
        /// Cast time needed before a pickup or placement, in the same units as elapsedTime; with
        /// elapsedTime 0.5 per step that is 40 colliding steps.
        /// </summary>
        protected float m_castRate = 20;
        protected Ship m_ship;
        protected bool m_enabled;
        protected bool m_casting;
        protected float m_castTimer;
        protected Cue m_sound;

        public Ship Ship
        {
            get { return this.m_ship; }
            set { this.m_ship = value; }
        }

        public float CastTimer
        {
            get { return this.m_castTimer; }
        }

        public float CastRate
        {
            get { return this.m_castRate; }
        }

        public bool Enabled
        {
            get { return this.m_enabled; }
            set
            {
                this.m_enabled = value;
                this.Visible = value;
                this.EnableCollision = value;

                if (value)
                {
                    // A new loop starts only if none is playing, so setting Enabled true twice
                    // keeps a single sound.
                    if (this.m_sound == null || this.m_sound.IsStopped)
                        this.m_sound = TentacleUprisingMain.Instance.SoundManager.PlayLoop("tractorbeam");
                }
                else
                {
                    if (this.m_sound != null)
                        TentacleUprisingMain.Instance.SoundManager.StopLoop(this.m_sound);
                }
            }
        }

        public TractorBeam(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            this.Visible = false;
            this.EnableCollision = false;
            this.BoundingSphere.Radius = 5f;
        }

        public override void OnCollide(Entity collidedEnt)
        {
            if (this.Ship != null && collidedEnt != null)
            {
                // A positive dot product means the target lies in front of the ship's facing
                // direction; targets behind it are ignored and do not advance the timer.
                Vector3 vectorBetween = Vector3.Normalize(collidedEnt.Position - this.Ship.Position);
                float dotResult = Vector3.Dot(this.Ship.Direction, vectorBetween);

                if (collidedEnt is TowerRemains && dotResult > 0)
                {
                    if (this.DoneCasting())
                    {
                        // On completion the ship takes the remains' tower handle and the remains
                        // are switched off so they cannot be collided with again.
                        this.Ship.TowerHandle = (collidedEnt as TowerRemains).TowerHandle;
                        collidedEnt.Active = false;
                        collidedEnt.EnableCollision = false;
                    }
                }
                else if (collidedEnt is Landmass && dotResult > 0)
                {
                    // DoneCasting is evaluated only after the repair check passes, so the timer
                    // does not grow while the ship is repairing; a completed cast resets the timer
                    // even if no tower is placed.
                    if (this.Ship.DoneRepairing && this.DoneCasting())
                    {
                        Landmass ground = collidedEnt as Landmass;
                        
                        // A tower is created from the carried handle only on an empty landmass,
                        // and the ship then carries nothing.
                        if (this.Ship.TowerHandle != null && ground.Tower == null)
                        {
                            ground.Tower = (Tower)TentacleUprisingMain.Instance.Executor.CreateEntity(this.Ship.TowerHandle.Name);
                            this.Ship.TowerHandle = null;
                        }
                    }
                }
            }

            base.OnCollide(collidedEnt);
        }

        public override void Update(float elapsedTime)
        {
            if (this.Ship != null)
            {
                if (!this.Enabled)
                {
                    this.m_castTimer = 0.0f;
                }
                else
                {
                    // Clamped at m_castRate, so with rate 20 and a timer of 19.8 a step of 0.5
                    // gives 20.
                    if (this.m_casting)
                        this.m_castTimer = Math.Min(this.m_castRate, this.m_castTimer + elapsedTime);
                }
                // Casting lasts one step; the next collision with a target renews it.
                this.m_casting = false;
            }

            // The beam takes the ship's orientation before the base update runs.
            if (this.Ship != null)
                this.Orientation = this.Ship.Basis;

            base.Update(elapsedTime);
        }

        /// <summary>
        /// Marks this step as casting; once the timer has reached the rate it resets the timer and
        /// the flag and reports completion.
        /// </summary>
        protected bool DoneCasting()
        {
            this.m_casting = true;

            if (this.m_castTimer >= this.m_castRate)
            {
                this.m_castTimer = 0.0f;
                this.m_casting = false;
                return true;
            }

            return false;
        }

        public override RenderEntry Render()
        {
            this.m_RenderEntry.QuadHeight = 1;
            this.m_RenderEntry.QuadWidth = 1;
            this.m_RenderEntry.QuadPosX = this.Position.X;
            this.m_RenderEntry.QuadPosY = this.Position.Y;
            this.m_RenderEntry.QuadPosZ = this.Position.Z;
            // Alpha ramps from 0 to 1 as the cast fills; a timer of 10 with rate 20 draws at 0.5.
            this.m_RenderEntry.Alpha = (this.m_castTimer / this.m_castRate);

            return base.Render();
        }
    }
}
