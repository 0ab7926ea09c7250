using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace TentacleUprising
{
    /// <summary>
    /// Terrain is a renderable entity in the game that contains a heightmap,
    /// texture data, as well as collision information.
    /// </summary>
    public class Terrain
    {
        /// <summary>
        /// The grid holds width times height samples. The number of cells in each direction is one
        /// less.
        /// </summary>
        protected int m_width;
        protected int m_height;
        protected float[,] m_heights;
        protected int m_patchRes;

        protected List<Vertex> m_vertices = new List<Vertex>();
        protected List<Triangle> m_triangles = new List<Triangle>();
        protected List<int> m_indices = new List<int>();

        protected VertexBuffer m_vertexBuffer;
        protected IndexBuffer m_indexBuffer;

        protected List<Triangle> m_collisionTris = new List<Triangle>();
        protected List<Vertex> m_collisionVertices = new List<Vertex>();
        protected VertexBuffer m_collisionVB;

        /// <summary>
        /// Accessor functions for the protected variables.
        /// </summary>
        public int Width { get { return m_width; } }
        public int Height { get { return m_height; } }
        public float[,] Heights { get { return m_heights; } }
        public int PatchResolution { get { return m_patchRes; } }
        public List<Vertex> Vertices { get { return m_vertices; } set { m_vertices = value; } }
        public List<Triangle> Triangles { get { return m_triangles; } set { m_triangles = value; } }
        public List<int> Indices { get { return m_indices; } set { m_indices = value; } }
        public VertexBuffer VertexBuffer { get { return m_vertexBuffer; } set { m_vertexBuffer = value; } }
        public IndexBuffer IndexBuffer { get { return m_indexBuffer; } set { m_indexBuffer = value; } }
        public List<Triangle> CollisionTriangles { get { return m_collisionTris; } set { m_collisionTris = value; } }
        public List<Vertex> CollisionVertices { get { return m_collisionVertices; } set { m_collisionVertices = value; } }
        public VertexBuffer CollisionVertexBuffer { get { return m_collisionVB; } set { m_collisionVB = value; } }

        /// <summary>
        /// Constructs a simple terrain object given a width, height, and pointer
        /// to an array of height values.
        /// </summary>
        /// <param name="width">Width of the terrain, this determines the number of columns.</param>
        /// <param name="height">Height of the terrain, this determines the number of rows.</param>
        /// <param name="heights">Array of height values of size width * height.</param>
        public Terrain(int width, int height, float[,] heights)
        {
            m_width = width;
            m_height = height;
            // Sized from width and height, so the copy below only works when heights has exactly
            // that shape; the Length check passes for any shape with the same total count.
            m_heights = new float[width, height];
            m_patchRes = Defaults.Instance.TerrainPatchResolution;

            // This check runs after the fields are set, so a null array still leaves a half-built
            // object for any caller that catches the exception.
            if (heights == null)
            {
                throw (new ArgumentException("Terrain heights array cannot be null."));
            }
            if (heights.Length != width * height)
            {
                throw (new ArgumentException("Heights array must be the same size as the terrain."));
            }

            // Copies by value, so later edits to the caller's array do not reach the terrain.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    m_heights[i, j] = heights[i, j];
                }
            }
        }

        /// <summary>
        /// Handy function to access the heights array of the terrain. Handles
        /// bounds checking for the indices passed in, ensuring that we do not
        /// go out of bounds on our array.
        /// </summary>
        /// <param name="x">X index into the heights array.</param>
        /// <param name="y">Y index into the heights array.</param>
        /// <returns>Heights Array value at (x, y), clamped if out of bounds.</returns>
        public float GetHeight(int x, int y)
        {
            // Clamp the indices to a safe value.
            int index = Math.Max(0, Math.Min(x, Width - 1));
            // Any index is clamped to the nearest edge sample, so queries off the grid return the
            // border height instead of throwing.
            int index2 = Math.Max(0, Math.Min(y, Height - 1));

            return Heights[index, index2];
        }

        /// <summary>
        /// Creates the geometry (vertex and index buffers) for rendering the terrain.
        /// </summary>
        public void CreateGeometry()
        {
            // Two triangles per grid cell. For example, a 4 by 3 grid has 3 by 2 cells, which
            // gives 12 triangles.
            int iNumTriangles = 2 * (this.Width - 1) * (this.Height - 1);

            // Create a vertex for each point on the heightmap
            for (int i = 0; i < this.Height; i++)
            {
                for (int j = 0; j < this.Width; j++)
                {
                    Vertex vert;
                    // The vertex at column j and row i is added at list position i * Width + j.
                    // Every index below depends on this row-major order.
                    vert.Position = new Vector3((float)j, this.Heights[j, i], (float)i);
                    vert.Normal = new Vector3(0.0f, 1.0f, 0.0f);

                    m_vertices.Add(vert);
                }
            }
            // Vertex.VertexElements lays out a position plus a normal, 24 bytes per vertex.
            m_vertexBuffer = new VertexBuffer(
                TentacleUprisingMain.Instance.Renderer.GraphicsDeviceManager.GraphicsDevice,
                new VertexDeclaration(Vertex.SizeInBytes, Vertex.VertexElements), m_vertices.Count, BufferUsage.None);
            // Thirty-two-bit indices.
            m_indexBuffer = new IndexBuffer(
                TentacleUprisingMain.Instance.Renderer.GraphicsDeviceManager.GraphicsDevice,
                IndexElementSize.ThirtyTwoBits, iNumTriangles * 3, BufferUsage.None);
            int[] indices = new int[iNumTriangles * 3];

            // Create 2 triangles for each group of 4 vertices (3 indices each)
            int iCurrIndex = 0;
            for (int i = 0; i < this.Height - 1; i++)
            {
                for (int j = 0; j < this.Width - 1; j++)
                {
                    // Save the index of the first of the 4 vertices
                    int iMapIndex = i * this.Width + j;

                    // Create the indices for the two triangles of this cell,
                    // alternating the diagonal in a checkerboard pattern
                    if ((j % 2 == 0 && i % 2 == 0) || (j % 2 == 1 && i % 2 == 1))
                    {
                        indices[iCurrIndex] = iMapIndex;
                        indices[iCurrIndex + 1] = iMapIndex + 1;
                        indices[iCurrIndex + 2] = iMapIndex + this.Width;

                        indices[iCurrIndex + 3] = iMapIndex + 1;
                        indices[iCurrIndex + 4] = iMapIndex + this.Width + 1;
                        indices[iCurrIndex + 5] = iMapIndex + this.Width;
                    }
                    else
                    {
                        indices[iCurrIndex] = iMapIndex;
                        indices[iCurrIndex + 1] = iMapIndex + this.Width + 1;
                        indices[iCurrIndex + 2] = iMapIndex + this.Width;

                        indices[iCurrIndex + 3] = iMapIndex + 1;
                        indices[iCurrIndex + 4] = iMapIndex + this.Width + 1;
                        indices[iCurrIndex + 5] = iMapIndex;
                    }

                    // Create the two triangles
                    Triangle t1 = Triangle.CreateTriangle(
                        m_vertices[indices[iCurrIndex]],
                        m_vertices[indices[iCurrIndex + 1]],
                        m_vertices[indices[iCurrIndex + 2]]);
                    Triangle t2 = Triangle.CreateTriangle(
                        m_vertices[indices[iCurrIndex + 3]],
                        m_vertices[indices[iCurrIndex + 4]],
                        m_vertices[indices[iCurrIndex + 5]]);

                    m_triangles.Add(t1);
                    m_triangles.Add(t2);

                    // Only triangles facing away from the up axis Y by enough, with |normal·Y| under
                    // 0.7 (about 45 degrees), become collision faces.
                    if (Math.Abs(Vector3.Dot(t1.FaceNormal, Vector3.UnitY)) < 0.7f)
                    {
                        m_collisionTris.Add(t1);
                        m_collisionVertices.Add(t1.V0);
                        m_collisionVertices.Add(t1.V1);
                        m_collisionVertices.Add(t1.V2);
                    }
                    if (Math.Abs(Vector3.Dot(t2.FaceNormal, Vector3.UnitY)) < 0.7f)
                    {
                        m_collisionTris.Add(t2);
                        m_collisionVertices.Add(t2.V0);
                        m_collisionVertices.Add(t2.V1);
                        m_collisionVertices.Add(t2.V2);
                    }

                    iCurrIndex += 6;
                }
            }

            // Sized for every collision triangle, with three unshared vertices each, to match
            // m_collisionVertices. With no steep faces the count is zero and nothing is uploaded.
            CollisionVertexBuffer = new VertexBuffer(
                TentacleUprisingMain.Instance.Renderer.GraphicsDeviceManager.GraphicsDevice,
                new VertexDeclaration(Vertex.SizeInBytes, Vertex.VertexElements), m_collisionTris.Count * 3, BufferUsage.None);
            if (m_collisionVertices.Count > 0)
            {
                CollisionVertexBuffer.SetData<Vertex>(m_collisionVertices.ToArray());
            }

            // Calculate smooth normals for each vertex
            for (int i = 0; i < this.Height - 1; i++)
            {
                for (int j = 0; j < this.Width - 1; j++)
                {
                    int iVertIndex = i * this.Width + j;
                    // Each cell stores its two triangles together, row by row, so cell (i, j)
                    // begins at triangle (i * (Width - 1) + j) * 2.
                    int iTriIndex = i * (this.Width - 1) * 2 + j * 2;

                    int iNumNormals = 2;
                    Vector3 vNormal = new Vector3(0, 0, 0);

                    // Add normals from surrounding triangles
                    if (j - 1 >= 0) // Make sure we're not at the left edge of grid
                    {
                        vNormal += m_triangles[iTriIndex - 1].FaceNormal;
                        vNormal += m_triangles[iTriIndex - 2].FaceNormal;
                        iNumNormals += 2;
                    }
                    if (i - 1 >= 0) // Make sure we're not at the top edge of grid
                    {
                        vNormal += m_triangles[iTriIndex - (this.Width - 1) * 2].FaceNormal;
                        vNormal += m_triangles[iTriIndex - (this.Width - 1) * 2 + 1].FaceNormal;
                        iNumNormals += 2;
                    }
                    if (i - 1 >= 0 && j - 1 >= 0) // Make sure we're not at the top left corner of grid
                    {
                        vNormal += m_triangles[iTriIndex - (this.Width - 1) * 2 - 2].FaceNormal;
                        vNormal += m_triangles[iTriIndex - (this.Width - 1) * 2 - 1].FaceNormal;
                        iNumNormals += 2;
                    }
                    vNormal += m_triangles[iTriIndex].FaceNormal;
                    vNormal += m_triangles[iTriIndex + 1].FaceNormal;

                    Vertex v = this.m_vertices[iVertIndex];
                    // The divide before normalizing does not change the direction. Only the sum of
                    // the face normals decides the result.
                    v.Normal = Vector3.Normalize(vNormal / (float)iNumNormals);

                    this.m_vertices[iVertIndex] = v;
                }
            }
            
            // Average normals together
            for (int pass = 0; pass < 8; pass++)
            {
                // Each pass writes to a new list and reads only the previous pass, so the
                // smoothing does not depend on visiting order.
                List<Vertex> newVertList = new List<Vertex>();
                for (int i = 0; i < this.Height; i++)
                {
                    for (int j = 0; j < this.Width; j++)
                    {
                        int iVertIndex = i * this.Width + j;
                        Vector3 vNormal = new Vector3(0, 0, 0);
                        int iNumNormals = 1;

                        vNormal += m_vertices[iVertIndex].Normal;
                        if (j - 1 >= 0)
                        {
                            if (i - 1 >= 0)
                            {
                                vNormal += m_vertices[iVertIndex - this.Width - 1].Normal;
                                ++iNumNormals;
                            }
                            if (i + 1 < this.Height)
                            {
                                vNormal += m_vertices[iVertIndex + this.Width - 1].Normal;
                                ++iNumNormals;
                            }
                            vNormal += m_vertices[iVertIndex - 1].Normal;
                            ++iNumNormals;
                        }
                        if (j + 1 < this.Width)
                        {
                            if (i - 1 >= 0)
                            {
                                vNormal += m_vertices[iVertIndex - this.Width + 1].Normal;
                                ++iNumNormals;
                            }
                            if (i + 1 < this.Height)
                            {
                                vNormal += m_vertices[iVertIndex + this.Width + 1].Normal;
                                ++iNumNormals;
                            }
                            vNormal += m_vertices[iVertIndex + 1].Normal;
                            ++iNumNormals;
                        }
                        if (i - 1 >= 0)
                        {
                            vNormal += m_vertices[iVertIndex - this.Width].Normal;
                            ++iNumNormals;
                        }
                        if (i + 1 < this.Height)
                        {
                            vNormal += m_vertices[iVertIndex + this.Width].Normal;
                            ++iNumNormals;
                        }

                        Vertex v = this.m_vertices[iVertIndex];
                        v.Normal = Vector3.Normalize(vNormal / (float)iNumNormals);

                        newVertList.Add(v);
                    }
                }
                this.m_vertices = newVertList;
            }

            // Uploaded only after the smoothing passes, so the GPU gets the final normals. The
            // triangles above keep copies of the unsmoothed vertices.
            m_vertexBuffer.SetData<Vertex>(m_vertices.ToArray());
            m_indexBuffer.SetData<int>(indices);
        }

    }
}
