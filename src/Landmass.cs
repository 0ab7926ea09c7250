/*
 * Renderable entity that can hold a single tower, placed at an offset read from a model marker or,
 * by default, one unit up.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class Landmass: RenderableEntity
    {
        protected Tower m_tower;
        protected Vector3 m_towerPosition = Vector3.Up;

        public Tower Tower
        {
            get { return m_tower; }
            set {
                // Only the first non-null assignment sticks; while a tower is held, any later set,
                // including null, is ignored.
                if (m_tower == null)
                {
                    m_tower = value;

                    if (m_tower != null)
                    {
                        // The tower is placed once, from the landmass's transform at that moment;
                        // moving the landmass later does not move the tower here.
                        m_tower.Position = Position + Vector3.Transform(TowerPosition, Scale * Rotation * Orientation);
                    }
                }
            }
        }

        public Vector3 TowerPosition
        {
            get { return m_towerPosition; }
        }

        public Landmass(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            MoveOthersOnCollision = true;
            TestCollisionGroups.Add(3);

            if (Markers.ContainsKey(Handle.GetHandle("marker1")))
            {
                Vector4 marker = Markers[Handle.GetHandle("marker1")];
                // Markers is read after the base constructor has run; only the marker's X, Y and Z
                // are kept.
                m_towerPosition = new Vector3(marker.X, marker.Y, marker.Z);
            }
        }
    }
}
