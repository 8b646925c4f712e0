/*
 * Defines serializable name-and-file records for levels and characters, and loads and saves the
 * game settings. LoadSavedData reads an existing settings file or creates defaults, then applies
 * the stored button layout to the controller. SaveGameSettings copies the controller's current
 * layout back into the settings and writes them as XML. Program.Shutdown calls it after Game.Run
 * returns. Both methods share the GameSettings.Settings instance, so settings must be loaded
 * before they are saved.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using System.IO;
using System.Xml.Serialization;
using GamerServices = Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using Vulpine;
using Vulpine.Character;
using Vulpine.Input;
using Vulpine.Entity;

namespace MelveTro
{
    /// <summary>
    /// Data to be saved for the game.
    /// </summary>
    [Serializable]
    public class SavedGameData
    {
    }

    /// <summary>
    /// A piece of data that has a name and a file name.
    /// </summary>
    [Serializable]
    public class ObjectInfo
    {
        public string Name;
        public string FileName;

        /// <summary>
        /// Both fields are simply stored. No check is made on either string, so null or empty
        /// values pass through unchanged.
        /// </summary>
        public ObjectInfo(string name, string fileName)
        {
            FileName = fileName;
            Name = name;
        }
    }

    /// <summary>
    /// Data for a level.
    /// </summary>
    public class LevelInfo : ObjectInfo
    {
        public ColorSet SkyColor;
        public ColorSet SkyColorB;
        public Color SkyBoxColor;
        public int Music;

        public LevelInfo(string name, string fileName, int music)
            : base(name, fileName)
        {
            Music = music;
        }

        /// <summary>
        /// Chains to the three-argument constructor for name, file and music, then sets the two sky
        /// color sets and the sky box color.
        /// </summary>
        public LevelInfo(string name, string fileName, int music,
            ColorSet skyColorA, ColorSet skyColorB, Color skyBox)
            : this(name, fileName, music)
        {
            SkyColor = skyColorA;
            SkyColorB = skyColorB;
            SkyBoxColor = skyBox;
        }
    }

    /// <summary>
    /// Data for a character in the game.
    /// </summary>
    public class CharacterInfo : ObjectInfo
    {
        public AnimationSet AnimationSet;
        public AttackSet AttackSet;
        public StatSet StatSet;

        public CharacterInfo(string name, string fileName, AnimationSet animations,
            AttackSet attacks, StatSet stats)
            : base(name, fileName)
        {
            this.AnimationSet = animations;
            this.AttackSet = attacks;
            this.StatSet = stats;
        }
    }

    /// <summary>
    /// Contains the data for the game.
    /// </summary>
    public static class GameData
    {
        public static void SaveGameData()
        {
        }

        public static void LoadSavedData(string filePath)
        {
            // The path is built by plain concatenation, so filePath must already end with a
            // directory separator.
            string saveDataPath = filePath + "Data/Settings.dat";

            // When the file is missing, a fresh default Settings object is used instead, so
            // GameSettings.Settings is never left unset by this method.
            if (System.IO.File.Exists(saveDataPath))
                GameSettings.Settings = Settings.Load(saveDataPath);
            else
                GameSettings.Settings = new Settings();

            // The loaded layout is pushed into the controller. Without this step, saved button
            // mappings would not take effect until set elsewhere.
            Vulpine.Input.Controller.ButtonLayout = GameSettings.Settings.ButtonLayout;
        }

        public static void SaveGameSettings()
        {
            Settings settings = GameSettings.Settings;
            // The layout is copied from the controller first, so any remapping made during play is
            // what gets written.
            settings.ButtonLayout = Vulpine.Input.Controller.ButtonLayout;

            string filePath = GameManager.FilePath;
            // CreateDirectory does nothing if the folder already exists. File.Create then
            // overwrites any previous settings file.
            Directory.CreateDirectory(filePath + "Data");
            using (FileStream stream = File.Create(filePath + "Data/Settings.dat"))
                new XmlSerializer(typeof(Settings)).Serialize(stream, settings);
        }
    }
}
