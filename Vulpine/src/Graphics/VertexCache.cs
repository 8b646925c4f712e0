/*
 * Batches vertices and indices in fixed-size arrays and sends each batch to the graphics device in
 * one user-primitive draw call. Add copies a mesh in and rebases its indices onto the batch,
 * flushing first if the mesh would not fit. Flush draws and then empties the batch, bumping the
 * shared VertexCacheManager.FlushCounter, while the general cache's Draw leaves the batch in
 * place. The basic cache draws coloured lines or triangles with texturing off. The general cache
 * sets culling, lighting and a texture from its parent manager, then restores culling and
 * lighting.
 */
namespace Vulpine.Graphics
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class VertexCache
    {
        protected VertexCacheManager parent;
        protected int[] indexData;
        /// <summary>
        /// The Max values are the array capacities fixed at construction; vertexCount and
        /// indexCount are how many slots the current batch uses.
        /// </summary>
        protected int vertexCountMax, indexCountMax, vertexCount, indexCount;

        public bool IsEmpty { get { return vertexCount < 1; } }
        public int VertexCount { get { return vertexCount; } }

        public VertexCache(int maxVerts, int maxIndis, VertexCacheManager parentManager)
        {
            parent = parentManager;
            vertexCountMax = maxVerts; indexCountMax = maxIndis;
            indexData = new int[maxIndis];
        }

        protected void Flush(VertexPositionColor[] vertexData, ShaderMode shaderMode)
        {
            Render.ApplyChanges();
            switch (shaderMode)
            {
                case ShaderMode.Points:
                    // Point lists ignore the index array and draw one point per cached vertex.
                    Render.Device.DrawUserPrimitives(PrimitiveType.PointList, vertexData, 0, vertexCount);
                    break;
                case ShaderMode.Lines:
                    // Two indices make one line and three make one triangle, so 6 cached indices
                    // draw 3 lines or 2 triangles.
                    Render.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, vertexData, 0, vertexCount,
                        indexData, 0, indexCount / 2);
                    break;
                case ShaderMode.Solid:
                    Render.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexData, 0, vertexCount,
                        indexData, 0, indexCount / 3);
                    break;
            }
            Reset();
        }
        /// <summary>
        /// Unlike the overload taking a ShaderMode, this path takes the primitive type from the
        /// current Render.ShaderMode.
        /// </summary>
        protected void Flush(Vertex[] vertexData)
        {
            Draw(vertexData);
            Reset();
        }
        /// <summary>
        /// Draws without resetting the counts, so the same batch can be drawn again or added to.
        /// </summary>
        protected void Draw(Vertex[] vertexData)
        {
            Render.ApplyChanges();
            switch (Render.ShaderMode)
            {
                case ShaderMode.Points:
                    Render.Device.DrawUserPrimitives(PrimitiveType.PointList, vertexData, 0, vertexCount);
                    break;
                case ShaderMode.Lines:
                    Render.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, vertexData, 0, vertexCount,
                        indexData, 0, indexCount / 2);
                    break;
                case ShaderMode.Solid:
                    Render.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexData, 0, vertexCount,
                        indexData, 0, indexCount / 3);
                    break;
            }
        }
        private void Reset()
        {
            // FlushCounter is static, so it counts flushes across all caches rather than per
            // cache.
            VertexCacheManager.FlushCounter++;
            vertexCount = 0; indexCount = 0;
        }
    }

    public class VertexBasicCache : VertexCache
    {
        private VertexPositionColor[] vertexData;

        /// <summary>
        /// Indicates whether the cache is containing lines or solids
        /// </summary>
        public bool IsLine;

        public VertexBasicCache(int maxVerts, int maxIndis, VertexCacheManager parentManager)
            : base(maxVerts, maxIndis, parentManager)
        {
            vertexData = new VertexPositionColor[maxVerts];
        }
        public void Add(int vertNum, int indexNum, VertexPositionColor[] vertices, List<int> indices)
        {
            // A mesh larger than the whole cache can never fit and is dropped without being drawn.
            if (vertNum > vertexCountMax || indexNum > indexCountMax)
            {
                return;
            }
            // Flushing empties the batch so the new mesh starts at slot zero.
            if (vertNum + VertexCount > vertexCountMax ||
                indexNum + indexCount > indexCountMax)
            {
                Flush();
            }
            // Only the first vertNum vertices are copied, into the space from vertexCount on.
            Array.Copy(vertices, 0, vertexData, vertexCount, vertNum);
            for (int i = 0; i < indexNum; i++)
            {
                // Incoming indices are local to their mesh, so each is shifted by the vertices
                // already cached: with 4 vertices cached, a triangle 0,1,2 is stored as 4,5,6.
                indexData[indexCount + i] = indices[i] + vertexCount;
            }
            vertexCount += vertNum;
            indexCount += indexNum;
        }

        public void Flush()
        {
            if (vertexCount == 0) return;
            // Texturing is switched off for the coloured draw and the earlier setting is put back
            // afterwards.
            bool state = Render.TextureEnabled;
            Render.TextureEnabled = false;
            Render.SetMode(VertexMode.Basic);
            // IsLine picks line-list or triangle-list drawing for the whole batch, so lines and
            // solids cannot be mixed in one basic cache.
            ShaderMode shaderMode = (IsLine ? ShaderMode.Lines : ShaderMode.Solid);
            Flush(vertexData, shaderMode);
            Render.TextureEnabled = state;
        }
    }

    public class VertexGeneralCache : VertexCache
    {
        private Vertex[] vertexData;
        public int TextureID;
        public bool IsTwoSided;

        public Vertex[] VertexData { get { return vertexData; } }


        public VertexGeneralCache(int maxVerts, int maxIndis, VertexCacheManager parentManager)
            : base(maxVerts, maxIndis, parentManager)
        {
            vertexData = new Vertex[maxVerts];
            TextureID = 0;
            IsTwoSided = false;
        }

        public void Add(int vertNum, int indexNum, Vertex[] vertices, List<int> indices)
        {
            if (vertNum > vertexCountMax || indexNum > indexCountMax)
            {
                return;
            }
            if (vertNum + VertexCount > vertexCountMax ||
                indexNum + indexCount > indexCountMax)
            {
                Flush();
            }
            Array.Copy(vertices, 0, vertexData, vertexCount, vertNum);
            for (int i = 0; i < indexNum; i++)
            {
                indexData[indexCount + i] = indices[i] + vertexCount;
            }
            vertexCount += vertNum;
            indexCount += indexNum;
        }

        public void Draw()
        {
            Flush(true);
        }
        public void Flush()
        {
            Flush(false);
        }
        
        private void Flush(bool draw)
        {
            if (vertexCount <= 0) return;
            CullMode bkCullMode = Render.Device.RenderState.CullMode;
            bool bkLighting = Render.LightingEnabled;
            // Two-sided geometry is drawn with culling and lighting off; one-sided geometry culls
            // clockwise faces.
            if (IsTwoSided)
            {
                Render.LightingEnabled = false;
                Render.Device.RenderState.CullMode = CullMode.None;
            }
            else
            {
                Render.Device.RenderState.CullMode = CullMode.CullClockwiseFace;
            }
            // With TextureIDs set, TextureID indexes that list, whose entry is the key into
            // TextureList, and -1 or an index past its end leaves the current texture bound;
            // without TextureIDs, TextureID is a position in TextureList.Values.
            if (parent.TextureIDs != null)
            {
                if (TextureID != -1 && TextureID < parent.TextureIDs.Count)
                {
                    Render.SetTexture(parent.TextureList[parent.TextureIDs[TextureID]].Texture);
                }
            }
            else if (parent.TextureList != null)
            {
                Render.SetTexture(parent.TextureList.Values[TextureID].Texture);
            }
            Render.SetMode(VertexMode.General);
            if (draw)
            {
                Draw(vertexData);
            }
            else
            {
                Flush(vertexData);
            }
            // Cull mode and lighting go back to their values from before the draw, whichever
            // branch changed them.
            Render.Device.RenderState.CullMode = bkCullMode;
            Render.LightingEnabled = bkLighting;
        }
    }
}
