/*
 * Places a camera above and behind a target entity at a clamped distance and tilt, then aims it
 * just ahead of the target along its direction. Nothing is moved while Target is null, and
 * base.Update runs either way.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class OverheadCamera: Camera
    {
        // The entity to follow
        protected Entity m_target;

        // Distance from target entity
        protected float m_distance;

        protected Vector2 m_angle;
        protected float m_maxDistance = 70f;
        protected float m_minDistance = 0.0000001f;
        protected float m_maxAngle = MathHelper.PiOver2;
        protected float m_minAngle = 0.000001f;

        public Entity Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public float Distance
        {
            get { return m_distance; }
            // Clamped into [MinDistance, MaxDistance]; with the defaults, 100 becomes 70 and 0
            // becomes 0.0000001.
            set { m_distance = Math.Min( Math.Max ( value, MinDistance ), MaxDistance ); }
        }

        public Vector2 Angle
        {
            get { return m_angle; }
            // Each component is clamped to [MinAngle, MaxAngle], about 0 to pi/2 by default;
            // Update uses only X.
            set { m_angle.X = Math.Min(Math.Max( value.X, MinAngle), MaxAngle);
                    m_angle.Y = Math.Min(Math.Max( value.Y, MinAngle), MaxAngle); }
        }

        public float MaxDistance
        {
            get { return m_maxDistance; }
            set { m_maxDistance = value; }
        }

        public float MinDistance
        {
            get { return m_minDistance; }
            set { m_minDistance = value; }
        }

        public float MaxAngle
        {
            get { return m_maxAngle; }
            set { m_maxAngle = value; }
        }

        public float MinAngle
        {
            get { return m_minAngle; }
            set { m_minAngle = value; }
        }

        public OverheadCamera()
        {
            // The fields are written directly, so these starting values skip the clamps in the
            // setters.
            m_target = null;
            m_distance = 50f;
            m_angle = Vector2.Zero;
            m_angle.X = MathHelper.PiOver4;
        }

        public override void Update()
        {
            if (Target != null)
            {
                Matrix rot = Matrix.CreateRotationX(Angle.X);
                // If Basis.Up is (0, 1, 0), then Angle.X = pi/4 and Distance = 50 give an offset
                // of about (0, 35.4, 35.4) from the target.
                Position = Target.Position + Vector3.Transform(Basis.Up, rot) * Distance;
                LookAt(Target.Position + Target.Direction);
            }

            base.Update();
        }

    }
}
