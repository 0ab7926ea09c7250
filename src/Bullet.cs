/*
 * Projectile entity that goes inactive once its accumulated time reaches its lifetime, or on any
 * collision, and renders as a 1×1 quad centred on its position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class Bullet : RenderableEntity
    {
        protected float m_bulletLifetime;
        /// <summary>
        /// Time summed from each Update's elapsedTime and compared against m_bulletLifetime.
        /// </summary>
        protected float m_bulletTimer = 0;

        public float BulletLifetime
        {
            get { return m_bulletLifetime; }
            set { m_bulletLifetime = value; }
        }

        public Bullet(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            BoundingSphere.Radius = .5f;
        }

        public override void Update(float elapsedTime)
        {
            m_bulletTimer += elapsedTime;
            // The lifetime defaults to 0, so a bullet whose BulletLifetime is never set goes
            // inactive on its first Update.
            if (m_bulletTimer >= m_bulletLifetime)
                Active = false;
            base.Update(elapsedTime);
        }

        public override RenderEntry Render()
        {
            m_RenderEntry.QuadHeight = 1f;
            m_RenderEntry.QuadWidth = 1f;
            m_RenderEntry.QuadPosX = Position.X;
            m_RenderEntry.QuadPosY = Position.Y;
            m_RenderEntry.QuadPosZ = Position.Z;
            return base.Render();
        }

        public override void OnCollide(Entity collidedEnt)
        {
            Active = false;
            base.OnCollide(collidedEnt);
        }
    }
}
