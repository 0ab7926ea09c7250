/*
 * Stores collision triangles in a square tree keyed on 2D position, so that a query sphere
 * collects only triangles from nodes near it. PreAllocate builds every node up front to a fixed
 * depth. InsertTriangle walks down by comparing the centre of a triangle's bounding sphere with
 * each node's centre, and keeps the triangle in the deepest node it reaches. GetTriangles gathers
 * triangles from the node it is called on and from every node whose square, grown by the query
 * radius, contains the query centre.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class QuadTree
    {
        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public float HalfWidth
        {
            get { return m_halfWidth; }
            set { m_halfWidth = value; }
        }

        public QuadTree[] ChildTree
        {
            get { return m_childTree; }
            set { m_childTree = value; }
        }

        protected Vector2 m_position;
        protected float m_halfWidth;
        protected QuadTree[] m_childTree;
        protected List<Triangle> m_triangles = new List<Triangle>();

        /// <summary>
        /// Depth counts levels including the root: depth 1 gives one node with four null children,
        /// and depth 3 gives 1 + 4 + 16 = 21 nodes. For a root at (128,128) with half-width 128,
        /// the children have half-width 64 and sit at (64,64), (192,64), (64,192) and (192,192).
        /// </summary>
        public static QuadTree PreAllocate(Vector2 position, float halfWidth, int depth)
        {
            if (depth <= 0)
            {
                return null;
            }

            QuadTree tree = new QuadTree();
            tree.Position = position;
            tree.HalfWidth = halfWidth;
            tree.ChildTree = new QuadTree[4];

            float quarterWidth = halfWidth / 2;

            tree.ChildTree[0] = PreAllocate(new Vector2(position.X - quarterWidth, position.Y - quarterWidth), quarterWidth, depth - 1);
            tree.ChildTree[1] = PreAllocate(new Vector2(position.X + quarterWidth, position.Y - quarterWidth), quarterWidth, depth - 1);
            tree.ChildTree[2] = PreAllocate(new Vector2(position.X - quarterWidth, position.Y + quarterWidth), quarterWidth, depth - 1);
            tree.ChildTree[3] = PreAllocate(new Vector2(position.X + quarterWidth, position.Y + quarterWidth), quarterWidth, depth - 1);

            return tree;
        }

        public void InsertTriangle(Triangle tri, CollisionSphere boundSphere)
        {
            // Nodes from PreAllocate always have a four-slot array, so this branch is not taken
            // for them; the deepest nodes hold four nulls and end at the final add below.
            if (ChildTree == null)
            {
                m_triangles.Add(tri);
                return;
            }

            // find which child tree to insert triangle into
            int childIndex = 0;
            // Children are indexed 0 for low X and low Y, 1 for high X, 2 for high Y and 3 for
            // both, matching PreAllocate. Centre (200,50) against node (128,128) gives index 1. A
            // centre exactly on the split goes to the lower side.
            if (boundSphere.Center.X > Position.X)
            {
                childIndex += 1;
            }
            if (boundSphere.Center.Y > Position.Y)
            {
                childIndex += 2;
            }

            // check if the child node is allocated
            if (ChildTree[childIndex] != null)
            {
                ChildTree[childIndex].InsertTriangle(tri, boundSphere);
                return;
            }

            // insert into this level quadtree
            m_triangles.Add(tri);
        }

        /// <summary>
        /// Follows every child whose square the sphere overlaps, collecting triangles along those
        /// paths.
        /// </summary>
        public void GetTriangles(CollisionSphere boundSphere, ref List<Triangle> collisionTris)
        {
            // The list is appended to and never cleared, so results accumulate in the caller's
            // list across calls.
            collisionTris.AddRange(m_triangles);

            if (ChildTree != null)
            {
                // search each allocated child tree whose square the sphere overlaps
                foreach (QuadTree child in ChildTree)
                {
                    // This is a square test expanded by the radius. For a child at (64,64) with
                    // half-width 64 and a sphere at (130,10) with radius 4: 66 <= 68 and 54 <= 68,
                    // so that child is searched.
                    if (child != null && Math.Abs(boundSphere.Center.X - child.Position.X) <= child.HalfWidth + boundSphere.Radius
                        && Math.Abs(boundSphere.Center.Y - child.Position.Y) <= child.HalfWidth + boundSphere.Radius)
                    {
                        child.GetTriangles(boundSphere, ref collisionTris);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every stored triangle regardless of position, depth-first in child order 0 to 3.
        /// </summary>
        public void GetAllTriangles(ref List<Triangle> collisionTris)
        {
            collisionTris.AddRange(m_triangles);

            if (ChildTree != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (ChildTree[i] != null)
                    {
                        ChildTree[i].GetAllTriangles(ref collisionTris);
                    }
                }
            }
        }
    }
}
