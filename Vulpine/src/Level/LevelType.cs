/*
 * Holds a whole level: its polygons, layers, mesh groups, volumes, positions, events and camera
 * data, plus four LevelDesign slots for floor, wall, ceiling and extra that polygons reference by
 * color scheme index. Replacing a design through the named properties recolors every polygon and
 * layer on that scheme. After loading, FixXmlLoad rebuilds object references from serialized flags
 * and indices, and LoadInitialization prunes stale mesh membership and missing textures,
 * renumbering texture indices before refreshing the level bound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Entity;

namespace Vulpine.Level
{
    [Serializable]
    public class CameraSet
    {
        public List<ViewBarrier> Barriers;
        public List<CameraVolume> Volumes;
        public List<CameraPoint> ViewPoints;

        /// <summary>
        /// Starts with empty barrier, volume and view point lists.
        /// </summary>
        public CameraSet()
        {
            Barriers = new List<ViewBarrier>();
            Volumes = new List<CameraVolume>();
            ViewPoints = new List<CameraPoint>();
        }
    }



    [Serializable]
    public class Level
    {
        [ContentSerializerIgnore]
        public LevelDesign[] Design { get { return design; } set { design = value; } }
        /// <summary>
        /// Setting a slot recolors all polygons and layers using it through UpdateScheme; the
        /// getter returns a copy of the struct, so changes must be written back through the setter.
        /// </summary>
        [ContentSerializerIgnore]
        public LevelDesign FloorDesign { get { return design[0]; } set { design[0] = value; UpdateScheme(0); } }
        [ContentSerializerIgnore]
        public LevelDesign WallDesign { get { return design[1]; } set { design[1] = value; UpdateScheme(1); } }
        [ContentSerializerIgnore]
        public LevelDesign CeilingDesign { get { return design[2]; } set { design[2] = value; UpdateScheme(2); } }
        [ContentSerializerIgnore]
        public LevelDesign ExtraDesign { get { return design[3]; } set { design[3] = value; UpdateScheme(3); } }

        [ContentSerializer]
        protected LevelDesign[] design;
        [ContentSerializer]
        protected string fileName;

        public static float SteepPercent = .7f;
        public string Name;

        public List<string> Textures;
        public Cube Bound;
        public List<LevelPolygon> Polygons;
        public List<LevelPolygonLayer> PolygonLayers;
        public List<LevelMesh> MeshGroups;
        public List<PhysicalVolume> PhysicalVolumes;
        public List<LevelRail> PhysicalRails;
        public List<EventVolume> EventVolumes;
        public List<SpawnPosition> SpawnPositions;
        public List<CharacterPosition> CharacterPositions;
        public List<WeaponPosition> WeaponPositions;
        public List<Obstacle> Obstacles;
        public List<LevelPortal> Portals;
        public List<SceneVolume> SceneVolumes;
        public CameraSet CameraSet;
        public List<ActionEvent> ActionEvents;
        public List<CommandRoute> CommandRoutes;


        public Level()
        {
            Textures = new List<string>();
            // Four slots, indexed 0 floor, 1 wall, 2 ceiling, 3 extra, matching ColorScheme
            // values.
            design = new LevelDesign[4];
            Polygons = new List<LevelPolygon>();
            PolygonLayers = new List<LevelPolygonLayer>();
            MeshGroups = new List<LevelMesh>();
            SpawnPositions = new List<SpawnPosition>();
            CharacterPositions = new List<CharacterPosition>();
            WeaponPositions = new List<WeaponPosition>();
            Portals = new List<LevelPortal>();
            PhysicalVolumes = new List<PhysicalVolume>();
            EventVolumes = new List<EventVolume>();
            SceneVolumes = new List<SceneVolume>();
            PhysicalRails = new List<LevelRail>();
            this.CameraSet = new CameraSet();
            ActionEvents = new List<ActionEvent>();
            CommandRoutes = new List<CommandRoute>();
            Obstacles = new List<Obstacle>();
        }


        private void Initialize()
        {

        }

        /// <summary>
        /// Adds a new polygon to the level with the specified amount of vertices.
        /// </summary>
        /// <param name="vertLen">the number of vertices</param>
        /// <returns>The newly generated polygon</returns>
        public LevelPolygon AddPolygon(int vertLen)
        {
            // The new polygon gets scheme 0, the floor design, from its constructor.
            Polygons.Add(new LevelPolygon(vertLen));
            return Polygons[Polygons.Count - 1];
        }

        /// <summary>
        /// Adds a new mesh based on the specified list of polygons.
        /// </summary>
        /// <param name="polys">the list of polygons that make up the mesh</param>
        public void AddMeshGroup(List<LevelPolygon> polys)
        {
            // Each polygon leaves any previous mesh before joining this one, so it is not listed
            // in two meshes; the old mesh stays in MeshGroups even if it empties.
            LevelMesh m = new LevelMesh();
            m.Polygons = new List<LevelPolygon>(polys);

            foreach (LevelPolygon poly in polys)
            {
                if (poly.MeshGroup != null)
                    poly.MeshGroup.Polygons.Remove(poly);
                poly.MeshGroup = m;
            }
            MeshGroups.Add(m);
        }

		/// <summary>
		/// Updates the level design of all mesh polygons in a set.
		/// </summary>
		/// <param name="set">0 for floors, 1 for walls, 2 for ceilings</param>
        public void UpdateScheme(int set)
        {
            // Only members whose ColorScheme equals set are touched; polygons with custom scheme
            // -1 never match.
            foreach (LevelPolygon p in Polygons)
                if (p.ColorScheme == set)
                    p.UpdateColorScheme(this);
            foreach (LevelPolygonLayer p in PolygonLayers)
                if (p.ColorScheme == set)
                    p.UpdateColorScheme(this);
        }

        public string GetTextureName(int texID)
        {
            // Out-of-range IDs, including negative ones, yield null instead of throwing.
            if (texID > -1 && texID < Textures.Count)
                return Textures[texID];
            return null;
        }

        public string GetTextureName(LevelPolygon poly)
        {
            return GetTextureName(poly.GetTextureID(this));
        }

        /// <summary>
        /// Updates the axis-aligned bounding cube of the level.
        /// </summary>
        public void RefreshBound() { Bound = GetBound(false); }

        /// <summary>
        /// Gets the minimum axis-aligned cube containing all vertices of all collidable polygons of the level.
        /// </summary>
        public Cube GetBoundCollidable()
        {
            // Passive and hidden polygons are skipped; the first remaining polygon's cube seeds
            // the result and the rest are merged. With no such polygon the stored Bound is
            // returned unchanged.
            bool init = false;
            Cube c = new Cube();
            Cube c2;

            foreach (LevelPolygon p in Polygons)
            {
                if (p.IsPassive || p.IsHidden)
                    continue;
                c2 = Cube.GetCube(p.Vertices);
                if (init) { c.Union(c2); }
                else { init = true; c = c2; }
            }
            if (!init) return Bound; return c;
        }

        /// <summary>
        /// Returns the minimum axis-aligned cube containing all vertices in the level.
        /// </summary>
        /// <param name="invisibleOnly">If a bound should only be generated for invisible polygons.</param>
        public Cube GetBound(bool invisibleOnly)
        {
            bool init = false;
            Cube c = new Cube();
            Cube c2;

            foreach (LevelPolygon p in Polygons)
            {
                // With invisibleOnly false every polygon counts; with true only IsInvisible ones
                // do, falling back to the stored Bound if none exist.
                if ((invisibleOnly && !p.IsInvisible))
                    continue;
                c2 = Cube.GetCube(p.Vertices);
                if (init) { c.Union(c2); }
                else { init = true; c = c2; }
            }
            if (!init) return Bound; return c;
        }

        /// <summary>
        /// Collects the total number of vertices from all members.
        /// </summary>
        public int GetVertexCount()
        {
            int x = 0;
            foreach (LevelPolygon p in Polygons)
                x += p.Vertices.Length;
            return x;
        }

        public void RemovePolygonLayer(LevelPolygon poly)
        {
            // Unlinks both sides: the layer leaves the level list and the polygon loses its
            // reference, so IsLayered becomes false.
            PolygonLayers.Remove(poly.Layer);
            poly.layer = null;
        }

        public void RemovePolygon(LevelPolygon poly)
        {
            if (poly.IsLayered)
                RemovePolygonLayer(poly);
            Polygons.Remove(poly);
        }

        public void RemoveMeshGroup(LevelMesh mesh)
        {
            // Member polygons are removed from the level only when the mesh is registered here;
            // the mesh is then dropped from MeshGroups either way.
            if (MeshGroups.Contains(mesh))
            {
                for (int x = mesh.Polygons.Count - 1; x > -1; x--)
                    RemovePolygon(mesh.Polygons[x]);
            }
            MeshGroups.Remove(mesh);
        }

        public void Normalize()
        {
            foreach (LevelPolygon p in Polygons)
                p.Normalize();
            // Layers copy normals from their parent polygon by index instead of computing their
            // own, so polygons must be normalized first.
            foreach (LevelPolygonLayer p in PolygonLayers)
            {
                for (int x = 0; x < p.Vertices.Length; x++)
                    p.Vertices[x].Normal = p.Polygon.Vertices[x].Normal;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares every list and the design array with this level.
        /// </summary>
        public Level GetMemberwiseClone() { return (Level)MemberwiseClone(); }

        public void FixXmlLoad()
        {
            // HidingPosition is cleared, then restored from HidingPositionX unless the
            // IsHidingPositionNull flag says there was none.
            foreach (CharacterPosition p in CharacterPositions)
            {
                p.HidingPosition = null;
                if (!p.IsHidingPositionNull)
                    p.HidingPosition = p.HidingPositionX;
            }
            foreach (ActionEvent p in ActionEvents)
            {
                // A negative XnbAssignedPositionIndex means no assigned position; otherwise it
                // indexes CharacterPositions, which must already be loaded.
                p.AssignedPosition = null;
                if (p.XnbAssignedPositionIndex >= 0)
                    p.AssignedPosition = CharacterPositions[p.XnbAssignedPositionIndex];
            }
        }

        /// <summary>
        /// textureList holds the names of the textures available; any level texture name not in it
        /// is dropped.
        /// </summary>
        public void LoadInitialization(SortedList<string, TextureImage> textureList)
        {
            // Mesh group setup //
	        for (int x = 0; x < MeshGroups.Count; x++)
            {
                for (int y = 0; y < MeshGroups[x].Polygons.Count; y++)
                {
                    // Polygons no longer in the level are unlinked and removed; y is decremented
                    // so the element that shifts into slot y is checked too.
                    if (!Polygons.Contains(MeshGroups[x].Polygons[y]))
                    {
                        MeshGroups[x].Polygons[y].MeshGroup = null;
                        MeshGroups[x].Polygons.RemoveAt(y--);
                    }
                }
                // A mesh left with fewer than two polygons is dissolved, freeing its remaining
                // polygon, and x is decremented for the same reason.
                if (MeshGroups[x].Polygons.Count < 2)
                {
                    foreach (LevelPolygon poly in MeshGroups[x].Polygons)
                        poly.MeshGroup = null;
                    MeshGroups.RemoveAt(x--);
                }
            }

            if (Textures == null)
                Textures = new List<string>();

            // Texture unloading //
            for (int x = 0; x < Textures.Count; x++)
            {
                string tex = Textures[x];
                // Removing a texture shifts later names down by one, so every stored ID at or
                // above x drops by one, clamped at 0. With textures a, b, c and b missing at x =
                // 1, IDs 1 and 2 become 0 and 1. Obstacle meshes, polygons, layers and design
                // slots are all renumbered, then x is decremented to recheck the new occupant of
                // slot x.
                if (tex == null || !textureList.ContainsKey(tex))
                {
                    Textures.Remove(tex);
                    foreach (Obstacle o in Obstacles)
                    {
                        foreach (LevelPolygon p in o.Mesh.Polygons)
                        {
                            if (p.textureID >= x)
                                p.textureID = (byte)Math.Max(0, p.CustomTextureID - 1);
                        }
                    }
                    foreach (LevelPolygon p in Polygons)
                    {
                        if (p.textureID >= x)
                            p.textureID = (byte)Math.Max(0, p.CustomTextureID - 1);
                    }
                    foreach (LevelPolygonLayer p in PolygonLayers)
                    {
                        if (p.textureID >= x)
                            p.textureID = (byte)Math.Max(0, p.CustomTextureID - 1);
                    }
                    for (int y = 0; y < Design.Length; y++)
                    {
                        if (Design[y].TextureID >= x)
                            Design[y].TextureID = Math.Max(0, Design[y].TextureID - 1);
                    }

                    x--;
                }
            }

            // The bound is recomputed over all polygons once the cleanup is done.
            RefreshBound();
        }


        /// <summary>
        /// Returns the destination associated with the given name, or null if there is no such destination.
        /// </summary>
        /// <param name="name">the destination name</param>
        /// <returns>The destination</returns>
        public Vector3? FindDestination(string name)
        {
            // A matching name wins; an empty, null or unmatched name falls back to the first spawn
            // position, and null is returned only when there are none.
            if (!string.IsNullOrEmpty(name))
            {
                foreach(SpawnPosition pos in SpawnPositions)
                {
                    if (pos.Name == name)
                        return pos.Position;
                }
            }
            if (SpawnPositions.Count > 0)
                return SpawnPositions[0].Position;
            return null;
        }
    }
}
