/*
 * Builds enemy characters, sets up any character's animations, attacks and stats, and creates
 * throwable weapons. LoadEnemy picks a character file and StatSet from a type string, then changes
 * team, pose and colours based on the name. SetCharacterSet resets status and installs Felix's
 * full animation and attack tables as a base. It then overlays the chosen attack set, animation
 * set and stat set, so any slot an overlay skips keeps Felix's entry. Each attack builder fills
 * the AttackID-keyed dictionary, applies shared combo and power rules, then scales timings by
 * attack type; the order matters because later multipliers compound on earlier values. LoadWeapon
 * builds weapons by name, either as a textured single polygon, a generated cube, or a prefab mesh
 * that is centred and scaled.
 */
using System;
using System.Collections.Generic;
using Vulpine;
using Range = Vulpine.Range;
using Vulpine.Character;
using Vulpine.Level;
using Vulpine.Entity;
using Vulpine.Animation;
using Microsoft.Xna.Framework;

namespace MelveTro
{
   /// <summary>
   /// Static holder for shared tuning values and the builders that apply them. Nothing here keeps
   /// state per character; every method writes straight into the Character or Weapon it is given.
   /// </summary>
   static public class GameStats
   {
      static public float MasterAttackSpeed = 1f;

      /// <summary>
      /// Thrust presets are pushes along X only. Vector2 is a struct, so assigning one to an
      /// attack's Thrust copies it, and later edits to that attack leave these presets unchanged.
      /// Sums are used as well: LightThrust + StandardThrust gives (22, 0), and HeavyThrust +
      /// StandardThrust gives (60, 0).
      /// </summary>
      static Vector2 LightThrust      = new Vector2(7f, 0f);
      static Vector2 StandardThrust   = new Vector2(15f, 0f);
      static Vector2 HeavyThrust      = new Vector2(45f, 0f);
      static Vector2 VeryHeavyThrust  = new Vector2(70f, 0f);

      /// <summary>
      /// Air presets add an upward Y of 15, so attacks using them also lift the attacker.
      /// </summary>
      static Vector2 HeavyAirThrust = new Vector2(10f, 15f);
      static Vector2 VeryHeavyAirThrust = new Vector2(15f, 15f);

      /// <summary>
      /// Power mods multiply an attack's Power after SetGeneralAttackStats has assigned it; for
      /// example, a standard power of 1 times BasicPowerMod gives 1.25. The time mods are assigned
      /// to duration mods and are scaled again by ConfigAttack; a Standard attack given
      /// BasicTimeMod ends at 1.2 × 1.1 = 1.32.
      /// </summary>
      static float BasicPowerMod = 1.25f;
      static float HeavyPowerMod = 1.5f;
      static float BasicTimeMod = 1.2f;
      static float HeavyTimeMod = 1.5f;

