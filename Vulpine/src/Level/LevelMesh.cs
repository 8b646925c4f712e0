/*
 * Groups level polygons into one mesh that can be selected, moved and bounded as a unit,
 * optionally attached to an entity through Parent. Membership is kept in both directions: the mesh
 * lists its polygons and each polygon points back through MeshGroup, and AddPolygon takes a
 * polygon out of its previous mesh before linking it here.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Entity;
using Vulpine.Graphics;

namespace Vulpine.Level
{
    /// <summary>
    /// Class containing a list of polygons, which are joined together to form a non-grid mesh.
    /// </summary>
    [Serializable]
    public class LevelMesh : LevelObject
    {
        [ContentSerializer(SharedResource = true)]
        public object Parent;
        public List<LevelPolygon> Polygons;

        [ContentSerializerIgnore]
        public bool IsCollisionDisabled;

        public LevelMesh() { Polygons = new List<LevelPolygon>(); }


        /// Mesh Methods ///

        public void SetSelection(bool value)
        {
            foreach (LevelPolygon poly in Polygons)
                poly.SetSelection(value);
        }

        public void Translate(Vector3 v)
        {
            foreach (LevelPolygon poly in Polygons)
                poly.Translate(v);
        }

        /// <summary>
        /// Parent must be an EntityBase when set; otherwise the as-cast yields null and reading
        /// Matrix throws.
        /// </summary>
        public Matrix GetParentMatrix()
        {
            if (Parent != null)
                return (Parent as EntityBase).Matrix;
            else
                return Matrix.Identity;
        }

        /// <summary>
        /// The first vertex seeds the cube with Collapse and every later vertex widens it with
        /// Union; an empty mesh gives a default Cube.
        /// </summary>
        public Cube GetBound()
        {
            if (Polygons.Count == 0)
                return new Cube();
            bool init = true;
            Cube c = new Cube();
            foreach (LevelPolygon poly in Polygons)
            {
                for (int x = 0; x < poly.Vertices.Length; x++)
                {
                    if (init)
                    {
                        c.Collapse(poly.Vertices[x].Position);
                        init = false;
                    }
                    else
                        c.Union(poly.Vertices[x].Position);
                }
            }
            return c;
        }

        public void AddPolygon(LevelPolygon poly)
        {
            Polygons.Add(poly);

            if (poly.MeshGroup != null)
                poly.MeshGroup.Polygons.Remove(poly);
            poly.MeshGroup = this;
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the same Polygons list and
        /// Parent.
        /// </summary>
        internal LevelMesh MemberClone() { return (LevelMesh)MemberwiseClone(); }
    }
}
