/*
 * Shared data types for the game: a MenuItem holding menu text with optional extra text, a
 * description and a tag, an IMenuScreen contract, and enums for modes, character sets, fades,
 * cinema states, input labels, menus and lobby and data messages. The enums use implicit
 * numbering, except for Fighting, so each member's value is its position from zero, and inserting
 * or reordering members shifts the values of those after it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace MelveTro
{
    /// <summary>
    /// MenuItem.cs
    /// </summary>
    public class MenuItem
    {
        public Vulpine.Text Text;
        public List<Vulpine.Text> AssociatedText;
        public string Description;
        public object Tag;

        /// <summary>
        /// Lets a Vulpine.Text be used where a MenuItem is expected; only Text is set, so
        /// AssociatedText, Description and Tag stay null.
        /// </summary>
        public static implicit operator MenuItem(Vulpine.Text t)
        {
            MenuItem output = new MenuItem();
            output.Text = t;
            return output;
        }
    }

    public enum MatchMode
    {
        Survival,
        BattleRoyal,
        Conquest
    }

    public enum GameMode
    {
        Adventure,
        Battle,
        Tutorial,
        Intro,
        Epic,
        /// <summary>
        /// The adventure's fights, where enemies of one team (one kind) spare each other.
        /// </summary>
        Fighting = Adventure
    }

    public enum TechniqueAttack
    {
        LegToss,
        LeapfrogKick
    }

    public enum TechniqueType
    {
        LegToss,
        ChestToss,
        Leapfrog,
        KneeCombo,
        HandSpike,
        DazzleKick,
        BearHug
    }

    public enum EntityEventType
    {
        RingOutReturn
    }

    public enum SessionState
    {
        Preparing,
        MidSession,
        Ended
    }

    public enum BotStrategy
    {
        Assualt,
        Linger,
        Adjacent
    }

    public enum GameDifficulty
    {
        Easy,
        Normal,
        Hard
    }

    /// <summary>
    /// AttackSet, StatSet and AnimationSet agree by number only for Felix through Karina (0 to 3);
    /// Haggard is 4 here but 8 in StatSet.
    /// </summary>
    public enum AttackSet
    {
        Felix,
        Wiley,
        Brutus,
        Karina,
        Haggard,
        Generic,
        GenericB
    }

    public enum StatSet
    {
        Felix,
        Wiley,
        Brutus,
        Karina,
        Basic,
        Wolf,
        Bear,
        Rabbit,
        Haggard
    }

    public enum AnimationSet
    {
        Felix,
        Wiley,
        Brutus,
        Karina,
        Generic
    }

    public enum FadeState
    {
        FadeOut,
        FadeIn,
        NoFade
    }

    /// <summary>
    /// Instant is 5 here but 2 in CinemaSpeed, so the two do not convert by number.
    /// </summary>
    public enum FadeSpeed
    {
        Normal,
        Fast,
        VeryFast,
        Slow,
        VerySlow,
        Instant
    }

    public enum CinemaState
    {
        Close,
        Open
    }

    public enum CinemaSpeed
    {
        Normal,
        Fast,
        Instant,
        Slow
    }

    public enum ButtonColor
    {
        Black,
        White,
        Gray,
        Red,
        Green,
        Blue,
        Yellow,
        Purple
    }

    [Serializable]
    public enum ButtonLabel
    {
        A,
        B,
        X,
        Y,
        LT,
        R,
        One,
        Two,
        Three,
        Four,
        Z,
        Start
    }

    public enum KeyLabel
    {
        Spc,
        D,
        S,
        W,
        A,
        Enter,
        Esc
    }

    public enum MenuStyle
    {
        Basic,
        InGame,
        SubMenu
    }

    public enum MenuType
    {
        MainMenu,
        SettingsMenu,
        PauseMenu,
        PauseQuitMenu,
        GameOverMenu,
        BattleMenu,
        BattleEndMenu,
        AwardsMenu,
        MatchStartScreen,
        LessonMenu,
        LobbyModeSelection,
        OnlineCharacterSelect,
        OnlineLevelSelect,
        LevelSelect,
        CharacterSelect,
        OnlineMatchMenu,
        OnlineJoinScreen,
        OnlineDisconnectionScreen,
        OnlineErrorScreen,
        OnlineLobbyConnectionScreen,
        OnlineLobbyMenu,
        OnlineLobbyCreateMatch
    }

    /// <summary>
    /// Load takes its data as object, so each screen must cast it to the type it expects.
    /// </summary>
    interface IMenuScreen
    {
        void Load(object data);
        void Update(bool confirm, bool cancel);
    }

    /// <summary>
    /// Byte-backed, from CreateRoom at 0 to RoomMemberList at 6; turning a byte back into this type
    /// depends on this order.
    /// </summary>
    public enum LobbyMessageType : byte
    {
        CreateRoom,
        JoinRoom,
        LeaveRoom,
        JoinRequest,
        SessionStatus,
        RoomList,
        RoomMemberList
    }

    /// <summary>
    /// Also byte-backed, from 0 to 6, so its values overlap LobbyMessageType's and a byte alone
    /// does not show which of the two types it belongs to.
    /// </summary>
    public enum DataMessageType : byte
    {
        Notification,
        WelcomePacket,
        MatchRules,
        ClientSettings,
        HostPlayerList,
        DataPacketFromServer,
        ControlPacketFromClient
    }
}
