/*
 * Triangle value that stores its three vertices with a face normal and plane computed once when it
 * is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
        public struct Triangle
        {
            // CCW
            public Vertex V0;
            public Vertex V1;
            public Vertex V2;

            public Vector3 FaceNormal;
            public Plane Plane;

            public static Triangle CreateTriangle(Vertex V0, Vertex V1, Vertex V2)
            {
                Triangle t = new Triangle();
                t.V0 = V0; t.V1 = V1; t.V2 = V2;
                // The normal is the negated cross product of the edges V0→V1 and V0→V2. For
                // V0=(0,0,0), V1=(1,0,0) and V2=(0,1,0), the cross product is (0,0,1), giving
                // FaceNormal (0,0,-1).
                t.FaceNormal = -Vector3.Normalize(Vector3.Cross(V1.Position - V0.Position, V2.Position - V0.Position));
                t.Plane = new Plane(V0.Position, V1.Position, V2.Position);
                return t;
            }
        }
}