      /// <summary>
      /// Returns a new enemy. The name "Haggard" overrides the type and skips both the name
      /// prefixes and the colour variation. On every other path the species picks the team, and the
      /// name can then change it. The team stays -1 unless a case below sets it.
      /// </summary>
      static public Character LoadEnemy(Scene scene, string name, string type, Vector3 pos)
      {
         // Every branch below assigns ent, so it is never null when Name and MatchInfo are
         // written.
         Character ent = null;
         int teamID = -1;
         // Plain string equality, so the match is case-sensitive. A null name fails it and goes
         // through the type switch.
         if (name == "Haggard")
         {
            // Passed by ref so the character SetHaggard creates lands in this method's local.
            SetHaggard(ref ent, scene, pos);
         }
         else
         {
            // A null or unknown type falls to the default case, because a C# string switch sends
            // null to default.
            switch(type)
            {
               case "Coyote":
                  ent = GameScene.AddCharacter(scene, "Coyote.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.Generic, StatSet.Basic);
                  teamID = 1;
                  break;
               case "GrayWolf":
                  ent = GameScene.AddCharacter(scene, "GrayWolf.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.Generic, StatSet.Wolf);
                  teamID = 2;
                  break;
               case "GoldenEagle":
                  ent = GameScene.AddCharacter(scene, "GoldenEagle.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.GenericB, StatSet.Basic);
                  // Golden eagles get flight but no team assignment, so they keep team -1.
                  ent.Status.HasFlyAbility = true;
                  break;
               case "Rabbit":
                  ent = GameScene.AddCharacter(scene, "Rabbit.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.GenericB, StatSet.Rabbit);
                  teamID = 3;
                  break;
               case "BlackBear":
                  ent = GameScene.AddCharacter(scene, "BlackBear.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.Generic, StatSet.Bear);
                  teamID = 4;
                  break;
               // Unknown types reuse the coyote file and basic stats but keep team -1, unlike a
               // real Coyote, which gets team 1.
               default:
                  ent = GameScene.AddCharacter(scene, "Coyote.chr", ControlType.Controlled, pos, AnimationSet.Generic, AttackSet.Generic, StatSet.Basic);
                  break;
            }

            // The name checks are skipped for a null name, so a null name keeps the team the
            // species set.
            if (name != null)
            {
               // A "Help" prefix puts the character on team 0, replacing whatever team the species
               // gave.
               if (name.StartsWith("Help"))
               {
                  teamID = 0;
               }
               if (name.StartsWith("Corpse"))
               { 
                  // Both suffix checks run. "CorpseLD" ends in "LD" and also in "D", so it faces
                  // left and is flagged as hit from behind. "CorpseD" is only flagged as hit from
                  // behind.
                  if (name.EndsWith("LD"))
                  {
                     ent.Direct = Direct.Left;
                  }
                  if (name.EndsWith("D"))
                  {
                     ent.DamageManager.IsBackHit = true;
                  }

                  // Any "Corpse" name is marked dead, whether or not it has a suffix.
                  ent.IsDead = true;
               }
            }

            // Saturation offset. MathHelper.Lerp maps a fraction of 0 to -0.5 and 1 to 0.15, so
            // most of the range reduces saturation.
            float s = MathHelper.Lerp(-.5f, .15f, Data.Percentage(Data.Random(360), 360));
            float h;
            // Only draws above 95 get a hue taken from the whole range. Every other draw gets a
            // small shift near zero.
            if (Data.Random(100) > 95)
            {
               h = Data.Percentage(Data.Random(360), 360);
            }
            else
            {
               // For a draw r, the hue is (r / 360) × 0.20 - 0.10. For r = 180 that is 0.5 × 0.2 -
               // 0.1 = 0, so draws near zero stay close to -0.10 and high draws approach +0.10.
               h = (Data.Random(360) / 360f) * .20f - .10f;
            }
            
            // Colours 1 and 4 take the full hue shift, while colours 2 and 3 take 40% of it. With
            // h = 0.05, colours 2 and 3 shift by 0.02. All four colours get the same saturation
            // offset.
            ent.Color1 = ColorHelp.AddHueSat(ent.Color1, h, s);
            ent.Color2 = ColorHelp.AddHueSat(ent.Color2, h * .4f, s);
            ent.Color3 = ColorHelp.AddHueSat(ent.Color3, h * .4f, s);
            ent.Color4 = ColorHelp.AddHueSat(ent.Color4, h, s);
            // Called once, after all four colours have been changed.
            ent.RefreshColors();
         }

         // Name and team are written on both paths. A Haggard therefore ends with team -1.
         ent.Name = name;

         ent.MatchInfo.TeamID = teamID;

         return ent;
      }

      /// <summary>
      /// Replaces whatever the caller's variable held. Uses the Brutus animation set, the Haggard
      /// attack and stat sets, and marks the character as a boss.
      /// </summary>
      static private void SetHaggard(ref Character ent, Scene scene, Vector3 pos)
      {
         ent = GameScene.AddCharacter(scene, "Haggard.chr", ControlType.Controlled, pos, AnimationSet.Brutus, AttackSet.Haggard, StatSet.Haggard);
         ent.BotInfo.IsBoss = true;
      }

      /// <summary>
      /// Turns a rating into a Lerp amount: 1 gives 0, 3 gives 0.5 and 5 gives 1. MathHelper.Lerp
      /// does not clamp, so ratings outside 1–5 give values outside the setter ranges.
      /// </summary>
      static float GetStatValue(float value)
      {
         return (value - 1f) / 4f;
      }

      static void SetStrikeSpeed(Character ent, float value)
      {
         // Maps a rating to a speed between 0.7 and 1.4. A rating of 4 gives amount 0.75, so 0.7 +
         // 0.7 × 0.75 = 1.225.
         ent.Status.AttackSpeed = MathHelper.Lerp(.7f, 1.4f, GetStatValue(value));
      }

      static void SetStrikePower(Character ent, float value)
      {
         // Maps a rating to a power between 2 and 8. A rating of 4.8 gives (4.8 - 1) / 4 = 0.95,
         // so 2 + 6 × 0.95 = 7.7.
         ent.Status.AttackPower = MathHelper.Lerp(2, 8, GetStatValue(value));
      }

      static void SetJumping(Character ent, float value)
      {
         // Maps a rating to a jump height between 24 and 32. A rating of 4 gives 30.
         ent.Status.JumpHeight = MathHelper.Lerp(24f, 32f, GetStatValue(value));
      }

      static void SetMoveSpeed(Character ent, float value)
      {
         // Maps a rating to a move speed between 18 and 32. A rating of 3.5 gives amount 0.625, so
         // 18 + 14 × 0.625 = 26.75.
         ent.Status.MoveSpeed = MathHelper.Lerp(18, 32, GetStatValue(value));
      }

      static void SetHealth(Character ent, float value)
      {
         // Maps a rating to health between 80 and 120. A rating of 3 gives 100.
         ent.Status.Health = MathHelper.Lerp(80, 120, GetStatValue(value));
      }

      static void SetSpirit(Character ent, float value)
      {
         // Maps a rating to spirit between 20 and 100. A rating of 5 gives the maximum, 100.
         ent.Status.Spirit = MathHelper.Lerp(20, 100, GetStatValue(value));
      }

      /// <summary>
      /// Player profile: health 100, spirit 100, with fast strikes and good jumping and movement,
      /// but a low power rating of 2, which gives 3.5.
      /// </summary>
      static void SetFelixStats(Character ent)
      {
         SetHealth(ent, 3.0f);
         SetSpirit(ent, 5.0f);
         SetStrikeSpeed(ent, 4.0f);
         SetStrikePower(ent, 2.0f);
         SetJumping(ent, 4.0f);
         SetMoveSpeed(ent, 4.0f);
      }

      static void SetKarinaStats(Character ent)
      {
         SetHealth(ent, 3.0f);
         SetSpirit(ent, 4.0f);
         SetStrikeSpeed(ent, 4.3f);
         SetStrikePower(ent, 2.0f);
         SetJumping(ent, 4.0f);
         SetMoveSpeed(ent, 4.5f);
      }

      static void SetWileyStats(Character ent)
      {
         SetHealth(ent, 3.3f);
         SetSpirit(ent, 3.0f);
         SetStrikeSpeed(ent, 3.0f);
         SetStrikePower(ent, 4.0f);
         SetJumping(ent, 3.0f);
         SetMoveSpeed(ent, 3.5f);
      }

      /// <summary>
      /// Brutus has the heaviest strike and lowest jump of the player profiles, and is the only one
      /// flagged heavy.
      /// </summary>
      static void SetBrutusStats(Character ent)
      {
         SetHealth(ent, 3.6f);
         SetSpirit(ent, 3.0f);
         SetStrikeSpeed(ent, 3f);
         SetStrikePower(ent, 4.8f);
         SetJumping(ent, 2f);
         SetMoveSpeed(ent, 3.0f);
         ent.Status.IsHeavy = true;
      }

      /// <summary>
      /// Boss profile: health rating 5 gives 120. A strike speed rating of 1.7 gives 0.7 + 0.7 ×
      /// 0.175 = 0.8225.
      /// </summary>
      static void SetHaggardStats(Character ent)
      {
         SetHealth(ent, 5f);
         SetSpirit(ent, 3f);
         SetStrikeSpeed(ent, 1.7f);
         SetStrikePower(ent, 4.8f);
         SetJumping(ent, 3f);
         SetMoveSpeed(ent, 2f);
         ent.Status.IsHeavy = true;
      }

      /// <summary>
      /// Enemy profiles set Health and Spirit directly instead of using the rating scale. That is
      /// why a basic enemy has 15 health, well below the 80–120 range the player profiles use.
      /// </summary>
      static void SetBasicStats(Character ent)
      {
         ent.Status.Health = 15;
         ent.Status.Spirit = 10;
         SetStrikeSpeed(ent, 3.0f);
         SetStrikePower(ent, 3.0f);
         SetJumping(ent, 3.0f);
         SetMoveSpeed(ent, 3.5f);
      }

      static void SetWolfStats(Character ent)
      {
         ent.Status.Health = 25;
         ent.Status.Spirit = 10;
         SetStrikeSpeed(ent, 3.0f);
         SetStrikePower(ent, 4.0f);
         SetJumping(ent, 3.0f);
         SetMoveSpeed(ent, 3.5f);
      }

      static void SetRabbitStats(Character ent)
      {
         // The rabbit's power rating of 1 gives the bottom of the range, 2, while its speed and
         // jump ratings are high.
         ent.Status.Health = 7;
         ent.Status.Spirit = 30;
         SetStrikeSpeed(ent, 4.2f);
         SetStrikePower(ent, 1.0f);
         SetJumping(ent, 4.5f);
         SetMoveSpeed(ent, 4.5f);
      }

      /// <summary>
      /// The bear's jump rating of 1 gives the minimum height of 24. Like Brutus and Haggard, it is
      /// flagged heavy.
      /// </summary>
      static void SetBearStats(Character ent)
      {
         ent.Status.Health = 40;
         ent.Status.Spirit = 10;
         SetStrikeSpeed(ent, 1.5f);
         SetStrikePower(ent, 4.8f);
         SetJumping(ent, 1f);
         SetMoveSpeed(ent, 2f);
         ent.Status.IsHeavy = true;
      }

      /// <summary>
      /// Rebuilds a character's status, techniques, animations, attacks and stats. Felix's tables
      /// are installed first as a full base, and the chosen sets then replace only the entries they
      /// touch. Enum values with no case below add nothing, so those characters keep Felix's
      /// attacks and animations and the default status.
      /// </summary>
      static public void SetCharacterSet(Character ent, AnimationSet animationSet, AttackSet attackSet, StatSet statSet)
      {
         ent.Status = StatusPack.Default;
         // Must come before SetFelixAttacks. The attack builders copy ent.Handeness into the sword
         // attacks, so setting it later would leave those attacks on the old hand.
         ent.Handeness = Handedness.Right;

         // Must come before the attack builders, because they write IDs into TechniqueSet[0] and
         // [1].
         SetTechniques(ent);
         // The overlay builders index slots they do not create, such as SlashBasic and
         // SlashDownward in SetGeneralAttackStats. Those lookups only succeed because the Felix
         // base has already filled every slot.
         SetFelixAttacks(ent);
         SetFelixAnimations(ent);

         // An attack set with no case here, such as Felix's own, keeps the base table unchanged.
         switch(attackSet)
         {
            case AttackSet.Wiley:
               SetWileyAttacks(ent);
               break;
            case AttackSet.Brutus:
               SetBrutusAttacks(ent);
               break;
            case AttackSet.Karina:
               SetKarinaAttacks(ent);
               break;
            case AttackSet.Haggard:
               SetHaggardAttacks(ent);
               break;
            case AttackSet.Generic:
               SetGenericAttacks(ent);
               break;
            case AttackSet.GenericB:
               SetGenericBAttacks(ent);
               break;
         }

         // Each animation overlay replaces only the Stance entry. Every other animation state
         // keeps the value SetFelixAnimations assigned.
         switch(animationSet)
         {
            case AnimationSet.Wiley:
               SetWileyAnimations(ent);
               break;
            case AnimationSet.Brutus:
               SetBrutusAnimations(ent);
               break;
            case AnimationSet.Karina:
               SetKarinaAnimations(ent);
               break;
            case AnimationSet.Generic:
               SetGenericAnimations(ent);
               break;
         }

         switch(statSet)
         {
            case StatSet.Felix:
               SetFelixStats(ent);
               break;
            case StatSet.Wiley:
               SetWileyStats(ent);
               break;
            case StatSet.Brutus:
               SetBrutusStats(ent);
               break;
            case StatSet.Karina:
               SetKarinaStats(ent);
               break;
            case StatSet.Basic:
               SetBasicStats(ent);
               break;
            case StatSet.Wolf:
               SetWolfStats(ent);
               break;
            case StatSet.Bear:
               SetBearStats(ent);
               break;
            case StatSet.Rabbit:
               SetRabbitStats(ent);
               break;
            case StatSet.Haggard:
               SetHaggardStats(ent);
               break;
         }

         // Wall jumping is tied to the Felix stat set, not to the attack or animation set.
         if (statSet == StatSet.Felix)
         {
            ent.Status.HasWallJumpAbility = true;
         }

         // Runs last, after every status value has been written.
         ent.Status.Reset();
      }

      /// <summary>
      /// Creates both technique slots before any attack builder writes their ID and AlternativeID.
      /// The labels here are never changed afterwards.
      /// </summary>
      static void SetTechniques(Character ent)
      {
         ent.TechniqueSet[0] = new Technique(0, "Basic Grab");
         ent.TechniqueSet[1] = new Technique(1, "Basic Grab");
      }

      static Weapon LoadTwig()
      {
         // Flat weapon whose single polygon 0 takes the "Twig" texture. SortedList.IndexOfKey
         // returns -1 when the key is missing.
         Weapon weapon = new Weapon(250, 25, true);
         weapon.Status.Weight = 1f;
         weapon.Status.Power = 5f;
      
         weapon.Mesh.Polygons[0].SetCustomScheme(Main.Textures.IndexOfKey("Twig"));
         return weapon;
      }

      static Weapon LoadRock()
      {
         // Same layout as the twig, but with the "Rock" texture and more power.
         Weapon weapon = new Weapon(50, 50, false);
         weapon.Status.Weight = 1f;
         weapon.Status.Power = 7f;

         weapon.Mesh.Polygons[0].SetCustomScheme(Main.Textures.IndexOfKey("Rock"));
         return weapon;
      }

      /// <summary>
      /// Builds a 50-unit cube weapon from generated faces. The corner array is read as six faces
      /// of four points each, at index f × 4 + c, so face 2 uses corners 8 to 11.
      /// </summary>
      static Weapon LoadCrate()
      {
         Vector3 extent = Vector3.One * 50;
         Weapon weapon = new Weapon(1, 1, true);
         
         Cube cube = new Cube(Vector3.Zero, extent);
         Vector3[] corners = RenderHelp.CubeToPolygons(cube);
         
         weapon.Mesh.Polygons = new List<LevelPolygon>(corners.Length);
         // For each face, vertices are placed first, then the face is normalized, its bound is
         // cached and its texture coordinates are derived. The coordinates depend on the normal of
         // the first triangle, so the vertex positions must already be set.
         for (int f = 0; f < 6; f++)
         {
            weapon.Mesh.Polygons.Add(new LevelPolygon(4));
            for (int c = 0; c < 4; c++)
            {
               weapon.Mesh.Polygons[f].Vertices[c].Position = corners[(f * 4) + c];
            }
            weapon.Mesh.Polygons[f].Normalize();
            weapon.Mesh.Polygons[f].MeshGroup = weapon.Mesh;
         
            weapon.Mesh.Polygons[f].Bound = weapon.Mesh.Polygons[f].GetBound();
            weapon.Mesh.Polygons[f].SetCustomScheme(Main.Textures.IndexOfKey("Crate"));
            LevelUtility.SetTextureCoordinates(weapon.Mesh.Polygons[f].Vertices, LevelUtility.GetAxis(weapon.Mesh.Polygons[f].GetTriangle(0).GetNormal()), cube);
         }

         // The collision radius equals the cube extent, so the collision box matches the visible
         // cube.
         weapon.CollidePack.eRadius = extent;
         weapon.Sound = ObjectSound.Cardboard;
         weapon.IsFlatEntity = false;
         weapon.Status.Weight = 2f;
         weapon.Status.Power = 11f;

         return weapon;
      }

      /// <summary>
      /// Loads the "Short Log" prefab, centres it and scales it to a 60 × 80 × 60 bound. It then
      /// adds an invisible top quad; because the quad is added after scaling, ScaleMeshToBound does
      /// not resize it.
      /// </summary>
      static Weapon LoadShortLog()
      {
         Vector3 extent = new Vector3(60, 80, 60);
         Weapon weapon = new Weapon(1, 1, true);
         
         Cube cube = new Cube(Vector3.Zero, extent);
         SetObjectFromPrefab(weapon.Mesh, Main.Textures, "Short Log");
         LevelUtility.ScaleMeshToBound(weapon.Mesh, cube);

         weapon.CollidePack.eRadius = extent;
         weapon.Sound = ObjectSound.Cardboard;
         weapon.IsFlatEntity = false;
         weapon.Status.Weight = 2f;
         weapon.Status.Power = 11f;
         weapon.HasGeometry = true;

         // The quad sits at extent.Y + 10 = 90 above the centre.
         LevelPolygon top = LevelUtility.CreateQuad(Vector3.Up * (extent.Y + 10), cube.Width, cube.Height, Vector3.Forward, Vector3.Left);
         
         for (int c = 0; c < 4; c++)
         {
            // Each vertex is widened by 1.5 in X and Z, so the top surface overhangs the log on
            // both horizontal axes while its height stays the same.
            top.Vertices[c].Position *= new Vector3(1.5f, 1f, 1.5f);
         }
         top.IsInvisible = true;
         // The bound is recomputed after the vertices are widened, so it covers the enlarged quad.
         top.Bound = top.GetBound();

         weapon.Mesh.AddPolygon(top);
         
         return weapon;
      }

      /// <summary>
      /// Same prefab path as the short log but with no top surface. It is the heaviest and
      /// strongest weapon here, with weight 4 and power 15.
      /// </summary>
      static Weapon LoadBoulder()
      {
         Vector3 extent = new Vector3(50f, 50, 50);
         Weapon weapon = new Weapon(1, 1, true);
         
         Cube cube = new Cube(Vector3.Zero, extent);
         SetObjectFromPrefab(weapon.Mesh, Main.Textures, "Boulder");
         LevelUtility.ScaleMeshToBound(weapon.Mesh, cube);

         weapon.CollidePack.eRadius = extent;
         weapon.Sound = ObjectSound.Cardboard;
         weapon.IsFlatEntity = false;
         weapon.Status.Weight = 4.0f;
         weapon.Status.Power = 15f;

         return weapon;
      }

      /// <summary>
      /// Fills a mesh from a prefab. It replaces the polygon list, then moves the mesh so the
      /// centre of its bound sits at the origin. The callers rely on that centring, because they
      /// scale into a cube centred on Vector3.Zero.
      /// </summary>
      static void SetObjectFromPrefab(LevelMesh mesh, SortedList<string, TextureImage> textureList, string fileName)
      {
         LevelPrefab prefab = Main.LoadPrefab(fileName);
         mesh.Polygons = LevelUtility.ClonePolygon(prefab.Polygons);
         Cube bound = mesh.GetBound();
         mesh.Translate(-bound.Center);
         // The per-polygon bounds are taken after the translation, so they match the final
         // positions. Each polygon's texture ID is turned into a name through the prefab's texture
         // list, then into an index in the given list.
         foreach (LevelPolygon polygon in mesh.Polygons)
         {
            polygon.MeshGroup = mesh;
            polygon.Bound = polygon.GetBound();
            polygon.SetCustomScheme(textureList.IndexOfKey(prefab.Textures[polygon.CustomTextureID]));
         }
      }

      /// <summary>
      /// Names must match exactly and are case-sensitive. A null or unknown name reaches the throw,
      /// because a string switch sends null to no case.
      /// </summary>
      static public Weapon LoadWeapon(string name)
      {
         switch(name)
         {
            case "Twig":
               return LoadTwig();
            case "Crate":
               return LoadCrate();
            case "Rock":
               return LoadRock();
            case "Short Log":
               return LoadShortLog();
            case "Boulder":
               return LoadBoulder();
         }

         throw new Exception("Weapon not found");
      }

      /// <summary>
      /// Fills the base animation table that every character built by SetCharacterSet starts from.
      /// The second argument is a per-state number drawn from the locals below; several locals
      /// share values, such as slow and medium at 0.4. The optional third argument is passed as
      /// true only for continuous states such as Run, Walk, Stance and the climbs.
      /// </summary>
      static void SetFelixAnimations(Character ent)
      {
         Dictionary<int, AnimationInfo> set = ent.AnimationSet;

         float neutral = 0;
         float slow = .4f;
         float medium = .4f;
         float medfast = .2f;
         float fast = .15f;
         float veryfast = .15f;
         float superfast = .15f;
         float damage = .1f;
         float airDamage = .2f;
         float lowering = .07f;

         set[ (int)StockAnimationState.Jump ]                  = new AnimationInfo("Jump", airDamage);
         set[ (int)StockAnimationState.Airborne ]              = new AnimationInfo("Jump", neutral);
         set[ (int)StockAnimationState.Kneeling ]              = new AnimationInfo("Getup Kneeling", slow);
      
         set[ (int)StockAnimationState.CarriedOnBack ]         = new AnimationInfo("CarriedOnBack", veryfast);
         set[ (int)StockAnimationState.CarriedOnStomach ]      = new AnimationInfo("CarriedOnStomach", veryfast);
         set[ (int)StockAnimationState.SideClimb ]             = new AnimationInfo("SideClimb", neutral, true);
      
         set[ (int)StockAnimationState.VerticalClimb ]         = new AnimationInfo("VerticalClimb", neutral, true);
         set[ (int)StockAnimationState.ClimbPoleHoriztonal ]   = new AnimationInfo("ClimbPoleVertical", neutral, true);
         set[ (int)StockAnimationState.ClimbPoleVertical ]     = new AnimationInfo("ClimbPoleHorizontal", neutral, true);
         set[ (int)StockAnimationState.Hanging ]               = new AnimationInfo("Hanging", airDamage, true);
         set[ (int)StockAnimationState.Damaged ]               = new AnimationInfo("Damaged", airDamage);
         set[ (int)StockAnimationState.AirDamageShot ]         = new AnimationInfo("Air Damaged", airDamage);
      
         set[ (int)StockAnimationState.Defend ]                = new AnimationInfo("Defend", lowering);
         set[ (int)StockAnimationState.DefendRetreat ]         = new AnimationInfo("Defend Retreat", neutral, true);
         set[ (int)StockAnimationState.DefendHit ]             = new AnimationInfo("Defend Hit", damage);
         set[ (int)StockAnimationState.AirDefend ]             = new AnimationInfo("Air Defend", lowering);
         set[ (int)StockAnimationState.AirDefendHit ]          = new AnimationInfo("Air Defend Hit", damage);
         set[ (int)StockAnimationState.Descent ]               = new AnimationInfo("Descent", .3f);
         set[ (int)StockAnimationState.FallBack ]              = new AnimationInfo("Fall Back", superfast);
      
         set[ (int)StockAnimationState.FallForward ]           = new AnimationInfo("Fall Forward", superfast);
         set[ (int)StockAnimationState.FallenHitForward ]      = new AnimationInfo("Fallen Hit Forward", fast);
         set[ (int)StockAnimationState.FallenHit ]             = new AnimationInfo("Fallen Hit", fast);
         set[ (int)StockAnimationState.Fallen ]                = new AnimationInfo("Fallen", veryfast);
         set[ (int)StockAnimationState.FallenForward ]         = new AnimationInfo("Fallen Forward", veryfast);
         set[ (int)StockAnimationState.Float ]                 = new AnimationInfo("Float", neutral);
         set[ (int)StockAnimationState.GetupFaceFirst ]        = new AnimationInfo("Getup Face-First", slow);
      
         set[ (int)StockAnimationState.GetupSupine ]           = new AnimationInfo("Getup", slow);
         set[ (int)StockAnimationState.Ledgeclimb ]            = new AnimationInfo("LedgeClimb", .35f);
         set[ (int)StockAnimationState.LedgeGrab ]             = new AnimationInfo("Dangle", damage);
         set[ (int)StockAnimationState.Lift ]                  = new AnimationInfo("Lift", medfast);
         set[ (int)StockAnimationState.Pickup ]                = new AnimationInfo("Pickup", medfast);
         set[ (int)StockAnimationState.Run ]                   = new AnimationInfo("Run", neutral, true);
      
         set[ (int)StockAnimationState.Stance ]                = new AnimationInfo("Felix Stance", neutral, true);
         set[ (int)StockAnimationState.Swim ]                  = new AnimationInfo("Swim", neutral, true);
         set[ (int)StockAnimationState.SoftLand ]              = new AnimationInfo("Soft Land", .22f);
         set[ (int)StockAnimationState.Walk ]                  = new AnimationInfo("Walk", neutral, true);
         set[ (int)StockAnimationState.WallSlide ]             = new AnimationInfo("WallSlide", fast);
         set[ (int)StockAnimationState.WeaponStance ]          = new AnimationInfo("Sword Stance", neutral, true);
         // The one-handed throw uses 70% of medium: 0.4 × 0.7 = 0.28.
         set[ (int)StockAnimationState.ThrowOneHand ]          = new AnimationInfo("One Hand Throw", medium * .7f);
            set[ (int)StockAnimationState.ThrowOverhead ]         = new AnimationInfo("Overhead Throw", medium);

         set[ (int)StockAnimationState.Preattack ]             = new AnimationInfo("Preattack", .25f);
         set[ (int)StockAnimationState.PreattackMove ]         = new AnimationInfo("Preattack Move", .35f, true);
      
         set[ (int)StockAnimationState.StaggerBack ]           = new AnimationInfo("Stagger Back", neutral, true);
         set[ (int)StockAnimationState.StaggerFront ]          = new AnimationInfo("Stagger Forward", neutral, true);
         set[ (int)StockAnimationState.TumbleBack ]            = new AnimationInfo("Tumble Back", neutral, true);
         set[ (int)StockAnimationState.TumbleFront ]           = new AnimationInfo("Tumble Forward", neutral, true);
         set[ (int)StockAnimationState.DodgeBack ]             = new AnimationInfo("Dodge Back", .2f);
         set[ (int)StockAnimationState.SitLanding ]            = new AnimationInfo("Sit Landing", .25f);
         set[ (int)StockAnimationState.HardFallBack ]          = new AnimationInfo("Fall Back Hard", .2f);

         set[ (int)StockAnimationState.WeaponClash ]           = new AnimationInfo("Weapon Clash", .2f);
         set[ (int)StockAnimationState.ThrownFront ]           = new AnimationInfo("Thrown Forward", superfast);
         set[ (int)StockAnimationState.ThrownBack ]            = new AnimationInfo("Thrown Back", superfast);
         set[ (int)StockAnimationState.OnAlert ]               = new AnimationInfo("On Alert", damage);
         set[ (int)StockAnimationState.Roll ]                  = new AnimationInfo("Roll Forward", .32f);
         set[ (int)StockAnimationState.Glide ]                 = new AnimationInfo("Flapping2", neutral, true);
         set[ (int)StockAnimationState.Slide ]                 = new AnimationInfo("Slide", neutral, true);
      }

      /// <summary>
      /// Only Stance changes. This and the three overlays below keep every other state from the
      /// Felix table.
      /// </summary>
      static void SetGenericAnimations(Character ent)
      {
         ent.AnimationSet[ (int)StockAnimationState.Stance ] = new AnimationInfo("Generic Stance", 0, true);
      }

      static void SetWileyAnimations(Character ent)
      {
         ent.AnimationSet[ (int)StockAnimationState.Stance ] = new AnimationInfo("Wiley Stance", 0, true);
      }

      static void SetBrutusAnimations(Character ent)
      {
         ent.AnimationSet[ (int)StockAnimationState.Stance ] = new AnimationInfo("Brutus Stance", 0, true);
      }

      static void SetKarinaAnimations(Character ent)
      {
         ent.AnimationSet[ (int)StockAnimationState.Stance ] = new AnimationInfo("Karina Stance", 0, true);
      }

      /// <summary>
      /// Applies combo links, damage types and base powers shared by every attack set. It indexes
      /// slots with the Dictionary indexer, which throws KeyNotFoundException if a slot is missing,
      /// so the Felix base must already be in place.
      /// </summary>
      static void SetGeneralAttackStats(Character ent)
      {
         Dictionary<int, Attack> set = ent.AttackSet;
         
         set[(int)AttackID.KickSoccer].DamageType = DamageType.Severe;
         set[(int)AttackID.KickHopping].DamageType = DamageType.Heavy;
         set[(int)AttackID.KickDirectAir].DamageType = DamageType.Heavy;
         set[(int)AttackID.SlashDownward].DamageType = DamageType.Severe;
         set[(int)AttackID.SlashDirectAir].DamageType = DamageType.Heavy;
         
         // Light combo chains: LightHook to KickLowSide to KickSoccer, and SlashBasic to
         // SlashUpward to SlashDownward. Some sets later cut the first chain by setting
         // KickLowSide's link to null after this call.
         set[(int)AttackID.LightHook].LightComboAttackID = AttackID.KickLowSide;
         set[(int)AttackID.KickLowSide].LightComboAttackID = AttackID.KickSoccer;
         set[(int)AttackID.SlashBasic].LightComboAttackID = AttackID.SlashUpward;
         set[(int)AttackID.SlashUpward].LightComboAttackID = AttackID.SlashDownward;

         // Standard combos branch out of the light chain. For example, LightHook leads to
         // LungingPunch, which leads on to KickHopping.
         set[(int)AttackID.LightHook].StandardComboAttackID = AttackID.LungingPunch;
         set[(int)AttackID.KickLowSide].StandardComboAttackID = AttackID.KickHopping;
         set[(int)AttackID.SlashBasic].StandardComboAttackID = AttackID.SlashBack;
         set[(int)AttackID.SlashUpward].StandardComboAttackID = AttackID.SlashBack;
         set[(int)AttackID.LungingPunch].StandardComboAttackID = AttackID.KickHopping;


         // Base powers are assigned outright, so any per-set multiplier must come after this call.
         // The derived values are heavy = 1.7 × 3 = 5.1 and KickKnee = Lerp(1.7, 5.1, 0.5) = 3.4.
         // Only top-level attacks are set; chained follow-up attacks keep their own Power.
         float basic = .7f;
         float medium = 1.7f;
         float std = 1f;
         float heavy = medium * 3f;
         set[(int)AttackID.LightHook].Power = basic;
         set[(int)AttackID.KickLowSide].Power = basic;
         set[(int)AttackID.KickSoccer].Power = basic;
         set[(int)AttackID.LungingPunch].Power = std;
         set[(int)AttackID.KickSpinning].Power = medium;
         set[(int)AttackID.KickOverhead].Power = medium;
         set[(int)AttackID.KickDirectAir].Power = std;
         set[(int)AttackID.LightHookAir].Power = basic;
         set[(int)AttackID.KickWhirlAir].Power = medium;
         set[(int)AttackID.KickHurricane].Power = heavy;
         set[(int)AttackID.KickKnee].Power = MathHelper.Lerp(medium, heavy, .5f);
      }

      /// <summary>
      /// Sets the timing of an attack and of every attack chained after it through
      /// ConsecutiveAttack, handling the chain before the attack itself. SpeedTimed is assigned
      /// outright, but the windup and lag mods are multiplied, so each call compounds. A Heavy
      /// attack with windup 1.5 becomes 1.8 after one call.
      /// </summary>
      static void ConfigAttack(Attack attack)
      {
         if (attack.ConsecutiveAttack != null)
         {
            ConfigAttack(attack.ConsecutiveAttack);
         }

         float defDur = .35f;

         if (attack.Type == AttackType.Light)
         {
            defDur = .35f;
         }
         else if (attack.Type == AttackType.Standard)
         {
            defDur = .4f;

            attack.WindupDurationMod *= 1.1f;
            attack.LagDurationMod *= 1.1f;
         }
         else if (attack.Type == AttackType.Heavy)
         {
            defDur = .47f;
            attack.WindupDurationMod *= 1.2f;
            attack.LagDurationMod *= 1.2f;
         }
         else if (attack.Type == AttackType.SpecialMove)
         {
            defDur = .37f;
         }

         attack.Animation.SpeedTimed = defDur;
      }

      /// <summary>
      /// Runs ConfigAttack on keys 0 to Count - 1. This assumes the dictionary keys are contiguous
      /// from zero; a gap makes the indexer throw. The assignments after the loop override the
      /// values the loop computed.
      /// </summary>
      static void SetAttackSpeed(Character ent)
      {
         Dictionary<int, Attack> set = ent.AttackSet;
         for (int i = 0; i < set.Count; i++)
         {
            ConfigAttack(set[i]);
         }


         // Bash's windup is assigned after the loop, so the ×1.1 Standard scaling does not apply
         // to it and it stays exactly 1.5.
         set[(int)AttackID.KickLowSideAir].Animation.SpeedTimed = .3f;
         set[(int)AttackID.Bash].HangDuration = 150;
         set[(int)AttackID.Bash].WindupDurationMod = 1.5f;
      }

      /// <summary>
      /// Base attack table used by every character. It creates every slot that the other sets and
      /// SetGeneralAttackStats index. Sword attacks follow the character's handedness through the
      /// hand local.
      /// </summary>
      static void SetFelixAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;

         attackSet[ (int)AttackID.LightHook ]           = new Attack("Light Hook", AttackType.Light, Handedness.Left);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Low Side Kick", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickSoccer ]          = new Attack("Soccer Kick", AttackType.Light, Handedness.Left);

         
         attackSet[ (int)AttackID.SlashBasic ]          = new Attack("Sword Swipe", AttackType.Light, false, true, hand);
         attackSet[ (int)AttackID.SlashUpward ]         = new Attack("Upward Sword Slash", AttackType.Light, false, true, hand);
         attackSet[ (int)AttackID.SlashDownward ]       = new Attack("Downward Hop Slash", AttackType.Light, false, true, hand);
         attackSet[ (int)AttackID.SlashBack ]           = new Attack("Backslash", AttackType.Standard, false, true, hand);
         attackSet[ (int)AttackID.SlashCrescent ]       = new Attack("Crescent Slash", AttackType.Heavy, false, true, hand);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Spin Kick", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("High Roundhouse Kick2", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Lunging Punch", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Hop Kick3", AttackType.Standard, Handedness.Left);
   
         
         // With this windup of 1.5, the Heavy scaling in SetAttackSpeed brings KickSpinning to
         // 1.8. Its lag, halved here from the constructor value, is then multiplied by 1.2.
         attackSet[ (int)AttackID.KickSpinning ].StrikeDurationMod = 2f;
         attackSet[ (int)AttackID.KickSpinning ].LagDurationMod = attackSet[ (int)AttackID.KickSpinning ].LagDurationMod / 2f;
         attackSet[ (int)AttackID.KickSpinning ].WindupDurationMod = 1.5f;
   
   
         attackSet[ (int)AttackID.KickStraightSide ]    = new Attack("Straight Side Kick", AttackType.Light, Handedness.Both);
         attackSet[ (int)AttackID.Bash ]                = new Attack("Overhead Bash", AttackType.Standard, false, true, Handedness.Both);
         attackSet[ (int)AttackID.CarryWhirlAttack ]    = new Attack("CarryWhirlAttack", AttackType.Heavy, false, true, Handedness.Both);
   
         attackSet[ (int)AttackID.KickDownward ]        = new Attack("Air Stomp", AttackType.Standard, true, false, Handedness.Both);
         attackSet[ (int)AttackID.LightHookAir ]        = new Attack("Air Hook", AttackType.Light, true, false, Handedness.Right);
         attackSet[ (int)AttackID.KickWhirlAir ]        = new Attack("Clockwork Kick", AttackType.Heavy, true, false, Handedness.Both);
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Direct Kick", AttackType.Standard, true, false, Handedness.Both);
         attackSet[ (int)AttackID.SlashDirectAir ]      = new Attack("Air Sword Swipe", AttackType.Standard, true, true, hand);
   
         attackSet[(int)AttackID.KickLowSideAir]        = new Attack("GroundKick", AttackType.Standard, Handedness.Both);
         
         attackSet[ (int)AttackID.KickHurricane ]       = new Attack("Hurricane Kick", AttackType.SpecialMove, Handedness.Right);
         attackSet[ (int)AttackID.KickKnee ]            = new Attack("Jumping Knee Attack", AttackType.SpecialMove, Handedness.Left);
   
         attackSet[ (int)AttackID.LungingPunch ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickHopping ].Thrust = HeavyAirThrust;
         attackSet[ (int)AttackID.KickSoccer ].Thrust = LightThrust;
         // KickSpinning keeps only the vertical part of HeavyAirThrust, giving (0, 15).
         attackSet[ (int)AttackID.KickSpinning ].Thrust = new Vector2(0, HeavyAirThrust.Y);
         attackSet[ (int)AttackID.KickOverhead ].Thrust = HeavyAirThrust;
   
         attackSet[ (int)AttackID.SlashDownward ].Thrust = new Vector2(LightThrust.X, 5);
   
         // KickHopping is a Standard attack, so this lag of 1.2 becomes 1.32 after SetAttackSpeed.
         attackSet[ (int)AttackID.KickHopping ].LagDurationMod = GameStats.BasicTimeMod;
   
         // The hurricane kick repeats from frame 1 and takes thrust from analog input. Its 2.8
         // windup survives SetAttackSpeed because special moves are not scaled.
         attackSet[ (int)AttackID.KickHurricane ].Thrust = new Vector2(7, 17);
         attackSet[ (int)AttackID.KickHurricane ].IsLooped = true;
         attackSet[ (int)AttackID.KickHurricane ].LoopingFrame = 1;
         attackSet[ (int)AttackID.KickHurricane ].IsAnalogThrusted = true;
         attackSet[ (int)AttackID.KickHurricane ].HasLanding = true;
         attackSet[ (int)AttackID.KickHurricane ].WindupDurationMod = 2.8f;
         attackSet[ (int)AttackID.KickHurricane ].StrikeDurationMod = .8f;
   
         attackSet[ (int)AttackID.KickKnee ].Thrust = new Vector2(17, 17);
         attackSet[ (int)AttackID.KickKnee ].WindupDurationMod = 1.0f;
         attackSet[ (int)AttackID.KickKnee ].LagDurationMod = 1.5f;
         attackSet[ (int)AttackID.KickKnee ].HasLanding = true;
   
         attackSet[ (int)AttackID.KickHurricane ].SpiritCost = 30;
         attackSet[ (int)AttackID.KickKnee ].SpiritCost = 20;

         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;

         // Must run after every slot above exists. It also resets Power for the listed slots, so
         // no per-attack power tweak belongs before it.
         SetGeneralAttackStats(ent);
         SetAttackSpeed(ent);

         // Assigned after SetAttackSpeed, so these values replace the Heavy ×1.2 windup scaling
         // for KickWhirlAir.
         attackSet[ (int)AttackID.KickWhirlAir ].WindupDurationMod = 1.25f;
         attackSet[ (int)AttackID.KickWhirlAir ].StrikeDurationMod = 1.25f;
   
         // Technique slot 0 uses ID 0 with alternative 2; slot 1 uses ID 2 with no alternative.
         ent.TechniqueSet[0].ID = 0;
         ent.TechniqueSet[0].AlternativeID = 2;

         ent.TechniqueSet[1].ID = 2;
         ent.TechniqueSet[1].AlternativeID = null;
      }

      /// <summary>
      /// Overlays Wiley's moves onto the Felix base. Slots not reassigned here, such as the sword
      /// slashes and Bash, keep Felix's attacks. The steps run in a fixed order: timing values,
      /// then SetGeneralAttackStats, then power multipliers, then SetAttackSpeed.
      /// </summary>
      static public void SetWileyAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Strong Hook", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Knee Attackv2", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickSoccer ]          = new Attack("Downward Swipe", AttackType.Light, Handedness.Left);
   
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Upward Slash", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Straight Lunge Kick", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Heavy Slash", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Lunging Punch", AttackType.Heavy, Handedness.Right);
         // KickOverhead becomes a two-step chain and KickHurricane a three-step chain.
         // ConfigAttack walks these chains, so their timing values set here are scaled again.
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack = new Attack("Lunging Stab", AttackType.Heavy, Handedness.Left);

         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Hook", AttackType.Standard, true, false, Handedness.Left);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
         attackSet[ (int)AttackID.KickWhirlAir ]        = new Attack("Aerial Bash", AttackType.Heavy, true, false, Handedness.Right);
   
         attackSet[ (int)AttackID.KickHurricane ]       = new Attack("Heavy Slash 2", AttackType.SpecialMove, Handedness.Left);
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack = new Attack("Heavy Slash", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack = new Attack("Upward Slash", AttackType.Heavy, Handedness.Left);
         attackSet[ (int)AttackID.KickKnee ]            = new Attack("Leaping Slash", AttackType.SpecialMove, Handedness.Right);
   
         attackSet[ (int)AttackID.KickLowSide ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickSoccer ].Thrust = LightThrust;
         attackSet[ (int)AttackID.KickHopping ].Thrust = LightThrust;
         attackSet[ (int)AttackID.LungingPunch ].Thrust = HeavyThrust;
         attackSet[ (int)AttackID.LungingPunch ].WindupDurationMod = GameStats.BasicTimeMod;
   
         attackSet[ (int)AttackID.KickSpinning ].Thrust = LightThrust;
         attackSet[ (int)AttackID.KickHopping ].LagDurationMod = GameStats.BasicTimeMod;
   
         attackSet[ (int)AttackID.KickHurricane ].LagDurationMod = .5f;
         // The second hurricane step is Heavy. Its 0.5 windup and lag therefore become 0.6 once
         // SetAttackSpeed runs.
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.WindupDurationMod = .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.LagDurationMod = .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.StrikeDurationMod	= .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack.StrikeDurationMod	= .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack.WindupDurationMod	= .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack.Delay = 100;
         attackSet[ (int)AttackID.KickHurricane ].DamageType = DamageType.Light;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.DamageType = DamageType.Light;
         attackSet[ (int)AttackID.KickHurricane ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack.Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickOverhead ].StrikeDurationMod = .5f;
         attackSet[ (int)AttackID.KickOverhead ].LagDurationMod = .2f;
         
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.StrikeDurationMod = .2f;
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.Delay = 100;

         attackSet[ (int)AttackID.KickOverhead ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.Thrust = LightThrust;
         attackSet[ (int)AttackID.KickOverhead ].DamageType = DamageType.Light;
   
         attackSet[ (int)AttackID.KickKnee ].WindupDurationMod = 2.5f;
         attackSet[ (int)AttackID.KickKnee ].StrikeDurationMod = 3f;
         attackSet[ (int)AttackID.KickKnee ].Thrust = new Vector2(25, 18.5f);
         attackSet[ (int)AttackID.KickKnee ].HasLanding = true;
         
         SetGeneralAttackStats(ent);
   
         // These multipliers apply to powers that SetGeneralAttackStats has just assigned. For
         // example, the top hurricane step becomes 5.1 × 0.3 = 1.53, and the overhead strike
         // becomes 1.7 × 0.6 = 1.02. Follow-up steps scale whatever Power they already hold.
         attackSet[ (int)AttackID.KickHurricane ].Power *= .3f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.Power *= .4f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ConsecutiveAttack.Power *= .5f;
         attackSet[ (int)AttackID.KickOverhead ].Power *= .6f;
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.Power *= .4f;
   
         // The knee attack becomes 3.4 × 1.2 = 4.08.
         attackSet[ (int)AttackID.KickKnee ].Power *= 1.2f;

         // The lunging punch becomes 1 × 1.25 = 1.25, and the spinning kick becomes 1.7 × 1.25 =
         // 2.125.
         attackSet[ (int)AttackID.LungingPunch ].Power *= BasicPowerMod;
         attackSet[ (int)AttackID.KickHopping ].Power *= HeavyPowerMod;
         attackSet[ (int)AttackID.KickDirectAir ].Power *= BasicPowerMod;
         attackSet[ (int)AttackID.KickSpinning ].Power *= BasicPowerMod;

         // Because this base-table pass has already run once, any Felix attack this set does not
         // replace gets its windup and lag scaled a second time.
         SetAttackSpeed(ent);

         attackSet[ (int)AttackID.KickHurricane ].SpiritCost = 30;
         attackSet[ (int)AttackID.KickKnee ].SpiritCost = 20;
   
         // Wiley uses technique IDs 1 and 3, with no alternatives.
         ent.TechniqueSet[0].ID = 1;
         ent.TechniqueSet[0].AlternativeID = null;
         ent.TechniqueSet[1].ID = 3;
         ent.TechniqueSet[1].AlternativeID = null;
      }
   
      /// <summary>
      /// Overlays Karina's moves onto the base, following the same order as Wiley: timings, shared
      /// stats, power multipliers, then speed. KickLowSide keeps its light combo link to
      /// KickSoccer.
      /// </summary>
      static public void SetKarinaAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Upward Backhand", AttackType.Light, Handedness.Left);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Lunging Stab", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickSoccer ]          = new Attack("Sweeping High Kick", AttackType.Light, Handedness.Right);
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Thrusting Side Kick", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Lunging High Stab", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Flicker Kick 1", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickSpinning ].ConsecutiveAttack = new Attack("Flicker Kick 2", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Waving Strikes 1", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack = new Attack("Waving Strikes 2", AttackType.Heavy, Handedness.Left);
   
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Aerial Stab", AttackType.Standard, true, false, Handedness.Left);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
   
         attackSet[ (int)AttackID.KickHurricane ]       = new Attack("Rocket Stab", AttackType.SpecialMove, Handedness.Left);
         // The rocket stab takes HeavyThrust's X of 45 with no lift. Its follow-up starts
         // thrusting at frame 3 with (7, 13) and ends with a landing.
         attackSet[ (int)AttackID.KickHurricane ].Thrust = new Vector2(HeavyThrust.X, 0);
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack = new Attack("Spin Slash", AttackType.SpecialMove, Handedness.Right);
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.ThrustingFrame = 3;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.Thrust = new Vector2(LightThrust.X, 13);
         attackSet[ (int)AttackID.KickHurricane ].DamageType = DamageType.Light;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.StrikeDurationMod= 2f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.WindupDurationMod= 1.2f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.HasLanding = true;
         attackSet[ (int)AttackID.KickKnee ]            = new Attack("Summersault Kick", AttackType.SpecialMove, Handedness.Both);
   
         attackSet[ (int)AttackID.KickKnee ].WindupDurationMod = 1.5f;
         attackSet[ (int)AttackID.KickKnee ].StrikeDurationMod = 2f;
         attackSet[ (int)AttackID.KickKnee ].Thrust = new Vector2(LightThrust.X, 18);
         attackSet[ (int)AttackID.KickKnee ].HasLanding = true;
   
         
         attackSet[ (int)AttackID.KickLowSide ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickSoccer ].Thrust = LightThrust;
         attackSet[ (int)AttackID.LungingPunch ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickHopping ].Thrust = HeavyThrust;
         attackSet[ (int)AttackID.KickSpinning ].Thrust = new Vector2(LightThrust.X, HeavyAirThrust.Y);
         attackSet[ (int)AttackID.KickOverhead ].Thrust = StandardThrust;
         // Doubling StandardThrust gives (30, 0) for the second waving strike.
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.Thrust = StandardThrust * 2f;
         attackSet[ (int)AttackID.KickHopping ].LagDurationMod = GameStats.BasicTimeMod;
         
         attackSet[ (int)AttackID.KickSpinning ].StrikeDurationMod = .3f;
         attackSet[ (int)AttackID.KickSpinning ].LagDurationMod = .3f;
         attackSet[ (int)AttackID.KickSpinning ].ConsecutiveAttack.StrikeDurationMod = .3f;
         attackSet[ (int)AttackID.KickSpinning ].ConsecutiveAttack.LagDurationMod = .3f;
         attackSet[ (int)AttackID.KickOverhead ].StrikeDurationMod = .7f;
         attackSet[ (int)AttackID.KickOverhead ].LagDurationMod = .2f;
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.WindupDurationMod = .5f;
         attackSet[ (int)AttackID.KickSpinning ].DamageType = DamageType.Light;
         attackSet[ (int)AttackID.KickOverhead ].DamageType = DamageType.Light;
         
         SetGeneralAttackStats(ent);
   
         // The hurricane becomes 5.1 × 0.5 = 2.55, and the spinning and overhead kicks each become
         // 1.7 × 0.6 = 1.02.
         attackSet[ (int)AttackID.KickHurricane ].Power *= .5f;
         attackSet[ (int)AttackID.KickHurricane ].ConsecutiveAttack.Power *= .7f;
         attackSet[ (int)AttackID.KickSpinning ].Power *= .6f;
         attackSet[ (int)AttackID.KickSpinning ].ConsecutiveAttack.Power *= .7f;
         attackSet[ (int)AttackID.KickOverhead ].Power *= .6f;
         attackSet[ (int)AttackID.KickOverhead ].ConsecutiveAttack.Power *= .7f;
         
         SetAttackSpeed(ent);

         attackSet[ (int)AttackID.KickHurricane ].SpiritCost = 30;
         attackSet[ (int)AttackID.KickKnee ].SpiritCost = 20;
   
         // Slot 0 uses ID 0 with alternative 5; slot 1 uses ID 5 with no alternative.
         ent.TechniqueSet[0].ID = 0;
         ent.TechniqueSet[1].AlternativeID = null;
         ent.TechniqueSet[0].AlternativeID = 5;
         ent.TechniqueSet[1].ID = 5;
      }

      /// <summary>
      /// Overlays Brutus's moves. KickSoccer is not reassigned, so Brutus keeps Felix's soccer kick
      /// but is given LightThrust below.
      /// </summary>
      static public void SetBrutusAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Low Punch", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Downward Spike", AttackType.Light, Handedness.Left);
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Shoulder Attack", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Lunging Haymaker", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Rocket Uppercut", AttackType.Heavy, Handedness.Right);
         attackSet[ (int)AttackID.KickSpinning ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Head Gore", AttackType.Heavy, Handedness.Both);
         // Head Gore thrusts at (22, 0). Its windup of 1.5 becomes 1.8 after Heavy scaling.
         attackSet[ (int)AttackID.KickOverhead ].Thrust = LightThrust + StandardThrust;
         attackSet[ (int)AttackID.KickOverhead ].WindupDurationMod = GameStats.HeavyTimeMod;
   
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Stomp", AttackType.Standard, true, false, Handedness.Right);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
         attackSet[ (int)AttackID.KickWhirlAir ]        = new Attack("Aerial Bash", AttackType.Heavy, true, false, Handedness.Left);
   
         attackSet[ (int)AttackID.KickHurricane ]       = new Attack("Bull Charge", AttackType.SpecialMove, Handedness.Both);
         attackSet[ (int)AttackID.KickHurricane ].Thrust = HeavyThrust;
         // The bull charge starts thrusting at frame 7. As a special move, its windup and strike
         // of 3 stay unscaled.
         attackSet[ (int)AttackID.KickHurricane ].ThrustingFrame = 7;
         attackSet[ (int)AttackID.KickHurricane ].WindupDurationMod = 3f;
         attackSet[ (int)AttackID.KickHurricane ].StrikeDurationMod = 3f;
         attackSet[ (int)AttackID.KickHurricane ].LagDurationMod = 1.5f;
         attackSet[ (int)AttackID.KickKnee ]            = new Attack("Leaping Bash", AttackType.SpecialMove, Handedness.Right);
   
         attackSet[ (int)AttackID.KickKnee ].WindupDurationMod = 3f;
         attackSet[ (int)AttackID.KickKnee ].StrikeDurationMod = 2f;
         attackSet[ (int)AttackID.KickKnee ].Thrust = new Vector2(17, 14);
         attackSet[ (int)AttackID.KickKnee ].HasLanding = true;
         
         SetGeneralAttackStats(ent);
   
         attackSet[ (int)AttackID.KickLowSide ].Thrust = LightThrust;
         attackSet[ (int)AttackID.KickSoccer ].Thrust = LightThrust;
         // The shoulder attack thrusts at (60, 0), the largest horizontal push in these tables.
         attackSet[ (int)AttackID.LungingPunch ].Thrust = HeavyThrust + StandardThrust;
         attackSet[ (int)AttackID.LungingPunch ].WindupDurationMod = GameStats.BasicTimeMod;
         attackSet[ (int)AttackID.KickHopping ].Thrust = StandardThrust;
         attackSet[ (int)AttackID.KickDirectAir ].WindupDurationMod = GameStats.BasicTimeMod;
         // Cuts the light chain after LightHook to KickLowSide. It must come after
         // SetGeneralAttackStats, which would otherwise restore the link.
         attackSet[ (int)AttackID.KickLowSide ].LightComboAttackID = null;
         
         // This gives KickOverhead 1.7 × 1.5 = 2.55, KickHurricane 5.1 × 1.25 = 6.375 and KickKnee
         // 3.4 × 1.25 = 4.25.
         attackSet[ (int)AttackID.KickOverhead ].Power *= GameStats.HeavyPowerMod;
         attackSet[ (int)AttackID.KickDirectAir ].Power *= GameStats.BasicPowerMod;
         attackSet[ (int)AttackID.KickHurricane ].Power *= GameStats.BasicPowerMod;
         attackSet[ (int)AttackID.KickKnee ].Power *= GameStats.BasicPowerMod;

         SetAttackSpeed(ent);
         attackSet[ (int)AttackID.KickHurricane ].SpiritCost = 30;
         attackSet[ (int)AttackID.KickKnee ].SpiritCost = 20;
   
         // Slot 0 uses ID 1; slot 1 uses ID 4 with alternative 1.
         ent.TechniqueSet[0].ID = 1;
         ent.TechniqueSet[0].AlternativeID = null;
         ent.TechniqueSet[1].AlternativeID = 1;
         ent.TechniqueSet[1].ID = 4;
      }

