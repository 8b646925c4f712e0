/*
 * Defines the kinds of level volume, LevelObject subclasses that are mostly placed by a Cube
 * assigned to Bound, plus helpers for level geometry. The subclasses add a type, flags or data
 * such as a view barrier, a portal destination or an action event routine, and fields marked
 * ContentSerializerIgnore are left out of content serialization. ViewVolume tests containment
 * against both its Bound and a closed barrier strip that FromBound can build from a cube.
 * LevelUtility chooses a texture projection axis from a normal, fills texture coordinates,
 * rescales polygons and meshes from one bound to another, builds quads and circles, and
 * deep-copies polygon lists while rebuilding the mesh groups the copies belong to.
 */
namespace Vulpine.Level
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// Represents a level volume
    /// </summary>
    [Serializable]
    public class LevelVolume : LevelObject
    {
        /// <summary>
        /// Default level volume constructor
        /// </summary>
        public LevelVolume()
            : base()
        {
        }
    }
    /// <summary>
    /// Represents a physical level volume
    /// </summary>
    [Serializable]
    public class PhysicalVolume : LevelVolume
    {
        public PhysicalVolumeType Type;

        /// <summary>
        /// Initialize physical level volume
        /// </summary>
        /// <param name="boundingBox">The physical cube</param>
        /// <param name="volumeType">Type of physical volume (liquid or solid)</param>
        public PhysicalVolume(Cube boundingBox, PhysicalVolumeType volumeType)
            : base()
        {
            Bound = boundingBox;
            Type = volumeType;
        }
        /// <summary>
        /// The parameterless form uses an empty Cube and defaults the type to Water.
        /// </summary>
        public PhysicalVolume()
            : this(new Cube(), PhysicalVolumeType.Water)
        {
        }
    }

    [Serializable]
    public class EventVolume : LevelVolume
    {
        public EventVolumeType Type;
        public bool IsDisabled;
        public bool IsActivated;

        /// <summary>
        /// Initialize event level volume
        /// </summary>
        /// <param name="creationCube">The event volume</param>
        /// <param name="volumeType">Type of event volume</param>
        public EventVolume(Cube creationCube, EventVolumeType volumeType)
            : base()
        {
            Bound = creationCube;
            Type = volumeType;
        }

        /// <summary>
        /// The parameterless form uses an empty Cube and defaults the type to EnemyBarrier.
        /// </summary>
        public EventVolume()
            : this(new Cube(), EventVolumeType.EnemyBarrier)
        {
        }

        /// <summary>
        /// Clears IsActivated along with setting IsDisabled, so the volume is not left marked
        /// active once disabled.
        /// </summary>
        public void Disable()
        {
            IsActivated = false;
            IsDisabled = true;
        }
    }

    [Serializable]
    public class SceneVolume : LevelVolume
    {
        public SceneVolumeType Type;

        /// <summary>
        /// Initialize scene level volume
        /// </summary>
        public SceneVolume()
            : base()
        {
        }
    }

    [Serializable]
    public class CameraVolume : LevelVolume
    {
        /// <summary>
        /// The top of the camera volume is open
        /// </summary>
        public bool IsTopOpen;
        /// <summary>
        /// The bottom of the camera volume is open
        /// </summary>
        public bool IsBottomOpen;

        /// <summary>
        /// Initialize camera level volume
        /// </summary>
        public CameraVolume(Cube boundingBox) 
            : base()
        {
            Bound = boundingBox;
        }
        public CameraVolume()
            : base()
        {
        }
    }

    [Serializable]
    public class ViewVolume : LevelVolume
    {
        public ViewBarrier Barrier;
        /// <summary>
        /// ViewPoints is skipped by the content serializer and is not created in the constructor,
        /// so it stays null until assigned elsewhere.
        /// </summary>
        [ContentSerializerIgnore]
        public List<CameraPoint> ViewPoints;

        public ViewVolume()
            : base()
        {
            Barrier = new ViewBarrier();
        }

        /// <summary>
        /// Both tests must pass: the point lies inside the Bound cube and MathGeo.InsideLineStrip
        /// accepts it against the barrier points.
        /// </summary>
        public bool Contains(Vector3 v)
        {
            return Bound.Contains(v) && MathGeo.InsideLineStrip(Barrier.ToArray(), v);
        }

        /// <summary>
        /// Reuses the passed volume, or creates one when it is null and writes it back through the
        /// ref, then replaces the barrier with the four corners of bound whose middle GetCorner
        /// flag is false and sets Bound to that cube.
        /// </summary>
        public static ViewVolume FromBound(ref ViewVolume newVolume, Cube bound)
        {
            if (newVolume == null)
            {
                newVolume = new ViewVolume();
            }
            newVolume.Barrier.Points.Clear();
            newVolume.Barrier.Points.Capacity = 5;
            newVolume.Barrier.Points.Add(new ViewBarrierPoint(bound.GetCorner(false, false, false)));
            newVolume.Barrier.Points.Add(new ViewBarrierPoint(bound.GetCorner(true, false, false)));
            newVolume.Barrier.Points.Add(new ViewBarrierPoint(bound.GetCorner(true, false, true)));
            newVolume.Barrier.Points.Add(new ViewBarrierPoint(bound.GetCorner(false, false, true)));
            // Repeating the first point closes the strip, so four corners give five points,
            // matching the capacity set above.
            newVolume.Barrier.Points.Add(newVolume.Barrier.Points[0]);
            newVolume.Bound = bound;
            return newVolume;
        }
        public static ViewVolume FromBound(Cube bound)
        {
            ViewVolume volume = new ViewVolume();
            return FromBound(ref volume, bound);
        }
    }

    /// <summary>
    /// Represents a portal to a different level for level traversal
    /// </summary>
    [Serializable]
    public class LevelPortal : LevelVolume
    {
        /// <summary>
        /// The destination to load as a string that corresponds to a file
        /// </summary>
        public string Destination;

        /// <summary>
        /// Optional lets content files omit DestinationPosition and still load.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string DestinationPosition;

        public LevelPortal(Cube cube)
            : base()
        {
            Bound = cube;
        }
        /// <summary>
        /// The private parameterless constructor leaves Bound unset, so code outside the class has
        /// to supply a Cube.
        /// </summary>
        private LevelPortal() : base()
        {
        }
    }

    /// <summary>
    /// Action event routine
    /// </summary>
    public class ActionEventRoutine
    {
        /// <summary>
        /// The assigned character
        /// </summary>
        public Vulpine.Character.Character AssignedCharacter;
        /// <summary>
        /// The assigned obstacle - usually a Bot
        /// </summary>
        public Vulpine.Entity.Obstacle AssignedObstacle;
        /// <summary>
        /// Action event completion routine
        /// </summary>
        public List<CommandRoute> CommandRoutes;

        public ActionEventRoutine()
            : base()
        {
            // CommandRoutes starts as an empty list, so routes can be added without a null check.
            CommandRoutes = new List<CommandRoute>();
        }
    }
    [Serializable]
    public class ActionEvent : LevelVolume
    {
        public ActionEventType Type;
        public ActionEventResponse Response;
        
        /// <summary>
        /// Assigned opponent character for an action event
        /// </summary>
        [ContentSerializerIgnore]
        public CharacterPosition AssignedPosition;

        /// <summary>
        /// Leaves Routine null; only the public constructor creates one.
        /// </summary>
        private ActionEvent()
            : base()
        {
        }

        public ActionEvent(Cube volume, ActionEventType type, ActionEventResponse response)
            : this()
        {
            Response = response;
            Type = type;
            Bound = volume;
            // Each action event gets its own empty routine; because Routine is ignored by the
            // content serializer, it is never loaded from content.
            Routine = new ActionEventRoutine();
        }
		public bool IsDisabled;

        /// <summary>
        /// Indicate which character entity to assign to the action event
        /// when the character enters this action event volume
        /// </summary>
        public int XnbAssignedPositionIndex = -1;
        /// <summary>
        /// Performance routine of an Action Event
        /// </summary>
        [ContentSerializerIgnore]
        public ActionEventRoutine Routine;
    }

    public static class LevelUtility
    {
        /// <summary>
        /// Chooses a planar projection from the components of Data.Positive(normal): 0 when Y
        /// exceeds Level.SteepPercent, otherwise 2 when X is larger than Z and 1 when it is not, so
        /// a tie between X and Z gives 1. For example, (0.3, 0.1, 0.9) with Y under the threshold
        /// gives 1.
        /// </summary>
        public static int GetAxis(Vector3 normal)
        {
            Vector3 absNormal = Data.Positive(normal);
            if (absNormal.Y > Level.SteepPercent)
            {
                return 0;
            }
            else if (absNormal.X > absNormal.Z)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Expresses each vertex as a fraction of texCube on the plane chosen by GetAxis: axis 1
        /// maps X and Y, axis 2 maps Z and Y, and any other value maps X and Z. V is negated and
        /// measured from Top for the vertical mappings. With Left 0 and Width 10, a vertex at X 5
        /// gets U 0.5.
        /// </summary>
        public static void SetTextureCoordinates(Vertex[] vert, int axis, Cube texCube)
        {
            for (int i = 0; i < vert.Length; i++)
            {
                if (axis == 1)
                {
                    vert[i].TextureCoordinate.X = (vert[i].Position.X - texCube.Left) / (texCube.Width);
                    vert[i].TextureCoordinate.Y = -(vert[i].Position.Y - texCube.Top) / (texCube.Height);
                }
                else if (axis == 2)
                {
                    vert[i].TextureCoordinate.X = (vert[i].Position.Z - texCube.Far) / (texCube.Length);
                    vert[i].TextureCoordinate.Y = -((vert[i].Position.Y - texCube.Top) / (texCube.Height));
                }
                else
                {
                    vert[i].TextureCoordinate.X = (vert[i].Position.X - texCube.Left) / (texCube.Width);
                    vert[i].TextureCoordinate.Y = (vert[i].Position.Z - texCube.Near) / (texCube.Length);
                }
            }
        }

        /// <summary>
        /// The offset of pos from the original Position, made relative to the original Size by
        /// Data.Percentage, is scaled by the new Size and added to the new Position.
        /// </summary>
        public static Vector3 GetScaledVertexToBound(Vector3 pos, Cube newBound, Cube originalBound)
        {
            return newBound.Position + newBound.Size * Data.Percentage(pos - originalBound.Position, originalBound.Size);
        }
        /// <summary>
        /// Reads from originalPoly and writes into poly at the same index, so both may be the same
        /// polygon; originalPoly needs at least as many vertices as poly.
        /// </summary>
        public static void ScalePolygonToBound(LevelPolygon poly, Cube newBound, LevelPolygon originalPoly, Cube originalBound)
        {
            for (int i = 0; i < poly.Vertices.Length; i++)
            {
                poly.Vertices[i].Position = GetScaledVertexToBound(originalPoly.Vertices[i].Position, newBound, originalBound);
            }
        }

        public static void ScaleMeshToBound(LevelMesh mesh, Cube newBound)
        {
            // The source bound is taken once, before any polygon moves, so every polygon is scaled
            // against the same original bound.
            Cube sourceBound = mesh.GetBound();
            foreach (LevelPolygon poly in mesh.Polygons)
            {
                ScalePolygonToBound(poly, newBound, poly, sourceBound);
            }
        }

        public static LevelPolygon CreateQuad(Vector3 pos, float width, float height,
            Vector3 up, Vector3 right)
        {
            // Halving makes pos the centre: width 4 and height 2 at the origin, with right along X
            // and up along Y, give (-2,-1), (-2,1), (2,1), (2,-1), up the left edge and down the
            // right.
            width = width / 2;
            height = height / 2;
            LevelPolygon poly = new LevelPolygon(4);
            poly.Vertices[0].Position = pos - right * width - up * height;
            poly.Vertices[1].Position = pos - right * width + up * height;
            poly.Vertices[2].Position = pos + right * width + up * height;
            poly.Vertices[3].Position = pos + right * width - up * height;
            return poly;
        }

        public static Vector3[] CreateCircle(Vector3 pos, float radius, Vector3 dir, int divisions)
        {
            // One extra point is made so the last, at angle 2π, repeats the first and closes the
            // loop: 4 divisions give points at 0, 90, 180, 270 and 360 degrees.
            Vector3[] circleVerts = new Vector3[divisions + 1];
            float stride = MathHelper.TwoPi / divisions;
            Vector3 arbVector;
            Vector3 right;
            // The helper axis is Z when dir leans more toward X and X otherwise, so it is never
            // parallel to a non-zero dir and the cross products below do not collapse to zero.
            if (Data.Positive(dir.X) > Data.Positive(dir.Z))
            {
                arbVector = (dir.X>0 ? Vector3.Backward : Vector3.Forward);
            }
            else
            {
                arbVector = (dir.Z > 0 ? Vector3.Left : Vector3.Right);
            }
            right = Vector3.Cross(arbVector, dir);
            right = Data.Normalize(right);
            // right is unit length and perpendicular to dir, so this vector's length equals dir's;
            // the circle has the given radius in every direction only when dir has unit length.
            arbVector = Vector3.Cross(right, dir);
            float radians;
            float rt;
            float fw;
            for (int i = 0; i < circleVerts.Length; i++)
            {
                radians = stride * i;
                rt = (float)Math.Sin(radians);
                fw = (float)Math.Cos(radians);
                // At angle 0 the point is pos + right * radius, and later points turn toward
                // arbVector.
                circleVerts[i] = pos + (rt * arbVector + fw * right) * radius;
            }
            return circleVerts;
        }

        public static List<LevelPolygon> ClonePolygon(List<LevelPolygon> polygons)
        {
            // Pre-sized with nulls so each clone can be written at the same index as its source.
            List<LevelPolygon> cloned = new List<LevelPolygon>(new LevelPolygon[polygons.Count]);
            for (int i = 0; i < polygons.Count; i++)
            {
                cloned[i] = polygons[i].Clone();
            }
            List<LevelMesh> meshClone = new List<LevelMesh>();
            LevelMesh m;
            foreach (LevelPolygon source in polygons)
            {
                // New meshes list only those polygons of a source group that are in the input, so
                // group members outside the copy are not carried along.
                if (source.MeshGroup != null && !meshClone.Contains(source.MeshGroup))
                {
                    m = new LevelMesh();
                    m.Polygons = new List<LevelPolygon>(source.MeshGroup.Polygons.Count);
                    foreach (LevelPolygon p in source.MeshGroup.Polygons)
                    {
                        if (polygons.Contains(p))
                        {
                            m.Polygons.Add(p);
                        }
                    }
                    meshClone.Add(m);
                }
            }
            int id;
            foreach (LevelMesh mesh in meshClone)
            {
                for (int i = 0; i < mesh.Polygons.Count; i++)
                {
                    // Source polygons in each new mesh are swapped for their clones by their index
                    // in the input, and each clone is pointed at that mesh.
                    id = polygons.IndexOf(mesh.Polygons[i]);
                    if (id >= 0)
                    {
                        mesh.Polygons[i] = cloned[id];
                        cloned[id].MeshGroup = mesh;
                    }
                }
            }
            foreach (LevelMesh mesh in meshClone)
            {
                // A rebuilt mesh with fewer than two polygons is dropped as a group by clearing
                // its polygons' MeshGroup.
                if (mesh.Polygons.Count < 2)
                {
                    foreach (LevelPolygon p in mesh.Polygons)
                    {
                        p.MeshGroup = null;
                    }
                }
            }
            return cloned;
        }
        
        public static LevelMesh CloneMesh(LevelMesh mesh)
        {
            // MemberClone supplies the copy of the mesh itself; its polygon list is then replaced
            // by deep copies.
            LevelMesh cloned = mesh.MemberClone();
            cloned.Polygons = ClonePolygon(mesh.Polygons);
            // Every copied polygon is attached to the cloned mesh, overriding whatever group
            // ClonePolygon gave it, including any it cleared.
            foreach (LevelPolygon poly in cloned.Polygons)
            {
                poly.MeshGroup = cloned;
            }
            return cloned;
        }
    }
}
