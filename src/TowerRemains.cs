/*
 * Defines rotating tower wreckage that stores the handle of the tower it came from;
 * LaserTowerRemains sets that handle to the laser tower. Each update turns it slowly about the
 * vertical axis and moves its height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public abstract class TowerRemains : RenderableEntity
    {
        protected Handle m_towerHandle;
        public Handle TowerHandle { get { return m_towerHandle; } }

        protected float angle;

        public TowerRemains(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            MoveOnCollision = false;
            MoveOthersOnCollision = false;
        }

        public override void Update(float elapsedTime)
        {
            // The angle advances 0.1 per time unit and wraps into the range -π to π.
            angle = MathHelper.WrapAngle(angle + elapsedTime * .1f);
            Orientation = Matrix.CreateFromYawPitchRoll(angle, 0f, 0f);
            Direction = Orientation.Forward;
            // Height changes by angle/200 each update: upward while the angle is positive and
            // downward while it is negative.
            Position = new Vector3(Position.X, Position.Y + angle/200f, Position.Z);
            base.Update(elapsedTime);
        }
    }

    public class LaserTowerRemains : TowerRemains
    {
        public LaserTowerRemains(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            m_towerHandle = Handle.GetHandle("LaserTower");
        }
    }
}
