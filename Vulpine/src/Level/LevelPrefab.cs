/*
 * Reusable group of texture names, polygons and polygon layers. It can report the box that
 * encloses all polygon vertices.
 */
using System;
using System.Collections.Generic;

namespace Vulpine.Level
{
    [Serializable()]
    public class LevelPrefab
    {
        public List<string> Textures;

        public List<LevelPolygon> Polygons;
        public List<LevelPolygonLayer> PolygonLayers;

        public LevelPrefab()
        {
            Polygons = new List<LevelPolygon>();
            PolygonLayers = new List<LevelPolygonLayer>();
        }

        /// <summary>
        /// Seeds the bound from the first polygon's vertices, then unions in every polygon. With no
        /// polygons it returns new Cube().
        /// </summary>
        public Cube GetBound()
        {
            Cube bound = 
                Polygons.Count > 0
                ? Cube.GetCube(Polygons[0].Vertices)
                : new Cube();

            foreach (LevelPolygon polygon in Polygons)
            {
                bound.Union(Cube.GetCube(polygon.Vertices));
            }
            return bound;
        }
    }
}
