/*
 * Groups the level polygons that belong to an entity with its host, mesh and bounds. When the host
 * is a Weapon, the constructor takes its mesh and turns the mesh bound's box into a bounding
 * sphere; for other hosts HostMesh stays null and BoundingSphere stays default.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vulpine.Level;

namespace Vulpine.Entity
{
    public class SceneGeometry
    {
        public List<LevelPolygon> Polygons;

        public EntityBase HostEntity;
        public LevelMesh HostMesh;

        public bool IsWeapon;

        public Cube Bound;
        public BoundingSphere BoundingSphere;

        public SceneGeometry(List<LevelPolygon> polys, EntityBase entity, bool isWeapon)
        {
            HostEntity = entity;
            Polygons = polys;

            IsWeapon = isWeapon;

            // The isWeapon argument and this type check are independent, so IsWeapon can disagree
            // with the host's actual type.
            if (HostEntity is Weapon)
            {
                var weapon = HostEntity as Weapon;
                HostMesh = weapon.Mesh;
                BoundingSphere = BoundingSphere.CreateFromBoundingBox(HostMesh.GetBound().ToBoundingBox());
            }
        }
    }
}
