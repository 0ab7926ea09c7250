/*
 * Axis-aligned box kept as its minimum and maximum corners plus the eight corner points derived
 * from them. Both Set overloads and the Min and Max setters end in Set(min, max), so after each
 * change made through them the corner array matches the stored extents. The points overload first
 * reduces any cloud of positions to per-axis extremes and then builds the box from those.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework;

    public class BoundingBox
    {
        private Vector3 m_vMin;
        private Vector3 m_vMax;
        /// <summary>
        /// Corner i takes X from max when bit 0 is set, Z when bit 1 is set and Y when bit 2 is
        /// set, so index 0 is the min corner and index 7 the max corner.
        /// </summary>
        private Vector3[] m_pPoints;

        public BoundingBox()
        {
            this.m_vMin = new Vector3();
            this.m_vMax = new Vector3();
            this.m_pPoints = new Vector3[8];
        }

        public void Set(Vector3 min, Vector3 max)
        {
            this.m_pPoints[0] = new Vector3(min.X, min.Y, min.Z);
            this.m_pPoints[1] = new Vector3(max.X, min.Y, min.Z);
            this.m_pPoints[2] = new Vector3(min.X, min.Y, max.Z);
            this.m_pPoints[3] = new Vector3(max.X, min.Y, max.Z);
            this.m_pPoints[4] = new Vector3(min.X, max.Y, min.Z);
            this.m_pPoints[5] = new Vector3(max.X, max.Y, min.Z);
            this.m_pPoints[6] = new Vector3(min.X, max.Y, max.Z);
            this.m_pPoints[7] = new Vector3(max.X, max.Y, max.Z);
            this.m_vMax = max;
            this.m_vMin = min;
        }

        /// <summary>
        /// Finds per-axis extremes over the points; (1,2,3) and (-1,5,0) give min (-1,2,0) and max
        /// (1,5,3). An empty array leaves min at float.MaxValue and max at float.MinValue.
        /// </summary>
        public void Set(Vector3[] points)
        {
            Vector3 totalMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 totalMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

            foreach (Vector3 vector in points)
            {
                if (vector.X > totalMax.X)
                {
                    totalMax.X = vector.X;
                }
                if (vector.Y > totalMax.Y)
                {
                    totalMax.Y = vector.Y;
                }
                if (vector.Z > totalMax.Z)
                {
                    totalMax.Z = vector.Z;
                }
                if (vector.X < totalMin.X)
                {
                    totalMin.X = vector.X;
                }
                if (vector.Y < totalMin.Y)
                {
                    totalMin.Y = vector.Y;
                }
                if (vector.Z < totalMin.Z)
                {
                    totalMin.Z = vector.Z;
                }
            }

            this.Set(totalMin, totalMax);
        }

        public Vector3 Max
        {
            get { return this.m_vMax; }
            set
            {
                // Rebuilds all eight corners from the new max and the current min.
                this.m_vMax = value;
                this.Set(this.m_vMin, this.m_vMax);
            }
        }

        public Vector3 Min
        {
            get { return this.m_vMin; }
            set
            {
                this.m_vMin = value;
                this.Set(this.m_vMin, this.m_vMax);
            }
        }

        /// <summary>
        /// Returns the internal array itself, so writes through it change the stored corners until
        /// the next Set.
        /// </summary>
        public Vector3[] Points
        {
            get { return this.m_pPoints; }
        }
    }
}
