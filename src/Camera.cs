using System;
using Microsoft.Xna.Framework;

namespace TentacleUprising {
    /// <summary>
    /// Represents an in-game camera.
    /// </summary>
    public class Camera {
        #region constants
        private const float DEFAULT_MOVESPEED = 0.5f;
        private const float DEFAULT_LOOKSPEED = 2.2f;
        private const float DEFAULT_FOV = MathHelper.PiOver4;
        /// <summary>
        /// 800 / 600 gives an aspect of about 1.333, matching an 800x600 back buffer.
        /// </summary>
        private const float DEFAULT_ASPECT = (float)800.0 / 600.0f;
        /// <summary>
        /// Near and far give a far-to-near ratio of 10000, which limits depth precision at
        /// distance.
        /// </summary>
        private const float DEFAULT_NEAR = 0.01f;
        private const float DEFAULT_FAR = 100f;
        #endregion

        #region fields
        protected Vector3 m_vUp;
        protected Vector3 m_vPosition;
        protected Vector3 m_vRight;
        protected Vector3 m_vDirection;
        protected Matrix m_Basis;

        /// <summary>
        /// How fast the camera moves.
        /// </summary>
        protected float m_fMoveSpeed;

        /// <summary>
        /// The speed of camera rotations from turning.
        /// </summary>
        protected float m_fLookSpeed;

        /// <summary>
        /// The top-down angle of the camera.
        /// </summary>
        protected float m_fFOV;

        /// <summary>
        /// The closest point that can be seen by the camera.
        /// </summary>
        protected float m_fNear;

        /// <summary>
        /// The farthest point that can be seen by the camera.
        /// </summary>
        protected float m_fFar;

        /// <summary>
        /// Width-height ratio.
        /// </summary>
        protected float m_fAspect;

        /// <summary>
        /// The camera's view matrix.
        /// </summary>
        protected Matrix m_ViewMatrix;

        /// <summary>
        /// The camera's projection matrix.
        /// </summary>
        protected Matrix m_ProjMatrix;

        /// <summary>
        /// The base-camera frustum.
        /// </summary>
        protected Frustum m_Frustum;
        #endregion

        /// <summary>
        /// Constructs a new camera.
        /// </summary>
        public Camera() {
            m_vPosition = Vector3.Zero;
            m_vRight = Vector3.Right;
            m_vUp = Vector3.Up;
            m_vDirection = Vector3.Forward;
            m_Basis = Matrix.Identity;

            m_fMoveSpeed = DEFAULT_MOVESPEED;
            m_fLookSpeed = DEFAULT_LOOKSPEED;
            m_fFOV = DEFAULT_FOV;
            m_fAspect = DEFAULT_ASPECT;
            m_fNear = DEFAULT_NEAR;
            m_fFar = DEFAULT_FAR;

            m_Frustum = new Frustum();
        }

        /// <summary>
        /// Updates the camera.
        /// </summary>
        public virtual void Update() {
            // View and projection are rebuilt only here, so changes to position, direction, FOV or
            // planes have no effect until Update runs.
            m_ViewMatrix = Matrix.CreateLookAt(Position, Position + Direction, Up);
            m_ProjMatrix = Matrix.CreatePerspectiveFieldOfView(m_fFOV, m_fAspect, m_fNear, m_fFar);

            // The frustum is rebuilt from the current direction and planes on every update,
            // replacing the one built in the constructor.
            m_Frustum = CreateFrustum(m_fNear, m_fFar);
        }

