/*
 * Sphere used for collision, holding a center, a radius and a list of child spheres that can
 * refine it.
 */
namespace TentacleUprising
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    public class CollisionSphere
    {
        protected Vector3 m_center;
        protected float m_radius;
        protected List<CollisionSphere> m_subSpheres = new List<CollisionSphere>();

        public Vector3 Center
        {
            get { return this.m_center; }
            set { this.m_center = value; }
        }

        public float Radius
        {
            get { return this.m_radius; }
            set { this.m_radius = value; }
        }

        /// <summary>
        /// Returns the live list, so callers can add or remove children directly.
        /// </summary>
        public List<CollisionSphere> SubSpheres
        {
            get { return this.m_subSpheres; }
        }

        /// <summary>
        /// Zero or negative radii are rejected with ArgumentException.
        /// </summary>
        public CollisionSphere(Vector3 center, float radius)
        {
            if (radius <= 0)
            {
                throw new ArgumentException("Radius must be a positive number.");
            }

            this.m_center = center;
            this.m_radius = radius;
        }

        /// <summary>
        /// A null sphere is ignored rather than added.
        /// </summary>
        public void AddSubSphere(CollisionSphere sphere)
        {
            if (sphere == null)
            {
                return;
            }

            this.m_subSpheres.Add(sphere);
        }
    }
}
