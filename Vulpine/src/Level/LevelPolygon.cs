/*
 * Defines the polygons that make up level geometry. LevelPolygonBase carries texturing and a color
 * scheme index that picks one of the level's LevelDesign slots, or -1 for a custom texture.
 * LevelPolygon owns vertices, per-vertex properties and two index lists, a triangle fan for
 * filling and a closed loop for outlines, which are rebuilt whenever the vertex count changes. An
 * optional LevelPolygonLayer mirrors a polygon vertex for vertex, with a reference each way, and
 * the polygon's edits push positions into the layer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Graphics;

namespace Vulpine.Level
{
    [Serializable]
    public class LevelPolygonBase : LevelObject
    {
        [ContentSerializerIgnore]
        public int ColorScheme { get { return colorScheme; } set { value = (byte)MathHelper.Clamp(value, -1, 3); if (colorScheme != value) colorScheme = (sbyte)value; } }

        public bool IsTextureAuto { get { return !IsTextureManual; } }

        public int CustomTextureID { get { return textureID; } }

        [ContentSerializer]
        internal byte textureID;

        [ContentSerializer]
        protected sbyte colorScheme;

        public bool IsTextureManual;

        public Vector2 TextureOffset, TextureRepeat;

        public Vertex[] Vertices;

        /// <summary>
        /// A non-negative scheme takes the texture from that Design slot of the level; a negative
        /// one, as set by SetCustomScheme, falls back to the polygon's own textureID.
        /// </summary>
        public int GetTextureID(Level level)
        {
            if (colorScheme >= 0)
                return level.Design[colorScheme].TextureID;
            else
                return textureID;
        }

        /// <summary>
        /// Setting the scheme to -1 also makes UpdateColorScheme skip this polygon; the texture
        /// index itself is held in a byte field.
        /// </summary>
        public void SetCustomScheme(int tex)
        {
            this.colorScheme = -1;
            textureID = (byte)tex;
        }
    }

    [Serializable]
    public class LevelPolygonLayer : LevelPolygonBase
    {
        [ContentSerializer(SharedResource = true)]
        public LevelPolygon Polygon;

        public LevelPolygonLayer() { }

        /// <summary>
        /// Starts on scheme 3, the level's extra design slot, links both objects to each other and
        /// gives the layer its own array of the same length, so index x names the same corner in
        /// both.
        /// </summary>
        public LevelPolygonLayer(LevelPolygon poly)
        {
            colorScheme = 3;
            Polygon = poly;
            Polygon.layer = this;
            Vertices = new Vertex[poly.Vertices.Length];
            poly.Vertices.CopyTo(Vertices, 0);
        }

        /// <summary>
        /// Copies positions and/or texture coordinates from the parent polygon by index, which
        /// relies on both arrays having the same length.
        /// </summary>
        public void UpdateVertices(bool position, bool coords)
        {
            if (position)
            {
                for (int x = 0; x < Vertices.Length; x++)
                    Vertices[x].Position = Polygon.Vertices[x].Position;
            }
            if (coords)
            {
                for (int x = 0; x < Vertices.Length; x++)
                    Vertices[x].TextureCoordinate = Polygon.Vertices[x].TextureCoordinate;
            }
        }

        /// <summary>
        /// Unlike the polygon version, every vertex is recolored, keeping its own Alpha through
        /// ColorHelp.Alpha; a custom scheme of -1 leaves colors untouched.
        /// </summary>
        public void UpdateColorScheme(Level level)
        {
            if (colorScheme < 0)
                return;
            for (int x = 0; x < Vertices.Length; x++)
                Vertices[x].Color = ColorHelp.Alpha(level.Design[colorScheme].Color, Vertices[x].Alpha);
        }

        /// <summary>
        /// The vertex array is cloned but Polygon still points at the source polygon;
        /// LevelPolygon.Clone repoints it.
        /// </summary>
        internal LevelPolygonLayer Clone()
        {
            LevelPolygonLayer n = (LevelPolygonLayer)this.MemberwiseClone();
            n.Vertices = (Vertex[])Vertices.Clone();
            return n;
        }
    }

    [Serializable]
    public class LevelPolygon : LevelPolygonBase
    {
        [ContentSerializerIgnore]
        public LevelPolygonLayer Layer { get { return layer; } }
        public bool IsLayered { get { return layer != null; } }

        public bool IsGrouped { get { return MeshGroup != null; } }
        public bool IsGroupedWithEntity { get { return IsGrouped && MeshGroup.Parent != null; } }

        [ContentSerializer(SharedResource = true)]
        public LevelMesh MeshGroup;

        [ContentSerializer(SharedResource = true)]
        internal LevelPolygonLayer layer;

        public List<int> Indices;

        public List<int> LineIndices;

        public LevelVertexProperties[] VertexProperties;


        /// Polygon Properties ///

        public bool IsInvisible;

        public bool IsPassive;

        // Physical rules //
        public bool IsTwoSided, IsBlockingType, IsClimbable, IsSlidingType;

        /// Constructors ///

        private LevelPolygon() : this(3) { }

        /// <summary>
        /// Builds default vertices and matching properties, then derives the fan and outline
        /// indices, so the count should be at least three to give a triangle.
        /// </summary>
        public LevelPolygon(int vertexLength)
        {
            this.Vertices = Vertex.GetArray(vertexLength);
            this.VertexProperties = new LevelVertexProperties[vertexLength];
            this.Indices = new List<int>();
            this.TextureRepeat = new Vector2(1, 1);
            colorScheme = 0;
            Triangulate();
            SetLineIndices();
        }


        /// Functional Methods ///

        private void FinishResize(List<Vertex> verts, List<LevelVertexProperties> props)
        {
            Vertices = verts.ToArray();
            VertexProperties = props.ToArray();
            Triangulate();
            SetLineIndices();
        }

        public void AddVertex(Vertex vertex)
        {
            List<Vertex> verts = new List<Vertex>(Vertices);
            List<LevelVertexProperties> props = new List<LevelVertexProperties>(VertexProperties);
            verts.Add(vertex);
            props.Add(new LevelVertexProperties());
            FinishResize(verts, props);
            // The new vertex is appended to the layer as well so the two arrays stay the same
            // length for UpdateVertices and Translate.
            if (layer != null)
            {
                List<Vertex> layerVerts = new List<Vertex>(layer.Vertices);
                layerVerts.Add(vertex);
                layer.Vertices = layerVerts.ToArray();
            }
        }

        public void RemoveVertex(int index)
        {
            List<Vertex> verts = new List<Vertex>(Vertices);
            List<LevelVertexProperties> props = new List<LevelVertexProperties>(VertexProperties);
            verts.RemoveAt(index);
            props.RemoveAt(index);
            FinishResize(verts, props);
        }

        private void SetLineIndices()
        {
            // Each vertex x contributes the edge x to x+1 and the last wraps to 0, closing the
            // loop; for 3 vertices the list is 0,1, 1,2, 2,0.
            LineIndices = new List<int>(new int[Vertices.Length * 2]);
            for (int x = 0; x < Vertices.Length; x++)
            {
                LineIndices[x * 2] = x;
                LineIndices[x * 2 + 1] = x + 1;
                if (x == Vertices.Length - 1)
                    LineIndices[x * 2 + 1] = 0;
            }
        }

        /// <summary>
        /// Checks the vertex array and regenerates the index structure of the polygon assuming the polygon shape is convex.
        /// </summary>
        public void Triangulate()
        {
            // Fans out from vertex 0, which suits convex shapes: n vertices give n-2 triangles, so
            // 5 vertices yield 0,1,2 then 0,2,3 then 0,3,4.
            Indices = new List<int>(new int[(Vertices.Length - 2) * 3]);
            int start = 0;
            for (int x = 0; x < Vertices.Length - 2; x++)
            {
                Indices[3 * x] = 0;
                Indices[3 * x + 1] = start + 1;
                Indices[3 * x + 2] = start + 2;
                start++;
            }
        }

        public void Normalize()
        {
            // Each triangle's face normal is written to its three corners, so a vertex shared by
            // several triangles, such as vertex 0 of the fan, keeps the normal of the last one.
            for (int x = 0; x + 2 < Indices.Count; x += 3)
            {
                Vector3 norm = GetTriangle(x / 3).GetNormal();
                Vertices[Indices[x]].Normal = norm;
                Vertices[Indices[x + 1]].Normal = norm;
                Vertices[Indices[x + 2]].Normal = norm;
            }
        }

        /// <summary>
        /// Reversing the whole list flips the winding of every triangle and also their order:
        /// 0,1,2,0,2,3 becomes 3,2,0,2,1,0.
        /// </summary>
        public void Invert() { Indices.Reverse(); }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(Vector3 v)
        {
            // The layer's positions are overwritten with the moved positions rather than offset,
            // keeping both arrays in step.
            bool layer = this.layer != null;
            for (int x = 0; x < Vertices.Length; x++)
            {
                Vertices[x].Position += v;
                if (layer)
                    this.layer.Vertices[x].Position = Vertices[x].Position;
            }
        }

        public void SetSelection(bool value)
        {
            IsSelected = value;
            for (int x = 0; x < Vertices.Length; x++)
                VertexProperties[x].IsSelected = value;
        }

        /// Helper Methods ///
        /// <summary>
        /// Returns the indexed triangle resulting from the index array.
        /// </summary>
        public Triangle GetTriangle(int triNum) { int index = triNum * 3; return new Triangle(Vertices[Indices[index]].Position, Vertices[Indices[index + 1]].Position, Vertices[Indices[index + 2]].Position); }
        /// <summary>
        /// Returns the indexed line resulting from the line index array.
        /// </summary>
        public Line GetLine(int lineNum) { int index = lineNum * 2; return new Line(Vertices[LineIndices[index]].Position, Vertices[LineIndices[index + 1]].Position); }
        /// <summary>
        /// Gets the axis-alignted bounding cube of the polygon.
        /// </summary>
        public Cube GetBound() { return Cube.GetCube(Vertices); }


        /// <summary>
        /// Updates the colors and light values of the vertices.
        /// </summary>
        public void UpdateColorScheme(Level level)
        {
            // Vertices flagged IsCustomColored keep their own color; the rest take the design
            // color of the current scheme.
            if (colorScheme < 0)
                return;
            for (int x = 0; x < Vertices.Length; x++)
            {
                if (!VertexProperties[x].IsCustomColored)
                    Vertices[x].Color = level.Design[colorScheme].Color;
            }
        }

        public void UpdateBound()
        {
            Bound = Cube.GetCube(Vertices);
        }

        public LevelPolygon Clone()
        {
            // After the shallow copy, arrays and index lists get fresh instances so edits to the
            // clone leave the source alone; the clone belongs to no mesh, and a layer is cloned
            // and pointed back at the clone.
            LevelPolygon n = (LevelPolygon)this.MemberwiseClone();
            n.Vertices = (Vertex[])Vertices.Clone();
            n.VertexProperties = (LevelVertexProperties[])VertexProperties.Clone();
            n.Indices = new List<int>(Indices);
            n.LineIndices = new List<int>(LineIndices);
            n.MeshGroup = null;
            if (this.IsLayered)
            {
                n.layer = Layer.Clone();
                n.layer.Polygon = n;
            }
            return n;
        }

        public void Render(VertexCacheManager manager, int textureID, bool forced)
        {
            // Hidden or invisible polygons are drawn only when forced.
            if (IsHidden || IsInvisible) { if (!forced) return; }
            manager.Render(Vertices.Length, Indices.Count, Vertices, Indices, IsTwoSided, textureID);
        }

        public void RenderLines(VertexCacheManager manager, Color color, bool forced)
        {
            // Outlines check only IsHidden, so invisible polygons still draw their edges.
            if (IsHidden && !forced) return;
            VertexPositionColor[] vpc = RenderHelp.GetVertexPositionColor(Vertices, color);
            manager.Render(Vertices.Length, LineIndices.Count, vpc, LineIndices, true);
        }

        public void RenderPoints(VertexCacheManager manager, Color color, bool forced)
        {
            if (IsHidden && !forced) return;
            VertexPositionColor[] vpc = RenderHelp.GetVertexPositionColor(Vertices, color);
            manager.Render(Vertices.Length, 0, vpc, LineIndices, false);
        }
    }
}