        #region frustum operations
        /// <summary>
        /// Creates a frustum for this camera using the given near and far planes.
        /// </summary>
        /// <param name="near">The distance from the camera's position to return as "near."</param>
        /// <param name="far">The distance from the camera's position to return as "far."</param>
        /// <returns>The frustum.</returns>
        public Frustum CreateFrustum(float near, float far) {
            Frustum frust = new Frustum();

            Vector3 vDir = m_vDirection;
            // Right and up are rebuilt here from the stored up and direction instead of reusing
            // m_vRight and m_vUp, so the corners follow the current direction even when those
            // vectors are stale.
            Vector3 vRight = Vector3.Normalize(Vector3.Cross(m_vUp, vDir));
            Vector3 vUp = Vector3.Normalize(Vector3.Cross(vRight, vDir));

            // Half-height at distance d is tan(FOV / 2) * d; with FOV pi/4 and d = 100 that is
            // about 41.4, and half-width is that times the aspect, about 55.2 at 4:3.
            float nearHSize = (float)Math.Tan(m_fFOV * 0.5) * near;
            float nearWSize = nearHSize * m_fAspect;
            float farHSize = (float)Math.Tan(m_fFOV * 0.5) * far;
            float farWSize = farHSize * m_fAspect;

            Vector3 nearCenter = m_vPosition + vDir * near;
            Vector3 farCenter = m_vPosition + vDir * far;

            // Corners 0-3 lie on the near plane and 4-7 on the far plane, in the same winding, so
            // index i and i + 4 are matching edges.
            frust.Points[0] = nearCenter - vRight * nearWSize - vUp * nearHSize;
            frust.Points[1] = nearCenter - vRight * nearWSize + vUp * nearHSize;
            frust.Points[2] = nearCenter + vRight * nearWSize + vUp * nearHSize;
            frust.Points[3] = nearCenter + vRight * nearWSize - vUp * nearHSize;

            frust.Points[4] = farCenter - vRight * farWSize - vUp * farHSize;
            frust.Points[5] = farCenter - vRight * farWSize + vUp * farHSize;
            frust.Points[6] = farCenter + vRight * farWSize + vUp * farHSize;
            frust.Points[7] = farCenter + vRight * farWSize - vUp * farHSize;

            return frust;
        }
        #endregion

        #region basic control operations
        /// <summary>
        /// Moves the camera in the direction (x, y, z) multiplied by time scale.
        /// </summary>
        /// <param name="x">The x-component of the movement.</param>
        /// <param name="y">The y-component of the movement.</param>
        /// <param name="z">The z-component of the movement.</param>
        public void Move(float x, float y, float z, float timeScale) {
            //move based on camera's facing dir
            m_vPosition += z * MoveSpeed * timeScale * Direction;
            // Each axis is scaled by MoveSpeed and timeScale, so a full input of 1 on one axis
            // moves 0.5 units per unit of timeScale at the default speed.
            m_vPosition += y * MoveSpeed * timeScale * Up;
            m_vPosition += x * MoveSpeed * timeScale * Right;
        }

        /// <summary>
        /// Rotates the camera by x to the right/left and by y up/down, scaled by the look speed.
        /// </summary>
        /// <param name="x">The yaw offset from its current direction.</param>
        /// <param name="y">The pitch offset from its current direction.</param>
        public void Turn(float x, float y, float timeScale) {
            //rotate based on up-axis for x, right-axis for y
            Matrix qYaw = Matrix.CreateFromAxisAngle(Up, x * LookSpeed * timeScale);
            // The angle is input times LookSpeed times timeScale; an input of 1 with timeScale 1
            // turns 2.2 radians at the default look speed.
            Matrix qPitch = Matrix.CreateFromAxisAngle(Right, y * LookSpeed * timeScale);

            Matrix R = qYaw * qPitch;
            // Normalizing keeps the direction unit-length so repeated turns do not build up scale
            // error.
            m_vDirection = Vector3.Normalize(Vector3.Transform(m_vDirection, R));

            // Right and up are rederived from the new direction so later moves and turns use the
            // turned axes.
            RecalcUpRightVecs();
        }

        /// <summary>
        /// Re-orients the camera to face a given target.
        /// </summary>
        /// <param name="target">The position to look at.</param>
        public void LookAt(Vector3 target) {
            // If target equals the position, the difference is zero and normalizing it gives
            // non-finite components.
            m_vDirection = Vector3.Normalize(target - m_vPosition);
            RecalcUpRightVecs();
        }

