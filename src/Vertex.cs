using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public struct Vertex
    {
        /// <summary>
        /// 12 bytes for three floats of position plus 12 for three floats of normal. This must match
        /// the offsets in VertexElements.
        /// </summary>
        public const int SizeInBytes = 12 + 12;
        public Vector3 Position;
        public Vector3 Normal;

        public static VertexElement[] VertexElements = new VertexElement[] {
             new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
             new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
           };
    }
    
}
