/*
 * Joins Entity's movement and collision state with a RenderEntry so the object can be drawn. The
 * constructor copies marker vectors from each model's Tag into the entity's Markers, and builds a
 * bounding box and a compound bounding sphere from the BoundingSphere markers. Render then turns
 * the entity's Scale, Rotation, Orientation and Position into world transforms on its single
 * RenderEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace TentacleUprising
{
    public class RenderableEntity : Entity, IRenderable
    {
        protected RenderEntry m_RenderEntry;
        protected bool m_Visible = true;

        public override string GetName()
        {
            return "RenderableEntity";
        }

        public bool Visible { get { return m_Visible; } set { m_Visible = value; } }

        public RenderableEntity(Model[] Models, Texture[] textures, string[] effects)
        {
            m_RenderEntry = new RenderEntry(Models, textures, effects);

            Vector3 boundSphereAvgCenter = Vector3.Zero;
            int numBoundCenters = 0;
            // max and min both start at zero, so the box always contains the origin, even when
            // every sphere lies away from it.
            Vector3 max = Vector3.Zero;
            Vector3 min = Vector3.Zero;
            foreach (Model model in Models)
            {
                // A model whose Tag is not a string-to-Vector4 dictionary adds no markers and no
                // bounds.
                if (model.Tag != null && model.Tag is Dictionary<string, Vector4>)
                {
                    Dictionary<string, Vector4> params_ = ((Dictionary<string, Vector4>)model.Tag);
                    foreach (string key in params_.Keys)
                    {
                        // Keys become Handles; when a later model repeats a key, its value
                        // replaces the earlier one.
                        Markers[Handle.GetHandle(key)] = params_[key];
                    }

                    // X, Y and Z give the sphere's centre and W its radius. The lookup reads the
                    // accumulated Markers, so a tagged model without its own BoundingSphere entry
                    // reuses the previous model's value.
                    Vector4 boundData = Markers[Handle.GetHandle("BoundingSphere")];
                    CollisionSphere cs = new CollisionSphere(new Vector3(boundData.X, boundData.Y, boundData.Z), boundData.W);
                    m_boundingSphere.AddSubSphere(cs);
                    boundSphereAvgCenter += cs.Center;
                    numBoundCenters++;

                    // Each axis keeps the largest extent of all the spheres so far.
                    if (cs.Center.X + cs.Radius > max.X) max.X = cs.Center.X + cs.Radius;
                    if (cs.Center.Y + cs.Radius > max.Y) max.Y = cs.Center.Y + cs.Radius;
                    if (cs.Center.Z + cs.Radius > max.Z) max.Z = cs.Center.Z + cs.Radius;

                    if (cs.Center.X - cs.Radius < min.X) min.X = cs.Center.X - cs.Radius;
                    if (cs.Center.Y - cs.Radius < min.Y) min.Y = cs.Center.Y - cs.Radius;
                    if (cs.Center.Z - cs.Radius < min.Z) min.Z = cs.Center.Z - cs.Radius;
                }
            }
            m_boundBox.Max = max;
            m_boundBox.Min = min;
            if (numBoundCenters > 0)
            {
                // Example: spheres at (0,0,0) and (4,0,0), each of radius 1, give a centre of
                // (2,0,0) and a box from (-1,-1,-1) to (5,1,1). Both corners lie about 3.32 away,
                // so the radius becomes 3.32.
                m_boundingSphere.Center = boundSphereAvgCenter / (float)numBoundCenters;
                float centerMaxDist = Vector3.Distance(m_boundingSphere.Center, m_boundBox.Min);
                float centerMinDist = Vector3.Distance(m_boundingSphere.Center, m_boundBox.Max);
                m_boundingSphere.Radius = Math.Max(centerMaxDist, centerMinDist);
            }
        }
        

        public virtual RenderEntry Render()
        {
            // Hidden entities return null and leave the previous transforms untouched, so callers
            // must handle a null entry.
            if (!Visible)
            {
                return null;
            }

            // There is one transform per model, and always at least one, so an entry with no
            // models still gets a world matrix.
            Matrix[] Transforms = new Matrix[m_RenderEntry.Models == null || m_RenderEntry.Models.Length == 0 ? 1 : m_RenderEntry.Models.Length];
            for (int j = 0; j < Transforms.Length; j++)
            {
                // Scale is applied first, then Rotation, then the Direction-based Orientation,
                // then translation to Position; every model receives the same matrix.
                Transforms[j] = this.Scale * this.Rotation * Orientation * Matrix.CreateTranslation(Position);
            }
            m_RenderEntry.Transforms = Transforms;
            m_RenderEntry.Scale = this.Scale;
            m_RenderEntry.Rotation = this.Rotation;
            m_RenderEntry.Orientation = this.Orientation;

            // The same RenderEntry instance is returned on every call, so its contents change
            // whenever Render runs again.
            return m_RenderEntry;
        }

    }
}
