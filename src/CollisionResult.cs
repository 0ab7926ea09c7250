/*
 * Holds a collision's time value together with a world position.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework;

    public struct CollisionResult
    {
        public float Time;
        public Vector3 Position;
    }
}
