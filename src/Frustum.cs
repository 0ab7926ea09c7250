/*
 * Holds the eight corner points of a frustum; GetAABB passes all of them to Set on a new
 * BoundingBox and returns that box.
 */
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class Frustum
    {
        public Vector3[] Points;

        public Frustum()
        {
            Points = new Vector3[8];
        }

        public BoundingBox GetAABB()
        {
            BoundingBox bb = new BoundingBox();
            bb.Set(Points);

            return bb;
        }
    }
}
