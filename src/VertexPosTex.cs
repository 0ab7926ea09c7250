/*
 * Vertex layout with a position followed by a texture coordinate, 20 bytes per vertex.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public struct VertexPosTex
    {
        /// <summary>
        /// A Vector3 takes 12 bytes and a Vector2 takes 8, so the texture coordinate element below
        /// must start at offset 12.
        /// </summary>
        public const int SizeInBytes = 12 + 8;
        public Vector3 Position;
        public Vector2 TexCoords;

        public static VertexElement[] VertexElements = new VertexElement[] {
             new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
             new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
           };
    }
    
}
