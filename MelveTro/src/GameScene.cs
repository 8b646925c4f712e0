/*
 * Holds the list of loaded scenes and builds each one from a level file: the level is scaled, its
 * polygons become collision geometry, a navigation mesh is generated on request, and enemies and
 * weapons come from the level's placement lists. GetScene returns an already loaded scene whose
 * tag matches the level's file name, and loads the level otherwise. UpdateScene advances one scene
 * by a step. The remaining helpers add, revive and disable characters across all scenes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Vulpine.Entity;
using Vulpine.Character;

namespace MelveTro
{
    public static class GameScene
    {
        /// <summary>
        /// In SetAllCharacterDisabilities, None clears both flags, Disabled sets both IsDisabled
        /// and IsDisarmed, and NoFight sets only IsDisarmed.
        /// </summary>
        public enum DisabilityType
        {
            None, Disabled, NoFight
        }

        public static List<Scene> Scenes = new List<Scene>();
        /// <summary>
        /// One frustum is shared and reused; its matrix is reassigned at the start of each update.
        /// </summary>
        private static BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

        public static Scene CreateScene(Vulpine.Level.Level level, float scale, bool pathfindingEnabled)
        {
            Scene scene = new Scene();

            scene.Level = level;
            // The level is scaled in place before its polygons are wrapped into geometry.
            GameManager.ScaleAndBoundLevel(level, scale);

            // The level's polygons are one geometry entry, bounded by the scaled level bound, so
            // Scene.GetPotentialColliders finds them.
            SceneGeometry geometry = new SceneGeometry(level.Polygons, null, false);
            geometry.Bound = level.Bound;
            scene.Geometry.Add(geometry);

            if (pathfindingEnabled)
            {
                // GenerationTime first holds the start time and is then replaced by the elapsed
                // time of the mesh generation.
                Debug.GenerationTime = Vulpine.Data.GetRealTime();
                scene.PathNodes = Debug.GenerateNavigationMesh(level);
                Debug.GenerationTime = Vulpine.Data.ElapsedRealTime(Debug.GenerationTime);
            }

            // The debug flag is set on every call, including when pathfinding is off.
            Debug.IsPathfindingEnabled = pathfindingEnabled;

            return scene;
        }

        /// <summary>
        /// One simulation step of the scene. Obstacles move first and the view decides who is on
        /// screen (hidden enemies seen are activated). Scripted events then set processes and
        /// path velocities; each character applies last step's hits and its state, reads its
        /// controls, gets physics and collides. Hits are checked on the moved characters, then
        /// every character is animated (sound last), and weapons follow the posed limbs.
        /// </summary>
        public static void UpdateScene(Scene scene)
        {
            float delta = GameManager.Delta;

            GameCollision.UpdateObstacles(scene);

            // The view matrix times the projection gives the camera's world-space frustum; a
            // character counts as on screen when its bounding box intersects it.
            frustum.Matrix = GameCamera.Camera.ViewMatrix * GameManager.GetProjection();
            foreach (Character ent in scene.Characters)
            {
                ent.InFrustum = frustum.Intersects(ent.Bound.ToBoundingBox());
                // Only Free-activation bots are woken by being seen, and the IsActivated check
                // makes this happen once per bot.
                if (ent.InFrustum && !ent.BotInfo.IsActivated && ent.BotInfo.ActivationType == BotActivationType.Free)
                    ActivateEnemy(ent);
            }

            GameEvents.UpdateEvents(scene);

            foreach (Character ent in scene.Characters)
            {
                ent.Control.UpdateControls();
                GameCharacter.UpdateCharacter(ent, scene);
                GameControl.ProcessControls(ent, scene, delta);
                GamePhysics.UpdatePhysics(ent);
                GameCollision.UpdateCollision(ent);
            }

            // A player entering an event volume activates it.
            foreach (Vulpine.Level.EventVolume volume in scene.Level.EventVolumes)
                if (!volume.IsDisabled && scene.Characters.Exists(ent => ent.ControlType == ControlType.Player && volume.Bound.Contains(ent.Position)))
                    volume.IsActivated = true;

            // Prepares all characters once before any single character's interaction check.
            GameInteraction.PrepareInteraction(scene.Characters);
            foreach (Character ent in scene.Characters)
                GameInteraction.CheckInteraction(ent, scene);

            foreach (Character ent in scene.Characters)
            {
                GameAnimate.UpdateAnimation(ent, scene, delta);
                GameAnimate.FinalizeAnimation(ent, delta);
                GameSound.UpdatePlayerSound(ent);
            }
            // Called once per step, after every character has been animated.
            GameAnimate.UpdateAnimationFrameRate();

            foreach (Weapon weapon in scene.Weapons)
                GameObjects.UpdateWeapon(weapon, scene, delta);
        }

        /// <summary>
        /// Matches on the file name without its extension, so "maps\\forest.lvl" looks for the tag
        /// "forest"; levels with the same name in different folders share a tag, and the first one
        /// in the list is returned.
        /// </summary>
        public static Scene GetScene(string levelName, float scale, bool pathfindingEnabled)
        {
            string tag = System.IO.Path.GetFileNameWithoutExtension(levelName);
            foreach (Scene scene in Scenes)
                if (tag == scene.Tag)
                    return scene;

            return AddScene(levelName, scale, pathfindingEnabled);
        }

        public static Character AddCharacter(Scene scene, string chrName, ControlType type, Vector3 pos, AnimationSet animationSet, AttackSet attackSet, StatSet statSet)
        {
            Character chr = Main.LoadCharacter(chrName);

            return AddCharacter(scene, chr, type, pos, animationSet, attackSet, statSet);
        }

        public static Character AddCharacter(Scene scene, Character newCharacter, ControlType type, Vector3 pos, AnimationSet animationSet, AttackSet attackSet, StatSet statSet)
        {
            newCharacter.ControlType = type;

            // Subscribes the hit-ground handler each time the character is added.
            newCharacter.CollidePack.HitGroundEvent += new HitGroundEventHandler(GameCharacter.UpdateHitGround);

            GameStats.SetCharacterSet(newCharacter, animationSet, attackSet, statSet);

            PlaceCharacterOnScene(scene, newCharacter, pos);

            return newCharacter;
        }

        public static void PlaceCharacterOnScene(Scene scene, Character ent, Vector3 pos)
        {
            ent.Position = pos;
            scene.AddCharacter(ent);
        }

        public static void PlaceWeaponOnScene(Scene scene, Weapon obj, Vector3 pos)
        {
            scene.AddWeapon(obj, pos);
        }

        public static void RemoveScene(Scene scene)
        {
            Scenes.Remove(scene);
        }

        /// <summary>
        /// Empties each scene's characters, weapons, geometry and path nodes before dropping the
        /// scenes themselves.
        /// </summary>
        public static void ClearScenes()
        {
            foreach (Scene scene in Scenes)
            {
                scene.Characters.Clear();
                scene.Weapons.Clear();
                scene.Geometry.Clear();
                scene.PathNodes.Clear();
            }
            Scenes.Clear();
        }

        public static Scene AddScene(string lvlName, float scale, bool pathFinding)
        {
            return AddScene(lvlName, "", scale, pathFinding);
        }

        public static Scene AddScene(string lvlName, string category, float scale, bool pathFinding)
        {
            string levelName;
            // A name without an extension gets ".lvl" added ("forest" becomes "forest.lvl"); a
            // name with any extension is kept as given.
            if (!string.IsNullOrEmpty(System.IO.Path.GetExtension(lvlName)))
                levelName = lvlName;
            else levelName = lvlName + ".lvl";

            // A non-empty category becomes a folder prefix: "maps" plus "forest.lvl" loads
            // "maps\\forest.lvl".
            if (category.Length > 0)
                category += "\\";

            Scene scene =
                CreateScene(Main.LoadLevel(string.Format("{0}{1}", category, levelName)),
                scale, pathFinding);

            Scenes.Add(scene);

            // Tag and Map come from lvlName as passed, not from the category path: "world\\forest"
            // gives the tag "forest" and the map "world".
            scene.Tag = System.IO.Path.GetFileNameWithoutExtension(lvlName);
            scene.Map = System.IO.Path.GetDirectoryName(lvlName);

            Debug.LoadScene(scene);

            // Enemies and weapons are placed only after the scene is in Scenes and has been passed
            // to Debug.LoadScene.
            foreach (Vulpine.Level.CharacterPosition pos in scene.Level.CharacterPositions)
                GameStats.LoadEnemy(scene, pos.Name, pos.StatsData, pos.Position);

            foreach (Vulpine.Level.WeaponPosition pos in scene.Level.WeaponPositions)
                PlaceWeaponOnScene(scene, GameStats.LoadWeapon(pos.Name), pos.Position);

            return scene;
        }

        /// <summary>
        /// Collects living characters from every loaded scene, not just one.
        /// </summary>
        public static List<Character> GetAllAliveCharacters()
        {
            List<Character> characters = new List<Character>();

            foreach (Scene scene in Scenes)
            {
                foreach (Character chr in scene.Characters)
                    if (!chr.IsDead)
                        characters.Add(chr);
            }

            return characters;
        }

        /// <summary>
        /// Resets status, clears the death and faint flags and the death type, and puts the
        /// character back in its stand animation with FramePercent set to 1.
        /// </summary>
        public static void ReviveCharacter(Character ent)
        {
            ent.Status.Reset();

            ent.IsDead = false;
            ent.IsFainted = false;
            ent.ResetState();
            ent.AnimationManager.Animation = Main.Animations[ent.AnimationSet[(int)CharacterAnimation.Stand].Name];
            ent.AnimationManager.FramePercent = 1;
            ent.DrawOffset = Vector3.Zero;
            ent.Log.DeathType = DeathType.None;
        }

        public static void SetAllCharacterDisabilities(DisabilityType type)
        {
            bool disabled = type == DisabilityType.Disabled;
            bool nofight = type == DisabilityType.NoFight;

            foreach (Scene scene in Scenes)
            {
                foreach (Character character in scene.Characters)
                {
                    character.IsDisabled = disabled;
                    // Disabled implies disarmed; NoFight disarms without disabling.
                    character.IsDisarmed = disabled ? true : nofight;
                }
            }
        }

        private static void ActivateEnemy(Character enemy)
        {
            enemy.BotInfo.IsActivated = true;
            enemy.BotInfo.IsHiding = false;

            // The popup event runs only when a destination is set and the enemy has no flying
            // ability; otherwise the enemy is simply activated where it stands.
            if (enemy.BotInfo.PopupDestination.HasValue && !enemy.Status.HasFlyAbility)
                GameEvents.StartPopupEvent(enemy, enemy.BotInfo.PopupDestination.Value);
        }
    }
}
