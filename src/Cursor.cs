/*
 * Particle that follows the pointer in 3D by turning its screen position into a world-space pick
 * ray on each update. The pointer is unprojected at a near and a far depth with the camera's
 * projection and view matrices; the cursor sits at the near point and the ray aims toward the far
 * one. Setting UpdatePosition to false freezes both position and ray.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class Cursor : Particle
    {
        /// <summary>
        /// Depth used for the far point; zero means the camera's far plane is used instead.
        /// </summary>
        protected float m_plane;

        public Ray PickRay
        {
            get { return this.m_pickRay; }
        }

        public float PickPlane
        {
            get { return this.m_plane; }
            set { this.m_plane = value; }
        }

        public bool UpdatePosition
        {
            get { return this.m_updatePos; }
            set { this.m_updatePos = value; }
        }

        protected Vector3 m_farVector = Vector3.Zero;
        protected Ray m_pickRay = new Ray();
        protected bool m_updatePos = true;

        public Cursor(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            // Turns off the collision and fading inherited from Particle.
            this.EnableCollision = false;
            this.Fade = false;
        }

        public override void Update(float elapsedTime)
        {
            if (this.UpdatePosition)
            {
                InputManager input = TentacleUprisingMain.Instance.InputManager;
                float nearCoord = TentacleUprisingMain.Instance.Camera.NearPlane;
                float farCoord = (this.PickPlane == 0) ? TentacleUprisingMain.Instance.Camera.FarPlane : this.PickPlane;
                this.m_position = TentacleUprisingMain.Instance.Renderer.GraphicsDeviceManager.GraphicsDevice.Viewport.Unproject(new Vector3(input.PointerPosition, nearCoord), TentacleUprisingMain.Instance.Camera.ProjectionMatrix, TentacleUprisingMain.Instance.Camera.ViewMatrix, Matrix.Identity);
                this.m_farVector = TentacleUprisingMain.Instance.Renderer.GraphicsDeviceManager.GraphicsDevice.Viewport.Unproject(new Vector3(input.PointerPosition, farCoord), TentacleUprisingMain.Instance.Camera.ProjectionMatrix, TentacleUprisingMain.Instance.Camera.ViewMatrix, Matrix.Identity);
                this.m_pickRay.Position = this.m_position;
                // The direction runs from the near point to the far point and is normalized to
                // length one.
                this.m_pickRay.Direction = Vector3.Normalize(this.m_farVector - this.m_position);
            }
        }
    }
}
