/*
 * Keeps triangles as a flat list of vertices, three consecutive entries per triangle, alongside
 * vertex and index buffer fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Vulpine
{
    [Serializable]
    public class VulpineMesh
    {
        public VertexBuffer VertexBuffer;
        public IndexBuffer IndexBuffer;
        public List<Vertex> Vertices;

        public VulpineMesh()
        {
            Vertices = new List<Vertex>();
        }

        /// <summary>
        /// startIndex is a vertex index, so triangle k starts at 3k.
        /// </summary>
        public Triangle GetTriangle(int startIndex)
        {
            return new Triangle(
                Vertices[startIndex + 0].Position,
                Vertices[startIndex + 1].Position,
                Vertices[startIndex + 2].Position);
        }

        public void AddTriangle(Vertex v0, Vertex v1, Vertex v2)
        {
            Vertices.Add(v0);
            Vertices.Add(v1);
            Vertices.Add(v2);
        }

        /// <summary>
        /// index is a vertex position, not a triangle number; three vertices are removed from
        /// there.
        /// </summary>
        public void RemoveTriangle(int index)
        {
            Vertices.RemoveRange(index, 3);
        }
    }
}
