/*
 * Acts as the game's static content registry and loader. It holds the character atlas, two texture
 * lists, the animations, the cinema pose and facial expression tables, and the character and level
 * rosters. Call order matters. LoadAnimations must fill Animations before LoadTextures, which
 * looks up pose animations by name and throws on a missing key. LoadTextures must run before
 * LoadLevel and LoadCharacter, which bind against Textures and CharacterTextures. LoadCollections
 * fills the rosters whose list positions serve as character and level IDs, and the three Load
 * methods fetch each asset through TandemContentManager.LoadCopy.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Vulpine;
using Vulpine.Character;
using Vulpine.Level;
using Vulpine.Input;
using Vulpine.Animation;

namespace MelveTro
{
    /// <summary>
    /// Content manager subclass that adds a second, uncached way to read assets alongside the
    /// normal cached Load.
    /// </summary>
    public class TandemContentManager : ContentManager
    {
        /// <summary>
        /// The service provider is passed straight to the base, which uses it to reach the graphics
        /// device service when reading assets.
        /// </summary>
        public TandemContentManager(IServiceProvider serviceProvider)
        : base(serviceProvider)
        {

        }

        /// <summary>
        /// ReadAsset bypasses the ContentManager cache, so every call gives a new instance that the
        /// caller can change without affecting other loads.
        /// </summary>
        public T LoadCopy<T>(string assetName)
        {
            // Passing null as the disposable-recording action means the manager does not track the
            // asset's disposable parts, so Unload on this manager does not dispose them.
            return base.ReadAsset<T>(assetName, null);
        }

    }


    /// <summary>
    /// Every member is a public static field or method, so all of this state is shared across the
    /// whole game.
    /// </summary>
    public static class Main
    {
        /// <summary>
        /// Built in a static initializer, so Program.Game must already exist when Main is first
        /// touched.
        /// </summary>
        public static TandemContentManager Content = new TandemContentManager(Program.Game.Service);

        /// <summary>
        /// Starts as an empty atlas and is replaced in LoadTextures, so a character loaded before
        /// that binds against the empty one.
        /// </summary>
        public static TextureAtlas CharacterTextures = new TextureAtlas();
        /// <summary>
        /// Keyed by file name without its last four characters, filled only from the
        /// Images/Interface folder.
        /// </summary>
        public static SortedList<string, TextureImage> InterfaceTextures = new SortedList<string, TextureImage>();
        /// <summary>
        /// The Textures and Objects folders share this one key space.
        /// </summary>
        public static SortedList<string, TextureImage> Textures = new SortedList<string, TextureImage>();
        /// <summary>
        /// Keyed by .ani file name without extension, filled by LoadAnimations.
        /// </summary>
        public static SortedList<string, Vulpine.Animation.Animation> Animations = new SortedList<string, Vulpine.Animation.Animation>();
        /// <summary>
        /// Filled in LoadTextures by looking up named entries in Animations.
        /// </summary>
        public static SortedList<Vulpine.Theater.CinemaPose, Vulpine.Animation.Animation> PoseAnimations = new SortedList<Vulpine.Theater.CinemaPose, Vulpine.Animation.Animation>();
        public static SortedList<Vulpine.Theater.FacialExpression, Vulpine.Animation.Expression> FacialExpressions = new SortedList<Vulpine.Theater.FacialExpression, Vulpine.Animation.Expression>();


        /// <summary>
        /// An entry's index in this list is its character ID.
        /// </summary>
        public static List<CharacterInfo> BattleCharacterCollection = new List<CharacterInfo>();
        /// <summary>
        /// An entry's index in this list is its level ID, as read by GetLevelFile.
        /// </summary>
        public static List<LevelInfo> LevelCollection = new List<LevelInfo>();

        /// <summary>
        /// With no directory part, GetDirectoryName returns an empty string, so "Forest.lvl"
        /// becomes "\\Forest" and the caller's prefix gains a doubled separator.
        /// </summary>
        private static string GetAssetPath(string asset)
        {
            // Strips the extension because the content pipeline addresses assets by name only,
            // e.g. "Official\\Forest.lvl" becomes "Official\\Forest".
            return Path.GetDirectoryName(asset) + "\\" + Path.GetFileNameWithoutExtension(asset);
        }

        public static string GetCharacterName(int characterID)
        {
            // -1 is the random-pick sentinel; any other out-of-range ID throws.
            if (characterID == -1) return "Random";
            // Needs LoadCollections to have run; until then every ID other than -1 throws.
            return BattleCharacterCollection[characterID].Name;
        }

        /// <summary>
        /// Unlike LoadLevel and LoadCharacter, the prefab is returned as read, with no fix-up or
        /// initialization step.
        /// </summary>
        public static LevelPrefab LoadPrefab(string asset)
        {
            return Content.LoadCopy<LevelPrefab>("Content\\Prefab\\" + GetAssetPath(asset));
        }

        public static Level LoadLevel(string asset)
        {
            // Traced from GetLevelFile(1): "Official\\Forest.lvl" becomes the asset name
            // "Content\\Levels\\Official\\Forest".
            Level level = Content.LoadCopy<Level>("Content\\Levels\\" + GetAssetPath(asset));
            // Level fix-up must run before texture binding, which uses the already loaded Textures
            // list.
            level.FixXmlLoad();
            level.LoadInitialization(Textures);

            return level;
        }

        public static Character LoadCharacter(string asset)
        {
            Character chr = Content.LoadCopy<Character>("Content\\Characters\\" + GetAssetPath(asset));
            // Order matters: initialize, then build vertices against the character atlas, then the
            // matrix; the atlas must be loaded first.
            chr.Initialize();
            chr.UpdateLocalVerticies(CharacterTextures);
            chr.UpdateMatrix();

            return chr;
        }

        /// <summary>
        /// The path argument is unused; this appends, so a second call duplicates every entry and
        /// shifts no IDs but lengthens the lists.
        /// </summary>
        public static void LoadCollections(string FilePath)
        {
            // List order defines character IDs used by MatchEntrant.CharacterID.
            BattleCharacterCollection.Add(new CharacterInfo("Felix", "Felix.chr", AnimationSet.Felix, AttackSet.Felix, StatSet.Felix));
            BattleCharacterCollection.Add(new CharacterInfo("Wiley", "Wiley.chr", AnimationSet.Wiley, AttackSet.Wiley, StatSet.Wiley));
            BattleCharacterCollection.Add(new CharacterInfo("Brutus", "Brutus.chr", AnimationSet.Brutus, AttackSet.Brutus, StatSet.Brutus));
            // With this order, IDs run Felix 0, Wiley 1, Brutus 2, Karina 3, so
            // GetCharacterName(3) returns "Karina" and 4 throws.
            BattleCharacterCollection.Add(new CharacterInfo("Karina", "Karina.chr", AnimationSet.Karina, AttackSet.Karina, StatSet.Karina));

            // Only the two plain fill sets go through ColorHelp.Alpha with 180; the B variants are
            // built without it, and fillSet1 with fillSet1B is reused by three levels.
            ColorSet fillSet1 = ColorHelp.Alpha(new ColorSet(Color.CornflowerBlue, new Color(200, 200, 200)), 180);
            ColorSet fillSet1B = new ColorSet(Color.Blue, Color.White);
            ColorSet fillSet2 = ColorHelp.Alpha(new ColorSet(Color.Black, new Color(50, 50, 50)), 180);
            ColorSet fillSet2B = new ColorSet(Color.Black, Color.CornflowerBlue);

            // List order defines LevelId values passed to GetLevelFile.
            LevelCollection.Add(new LevelInfo("Alpine Forest", "BattleStage.lvl", 0, fillSet1, fillSet1B, Color.Black));
            // Level IDs follow this order from Alpine Forest at 0 to Marble Complex at 7, so
            // GetLevelFile(1) returns "Official\\Forest.lvl".
            LevelCollection.Add(new LevelInfo("Night Forest", "Forest.lvl", 2, new ColorSet(Color.Black,  new Color(75,75,75)), ColorSet.SolidBlack, Color.Black));
            LevelCollection.Add(new LevelInfo("Two Towers", "TwoTowers.lvl", 1, fillSet2, fillSet2B, Color.Black));
            LevelCollection.Add(new LevelInfo("The Pyramid", "Pyramid.lvl", 0, fillSet1, fillSet1B, Color.Goldenrod));
            LevelCollection.Add(new LevelInfo("Prisms", "Prisms.lvl", 1, ColorSet.SolidBlack, ColorSet.SolidBlack, Color.White));
            LevelCollection.Add(new LevelInfo("Corridors", "Corridors.lvl", 1, fillSet1, new ColorSet(Color.Black, Color.DarkViolet), Color.Black));
            LevelCollection.Add(new LevelInfo("Sunset Field", "Field.lvl", 0, new ColorSet(Color.Orange, new Color(255, 255, 255)), new ColorSet(Color.OrangeRed, Color.White), Color.DarkRed));
            LevelCollection.Add(new LevelInfo("Marble Complex", "MarbleComplex.lvl", 1, ColorSet.SolidBlack, ColorSet.SolidBlack, Color.Black));
        }

        /// <summary>
        /// Any id outside 0 to Count-1 throws ArgumentOutOfRangeException; unlike GetCharacterName
        /// there is no -1 case.
        /// </summary>
        public static string GetLevelFile(int id)
        {
            // The result is meant for LoadLevel, whose GetAssetPath then drops the ".lvl"
            // extension.
            return "Official\\" + LevelCollection[id].FileName;
        }

        /// <summary>
        /// Loads through the game's own cached content manager rather than Main.Content, so repeat
        /// loads of one file share a texture.
        /// </summary>
        public static void AddTexture(FileInfo file, SortedList<string, TextureImage> list)
        {
            // Cutting the last four characters assumes a three-letter extension such as ".png";
            // names with other extension lengths map to wrong keys.
            Texture2D tex = Program.Game.Content.Load<Texture2D>(file.FullName.Remove(file.FullName.Length - 4, 4));
            // TextureImage gets the name with its extension and the full path, while the list key
            // drops the extension.
            TextureImage texim = TextureImage.Load(tex, file.Name, null, file.FullName);
            // SortedList.Add throws on a duplicate key, so two same-named files across the
            // Textures and Objects folders abort loading.
            list.Add(file.Name.Remove(file.Name.Length - 4, 4), texim);
        }

        /// <summary>
        /// The path argument is unused; every folder is found from the game's content root. A
        /// second call throws, because the texture and pose keys already exist.
        /// </summary>
        public static void LoadTextures(string FilePath)
        {

            // The atlas file is read directly from disk rather than through a content manager.
            CharacterTextures = TextureAtlas.Load(Program.Game.Content.RootDirectory + "/Content/Images/Character.tex");
            // Pixel data is copied into a square GPU texture, then the CPU copy is dropped to free
            // memory; Data is null afterwards.
            CharacterTextures.Texture = new Texture2D(Vulpine.Graphics.Render.Device, (int)CharacterTextures.Size, (int)CharacterTextures.Size);
            // SetData needs Data to hold exactly Size squared values, e.g. a Size of 512 needs
            // 262,144 uints, or the call throws.
            CharacterTextures.Texture.SetData<uint>(CharacterTextures.Data);
            CharacterTextures.Data = null;

            // No file pattern is given, so every file in the folder, whatever its extension, goes
            // to AddTexture.
            DirectoryInfo directory = new DirectoryInfo(Program.Game.Content.RootDirectory + "/Content/Images/Textures");
            foreach (FileInfo file in directory.GetFiles())
                AddTexture(file, Textures);

            directory = new DirectoryInfo(Program.Game.Content.RootDirectory + "/Content/Images/Objects");
            foreach (FileInfo file in directory.GetFiles())
                AddTexture(file, Textures);

            // Interface images go into their own list, so their names may repeat names already
            // used in Textures.
            directory = new DirectoryInfo(Program.Game.Content.RootDirectory + "/Content/Images/Interface");
            foreach (FileInfo file in directory.GetFiles())
                AddTexture(file, InterfaceTextures);

            //Add Cinema Animations
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Masterming, Main.Animations["Mastermind"]);
            // A pose key often differs from its animation name, e.g. Disappointed plays "Tired";
            // each name must match an .ani file loaded by LoadAnimations.
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Disappointed, Main.Animations["Tired"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Lax, Main.Animations["Relax"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Shocked, Main.Animations["Shocked"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Standing, Main.Animations["Standing"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ThoughtActive, Main.Animations["Thinking"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ExertedPresence, Main.Animations["Clear Throat"]);

            PoseAnimations.Add(Vulpine.Theater.CinemaPose.EndTrial, Main.Animations["EndTrial"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.DefeatedSad, Main.Animations["Defeated"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.DefeatedBlank, Main.Animations["DefeatedStare"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.DefeatedAngry, Main.Animations["DefeatedCough"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.DefeatedCocky, Main.Animations["DefeatedThreat"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Magic, Main.Animations["Presto"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.DefeatedCalm, Main.Animations["TurnedThreat"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ThoughtSad, Main.Animations["Empathy"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Shout, Main.Animations["Shout"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Upright, Main.Animations["Upright"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.FrontPaws, Main.Animations["FrontPaws"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ErellBack, Main.Animations["ErellBack"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Look, Main.Animations["Look"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Slump, Main.Animations["Slump"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Shy, Main.Animations["Shy"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.PawDig, Main.Animations["PawDig"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Sit, Main.Animations["Sit"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.SkyPull, Main.Animations["SkyPull"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ThroughtfulSlump, Main.Animations["ThroughtfulSlump"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.ToErell, Main.Animations["ToErell"]);
            PoseAnimations.Add(Vulpine.Theater.CinemaPose.Turns, Main.Animations["Turns"]);

            //Expressions
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Calm, Expression.CreateExpression(ExpressionType.Smile, ExpressionType.Smile, PupilDirect.Right, 0, 0));
            // Happy and Grin are built from the same arguments, as are Blank and Eyes, yet each
            // gets its own entry.
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Happy, Expression.CreateExpression(ExpressionType.Glad, ExpressionType.Glad, PupilDirect.Right, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Neutral, Expression.CreateExpression(ExpressionType.Frown, ExpressionType.Frown, PupilDirect.Right, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Angry, Expression.CreateExpression(ExpressionType.Smile, ExpressionType.Frown, PupilDirect.Right, 0, 1));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Blank, Expression.CreateExpression(ExpressionType.Normal, ExpressionType.Normal, PupilDirect.Right, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.FakeEmpathy, Expression.CreateExpression(ExpressionType.Smile, ExpressionType.Smile, PupilDirect.Right, 1, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.FakeShock, Expression.CreateExpression(ExpressionType.Glad, ExpressionType.Glad, PupilDirect.Right, (float)0.75, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.FakeHurt, Expression.CreateExpression(ExpressionType.Frown, ExpressionType.Frown, PupilDirect.Right, 1, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.FakeThreat, Expression.CreateExpression(ExpressionType.Glad, ExpressionType.Glad, PupilDirect.SlightLeft, (float)0.5, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Eyes, Expression.CreateExpression(ExpressionType.Normal, ExpressionType.Normal, PupilDirect.Right, 0, 0));
            // Same arguments as Calm, so the two differ only after Calm's mouth is set below.
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.SlightSmile, Expression.CreateExpression(ExpressionType.Smile, ExpressionType.Smile, PupilDirect.Right, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Eyes_BrowLooking, Expression.CreateExpression(ExpressionType.Normal, ExpressionType.Frown, PupilDirect.SlightLeft, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Grin, Expression.CreateExpression(ExpressionType.Glad, ExpressionType.Glad, PupilDirect.Right, 0, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Teeth, Expression.CreateExpression(ExpressionType.Mad, ExpressionType.Mad, PupilDirect.Right, 0, 1));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.WhiskerPull, Expression.CreateExpression(ExpressionType.Frown, ExpressionType.Frown, PupilDirect.Right, (float)0.5, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Reluctant, Expression.CreateExpression(ExpressionType.Sad, ExpressionType.Sad, PupilDirect.Right, (float)0.5, 0));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.Yawn, Expression.CreateExpression(ExpressionType.Normal, ExpressionType.Normal, PupilDirect.Right, 1, 1));
            FacialExpressions.Add(Vulpine.Theater.FacialExpression.AngryBrow, Expression.CreateExpression(ExpressionType.Mad, ExpressionType.Mad, PupilDirect.Right, 0, 0));

            // Mouth shapes are set after creation; a missing key here throws rather than adding an
            // entry.
            FacialExpressions[Vulpine.Theater.FacialExpression.FakeEmpathy].Mouth[0] = ExpressionType.Smile;
            // Only five expressions get a mouth shape set here; the rest keep whatever
            // CreateExpression gave them.
            FacialExpressions[Vulpine.Theater.FacialExpression.Calm].Mouth[0] = ExpressionType.Smile;

            FacialExpressions[Vulpine.Theater.FacialExpression.Neutral].Mouth[0] = ExpressionType.Frown;

            FacialExpressions[Vulpine.Theater.FacialExpression.Happy].Mouth[0] = ExpressionType.Glad;

            FacialExpressions[Vulpine.Theater.FacialExpression.FakeHurt].Mouth[0] = ExpressionType.Frown;

            ModifyFiles();
        }

        /// <summary>
        /// Top-level animations load first, so they win over same-named files in subfolders, which
        /// are skipped rather than thrown on.
        /// </summary>
        public static void LoadAnimations(string FilePath)
        {
            // FilePath is joined with no separator, so it must end in one, e.g. "Data/" gives
            // "Data/Animations".
            DirectoryInfo directory = new DirectoryInfo(FilePath + "Animations");
            // Names cannot repeat within one folder, but a second call to this method throws here,
            // because every key already exists.
            foreach (FileInfo file in directory.GetFiles("*.ani"))
                Animations.Add(file.Name.Remove(file.Name.Length - 4, 4), Vulpine.Animation.Animation.Load(file.FullName));

            // Only one level of subfolders is searched; animations nested deeper are never loaded.
            foreach (DirectoryInfo subDir in directory.GetDirectories())
                foreach (FileInfo file in subDir.GetFiles("*.ani"))
                    {
                        string name = file.Name.Remove(file.Name.Length - 4, 4);
                        // Between two subfolders holding "Sit.ani", whichever GetDirectories lists
                        // first supplies the kept entry.
                        if (Animations.ContainsKey(name)) continue;
                        Animations.Add(name, Vulpine.Animation.Animation.Load(file.FullName));
                    }
        }

        private static void ModifyFiles()
        {
        }
    }
}
