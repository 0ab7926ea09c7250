using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    /// <summary>
    /// Holds the entities and terrain, and each Update tests entities against world triangles or a
    /// heightmap, then against each other.
    /// </summary>
    public class Collision
    {
        public Terrain Terrain
        {
            get { return m_terrain; }
            // With the quad tree mode on, setting the terrain rebuilds the tree at once, so the
            // terrain must already have CollisionTriangles or CreateQuadTree throws.
            set 
            { 
                m_terrain = value;
                if (UseWorldQuadTree)
                {
                    CreateQuadTree();
                }
            }
        }

        public int QuadTreeSize
        {
            get { return Defaults.Instance.QuadTreeSize; }
        }

        public int QuadTreeDepth
        {
            get { return Defaults.Instance.QuadTreeDepth; }
        }

        public bool UseWorldQuadTree
        {
            get { return m_useWorldQuadTree; }
        }

        protected Terrain m_terrain;
        protected QuadTree m_quadTree;
        protected List<Entity> m_entities = new List<Entity>();
        protected List<Entity> m_newEntities = new List<Entity>();
        protected bool m_useWorldQuadTree;

        public Collision(bool useWorldQuadTree)
        {
            m_useWorldQuadTree = useWorldQuadTree;
        }

        /// <summary>
        /// Entities are staged and join the tested set only at the start of the next Update.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            m_newEntities.Add(entity);
        }

        /// <summary>
        /// Only entities already moved into the main list are removed; one still staged from
        /// AddEntity stays and is added on the next Update.
        /// </summary>
        public void RemoveEntity(Entity entity)
        {
            m_entities.Remove(entity);
        }

        /// <summary>
        /// Also turns off the world quad tree mode, so a later Terrain assignment falls back to
        /// heightmap collision.
        /// </summary>
        public void ClearAll()
        {
            m_entities.Clear();
            m_newEntities.Clear();
            m_terrain = null;
            m_quadTree = null;
            m_useWorldQuadTree = false;
        }

        /// <summary>
        /// True if the sweep crosses the plane, or if the start or end center lies within one
        /// radius of it.
        /// </summary>
        protected bool TestSpherePlane(CollisionSphere sphere, Plane plane, Vector3 velocity)
        {
          // Find distance of sphere center to plane
          float distInit = Vector3.Dot(sphere.Center, plane.Normal) + plane.D;

          // Find distance of moved sphere center to plane, given velocity
          float distFinal = Vector3.Dot((sphere.Center + velocity), plane.Normal) + plane.D;
           
          // If the sign changes, there IS a collision
          return ((distInit * distFinal) < 0f) || (Math.Abs(distInit) <= sphere.Radius || Math.Abs(distFinal) <= sphere.Radius);
        }

        /// <summary>
        /// Time is -1 for no hit and 0 when the sphere already touches the plane. Otherwise it is
        /// the fraction of velocity at which the surface reaches the plane.
        /// </summary>
        protected CollisionResult IntersectSpherePlane(CollisionSphere sphere, Plane plane, Vector3 velocity)
        {
            CollisionResult cr = new CollisionResult();
            cr.Time = -1f;
            cr.Position = sphere.Center;
            
            // Find distance of sphere center to plane
            float distInit = Vector3.Dot(sphere.Center, -plane.Normal) - plane.D;

            if (Math.Abs(distInit) <= sphere.Radius)
            {
                cr.Time = 0f; // there was an initial collision
                return cr;
            }

            float vDotN = Vector3.Dot(-plane.Normal, velocity);
            // A zero or same-signed product means the sphere is moving parallel to or away from
            // the plane.
            if (vDotN * distInit >= 0f)
            {
                return cr;
            }

            float radius = distInit < 0f ? -sphere.Radius : sphere.Radius;

            cr.Time = (radius - distInit) / vDotN;

            // for stability, push sphere center up to the intersection point(helps prevent clipping)
            cr.Position = sphere.Center + cr.Time * velocity - radius * -plane.Normal;

            return cr;
        }

        /// <summary>
        /// Sweeps the sphere along velocity. spherePoint and triPoint return the contact on each
        /// body, and Time lies in [0,1] on a hit, otherwise -1.
        /// </summary>
        protected CollisionResult IntersectSphereTriangle(CollisionSphere sphere, Triangle tri, Vector3 velocity, ref Vector3 spherePoint, ref Vector3 triPoint)
        {
            CollisionResult cr = new CollisionResult();
            cr.Time = -1f;
            cr.Position = sphere.Center;

            // Collision ray origin in sphere along the normal
            spherePoint = sphere.Center - sphere.Radius * tri.FaceNormal;

            // do ray/plane collision
            CollisionResult rayPlaneRes = IntersectRayPlane(new Ray(spherePoint, velocity), tri.Plane);

            // since ray origin is on sphere surface, this collision means the sphere hit the plane the triangle lies on
            if (rayPlaneRes.Time < 0f)
            {
                return cr;
            }

            // had a collision with the plane, next see if it landed on the actual triangle, or outside it
            if (PointInTriangle(rayPlaneRes.Position, tri))
            {
                triPoint = rayPlaneRes.Position;
            }
            else // find which vertex is closest
            {
                // hits a vertex
                triPoint = tri.V0.Position;
                float distSqr = Vector3.DistanceSquared(tri.V0.Position, rayPlaneRes.Position);
                float tempDistSqr = Vector3.DistanceSquared(tri.V1.Position, rayPlaneRes.Position);
                if (tempDistSqr < distSqr)
                {
                    distSqr = tempDistSqr;
                    triPoint = tri.V1.Position;
                }
                tempDistSqr = Vector3.DistanceSquared(tri.V2.Position, rayPlaneRes.Position);
                if (tempDistSqr < distSqr)
                {
                    distSqr = tempDistSqr;
                    triPoint = tri.V2.Position;
                }
            }

            // next do ray/sphere collision along the unit direction, then turn the distance into a
            // fraction of velocity
            float velocityLength = velocity.Length();
            CollisionResult rayResult = IntersectSphereRay(sphere, new Ray(triPoint, -velocity / velocityLength));
            rayResult.Time /= velocityLength;
            if (rayResult.Time < 0f || rayResult.Time > 1f)
            {
                return cr;
            }

            spherePoint = rayResult.Position;

            // finally, we have a collision!
            cr.Position = sphere.Center + rayResult.Time * velocity;
            cr.Time = rayResult.Time;

            return cr;
        }

        /// <summary>
        /// Time -1 means parallel or behind the origin. Time is in units of ray.Direction, not
        /// normalised.
        /// </summary>
        protected CollisionResult IntersectRayPlane(Ray ray, Plane plane)
        {
            CollisionResult cr = new CollisionResult();
            cr.Time = -1f;
            cr.Position = ray.Position;

            float denom = Vector3.Dot(-plane.Normal, ray.Direction);
            if (denom == 0f)
            {
                return cr;
            }

            cr.Time = (-(Vector3.Dot(-plane.Normal, ray.Position) - plane.D) / denom);
            if (cr.Time < 0f)
            {
                return cr;
            }

            cr.Position = ray.Position + cr.Time * ray.Direction;

            return cr;
        }

        /// <summary>
        /// Both results share one time. Spheres are swept only when both move; if either is still,
        /// only a present overlap is reported, with time 0.
        /// </summary>
        protected CollisionResult[] IntersectSphereSphere(CollisionSphere sphere0, Vector3 velocity0, CollisionSphere sphere1, Vector3 velocity1)
        {
            CollisionResult[] cr = new CollisionResult[2];
            cr[0].Position = sphere0.Center;
            cr[0].Time = -1f;
            cr[1].Position = sphere1.Center;
            cr[1].Time = -1f;

            if (velocity0 != Vector3.Zero && velocity1 != Vector3.Zero)
            {
                // calculate relative velocity
                Vector3 relativeVelocity = velocity0 - velocity1;

                // ray is from sphere0 relative to sphere1, so we want to think of sphere1 as a point at the center of a larger sphere
                CollisionResult sphereRayRes;
                float vecLen = relativeVelocity.Length();
                // sphere1 is a by-value copy, so growing its radius is local. Widening it by
                // sphere0's radius lets sphere0 be treated as a point.
                sphere1.Radius += sphere0.Radius;
                // The direction is normalised, so the returned time is a distance. It is compared
                // with vecLen, and divided by it to give the fraction of each raw velocity.
                sphereRayRes = IntersectSphereRay(sphere1, new Ray(sphere0.Center, relativeVelocity / vecLen));

                // We've got a collision, the return time is actually the same for both spheres, but positions are different
                if (sphereRayRes.Time >= 0f && sphereRayRes.Time < vecLen)
                {
                    cr[0].Time = cr[1].Time = sphereRayRes.Time / vecLen;
                    cr[0].Position = sphere0.Center + cr[0].Time * velocity0;
                    cr[1].Position = sphere1.Center + cr[1].Time * velocity1;
                }
            }
            else if (Vector3.DistanceSquared(sphere0.Center, sphere1.Center) <= (sphere0.Radius + sphere1.Radius) * (sphere0.Radius + sphere1.Radius))
            {
                cr[0].Time = cr[1].Time = 0f;
            }

            return cr;
        }

        /// <summary>
        /// Finds the distance along the ray to where it hits the sphere.
        /// 
        /// We should get the shortest time to hit the sphere from the ray origin
        /// </summary>
        protected CollisionResult IntersectSphereRay(CollisionSphere sphere, Ray ray)
        {
            // Expects a unit-length direction. Time is clamped to 0 when the origin starts inside
            // the sphere.
            CollisionResult cr;
            cr.Position = sphere.Center;
            cr.Time = -1f;

            // vec from ray origin to center of sphere
            Vector3 l = ray.Position - sphere.Center;
            float projLen = Vector3.Dot(l, ray.Direction);

            // Positive when the origin is outside the sphere; with a positive projLen as well, the
            // sphere can't be hit.
            float radius = Vector3.Dot(l, l) - sphere.Radius * sphere.Radius;
            if (radius > 0f && projLen > 0f)
            {
                return cr; // ray is entirely outside the sphere
            }

            // if divider is less than 0, the ray misses the sphere
            float divider = projLen * projLen - radius; 
            if (divider < 0f)
            {
                return cr; 
            }

            // finally calculate the intersection distance
            cr.Time = -projLen - (float)Math.Sqrt(divider);
            if (cr.Time < 0f) // is < 0 if the origin is inside the sphere
            {
                cr.Time = 0f;
            }

            cr.Position = ray.Position + cr.Time * ray.Direction;

            return cr;
        }

        /// <summary>
        /// Returns whether or not the given point is inside the triangle.
        /// </summary>
        protected bool PointInTriangle(Vector3 point, Triangle tri)
        {
            // Compares orientations of the sub-triangles around the point. The check does not test
            // that the point lies on the triangle's plane.
            Vector3 P0 = tri.V0.Position - point, P1 = tri.V1.Position - point, P2 = tri.V2.Position - point;

            // calculate 3 edge cross products
            Vector3 c12 = Vector3.Cross(P1, P2), c20 = Vector3.Cross(P2, P0), c01 = Vector3.Cross(P0, P1);

            // the point is inside only if all cross products point the same way
            if (Vector3.Dot(c12, c20) < 0f) // opposite direction
            {
                return false;
            }

            // other edge checks
            if (Vector3.Dot(c12, c01) < 0f)
            {
                return false;
            }

            return true;
        }

        protected void CreateQuadTree()
        {
            if (this.Terrain.CollisionTriangles == null)
            {
                throw new InvalidOperationException("No collision geometry set on map.");
            }

            // The root is centred at Width/2 with half-width Width/2, so it spans 0 to Width. For
            // Width 256 that is 0 to 256 on each axis.
            m_quadTree = QuadTree.PreAllocate(new Vector2(this.Terrain.Width / 2, this.Terrain.Width / 2), this.Terrain.Width / 2, 
                QuadTreeDepth);

            // add triangles to quad tree
            foreach (Triangle t in this.Terrain.CollisionTriangles)
            {
                Triangle tri = t;

                // Build bounding sphere
                BoundingSphere bs = BoundingSphere.CreateFromPoints(new List<Vector3>() { tri.V0.Position, tri.V1.Position, tri.V2.Position });

                // convert to fit our triangle struct
                CollisionSphere colSphere = new CollisionSphere(bs.Center, bs.Radius);

                // insert triangle into the tree
                m_quadTree.InsertTriangle(tri, colSphere);
            }
        }


        /// <summary>
        /// Tests all entities against the world geometry or terrain, then against each other.
        /// </summary>
        /// <param name="elapsedTime">Time since last Update(frame)</param>
        public void Update(float elapsedTime)
        {
            // add all newly created entities
            foreach (Entity ent in m_newEntities)
            {
                m_entities.Add(ent);
            }
            m_newEntities.Clear();

            // function used to collide with world planes, for game worlds
            if(Terrain != null && UseWorldQuadTree && Terrain.CollisionTriangles != null)
            {
                // This path ignores EnableCollision and only reports hits through OnCollide(null).
                // Positions are not corrected here.
                foreach (Entity entity in m_entities)
                {
                    List<Triangle> collisionTris = new List<Triangle>();
                    CollisionSphere colSphere = new CollisionSphere(entity.BoundingSphere.Center + entity.Position, entity.BoundingSphere.Radius);
                    // Tree keys compare Center.Y, while entity positions place the ground on X and
                    // Z, so lookups use X and Y.
                    m_quadTree.GetTriangles(colSphere, ref collisionTris);

                    foreach (Triangle t in collisionTris)
                    {
                        // get collision point for a sphere's ray along the plane's normal
                        Vector3 spherePoint = Vector3.Zero, triPoint = Vector3.Zero;

                        CollisionResult result = IntersectSphereTriangle(colSphere, t, entity.Velocity, ref spherePoint, ref triPoint);
                        if (result.Time >= 0f && result.Time <= 1f) // we must account for timestep here
                        {
                            entity.OnCollide(null);
                        }
                    }
                }
            }
            else if (Terrain != null) // function used to collide with a heightmap terrain
            { 
                foreach (Entity e in m_entities)
                {
                    if(e.EnableCollision)
                    {
                        CollisionSphere colSphere = new CollisionSphere(e.BoundingSphere.Center + e.Position, e.BoundingSphere.Radius);

                        // for performance, we'll only use the bounding sphere for collision detection for terrains, no points
                        // or pixel perfect checking
                        float yBound = colSphere.Center.Y - colSphere.Radius;

                        // determine which corners the bounding sphere lies on
                        try
                        {
                            // Samples the heights at the floor corner and at the next cells in +X
                            // and +Z, and interpolates across that grid cell linearly.
                            // Out-of-range cells throw and skip the entity.
                            float[] heights = { Terrain.Heights[(int)Math.Floor(colSphere.Center.X), (int)Math.Floor(colSphere.Center.Z)],
                                                   Terrain.Heights[(int)Math.Ceiling(colSphere.Center.X), (int)Math.Floor(colSphere.Center.Z)],
                                                   Terrain.Heights[(int)Math.Floor(colSphere.Center.X), (int)Math.Ceiling(colSphere.Center.Z)] };
                            Vector2 dist = new Vector2((heights[1] - heights[0]), (heights[2] - heights[0]));

                            //determine how offset the center of the sphere is from the corner
                            Vector2 offset = new Vector2(colSphere.Center.X - (float)Math.Floor(colSphere.Center.X),
                                                                 colSphere.Center.Z - (float)Math.Floor(colSphere.Center.Z));

                            // For example, corner 2, +X 4, +Z 3, and offset (0.5, 0.5) give 2 + 1
                            // + 0.5 = 3.5.
                            float yActual = heights[0] + offset.X * dist.X + offset.Y * dist.Y;

                            if (yBound < yActual)
                            {
                                // Lifts the entity so its sphere rests on the surface.
                                e.Position = new Vector3(e.Position.X, yActual + colSphere.Radius, e.Position.Z);
                                e.OnCollide(null);
                            }
                        }
                        catch (IndexOutOfRangeException) // terrain error would result in object getting stuck forever
                        {
                        }
                    }
                }
            }

            // NEXT: collide with other entities, last in order, so our entities won't end up inside a wall.
            // create dictionary to keep track of entities already tested for collisions
            Dictionary<Entity, List<Entity>> collisionHitTest = new Dictionary<Entity, List<Entity>>();
            // Each unordered pair is tested once, because the hit-test log is filled in both
            // directions. Both entities must list each other's group.
            foreach (Entity e in m_entities)
            {
                if (e.EnableCollision && e.Active)
                {
                    if (!collisionHitTest.ContainsKey(e))
                    {
                        collisionHitTest.Add(e, new List<Entity>());
                    }

                    // build world space bounding sphere
                    CollisionSphere colSphere = new CollisionSphere(e.BoundingSphere.Center + e.Position, e.BoundingSphere.Radius);

                    // compare all other objects
                    foreach (Entity e2 in m_entities)
                    {
                        if (e2.EnableCollision && e2.Active)
                        {
                            if (!collisionHitTest.ContainsKey(e2))
                            {
                                collisionHitTest.Add(e2, new List<Entity>());
                            }

                            if (e != e2 && !collisionHitTest[e2].Contains(e) && e.TestCollisionGroups.Contains(e2.CollisionGroup) && e2.TestCollisionGroups.Contains(e.CollisionGroup))
                            {
                                // build world space bounding sphere
                                CollisionSphere colSphere2 = new CollisionSphere(e2.BoundingSphere.Center + e2.Position, e2.BoundingSphere.Radius);

                                // get collision of sphere 1
                                CollisionResult[] collisionResult = IntersectSphereSphere(colSphere, e.Velocity, colSphere2, e2.Velocity);
                                if (collisionResult[0].Time >= 0f)
                                {
                                    // Moves are one-sided. An entity moves only if it allows being
                                    // moved and the other one pushes.
                                    if (e2.MoveOthersOnCollision && e.MoveOnCollision)
                                    {
                                        e.Position = collisionResult[0].Position - e.BoundingSphere.Center;
                                    }
                                    if(e.MoveOthersOnCollision && e2.MoveOnCollision)
                                    {
                                        e2.Position = collisionResult[1].Position - e2.BoundingSphere.Center;
                                    }

                                    // call entity collision events
                                    e.OnCollide(e2);
                                    e2.OnCollide(e);
                                }

                                // log this collision test to avoid duplicate tests
                                collisionHitTest[e2].Add(e);
                                collisionHitTest[e].Add(e2);
                            }
                        }
                    }
                }
            }
        }
    }
}