        //recalculates the up/right vectors relative to the look angle
        protected void RecalcUpRightVecs() {
            // Right is built from the basis up, not the current up, so the camera never rolls; a
            // direction parallel to the basis up gives no right vector and keeps the last one.
            Vector3 vRight = Vector3.Cross(m_vDirection, m_Basis.Up);
            if (vRight != Vector3.Zero)
                m_vRight = Vector3.Normalize(vRight);
            // Right is unit length and perpendicular to the unit direction, so up is unit length
            // too and a pitch leaves Move and Turn at their speeds.
            m_vUp = Vector3.Cross(m_vRight, m_vDirection);
        }
        #endregion

        #region getters/setters
        #region tranformations
        /// <summary>
        /// The view matrix describing camera orientation and position.
        /// </summary>
        public Matrix ViewMatrix {
            get { return m_ViewMatrix; }
        }

        /// <summary>
        /// The projection matrix describing camera viewing volume.
        /// </summary>
        public Matrix ProjectionMatrix {
            get { return m_ProjMatrix; }
        }
        #endregion

        #region frustum operations
        /// <summary>
        /// A frustum describing the camera's viewing volume for collision/clipping purposes.
        /// </summary>
        public Frustum ViewFrustum {
            get { return m_Frustum; }
        }
        #endregion

        #region ori
        /// <summary>
        /// The vector describing the local-right of the camera.
        /// </summary>
        public Vector3 Right {
            get { return m_vRight; }
        }

        /// <summary>
        /// The vector describing the local-up of the camera.
        /// </summary>
        public Vector3 Up {
            get { return m_vUp; }
        }

        /// <summary>
        /// The vector describing the front of the camera based on local rotation.
        /// </summary>
        public Vector3 Direction {
            get { return m_vDirection; }
        }

        /// <summary>
        /// The position of the camera.
        /// </summary>
        public Vector3 Position {
            get { return m_vPosition; }
            set { m_vPosition = value; }
        }

        /// <summary>
        /// The camera's basis matrix.
        /// </summary>
        public Matrix Basis {
            get { return m_Basis; }
            set { m_Basis = value; }
        }

        /// <summary>
        /// Gets or sets the movement speed of the camera in world-units per second.
        /// </summary>
        public float MoveSpeed {
            get { return m_fMoveSpeed; }
            // Negative speeds clamp to zero, which stops the camera instead of reversing it.
            set { m_fMoveSpeed = value > 0 ? value : 0; }
        }

        /// <summary>
        /// Gets or sets the turning frequency of the camera in radians per second.
        /// </summary>
        public float LookSpeed {
            get { return m_fLookSpeed; }
            set { m_fLookSpeed = value > 0 ? value : 0; }
        }
        #endregion
        #region frustum properties
        /// <summary>
        /// Gets or sets the near clipping plane of this camera. Used in construction of the projection matrix.
        /// </summary>
        public float NearPlane {
            get { return m_fNear; }
            // A near plane clamped to zero is passed unchanged to the projection builder, which
            // rejects distances that are not positive.
            set { m_fNear = value > 0 ? value : 0; }
        }

        /// <summary>
        /// Gets or sets the far clipping plane of this camera.
        /// </summary>
        public float FarPlane {
            get { return m_fFar; }
            set { m_fFar = value > 0 ? value : 0; }
        }

        /// <summary>
        /// The width-height ratio of the camera frustum.
        /// </summary>
        public float Aspect {
            get { return m_fAspect; }
            set { m_fAspect = value > 0 ? value : 0; }
        }

        /// <summary>
        /// The field of vision for the camera.
        /// </summary>
        public float FOV {
            get { return m_fFOV; }
            // FOV is the only field where zero passes the test; a zero FOV gives a frustum with no
            // area.
            set { m_fFOV = value >= 0 ? value : 0; }
        }
        #endregion
        #endregion
    }
}
