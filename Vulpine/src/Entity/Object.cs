/*
 * Entity types for objects in a level. EntityBase holds position, velocity and orientation angles
 * with wrapping rules; Entity adds a collision box kept relative to Position, flags read from a
 * CollisionPack and links to a holding Character. Weapon builds a flat quad mesh and a tree of
 * attachments through Parent and Attachments: UpdateMatrix rebuilds each attachment's matrix from
 * its parent's and merges the bounds, and UpdateChain swings chain links toward hanging angles.
 * SpecialEffect takes a weapon's mesh, texture and drawn matrix at one moment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using Vulpine.Level;
using Vulpine.Character;

namespace Vulpine.Entity
{
    [Serializable]
    public class SpecialEffect
    {
        float alpha = 1;
        /// <summary>
        /// Values below 0 are stored as 0; there is no upper limit.
        /// </summary>
        public float Alpha { get { return alpha; }
            set { if (alpha != value) { alpha = value; if (alpha < 0)
                        alpha = 0; } } }
        public Matrix Matrix;
        public string TextureName;
        public LevelMesh Mesh;
        public bool IsFlatEffect = true;
        /// <summary>
        /// Uses the mesh from LevelUtility.CloneMesh and bakes the weapon's DrawOffset into the
        /// stored matrix as a translation.
        /// </summary>
        public SpecialEffect(Weapon weapon)
        {
            Mesh = LevelUtility.CloneMesh(weapon.Mesh);
            TextureName = weapon.TextureName;
            Matrix = weapon.Matrix * Matrix.CreateTranslation(weapon.DrawOffset);
            IsFlatEffect = weapon.IsFlatEntity;
        }
    }
    [Serializable]
    public class WeaponStatusPack
    {
        public float Power;
        public float Weight;
    }
    [Serializable]
    public class EntityBase
    {
        public string Name;
        float pitch, yaw, roll;
        Matrix matrix;
        [ContentSerializerIgnore]
        public Vector3 Position;
        [ContentSerializerIgnore]
        public Vector3 Velocity;
        [ContentSerializerIgnore]
        public float X { get { return Position.X; } set { Position.X = value; } }
        [ContentSerializerIgnore]
        public float Y { get { return Position.Y; } set { Position.Y = value; } }
        [ContentSerializerIgnore]
        public float Z { get { return Position.Z; } set { Position.Z = value; } }
        [ContentSerializerIgnore]
        public Matrix Matrix { get { return matrix; } set { matrix = value; } }
        [ContentSerializerIgnore]
        public float Pitch
        {
            get { return pitch; }
            // Brings negatives up by whole turns, then snaps: below 180 becomes 0, 180 up to 310
            // becomes 325, and 310 or more is kept. So -30 stays 330, -100 becomes 325 and 90
            // becomes 0; values over 360 are not wrapped.
            set
            {
                while (value < 0)
                    value += 360;
                if (value < 180)
                    pitch = 0;
                else if (value < 310)
                    pitch = 325;
                else pitch = value;
            }
        }
        [ContentSerializerIgnore]
        public float Roll
        {
            get { return roll; }
            // Wrapped into 0 to 360 inclusive, the same way as Data.GetLockedDegree.
            set
            {
                while (value < 0)
                    value += 360;
                while (value > 360)
                    value -= 360;
                roll = value;
            }
        }
        [ContentSerializerIgnore]
        public float Yaw { get { return yaw; } set { yaw = value; } }
        public float RollRadians { get { return MathHelper.ToRadians(Roll); } }
        public float YawRadians { get { return MathHelper.ToRadians(Yaw); } }
        public float PitchRadians { get { return MathHelper.ToRadians(Pitch); } }
    }
    [Serializable]
    public class Entity : EntityBase
    {
        [ContentSerializerIgnore]
        public Scene Scene;
        [ContentSerializerIgnore]
        public Vector3 DrawOffset;
        [ContentSerializerIgnore]
        public Vector3 TrueVelocity;
        /// <summary>
        /// Shifted by DrawOffset for drawing while Position stays unchanged.
        /// </summary>
        public Vector3 PositionDrawn { get { return Position + DrawOffset; } }
        /// <summary>
        /// Stored relative to Position; Bound gives world coordinates.
        /// </summary>
        [ContentSerializerIgnore]
        public Cube bound;
        public Vector3 VelocityHorizontal { get { return new Vector3(
            Velocity.X, 0, Velocity.Z); } }
        [ContentSerializerIgnore]
        public CollisionPack CollidePack;
        [ContentSerializerIgnore]
        public Cube Bound
        {
            // Adds Position when read and subtracts it when written, so the box follows the entity
            // when Position changes later.
            get {
                Cube c = bound;
                c.Position += Position;
                return c; }
            set { value.Position -= Position; bound = value; }
        }
        public Cube BoundDrawn
        {
            get
            {
                Cube c = bound;
                c.Position += PositionDrawn;
                return c;
            }
        }
        [ContentSerializerIgnore]
        public bool IsThrown;
        /// <summary>
        /// These read CollidePack, which must be assigned first; Weapon does this in Initialize.
        /// </summary>
        public bool OnGround { get { return CollidePack.OnGround; } }
        public bool InAir { get { return !CollidePack.OnGround; } }
        [ContentSerializerIgnore]
        public bool IsLatched;
        public bool InWater { get { return CollidePack.InWater; } }
        public bool HitGround { get { return CollidePack.HitGround; } }
        public bool HitAir { get { return CollidePack.HitAir; } }
        public int ElapsedAirTime { get { return CollidePack.ElapsedAirTime; } }
        public int ElapsedGroundTime { get { return CollidePack.ElapsedGroundTime; } }
        [ContentSerializerIgnore]
        public Character.Character LatestHolder;
        [ContentSerializerIgnore]
        public Character.Character Holder;
        public bool IsHeld { get { return Holder != null; } }
        public Matrix GetMatrixDrawn()
        {
            return Matrix * Matrix.CreateTranslation(DrawOffset);
        }
        /// <summary>
        /// Links both ways: the entity records Holder and LatestHolder, and the character gets this
        /// entity as HoldingObject together with the carrying flag.
        /// </summary>
        public void AssignTo(Character.Character ent, bool carrying)
        {
            Holder = ent;
            LatestHolder = ent;
            ent.HoldingObject = this;
            ent.IsCarrying = carrying;
        }
        public void ReleaseFromHolder()
        {
            // Clears the character's HoldingObject and takes over its TrueVelocity only while the
            // character still points here; Holder is cleared either way, and LatestHolder keeps
            // the last character.
            if (Holder != null && Holder.HoldingObject == (object)this)
            {
                Velocity = Holder.TrueVelocity;
                Holder.HoldingObject = null;
            }
            Holder = null;
        }
    }
    [Serializable]
    public class Weapon : Entity
    {
        public string TextureName;
        public ObjectSound Sound = ObjectSound.Twig;
        public LevelMesh Mesh;
        public Vector3 LinkingOffset = new Vector3();
        public float Torque;
        public ObjectStatusPack Status;
        public bool Flipped, HasGeometry;
        public Weapon Parent;
        public bool IsFlatEntity = true;
        public bool IsClashable = true;
        public List<Character.Character> AttackedPlayers = new List<Character.Character>();
        private List<Weapon> children = new List<Weapon>();
        private List<Weapon> endAttachments = new List<Weapon>();
        public float AttachmentBottom;
        private Weapon() { }
        /// <summary>
        /// Builds a width by height quad centered on the origin in the X-Y plane, facing Forward
        /// and two-sided, with V running from 1 on the bottom edge to 0 on the top.
        /// </summary>
        public Weapon(float width, float height, bool isClashable)
        {
            float w = width / 2f;
            float h = height / 2f;
            Mesh = new LevelMesh();
            Mesh.Parent = this;
            LevelPolygon poly = new LevelPolygon(4);
            poly.Vertices[0] = new Vertex(new Vector3(-w, -h, 0), Vector3.Forward, new Vector2(0, 1));
            poly.Vertices[1] = new Vertex(new Vector3(w, -h, 0), Vector3.Forward, new Vector2(1, 1));
            poly.Vertices[2] = new Vertex(new Vector3(w, h, 0), Vector3.Forward, new Vector2(1, 0));
            poly.Vertices[3] = new Vertex(new Vector3(-w, h, 0), Vector3.Forward, new Vector2(0, 0));
            poly.IsTwoSided = true;
            Mesh.AddPolygon(poly);
            Matrix = Matrix.Identity;
            Initialize();
            IsClashable = isClashable;
        }
        public void Initialize()
        {
            CollidePack = new CollisionPack(this);
        }
        public List<Weapon> Attachments
        {
            get { return children; }
        }
        /// <summary>
        /// Depth-first with each parent before its descendants, which UpdateMatrix needs, since
        /// each attachment's matrix is built from its Parent's. The local list hides the field.
        /// </summary>
        public List<Weapon> GetAllChildren()
        {
            List<Weapon> children = new List<Weapon>();
            foreach (var i in this.children)
            {
                children.Add(i);
                children.AddRange(i.GetAllChildren());
            }
            return children;
        }

        public void ClearAttacks()
        {
            AttackedPlayers.Clear();
        }
        public Cube GetWorldBound()
        {
            // Uses only the mesh bound's size, not its offset or the matrix translation: half
            // extents are laid along the matrix's Up, Right and Backward axes, and the box
            // spanning that corner and its mirror is centered on Position.
            Cube cube = Mesh.GetBound();
            Vector3 heightPos = Matrix.Up * cube.Height / 2f;
            Vector3 widthPos = Matrix.Right * cube.Width / 2f;
            Vector3 lengthPos = Matrix.Backward * cube.Length / 2f;
            Vector3 boundPos = heightPos + widthPos + lengthPos;
            Cube bound = new Cube();
            bound.Union(boundPos);
            bound.Union(-boundPos);
            bound.Position += Position;
            return bound;
        }

        public void UpdateMatrix()
        {
            Cube cube = GetWorldBound();
            foreach (Weapon attachment in GetAllChildren())
            {
                // Rotates by the attachment's Roll around Z about its LinkingOffset pivot, then
                // applies the parent's matrix, already updated earlier in this loop.
                attachment.Matrix = Matrix.CreateTranslation(-attachment.LinkingOffset) *
                    Matrix.CreateRotationZ(attachment.RollRadians) *
                    Matrix.CreateTranslation(attachment.LinkingOffset) *
                    attachment.Parent.Matrix;
                attachment.Bound = attachment.GetWorldBound();
                cube.Union(attachment.Bound);
            }
            // The root box grows to hold every attachment's box and is stored through the Bound
            // setter, relative to Position.
            Bound = cube;
        }

        public void UpdateChains(float delta)
        {
            foreach (Weapon attachment in endAttachments)
            {
                attachment.UpdateChain(delta);
            }
        }
        /// <summary>
        /// Each link's Roll is relative to the links above it, so accumulateRoll is subtracted from
        /// the angle each link aims for, which is based on the top weapon's roll in dir.
        /// </summary>
        void UpdateChain(float delta)
        {
            int count = 0;
            Weapon current = Parent;
            List<Weapon> chains = new List<Weapon>();

            float dir = 0;
            float accumulateRoll = 0;
            chains.Add(this);
            // Walks up the Parent links; the top weapon is not added, its Roll becomes dir, and
            // current stays on it so its AttachmentBottom serves as line.
            for (; current != null; current = current.Parent)
            {
                if (current.Parent == null)
                {
                    dir = current.Roll;
                    break;
                }
                chains.Add(current);
                count++;
            }
            // Reversed so links run from the top side outward, letting accumulateRoll add up a
            // link's parents before the link itself.
            chains.Reverse();
            foreach (Weapon child in chains)
            {
                Vector3 size = child.Mesh.GetBound().Size;
                float width = size.X;
                Vector3 widthDir = Vector3.Transform(Vector3.Zero, child.Matrix) + child.Matrix.Left * (width / 2f);
                float left = (widthDir.Y) - width - size.Y;
                float right = (widthDir.Y) + (child.Matrix.Right * size.X).Y - size.Y; ;
                float line = current.AttachmentBottom;
                // When right is at or below line, roll is set directly: line - left, clamped to
                // ±width, maps to ±90 degrees, so a gap of half the width gives 45.
                if (right <= line)
                {
                    float turnValue = (line - left);
                    turnValue = MathHelper.Clamp(turnValue, -width, width) / width;
                    turnValue *= 0.5f;
                    turnValue = MathHelper.ToDegrees(turnValue * MathHelper.Pi);

                    child.Roll =  -90 + turnValue - accumulateRoll + dir;
                }
                else
                {
                    // Otherwise the link swings: torque steps by 2 * delta toward the signed
                    // distance to the hanging angle, is clamped to ±20, and adds torque * 0.3 *
                    // delta to the roll.
                    float targetRoll = Data.GetLockedDegree(-90 + dir - accumulateRoll);
                    float distance = Data.DegreeDistance(child.Roll, targetRoll);
                    Data.Target(ref child.Torque, distance, 2 * delta);
                    child.Torque = MathHelper.Clamp(child.Torque, -20f, 20f);
                    child.Roll += child.Torque * 0.3f * delta;
                    child.Roll = Data.GetLockedDegree(child.Roll);

                    // With left above line, rolls between 90 and 180 are set to 89 and those
                    // between 180 and 270 to 271.
                    if (left > line)
                    {
                        if (child.Roll > 90 && child.Roll < 180)
                            child.Roll = 89f;
                        if (child.Roll < 270 && child.Roll > 180)
                            child.Roll = 271f;
                    }
                    // For the link nearest the top weapon, a roll on the other half-turn from dir
                    // (dir between 90 and 270 against roll below 180) is reset to 0.
                    if (child == chains[0])
                    {
                        bool rollFlipped = (dir > 90 && dir < 270) != child.Roll < 180;
                        if (rollFlipped)
                            child.Roll = 0;
                    }
                }
                accumulateRoll += child.Roll;
            }
        }
        /// <summary>
        /// Recursively adds leaf attachments, those with no attachments of their own, to endsList;
        /// the weapon itself is never added.
        /// </summary>
        public void AddEndAttachments(List<Weapon> endsList)
        {
            foreach (Weapon weapon in Attachments)
            {
                if (weapon.Attachments.Count == 0)
                    endsList.Add(weapon);
                else weapon.AddEndAttachments(endsList);
            }
        }
    }
}
