using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Vulpine;
using Vulpine.Graphics;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Input;
using Vulpine.Animation;
using Vulpine.Level;

namespace MelveTro
{
    /// <summary>
    /// The player for the game.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Primary character for the player.
        /// </summary>
        public Character Character;

        private int characterID = 0;

        /// <summary>
        /// Gets the character ID.
        /// </summary>
        public int CharacterID
        {
            // Hosts always get character 0, whatever value has been stored.
            get
            {
                // Host only allowed to user Cracy
                if (GameNetwork.IsHost)
                    return 0;
                return characterID;
            }
            set
            {
                characterID = value;
            }
        }

        /// <summary>
        /// Active scene for the character.
        /// </summary>
        public Scene Scene
        {
            get
            {
                // The scene is null when no character has been assigned.
                if (Character != null) return Character.Scene;
                return null;
            }
        }

        /// <summary>
        /// The controller index for the player.
        /// </summary>
        public PlayerIndex PlayerIndex;

        /// <summary>
        /// The status of the character during the battle.
        /// </summary>
        public StatusPanel StatusPanel;

        /// <summary>
        /// The text of the fighter's name.
        /// </summary>
        public Text NameText;

        /// <summary>
        /// Initializes a new player instance.
        /// </summary>
        /// <param name="character">Character for the player.</param>
        /// <param name="index">The index of the player.</param>
        public Player(Character character, PlayerIndex index)
        {
            Character = character;
            PlayerIndex = index;
        }
    }
}
