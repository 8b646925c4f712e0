/*
 * Holds a level with the characters, weapons, path nodes, collision geometry and view volumes
 * placed in it. Adding a character or weapon first removes it from the scene it was in.
 * GetPotentialColliders gathers candidate polygons near a box; GetShadow uses it to find the
 * highest ground below an entity. GetPathNode picks the path node whose polygon lies closest below
 * a position.
 */
using System;
using System.Collections.Generic;

using Vulpine;
using Vulpine.Graphics;
using Vulpine.Character;
using Vulpine.Mathematics;
using Vulpine.Level;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Vulpine.Entity
{
	public class Scene
	{
		public string Tag;
		public string Map;
		public Level.Level Level = new Level.Level();
		public List<Character.Character> Characters = new List<Character.Character>();
		public List<Weapon> Weapons = new List<Weapon>();
		public List<PathNode> PathNodes = new List<PathNode>();
		public List<SceneGeometry> Geometry = new List<SceneGeometry>();
		public List<ViewVolume> ViewVolumes = new List<ViewVolume>();

		/// <summary>
		/// The character is first removed from its previous scene's list, then linked here with its
		/// IdlePortal cleared.
		/// </summary>
		public void AddCharacter(Character.Character ent)
		{
			if (ent.Scene != null)
			{
				ent.Scene.DestroyCharacter(ent);
			}

			ent.Scene = this;
			ent.IdlePortal = null;
			Characters.Add(ent);
		}
		public void AddWeapon(Weapon weapon, Vector3 pos)
		{
			if (weapon.Scene != null)
				weapon.Scene.DestroyWeapon(weapon);

			weapon.Position = pos;
			weapon.Scene = this;
			Weapons.Add(weapon);
		}

		/// <summary>
		/// Removes the most recently added character; does nothing when the list is empty.
		/// </summary>
		public void DestroyCharacter()
		{
			if (Characters.Count > 0)
				DestroyCharacter(Characters[Characters.Count - 1]);
		}
		/// <summary>
		/// Only removes the character from the list; its Scene reference is left as it was.
		/// </summary>
		public void DestroyCharacter(Character.Character ent)
		{
			Characters.Remove(ent);
		}
		public void DestroyWeapon(Weapon wep)
		{
			Weapons.Remove(wep);
		}

		public Character.Character GetCharacter(string name)
		{
			for (int i = 0; i < Characters.Count; i++)
			{
				// Characters with a null name are skipped; the first match in list order wins.
				if (Characters[i].Name != null)
					if (Characters[i].Name == name)
						return Characters[i];
			}

			return null;
		}
		public Character.Character GetCharacter(int index)
		{
			if (index > -1 && index < Characters.Count)
				return Characters[index];

			return null;
		}
		public LevelPosition GetRandomSpawnPoint()
		{
			// No spawn positions gives null instead of a position.
			if (Level.SpawnPositions.Count == 0)
				return null;
 
			var index = Data.Random(Level.SpawnPositions.Count);
			return Level.SpawnPositions[index];
		}
		public float GetShadow(Entity ent)
		{
			// Overload for callers that need only the height; the plane result is discarded.
			Plane Ignore = new Plane();
			return GetShadow(ent, ref Ignore);
		}
		/// <summary>
		/// Returns the highest Y where a downward ray from the entity's position hits level
		/// geometry, or float.MinValue with a default plane when nothing is hit.
		/// </summary>
		public float GetShadow(Entity ent, ref Plane shadowPlane)
		{
			var topLoc = float.MinValue;
			Vector3 loc;

			var bound = ent.Bound.Center;
			Plane shadowPl = new Plane();

			Cube cube = new Cube(bound);
			// The query box reaches from int.MinValue up to the entity's top (Y plus the collision
			// radius), so it covers everything beneath the entity.
			cube.Y = int.MinValue;
			cube.Height = (ent.Y + ent.CollidePack.eRadius.Y) - cube.Y;

			// Uses the shared static list, so results are overwritten on the next call.
			foreach (LevelPolygon pol in GetPotentialColliders(colliders, cube, false, false))
			{
				int trianglesInPoly = pol.Indices.Count / 3;

				for (int i = 0; i < trianglesInPoly; i++)
				{
					var tri = pol.GetTriangle(i);

					if (pol.IsGroupedWithEntity)
						tri = Triangle.Transform(tri, (pol.MeshGroup.Parent as EntityBase).Matrix);

					loc = Vector3.Zero;
					if (Collide.RayTriangle(new Ray(ent.Position, Vector3.Down), tri, ref loc))
					{
						if (topLoc < loc.Y)
						{
							topLoc = loc.Y;
							shadowPl = new Plane(tri.P1, tri.P2, tri.P3);
							// Shifts the stored plane 3 units along its normal; the returned
							// height is not shifted.
							shadowPl.D -= 3.0f;
						}
					}
				}
			}

			shadowPlane = shadowPl;

			return topLoc;
		}
		/// <summary>
		/// Clears and refills the given list and returns it. Static geometry is tested box against
		/// box, first per group and then per polygon; passive polygons are always skipped and
		/// blocking ones when ignoreBlocks is set.
		/// </summary>
		public List<LevelPolygon> GetPotentialColliders(List<LevelPolygon> triList, Cube movingBound, bool ignoreBlocks, bool ignoreWeapons)
		{
			triList.Clear();
			BoundingSphere sphere = new BoundingSphere();

			foreach (SceneGeometry g in Geometry)
			{
				bool normal = true;

				if (g.IsWeapon)
				{
					if (ignoreWeapons || g.HostMesh.IsCollisionDisabled)
						continue;

					normal = false;
				}

				if (normal)
				{
					if (movingBound.IntersectsRef(ref g.Bound))
					{
						foreach (LevelPolygon pol in g.Polygons)
						{
							if (pol.IsPassive)
								continue;

							if (pol.IsBlockingType && ignoreBlocks)
								continue;

							if (movingBound.IntersectsRef(ref pol.Bound))
								triList.Add(pol);
						}
					}
				}
				else
				{
					// Weapon geometry uses the sphere around the query box, with only its center
					// moved into the host entity's local space by the inverse matrix; the radius
					// stays in world units.
					sphere = BoundingSphere.CreateFromBoundingBox(movingBound.ToBoundingBox());
					sphere.Center = Vector3.Transform(movingBound.Center, Matrix.Invert(g.HostEntity.Matrix));
					if (sphere.Intersects(g.BoundingSphere))
					{
						foreach (LevelPolygon pol in g.Polygons)
						{
							if (pol.IsPassive)
								continue;

							if (pol.IsBlockingType && ignoreBlocks)
								continue;

							bool intersects;
							pol.Bound.ToBoundingBox().Intersects(ref sphere, out intersects);

							if (intersects)
								triList.Add(pol);
						}
					}
				}
			}

			return triList;
		}
		/// <summary>
		/// Among nodes with at least one line, keeps those whose bound contains the position, whose
		/// bottom is below it, and whose polygon strip encloses it. The node whose plane a downward
		/// ray hits at the smallest positive distance wins; null when none qualifies.
		/// </summary>
		public PathNode GetPathNode(Vector3 position)
		{
			PathNode pathNode = null;
			float closestDistance = 0.0f;

			foreach (PathNode pn in PathNodes)
			{
				if (pn.Lines.Count >= 1)
				{
					if (pn.Bound.Contains(position, true, false, true))
					{
						if (position.Y > pn.Bound.Bottom)
						{
							if (MathGeo.InsideLineStrip(pn.Array, position))
							{
								var distance = RayIntersectingPolygon(new Ray(position, Vector3.Down), pn.PlaneNormal, pn.Array);

								if (distance != null && (distance > 0.0f))
								{
									var absDistance = Data.Positive(distance.Value);

									if (pathNode == null || (absDistance < closestDistance))
									{
										closestDistance = absDistance;
										pathNode = pn;
									}
								}
							}
						}
					}
				}
			}

			return pathNode;
		}
		public float? RayIntersectingPolygon(Ray ray, Vector3 normal, Vector3[] poly)
		{
			// The plane passes through the first vertex, so poly must have at least one point.
			var plane = new Plane(normal, -Vector3.Dot(normal, poly[0]));

			// Negating both normal and D keeps the same plane while making its normal point up.
			if (plane.Normal.Y < 0)
			{
				plane.Normal *= -1.0f;
				plane.D *= -1.0f;
			}

			return ray.Intersects(plane);
		}

		/// <summary>
		/// Scratch list for GetShadow, shared by every Scene instance.
		/// </summary>
		private static List<LevelPolygon> colliders = new List<LevelPolygon>(5);
	}
}