      /// <summary>
      /// Boss attack set. It matches SetGenericAttacks except that both technique slots use ID 6.
      /// The three disabled slots still hold Felix's attacks, which are only flagged.
      /// </summary>
      static public void SetHaggardAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Light Hook", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Strong Hook", AttackType.Light, Handedness.Left);
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Lunging Punch", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Lunging Haymaker", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Heavy Slash", AttackType.Heavy, Handedness.Both);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Downward Swipe", AttackType.Heavy, Handedness.Both);
   
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Stomp", AttackType.Standard, true, false, Handedness.Right);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
   
         attackSet[ (int)AttackID.KickHurricane ].IsDisabled = true;
         attackSet[ (int)AttackID.KickKnee ].IsDisabled = true;
         attackSet[ (int)AttackID.KickWhirlAir ].IsDisabled = true;
   
         ent.TechniqueSet[0].ID = 6;
         ent.TechniqueSet[1].ID = 6;
         ent.TechniqueSet[0].AlternativeID = null;
         ent.TechniqueSet[1].AlternativeID = null;
   
         SetGeneralAttackStats(ent);
         
         // Must follow SetGeneralAttackStats so these thrust values are the ones that remain.
         // SetBasicMods sets thrust only and leaves power and combos as assigned.
         SetBasicMods(attackSet);

         attackSet[ (int)AttackID.KickLowSide ].LightComboAttackID = null;

         SetAttackSpeed(ent);
      }

      /// <summary>
      /// Shared enemy attack set with the special moves and the whirl air kick disabled. Both
      /// technique slots use ID 1, and the light chain stops at KickLowSide.
      /// </summary>
      static public void SetGenericAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Light Hook", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Strong Hook", AttackType.Light, Handedness.Left);
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Lunging Punch", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Lunging Haymaker", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Heavy Slash", AttackType.Heavy, Handedness.Both);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Downward Swipe", AttackType.Heavy, Handedness.Both);
   
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Stomp", AttackType.Standard, true, false, Handedness.Right);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
   
         attackSet[ (int)AttackID.KickHurricane ].IsDisabled = true;
         attackSet[ (int)AttackID.KickKnee ].IsDisabled = true;
         attackSet[ (int)AttackID.KickWhirlAir ].IsDisabled = true;
   
         ent.TechniqueSet[0].ID = 1;
         ent.TechniqueSet[1].ID = 1;
         ent.TechniqueSet[0].AlternativeID = null;
         ent.TechniqueSet[1].AlternativeID = null;

         SetGeneralAttackStats(ent);
         
         SetBasicMods(attackSet);
         
         attackSet[ (int)AttackID.KickLowSide ].LightComboAttackID = null;

         SetAttackSpeed(ent);
      }

      /// <summary>
      /// Variant enemy set. It differs mainly in animation names, and its KickOverhead is a
      /// Standard attack instead of Heavy, so it is scaled by 1.1 rather than 1.2.
      /// </summary>
      static public void SetGenericBAttacks(Character ent)
      {
         Dictionary<int, Attack> attackSet = ent.AttackSet;
         Handedness hand = ent.Handeness;
         attackSet[ (int)AttackID.LightHook ]           = new Attack("Knee Attackv2", AttackType.Light, Handedness.Right);
         attackSet[ (int)AttackID.KickLowSide ]         = new Attack("Low Side Kick", AttackType.Light, Handedness.Left);
         
         attackSet[ (int)AttackID.LungingPunch ]        = new Attack("Downward Swipe", AttackType.Standard, Handedness.Right);
         attackSet[ (int)AttackID.KickHopping ]         = new Attack("Soccer Kick", AttackType.Standard, Handedness.Left);
         
         attackSet[ (int)AttackID.KickSpinning ]        = new Attack("Heavy Slash", AttackType.Heavy, Handedness.Both);
         attackSet[ (int)AttackID.KickOverhead ]        = new Attack("Hop Kick3", AttackType.Standard, Handedness.Left);
   
         attackSet[ (int)AttackID.KickDirectAir ]       = new Attack("Air Stomp", AttackType.Standard, true, false, Handedness.Right);
         attackSet[ (int)AttackID.KickDirectAir ].IsAutoTargeted = true;
   
         attackSet[ (int)AttackID.KickHurricane ].IsDisabled = true;
         attackSet[ (int)AttackID.KickKnee ].IsDisabled = true;
         attackSet[ (int)AttackID.KickWhirlAir ].IsDisabled = true;
   
         ent.TechniqueSet[0].ID = 1;
         ent.TechniqueSet[1].ID = 1;
         ent.TechniqueSet[0].AlternativeID = null;
         ent.TechniqueSet[1].AlternativeID = null;

         SetGeneralAttackStats(ent);
         
         
         SetBasicMods(attackSet);

         // These run after SetBasicMods and override it: LightHook gets (7, 0), and KickOverhead
         // gets the lifting (10, 15) instead of StandardThrust.
         attackSet[ (int)AttackID.LightHook ].Thrust = LightThrust;
         attackSet[ (int)AttackID.KickOverhead ].Thrust = HeavyAirThrust;

         attackSet[ (int)AttackID.KickLowSide ].LightComboAttackID = null;
      
      	SetAttackSpeed(ent);
      }

      /// <summary>
      /// Assigns the shared enemy thrusts. SlashDownward still holds Felix's attack here, so its
      /// (7, 5) thrust is replaced with a flat (7, 0).
      /// </summary>
      static void SetBasicMods(Dictionary<int, Attack> set)
      {
         set[(int)AttackID.SlashDownward].Thrust = LightThrust;
         set[(int)AttackID.LungingPunch].Thrust = StandardThrust;
         set[(int)AttackID.KickHopping].Thrust = StandardThrust;
         
         set[(int)AttackID.KickSoccer].Thrust = LightThrust;
         set[(int)AttackID.KickSpinning].Thrust = LightThrust;
         set[(int)AttackID.KickOverhead].Thrust = StandardThrust;
      }
   }
}
