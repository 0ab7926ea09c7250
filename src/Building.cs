/*
 * A tower subtype that never targets or fires. It creates a Landmass entity, links the landmass
 * back to itself and scales it by 7, with collision and physics off for both. Each Update pins the
 * landmass to the building's position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class Building : Tower
    {
        protected Landmass m_landMass;

        public Building(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            EnableCollision = false;
            EnablePhysics = false;

            m_landMass = (Landmass)TentacleUprisingMain.Instance.Executor.CreateEntity("Landmass");
            m_landMass.Tower = this;

            m_landMass.EnableCollision = false;
            m_landMass.EnablePhysics = false;
            m_landMass.Scale = Matrix.CreateScale(7.0f);
        }

        /// <summary>
        /// base.Update is not called, so the scan-and-fire cycle in Tower never runs for a
        /// building.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            // Make the landmass stay put
            m_landMass.Position = Position;
        }

        protected override void Fire()
        {
            // Lol nothing here
        }
    }
}
