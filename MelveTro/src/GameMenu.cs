/*
 * Runs every front-end and in-game menu through one static set of shared lists and flags.
 * StartMenu resets that state, then LoadMenu builds the IMenuScreen that matches the requested
 * MenuType and lets its Load fill menuText, helpText, menuImages, buttonText and titleString. Each
 * frame, UpdateMenu turns controller input into a selection index plus confirm and cancel flags
 * and passes them to the current screen's Update, while DrawMenu renders whatever the lists hold
 * in a fixed 768-unit-high interface space. Screens move to one another by calling StartMenu
 * again, often only after starting a fade-out and waiting for GamePresentation.IsFadedOut. Because
 * every screen writes the same static fields, only one menu is live at a time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Vulpine;
using Range = Vulpine.Range;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Graphics;
using Vulpine.Level;
using Vulpine.Input;
using System.IO;
using System.Collections.Generic;

namespace MelveTro
{
    /// <summary>
    /// Has no instances. Each nested screen class reads and writes the private static fields below
    /// directly, so a value one screen leaves behind, such as the selection index or a flag, stays
    /// until StartMenu or the next screen's Load overwrites it.
    /// </summary>
    public static class GameMenu
    {
        /// <summary>
        /// Height of the fixed interface space; its width is StandardHeight times the aspect ratio.
        /// </summary>
        public const float StandardHeight = 768;
        /// <summary>
        /// Set by screens that draw over a running game (pause, game over, battle end, awards).
        /// DrawMenuLevel reads it through IsPaused to skip the background level, and StartMenu
        /// reads it to decide whether to stop music.
        /// </summary>
        private static bool isPaused;
        /// <summary>
        /// Screens address their buttons by position (buttonText[0], buttonText[1] and so on), so
        /// the order of the Add calls in each Load fixes which index means which prompt.
        /// </summary>
        private static List<InterfaceButtonText> buttonText = new List<InterfaceButtonText>(2);
        /// <summary>
        /// While paused, DrawMenu draws its black backdrop only when this is set; StartMenu clears
        /// it and only GameOverMenu turns it on.
        /// </summary>
        private static bool isPauseAlphaEnabled;
        public static bool IsPaused
        {
            get
            {
                // Reads true only while the paused flag is set and gameplay is not running.
                // PauseMenu's resume sets GameManager.InGame, which makes this false at once even
                // though isPaused itself is left set.
                return !GameManager.InGame && isPaused;
            }
        }
        /// <summary>
        /// Written by OnlineLobbyConnectionScreen.Load and read by its Update on later frames, so
        /// it has to live outside the screen's Load call.
        /// </summary>
        private static bool signedInLive;
        /// <summary>
        /// Besides choosing the screen in LoadMenu, MainMenu here lets every controller drive the
        /// menu and makes DrawMenu show the logo instead of the dark backdrop.
        /// </summary>
        private static MenuType menuType;
        private static List<MenuItem> menuText = new List<MenuItem>();
        private static List<MenuItem> helpText = new List<MenuItem>();
        private static List<InterfaceItem> menuImages = new List<InterfaceItem>();
        /// <summary>
        /// LoadMenu resets this to null, so a screen that sets no title draws none.
        /// </summary>
        private static string titleString = null;
        /// <summary>
        /// Copied from menuSelectionID at the start of each UpdateMenu, before any input moves it.
        /// Screens compare the two to tell which way the cursor just moved; OnlineLobbyMenu scrolls
        /// this way and BattleMenu navigates its grid this way.
        /// </summary>
        private static int lastMenuSelectionID = 0;
        private static int menuSelectionID = 0;
        /// <summary>
        /// StartMenu resets this to false. While it is true, UpdateMenu reads no input, so the
        /// screen's Update receives confirm and cancel as false.
        /// </summary>
        private static bool isMenuControlDisabled;
        /// <summary>
        /// One countdown is shared by SelectionMenu and AwardsMenu. StartMenu clears the flag, so a
        /// screen that does not turn it on never times out even if it sets countdownEndTime.
        /// </summary>
        private static bool isCounterEnabled;
        private static int countdownEndTime;
        /// <summary>
        /// Real time at which the last non-SubMenu menu started. DrawMenuInterface fades the paused
        /// stat bars in from it, and GameOverMenu ramps its backdrop from it.
        /// </summary>
        private static int menuSetTimeStamp;
        /// <summary>
        /// StartMenu resets this to 100 each time. GameOverMenu overrides it in Load and keeps
        /// lowering it in Update.
        /// </summary>
        private static byte targetBackgroundAlpha;
        /// <summary>
        /// LoadMenu recreates it with no string. Most screens assign its string on every Update,
        /// and DrawMenu centres it at height 120 with a black plate behind it.
        /// </summary>
        private static Text descriptionText;

        private static IMenuScreen screen;
        /// <summary>
        /// StartMenu clears this. BattleMenu and LevelSelect store a destination here before fading
        /// out and call .Value once the fade completes, so it must be set before any fade-out that
        /// relies on it.
        /// </summary>
        private static MenuType? targetMenu;
        /// <summary>
        /// Created on first use by DrawMenuLevel and then kept across every later menu; nothing
        /// here releases it.
        /// </summary>
        private static Scene backgroundScene;
        private static Controller MenuController
        {
            get
            {
                return GameManager.MainGameController;
            }
        }
        /// <summary>
        /// Returns null when the index is outside menuText, which happens on screens that add only
        /// help text or after wrapping in an empty list leaves the index at -1.
        /// </summary>
        private static MenuItem SelectedMenuItem
        {
            get
            {
                if (menuSelectionID < 0 || menuSelectionID >= menuText.Count)
                {
                    return null;
                }
                return menuText[menuSelectionID];
            }
        }
        /// <summary>
        /// Slots 0 to 3 are up, down, left and right. UpdateMenu rewrites them only while it reads
        /// input, so during a fade or while input is disabled they keep the values from the last
        /// frame that did read input.
        /// </summary>
        private static bool[] pressedDirection = new bool[4];
        private static bool PressedUp
        {
            get
            {
                return pressedDirection[0];
            }
            set
            {
                pressedDirection[0] = value;
            }
        }
        private static bool PressedDown
        {
            get
            {
                return pressedDirection[1];
            }
            set
            {
                pressedDirection[1] = value;
            }
        }
        private static bool PressedLeft
        {
            get
            {
                return pressedDirection[2];
            }
            set
            {
                pressedDirection[2] = value;
            }
        }
        private static bool PressedRight
        {
            get
            {
                return pressedDirection[3];
            }
            set
            {
                pressedDirection[3] = value;
            }
        }

        /// <summary>
        /// Cleared at the start of every UpdateMenu and set when any polled controller pressed B
        /// that frame. Only MainMenu reads it, to toggle minion mode.
        /// </summary>
        private static bool PressedBButton = false;

        /// <summary>
        /// Chooses which list a SelectionMenu loads and which GameNetwork lobby value its confirm
        /// writes.
        /// </summary>
        public enum SelectionMenuType { LobbyModeSelect, OnlineCharacterSelect, OnlineLevelSelect }

        /// <summary>
        /// Shorthand for a Basic menu with no data.
        /// </summary>
        public static void StartMenu(MenuType type, FadeSpeed speed)
        {
            StartMenu(type, speed, MenuStyle.Basic, null);
        }

        public static void StartMenu(MenuType type, FadeSpeed speed, MenuStyle style)
        {
            StartMenu(type, speed, style, null);
        }

        /// <summary>
        /// The order matters. menuType must be set before LoadMenu picks the screen; the flags are
        /// reset before Load so the screen's Load can turn them back on; and the music check runs
        /// after Load so a screen that sets isPaused keeps the game's audio playing.
        /// </summary>
        public static void StartMenu(MenuType type,FadeSpeed speed, MenuStyle style, object data)
        {
            GameMenu.menuType = type;
            GameMenu.targetMenu = null;
            // A SubMenu, such as pause switching to its quit prompt, keeps the existing timestamp,
            // so the paused stat bars do not fade in again.
            if (style != MenuStyle.SubMenu)
            {
                menuSetTimeStamp = Data.GetRealTime();
            }
            // Only a Basic menu clears the presentation; Pause and other styles leave the game's
            // presentation layer in place.
            if (style == MenuStyle.Basic)
            {
                GamePresentation.ClearPresentation();
            }

            isPaused = false;
            isCounterEnabled = false;
            isMenuControlDisabled = false;
            isPauseAlphaEnabled = false;
            targetBackgroundAlpha = 100;
            // Hands control to the menus. PauseMenu sets this back to true to resume play without
            // going through StartMenu.
            GameManager.InGame = false;

            GamePresentation.ClearInfoBand();
            GamePresentation.SetFade(FadeState.FadeIn, speed);
            GamePresentation.SetCinemaBars(CinemaState.Close, CinemaSpeed.Instant);

            // Zeroed before Load so screens that never set a selection start on their first item.
            menuSelectionID = 0;
            LoadMenu(data);
            // Syncing the last index to whatever Load chose means that when a screen calls
            // StartMenu from inside its Update, UpdateMenu's change check compares the new
            // screen's index with itself and plays no select sound for the switch.
            lastMenuSelectionID = menuSelectionID;

            /* Stop music and ambience if unpaused */
            if (!isPaused)
            {
                GameSound.StopMusic(true, 2500);
                GameSound.StopAmbience();
            }
        }
        /// <summary>
        /// Empties the four shared lists; the title and description are reset separately in
        /// LoadMenu.
        /// </summary>
        private static void ClearInterface()
        {
            menuText.Clear();
            helpText.Clear();
            menuImages.Clear();
            buttonText.Clear();
        }
        /// <summary>
        /// A new screen object is built on every load, so instance fields of a screen (for example
        /// BattleMenu's list of controllers choosing characters) start fresh, while its static
        /// fields (for example OnlineLobbyMenu's scroll offset) carry over between visits.
        /// </summary>
        private static void LoadMenu(object data)
        {
            ClearInterface();
            titleString = null;

            descriptionText = new Text(TextFont.FelixFont, null, ColorSet.Normal);

            switch (menuType)
            {
                case MenuType.MainMenu:
                    screen = new GameMenu.MainMenu();
                    break;
                case MenuType.PauseMenu:
                    screen = new GameMenu.PauseMenu();
                    break;
                case MenuType.PauseQuitMenu:
                    screen = new GameMenu.PauseQuitMenu();
                    break;
                case MenuType.GameOverMenu:
                    screen = new GameMenu.GameOverMenu();
                    break;
                case MenuType.BattleMenu:
                    screen = new GameMenu.BattleMenu();
                    break;
                case MenuType.BattleEndMenu:
                    screen = new GameMenu.BattleEndMenu();
                    break;
                case MenuType.AwardsMenu:
                    screen = new GameMenu.AwardsMenu();
                    break;
                case MenuType.MatchStartScreen:
                    screen = new GameMenu.MatchStartScreen();
                    break;
                case MenuType.CharacterSelect:
                    screen = new GameMenu.CharacterSelect();
                    break;
                case MenuType.LevelSelect:
                    screen = new GameMenu.LevelSelect();
                    break;
                case MenuType.OnlineJoinScreen:
                    screen = new GameMenu.OnlineJoinScreen();
                    break;
                case MenuType.OnlineMatchMenu:
                    screen = new GameMenu.OnlineMatchMenu();
                    break;
                case MenuType.OnlineDisconnectionScreen:
                    screen = new GameMenu.OnlineDisconnectionScreen();
                    break;
                case MenuType.OnlineErrorScreen:
                    screen = new GameMenu.OnlineErrorScreen();

                    break;
                case MenuType.OnlineLobbyConnectionScreen:
                    screen = new GameMenu.OnlineLobbyConnectionScreen();
                    break;
                case MenuType.OnlineLobbyMenu:
                    screen = new GameMenu.OnlineLobbyMenu();
                    break;
                case MenuType.OnlineLobbyCreateMatch:
                    screen = new GameMenu.OnlineLobbyCreateMatch();
                    break;

                // The arguments are the selection kind, the menu to open on cancel, the menu to
                // open on confirm, and the title. Mode selection returns to OnlineLobbyCreateMatch
                // whichever way it closes.
                case MenuType.LobbyModeSelection:
                    screen = new GameMenu.SelectionMenu(SelectionMenuType.LobbyModeSelect, MenuType.OnlineLobbyCreateMatch, MenuType.OnlineLobbyCreateMatch, "Online Match Type");
                    break;

                case MenuType.OnlineCharacterSelect:
                    // Online picks form a chain: confirming a character goes on to the level pick,
                    // confirming a level goes to the waiting room, and cancelling either goes back
                    // to the connection screen.
                    screen = new GameMenu.SelectionMenu(SelectionMenuType.OnlineCharacterSelect, MenuType.OnlineLobbyConnectionScreen, MenuType.OnlineLevelSelect, "Online Character");
                    break;
                case MenuType.OnlineLevelSelect:
                    screen = new GameMenu.SelectionMenu(SelectionMenuType.OnlineLevelSelect, MenuType.OnlineLobbyConnectionScreen, MenuType.OnlineMatchMenu, "Online Level");
                    break;
                default:
                    // Any MenuType without a case stops here, before Load, so the shared lists are
                    // left empty.
                    throw new Exception("Menu does not exist");
            }

            // Runs after ClearInterface and after the new description text exists, so Load can
            // append to empty lists and set its own description.
            screen.Load(data);
        }

        #region Menu Item Manipulations
        /// <summary>
        /// menuText holds MenuItem, so the Text argument is converted on Add. The out index is the
        /// item's position in the list, which screens keep as that row's ID.
        /// </summary>
        public static MenuItem AddMenuItem(Text text, out int index)
        {
            menuText.Add(text);
            index = menuText.Count - 1;
            return menuText[index];
        }
        /// <summary>
        /// Puts the A prompt at the left slot and the X prompt at the right slot. UpdateMenu treats
        /// X as cancel, so the second label is the one that matches backing out.
        /// </summary>
        public static void AddDualButtonText(string aString, string bString)
        {
            buttonText.Add(CreateButtonText(GetButtonPosA(), GameSettings.ControlDesign.AInfo, aString));
            buttonText.Add(CreateButtonText(GetButtonPosB(), GameSettings.ControlDesign.XInfo, bString));
        }
        /// <summary>
        /// Without a position the button goes in the right-hand slot used by B's default in
        /// AddDualButtonText.
        /// </summary>
        public static InterfaceButtonText AddSingleButtonText(ButtonInfo info, string str)
        {
            return AddSingleButtonText(info, str, GetButtonPosB());
        }
        public static InterfaceButtonText AddSingleButtonText(ButtonInfo info, string str, Vector2 pos)
        {
            buttonText.Add(CreateButtonText(pos, info, str));
            return buttonText[buttonText.Count - 1];
        }
        #endregion

        #region Button UI
        /// <summary>
        /// The projection puts y = 0 at the bottom, so y 80 sits near the bottom edge. On a 16:9
        /// screen GetScreenWidth is about 1365, which places this slot's x near 1015 and the next
        /// one near 1195.
        /// </summary>
        public static Vector2 GetButtonPosA()
        {
            return new Vector2(GameManager.GetScreenWidth() - 350, 80);
        }
        public static Vector2 GetButtonPosB()
        {
            return new Vector2(GameManager.GetScreenWidth() - 170, 80);
        }
        public static Vector2 GetButtonPosX()
        {
            return new Vector2(75, 80);
        }
        /// <summary>
        /// At y 700 this sits near the top of the 768-high space; screens use it for countdown
        /// numbers and start prompts.
        /// </summary>
        public static Vector2 GetButtonPosTopRight()
        {
            return new Vector2(GameManager.GetScreenWidth() - 100, 700);
        }
        public static InterfaceButtonText CreateButtonText(Vector2 pos, ButtonInfo info, string infoStr)
        {
            return CreateButtonText(pos, 1f, info, infoStr);
        }
        /// <summary>
        /// The button graphic is a square 35 units per side at scale 1, so scale 0.5 gives 17.5.
        /// </summary>
        public static InterfaceButtonText CreateButtonText(Vector2 pos, float scale, ButtonInfo info, string infoStr)
        {
            return new InterfaceButtonText(pos, Vector2.One * 35f * scale, info.GetColor(), info.GetLabel(), infoStr);
        }
        public static InterfaceButtonText CreateButtonText(Vector2 pos, Vector2 size, ButtonInfo info, string infoStr)
        {
            return new InterfaceButtonText(pos, size, info.GetColor(), info.GetLabel(), infoStr);
        }
        #endregion

        #region Mutating Text
        public static Text CreateTextFromButtonInfo(ButtonInfo info, Vector2 pos)
        {
            return new Text(TextFont.FelixFont, info.GetLabel(), pos, info.GetColor());
        }
        /// <summary>
        /// Changes the colour, label and info text of an existing prompt in place, then recomputes
        /// its layout so a longer or shorter string does not overlap the button graphic.
        /// </summary>
        public static void SetButtonText(InterfaceButtonText buttonText, ButtonInfo buttonInfo, string infoStr)
        {
            buttonText.Button.Color = buttonInfo.GetColor();
            buttonText.ButtonText.String = buttonInfo.GetLabel();
            buttonText.ButtonInfo.String = infoStr;
            buttonText.RefreshDefaultLayout();
        }
        public static void SetTextFromButtonInfo(Text text, ButtonInfo info)
        {
            text.String = info.GetLabel();
            text.Color = info.GetColor();
        }
        /// <summary>
        /// Creates the list on first use, then pads it with single-space texts until the index
        /// exists, so writing index 3 into an empty list adds four entries and replaces the last.
        /// The replacement text takes the base item's font, scale and current Y, while x is an
        /// absolute position and not an offset.
        /// </summary>
        public static void SetAssociatedText(MenuItem baseItem, int index, float x, string str, ColorSet color)
        {
            if (baseItem.AssociatedText == null)
            {
                baseItem.AssociatedText = new List<Text>();
            }
            
            // Padding entries take the given colour but the base font's default scale, since only
            // the replaced entry gets an explicit scale.
            while (index >= baseItem.AssociatedText.Count)
            {
                //Give it a blank
                baseItem.AssociatedText.Add(new Text(baseItem.Text.Font, " ", color));
            }
            baseItem.AssociatedText[index] = new Text(baseItem.Text.Font, str, baseItem.Text.Scale, color);
            baseItem.AssociatedText[index].Position = new Vector2(x, baseItem.Text.Y);
        }
        #endregion

        #region Text Alignment
        /// <summary>
        /// Both ends are inclusive and each item gets the running position before spacing is added.
        /// Starting at (80, 593) with spacing (0, -35) gives y values 593, 558, 523 and 488 for
        /// four items; a last index below the first leaves everything untouched.
        /// </summary>
        public static void AlignText(List<MenuItem> items, int firstIndex, int lastIndex, Vector2 position, Vector2 spacing)
        {
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                items[i].Text.Position = position;
                position += spacing;
            }
        }
        public static void AlignMenuText(int firstIndex, int lastIndex, Vector2 position, Vector2 spacing)
        {
            AlignText(menuText, firstIndex, lastIndex, position, spacing);
        }
        public static void AlignHelpText(int firstIndex, int lastIndex, Vector2 position, Vector2 spacing)
        {
            AlignText(helpText, firstIndex, lastIndex, position, spacing);
        }
        #endregion

        #region Utility
        /// <summary>
        /// ReturnMenu has to be set before StartMenu, because the error screen's Update reads it to
        /// know where to go. The message travels as the menu's data object.
        /// </summary>
        public static void StartErrorScreen(string message, MenuType returnMenu)
        {
            OnlineErrorScreen.ReturnMenu = returnMenu;
            StartMenu(MenuType.OnlineErrorScreen, FadeSpeed.Instant, MenuStyle.Basic, message);
        }
        /// <summary>
        /// Builds the rules the host sends out when a networked match starts. It pools level
        /// choices from the host and every remote gamer, copies remote character picks into the
        /// entrant slot given by each gamer's PlayerInfo.ID, maps the lobby match type onto mode
        /// and team flags, marks which entrants take part and which are bots, and, for team play,
        /// deals out balanced random teams.
        /// </summary>
        private static MatchRules GetMatchRules()
        {
            NetworkSession session = GameNetwork.NetSession;

            GameNetwork.LobbyHostRules lobbyRules = GameNetwork.LobbyRules;
            MatchRules rules = new MatchRules();
            //collect levels
            List<int> levelIDs = new List<int>();
            // Every vote goes into the pool, so a level chosen by more players is more likely.
            // With the host on level 2 and remotes on 2 and 5 the pool is [2, 2, 5], and level 2
            // wins two times in three. A Random choice is stored as -1 and can be drawn the same
            // way.
            levelIDs.Add(GameNetwork.LobbyLevelID);
            foreach (NetworkGamer gamer in session.RemoteGamers)
            {
                GameNetwork.PlayerInfo info = gamer.Tag as GameNetwork.PlayerInfo;

                levelIDs.Add(info.MatchSettings.SelectedLevelID);
                rules.Entrants[info.ID].CharacterID = info.MatchSettings.SelectedCharacterID;
            }

            /* Setting based on LobbySettings */
            switch (lobbyRules.MatchType)
            {
                case GameNetwork.LobbyMatchType.Conquest:
                    rules.Mode = MatchMode.Conquest;
                    rules.IsTeamBattle = true;
                    break;
                case GameNetwork.LobbyMatchType.Survival:
                    rules.Mode = MatchMode.Survival;
                    rules.IsTeamBattle = false;
                    break;
                case GameNetwork.LobbyMatchType.TeamSurvival:
                    rules.Mode = MatchMode.Survival;
                    rules.IsTeamBattle = true;
                    break;
                case GameNetwork.LobbyMatchType.BattleRoyal:
                    rules.Mode = MatchMode.BattleRoyal;
                    rules.IsTeamBattle = false;
                    break;
                case GameNetwork.LobbyMatchType.TeamBattleRoyal:
                    rules.Mode = MatchMode.BattleRoyal;
                    rules.IsTeamBattle = true;
                    break;
                default:
                    break;
            }
            rules.Difficulty = lobbyRules.BotDifficulty;
            //randomly select level
            rules.LevelId = levelIDs[Vulpine.Data.Random(levelIDs.Count)];

            List<MatchEntrant> activeList = new List<MatchEntrant>(rules.Entrants.Count);

            //Assign active-status
            for (int i = 0; i < rules.Entrants.Count; i++)
            {
                // Slots at or beyond the lobby's Participants count are switched off. Slot 0 is
                // the host's own entrant and never becomes a bot; every other slot is a bot unless
                // GameNetwork reports its ID as taken by a gamer.
                rules.Entrants[i].IsDisabled = i >= lobbyRules.Participants;
                rules.Entrants[i].IsBot = i != 0 && !GameNetwork.IsTakenID(i);
                if (!rules.Entrants[i].IsDisabled)
                {
                    activeList.Add(rules.Entrants[i]);
                }
            }
            // Set after the loop so the host's own pick is written last into slot 0.
            rules.Entrants[0].CharacterID = GameNetwork.LobbyCharacterID;

            if (rules.IsTeamBattle)
            {
                //Setup teams
                List<byte> teamIDs = new List<byte>();
                int MAX_TEAMS = 2;


                // An odd number of active entrants cannot split into two equal teams, so one free
                // slot is turned into an extra active bot when available. With Participants 3 the
                // list grows to 4; if GetFreeEntrantID finds no slot, the count stays odd.
                if (Data.IsOdd(activeList.Count))
                {
                    //Add new bot if uneven participants
                    int? newID = rules.GetFreeEntrantID();
                    if (newID.HasValue)
                    {
                        MatchEntrant bot = rules.Entrants[newID.Value];
                        bot.IsBot = true;
                        bot.IsDisabled = false;
                        activeList.Add(bot);
                    }
                }
                //assign team membership start for all participants
                for (int i = 0, team = 0; i < activeList.Count; i++)
                {
                    teamIDs.Add((byte)team);
                    if (team >= MAX_TEAMS - 1)
                    {
                        team = 0;
                    }
                    else
                    {
                        team++;
                    }
                }
                //shuffle team memberships and assign to entrants
                foreach (MatchEntrant entrant in activeList)
                {
                    int randomIndex = Data.Random(teamIDs.Count);
                    entrant.TeamID = teamIDs[randomIndex];
                    teamIDs.RemoveAt(randomIndex);

                }
            }

            return rules;

        }
        #endregion

        #region Updating
        /// <summary>
        /// Called once per frame while a menu is up. It collects input into local flags, moves the
        /// selection with wrapping, lets the screen react through Update, and then plays feedback
        /// sounds based on what changed, so sounds reflect the screen's own changes to the
        /// selection as well.
        /// </summary>
        public static void UpdateMenu()
        {
            bool confirm = false;
            bool cancel = false;

            bool pressDown = false;
            bool pressUp = false;
            bool pressLeft = false;
            bool pressRight = false;

            bool pressStartButton = false;
            bool pressXButton = false;
            PressedBButton = false;

            lastMenuSelectionID = menuSelectionID;

            // No input is read until the fade-in completes, so presses made during a transition
            // are dropped instead of queued.
            if (GamePresentation.IsFadedIn && !isMenuControlDisabled)
            {
                for (int i = 0; i < GameManager.Controllers.Length; i++)
                {
                    Controller c = GameManager.Controllers[i];
                    // On the main menu every controller is polled; everywhere else only the main
                    // player's pad drives the menu.
                    if (menuType == MenuType.MainMenu || i == (int)GameManager.MainPlayerIndex)
                    {
                        if (c.Analog.PressedDown)
                        {
                            pressDown = true;
                        }
                        if (c.Analog.PressedUp)
                        {
                            pressUp = true;
                        }
                        if (c.Analog.PressedLeft)
                        {
                            pressLeft = true;
                        }
                        if (c.Analog.PressedRight)
                        {
                            pressRight = true;
                        }
                        // Pressing A or Start on another pad at the main menu makes that pad the
                        // main player, and later menus then listen only to it.
                        if (c.A.Pressed || c.Start.Pressed)
                        {
                            pressStartButton = true;
                            if (i != (int)GameManager.MainPlayerIndex)
                            {
                                GameManager.SetMainPlayer((PlayerIndex)i);
                            }
                        }
                        // The X button is turned into the cancel flag below; the B button is
                        // reported through PressedBButton.
                        if (c.X.Pressed )
                        {
                            pressXButton = true;
                        }
                        if (c.B.Pressed)
                        {
                            PressedBButton = true;
                        }
                    }

                }
                PressedDown = pressDown;
                PressedUp = pressUp;
                PressedLeft = pressLeft;
                PressedRight= pressRight;
                if (PressedUp)
                {
                    // Up and down step through menuText with wraparound. With an empty list the
                    // range is 0 to -1: up leaves the index at -1 and down leaves it at 0, and
                    // SelectedMenuItem returns null in both cases.
                    menuSelectionID = ChangeSelectionValue(menuSelectionID, -1, new Range(0, menuText.Count - 1));
                }
                if (PressedDown)
                {
                    menuSelectionID = ChangeSelectionValue(menuSelectionID, 1, new Range(0, menuText.Count - 1));
                }
                confirm = pressStartButton;
                // Cancel also comes from the keyboard's Escape key, which is not tied to any
                // controller index.
                cancel = pressXButton || GameManager.KeyPressed(Keys.Escape);

            }

            if (screen != null)
            {
                screen.Update(confirm, cancel);
            }

            // Compares against the index captured before input and the screen update, so a move
            // made by either plays one select sound.
            if (menuSelectionID != lastMenuSelectionID)
            {
                GameSound.PlaySound("MenuSelect");
            }
            // Confirm makes a sound only on an enabled (not grey) item, or when the screen has
            // just started a fade-out this frame. The fade check compares the two enums by their
            // integer values.
            if (confirm && ((SelectedMenuItem != null && SelectedMenuItem.Text.Color != ColorSet.DisabledGray) || (((int)(GamePresentation.FadeState) == (int)FadeState.FadeOut))))
            {
                GameSound.PlaySound("MenuConfirm");
            }
            if (cancel)
            {
                GameSound.PlaySound("MenuCancel");
            }
        }
        #endregion
        #region Drawing
        /// <summary>
        /// Draws the untextured backdrop images first, then the textured stat bars along the top
        /// and bottom edges, an orange plate behind the selected item, and a black plate behind the
        /// description. These all go down before the text so they sit underneath it.
        /// </summary>
        private static void DrawMenuInterface(float screenWidth)
        {
            const byte StatBarMaxAlpha = 200;

            Render.BeginVulpineEffect();
            Render.TextureEnabled = false;
            Render.ApplyChanges();

            foreach (InterfaceItem img in menuImages)
            {
                img.Draw();
            }


            Render.TextureEnabled = true;
            // When paused the bars fade in over half a second from the menu's timestamp: after 250
            // ms the alpha is 0.5 × 200 = 100, and from 500 ms on it stays at 200. Unpaused menus
            // get full alpha straight away.
            float barAlpha = isPaused ? Microsoft.Xna.Framework.MathHelper.Clamp(ElapsedMenuTime(menuSetTimeStamp) / 500f, 0, 1) * StatBarMaxAlpha : StatBarMaxAlpha;
            // The bar is one unit wider than the screen on each side and starts at x = -1, so no
            // gap shows at the edges.
            InterfaceItem menuStatBar = new InterfaceItem(new Vector2(screenWidth + 2, 75), ColorSet.SolidBlack, (byte)barAlpha);
            // First placement is flush with the top of the 768-high space, overhanging by one
            // unit; setting Y to -1 afterwards reuses the same item for the bottom bar.
            menuStatBar.Position = new Vector2(-1, StandardHeight - menuStatBar.Height + 1);
            Render.DrawInterface(menuStatBar, Main.InterfaceTextures["StatBar"]);
            menuStatBar.Y = -1;
            Render.DrawInterface(menuStatBar, Main.InterfaceTextures["StatBar"]);
            if (SelectedMenuItem != null)
            {
                // The plate takes the selected text's own size and position, so it covers exactly
                // that label.
                InterfaceItem highlightBar = new InterfaceItem(SelectedMenuItem.Text.Size, new ColorSet(Color.Orange, Color.Orange), StatBarMaxAlpha);
                highlightBar.Position = SelectedMenuItem.Text.Position;
                Render.DrawInterface(highlightBar, Main.InterfaceTextures["StatBar"]);
            }
            if (descriptionText != null)
            {
                // The plate is 50 units wider than the description text and centred horizontally
                // at the same height the text is drawn at.
                InterfaceItem descriptonBar = 
                    new InterfaceItem(descriptionText.Size + Vector2.UnitX * 50, ColorSet.SolidBlack, StatBarMaxAlpha);
                descriptonBar.Position =
                    new Vector2(screenWidth / 2 - descriptonBar.Width / 2, 120);
                Render.DrawInterface(descriptonBar, Main.InterfaceTextures["StatBar"]);
            }

            Render.EndVulpineEffect();
        }
        /// <summary>
        /// Skipped while IsPaused is true. The first call loads the level from file index 0 and
        /// keeps it in backgroundScene; after that each frame sets the same fixed camera and draws
        /// that scene.
        /// </summary>
        private static void DrawMenuLevel()
        {
            if (IsPaused)
            {
                return;
            }
            if (backgroundScene == null)
            {
                backgroundScene = GameScene.CreateScene(Main.LoadLevel(Main.GetLevelFile(0)), 1f, false);
                Debug.SetSkyColor(false);
            }

            GameCamera.Camera.Position = new Vector3(3745f, 1765f, 10074f);
            GameCamera.Camera.SetPitchYawRoll(1f, -11, 0);
            GameDraw.UpdateSky();
            GameDraw.DrawScene(backgroundScene);
        }
        /// <summary>
        /// Draws the main label and then every associated column text, each with a shadow.
        /// </summary>
        private static void DrawMenuItemText(MenuItem txt)
        {
            txt.Text.DrawShadowed(GameManager.SpriteBatch);
            if (txt.AssociatedText != null)
            {
                for (int i = 0; i < txt.AssociatedText.Count; i++)
                {
                    txt.AssociatedText[i].DrawShadowed(GameManager.SpriteBatch);
                }
            }
        }
        /// <summary>
        /// Renders in a fixed order: the 3D background, a switch to a 2D orthographic space 768
        /// units high, the logo or a darkening quad, the bars and plates, the button graphics, and
        /// finally all text inside one sprite batch.
        /// </summary>
        public static void DrawMenu()
        {
            // Width follows the viewport's aspect ratio, so 16:9 gives 768 × 1.778 ≈ 1365 units.
            float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;

            DrawMenuLevel();

            //Create Interface Coordinates
            Render.SetMatrix(Matrix.Identity);
            Render.SetView(Matrix.Identity);
            // Bottom is 0 and top is StandardHeight, so larger y values sit higher on screen,
            // which is why menu lists step downward with negative spacing.
            Render.SetProjection(Matrix.CreateOrthographicOffCenter(0, screenWidth, 0, StandardHeight, 1, -1));
            Render.SetMode(VertexMode.Default);

            // Depth testing is off so the 2D layers stack purely by draw order.
            Render.Device.RenderState.DepthBufferEnable = false;
            Render.LightingEnabled = false;
            Render.TextureEnabled = true;
            Render.AdvancedColorEnabled = false;
            Render.Device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            Render.Device.SamplerStates[0].MagFilter = TextureFilter.Linear;

            Render.BeginVulpineEffect();

            if (menuType == MenuType.MainMenu)
            {
                TextureImage top = Main.InterfaceTextures["Logo"];
                Vector2 drawSize = new Vector2(top.Width, top.Height) * 1.2f;
                Render.DrawQuad(new Vector2(screenWidth / 2 - drawSize.X / 2, 400), drawSize.X, drawSize.Y, top.Texture, Vulpine.ColorSet.Normal);
            }
            else if (IsPaused == false || isPauseAlphaEnabled)
            {
                Render.TextureEnabled = false;
                Render.DrawQuad(-1, -1, 0, screenWidth + 2, 770, null, Vulpine.ColorHelp.Alpha(Vulpine.ColorSet.SolidBlack, targetBackgroundAlpha));
            }

            Render.EndVulpineEffect();

            DrawMenuInterface(screenWidth);

            Render.BeginVulpineEffect();
            foreach (InterfaceButtonText buttonText in buttonText)
            {
                if (buttonText.IsVisible)
                {
                    // Each visible prompt is drawn twice, once with each texture, and the plate
                    // texture goes on top.
                    buttonText.DrawButton(Main.InterfaceTextures["StatButton"]);
                    buttonText.DrawButton(Main.InterfaceTextures["ButtonPlate"]);
                }
            }
            Render.EndVulpineEffect();

            Render.BeginSpriteBatch(GameManager.SpriteBatch, new Vector2(screenWidth, StandardHeight));

            foreach (MenuItem text in menuText)
            {
                DrawMenuItemText(text);
            }
            // Help text is drawn in reverse order, so entry 0 is drawn last and ends up on top of
            // any later entry that overlaps it.
            for (int i = helpText.Count - 1; i >= 0; i--)
            {
                DrawMenuItemText(helpText[i]);
            }
            foreach (InterfaceButtonText buttonText in buttonText)
            {
                buttonText.DrawText(GameManager.SpriteBatch);
            }

            // Drawn centred at y 120 on every frame, even when the screen has cleared its string.
            descriptionText.DrawShadowed(GameManager.SpriteBatch, new Vector2(screenWidth / 2 - descriptionText.Width / 2, 120));

            if (titleString != null)
            {
                Text.DrawShadowed(GameManager.SpriteBatch, TextFont.FelixFont, titleString, new Vector2(80, 698), 1.25f, ColorSet.Normal);
            }

            Render.EndSpriteBatch(GameManager.SpriteBatch);
        }
        #endregion

        private static int ElapsedMenuTime(int timeStamp)
        {
            return Data.ElapsedRealTime(timeStamp);
        }

        /// <summary>
        /// Steps once and wraps to the opposite end instead of clamping: over 0..4, 4 + 1 gives 0
        /// and 0 - 1 gives 4. It is not modular, so a step that overshoots by more than one still
        /// lands exactly on the other end (0 + 10 over 0..4 gives 0).
        /// </summary>
        public static int ChangeSelectionValue(int currentValue, int increase, Range range)
        {
            currentValue += increase;
            if (currentValue > range.Max)
            {
                currentValue = (int)range.Min;
            }
            else if (currentValue < range.Min)
            {
                currentValue = (int)range.Max;
            }
            return currentValue;
        }

        #region Main Screens

        /// <summary>
        /// Checks whether the main player may go online, starts a session search if so, and either
        /// moves on to the lobby or offers to return to the main menu once searching stops.
        /// </summary>
        public class OnlineLobbyConnectionScreen : IMenuScreen
        {
            public void Load(object data)
            {

                // This becomes helpText[0]; the later status messages overwrite its string instead
                // of adding new lines.
                helpText.Add(new Text(TextFont.FelixFont, 
                    "Searching for Matches", ColorSet.White));
                AddSingleButtonText(GameSettings.ControlDesign.XInfo, "Cancel");
                // The cancel prompt starts hidden; Update relabels it and shows it only once the
                // search has ended for a player who may not play online.
                buttonText[0].IsVisible = false;

                // For system link, any signed-in profile is enough. Every other session type then
                // replaces this with a stricter check on the main player: signed in online,
                // allowed online sessions, and not a guest.
                signedInLive = SignedInGamer.SignedInGamers.Count > 0;

                if (GameNetwork.SessionType != NetworkSessionType.SystemLink)
                {
                    SignedInGamer main = GameManager.GetSignedInGamer(GameManager.MainPlayerIndex);
                    signedInLive = (main != null && main.IsSignedInToLive && main.Privileges.AllowOnlineSessions && !main.IsGuest);
                }

                if (!signedInLive)
                {
                    helpText[0].Text.String = "You must be signed into Xbox-Live in order to use Online Multiplayer";
                }
                else
                {
                    // The search is started only for an eligible player; Update then waits on
                    // GameNetwork.IsSearchingForSession.
                    GameNetwork.FindSessions();
                }

                SetLayout();
            }
            /// <summary>
            /// Centres the first help line just above y 350 by adding its height. The same pattern
            /// is reused for the other single-message online screens.
            /// </summary>
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            /// <summary>
            /// Nothing happens until searching stops, so confirm and cancel pressed during the
            /// search are ignored. Afterwards, an ineligible player can leave with either button,
            /// and an eligible player moves straight to the lobby, which lists whatever rooms
            /// exist.
            /// </summary>
            public void Update(bool confirm, bool cancel)
            {
                bool serverNotFound = !signedInLive;
                bool serverFound = !serverNotFound;
                if (!GameNetwork.IsSearchingForSession)
                {
                    if ((confirm && serverNotFound) || cancel)
                    {
                        GameNetwork.EndNetworkSession();
                        StartMenu(MenuType.MainMenu, FadeSpeed.Instant);
                        return;
                    }
                    else if (serverFound)
                    {
                        StartMenu(MenuType.OnlineLobbyMenu, FadeSpeed.Instant);
                        return;
                    }
                    else if (serverNotFound)
                    {
                        if (signedInLive)
                        {
                            helpText[0].Text.String = "Server could not be found. Please try again later";
                            SetLayout();
                        }

                        SetButtonText(buttonText[0], GameSettings.ControlDesign.AInfo, "Continue");
                        buttonText[0].IsVisible = true;
                    }
                }

                // Clears the description so the shared plate shows no text on this screen.
                descriptionText.String = null;
            }
            /// <summary>
            /// Picks one entry from a fixed table using Data.Random(22); any value without its own
            /// case returns the default.
            /// </summary>
            static string GetRandomName()
            {
                int random = Data.Random(22);
                switch (random)
                {
                    case 0:
                        return "Felix";
                    case 1:
                        return "Wiley";
                    case 2:
                        return "Wren";
                    case 3:
                        return "Diana";
                    case 4:
                        return "Turk";
                    case 5:
                        return "Brutus";
                    case 6:
                        return "Filbert";
                    case 7:
                        return "Otis";
                    case 8:
                        return "Silas";
                    case 9:
                        return "Karina";
                    case 10:
                        return "James";
                    case 11:
                        return "Jack";
                    case 12:
                        return "Yukiko";
                    case 13:
                        return "Boris";
                    case 14:
                        return "Benny";
                    case 15:
                        return "Karina";
                    case 16:
                        return "Warner";
                    case 17:
                        return "Pierce";
                    case 18:
                        return "Archie";
                    case 19:
                        return "Roy";
                    case 20:
                        return "Walter";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Picks a character for one offline entrant. The data object gives the entrant index, and
        /// confirm stores the choice and returns to BattleMenu.
        /// </summary>
        public class CharacterSelect : IMenuScreen
        {
            private int characterSelectionId;
            public void Load(object data)
            {
                titleString = "Character Select";
                // The data object must be a boxed int; any other type or null fails here.
                characterSelectionId = (int)data;
                menuSelectionID = GameSettings.MatchRules.Entrants[characterSelectionId].CharacterID;
                // A negative stored character means Random, which is the extra row added after the
                // real characters at index Count.
                if (menuSelectionID < 0)
                {
                    menuSelectionID = Main.BattleCharacterCollection.Count;
                }
                helpText.Add(new Text(TextFont.FelixFont, "Characters", ColorSet.Orange));
                // Rows 0 to Count-1 map one-to-one onto BattleCharacterCollection, and the final
                // row is Random.
                for (int i = 0; i < Main.BattleCharacterCollection.Count; i++)
                {
                    menuText.Add(new Text(TextFont.FelixFont, Main.BattleCharacterCollection[i].Name, ColorSet.Normal));
                }
                menuText.Add(new Text(TextFont.FelixFont, "Random", ColorSet.Normal));
                AddDualButtonText("Select", "Back");
                SetLayout();
            }
            /// <summary>
            /// Stacks rows downward from y 350, each centred and moved down by its own height; the
            /// heading is placed just above the first row.
            /// </summary>
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                if (confirm)
                {
                    // An index at or past the collection count can only be the Random row, which
                    // is stored as -1.
                    if (menuSelectionID < Main.BattleCharacterCollection.Count)
                    {
                        GameSettings.MatchRules.Entrants[characterSelectionId].CharacterID = menuSelectionID;
                    }
                    else
                    {
                        GameSettings.MatchRules.Entrants[characterSelectionId].CharacterID = -1;
                    }
                    // Choosing a character also switches the slot on, so confirming on a disabled
                    // entrant adds it to the match.
                    GameSettings.MatchRules.Entrants[characterSelectionId].IsDisabled = false;
                    StartMenu(MenuType.BattleMenu, FadeSpeed.Instant);
                    return;
                }
                if (cancel)
                {
                    StartMenu(MenuType.BattleMenu, FadeSpeed.Instant);
                    return;
                }
                descriptionText.String = "Select a Character";
            }
        }
        /// <summary>
        /// One screen class serves three online picks (match type, character, level), chosen by the
        /// arguments LoadMenu passes in. Confirm writes the pick into GameNetwork's lobby values
        /// and opens the accept menu; cancel opens the return menu; for character and level picks a
        /// 15-second timer confirms the highlighted row automatically.
        /// </summary>
        public class SelectionMenu : IMenuScreen
        {
            /// <summary>
            /// These are static, so the constructor called from LoadMenu overwrites them for every
            /// SelectionMenu. They hold the settings of the most recently built selection screen.
            /// </summary>
            public static string Title;
            public static MenuType ReturnMenuType;
            public static MenuType AcceptMenuType;
            public static SelectionMenuType SelectionType;
            public SelectionMenu(SelectionMenuType selectionType, MenuType cancelMenu, MenuType confirmMenu, string title)
            {
                Title = title;
                SelectionType = selectionType;
                AcceptMenuType = confirmMenu;
                ReturnMenuType = cancelMenu;
            }
            /// <summary>
            /// The order of Adds decides the help indexes: the load helpers add the heading as
            /// helpText[0], and the blank countdown text added afterwards becomes helpText[1],
            /// which UpdateCounter writes to.
            /// </summary>
            public void Load(object data)
            {
                titleString = Title;
                switch (SelectionType)
                {
                    case SelectionMenuType.LobbyModeSelect:
                        LoadModes();
                        break;
                    case SelectionMenuType.OnlineCharacterSelect:
                        LoadCharacters();
                        isCounterEnabled = true;
                        break;
                    case SelectionMenuType.OnlineLevelSelect:
                        LoadLevels();
                        isCounterEnabled = true;
                        break;
                    default:
                        break;
                }

                AddDualButtonText("Select", "Back");
                helpText.Add(new Text(TextFont.FelixFont, " ", 1f, 
                    GameMenu.GetButtonPosTopRight(), ColorSet.White));

                // The deadline is set for every selection type but is only checked while
                // isCounterEnabled is on, which the mode pick never turns on.
                countdownEndTime = Data.GetRealTime() + 15000;
                SetLayout();
            }
            /// <summary>
            /// Preselects the stored lobby value and records how many real entries there are. A
            /// negative stored value (Random) is mapped to the row just after them.
            /// </summary>
            private void LoadGenerics(int selection, int collectionCount, string helpString, ColorSet helpColor)
            {
                menuSelectionID = selection;
                typeCount = collectionCount;
                helpText.Add(new Text(TextFont.FelixFont, 
                    helpString, helpColor));
                if (menuSelectionID < 0)
                {
                    menuSelectionID = typeCount;
                }
            }
            private static int typeCount = 0;

            void LoadLevels()
            {
                LoadGenerics(GameNetwork.LobbyLevelID, Main.LevelCollection.Count, "Levels", ColorSet.Blue);
                for (int i = 0; i < typeCount; i++)
                {
                    menuText.Add(new Text(TextFont.FelixFont, Main.LevelCollection[i].Name, ColorSet.Normal));
                }
                menuText.Add(new Text(TextFont.FelixFont, "Random", ColorSet.Normal));
            }
            void LoadCharacters()
            {
                LoadGenerics(GameNetwork.LobbyCharacterID, Main.BattleCharacterCollection.Count, "Character", ColorSet.Orange);

                for (int i = 0; i < typeCount; i++)
                {
                    menuText.Add(new Text(TextFont.FelixFont, Main.BattleCharacterCollection[i].Name, ColorSet.Normal));
                }
                menuText.Add(new Text(TextFont.FelixFont, "Random", ColorSet.Normal));

            }
            void LoadModes()
            {
                // The count comes from the enum's fields and each row is labelled by casting its
                // index to the enum, so row i stands for enum value i. This list has no Random
                // row.
                LoadGenerics((int)GameNetwork.LobbyRules.MatchType, Data.GetFields(typeof(GameNetwork.LobbyMatchType)).Length, "Mode", ColorSet.Red);

                for (int i = 0; i < typeCount; i++)
                {
                    menuText.Add(new Text(TextFont.FelixFont, ((GameNetwork.LobbyMatchType)i).ToString(), ColorSet.Normal));
                }
            }
            /// <summary>
            /// Same stacking as the other lists but starting higher, at y 450, to fit longer lists.
            /// </summary>
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 450;


                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            /// <summary>
            /// Shows whole seconds left with two digits, using integer division: 9,400 ms left
            /// shows "09", and once the deadline passes it shows "00". Returns true on every frame
            /// after the deadline, which Update treats like a confirm.
            /// </summary>
            public bool UpdateCounter()
            {
                if (!isCounterEnabled)
                {
                    return false;
                }
                helpText[1].Text.String = string.Format("{0:00}", Math.Max(0, countdownEndTime - Data.GetRealTime()) / 1000);
                return Data.GetRealTime() > countdownEndTime;
            }
            public void Update(bool confirm, bool cancel)
            {
                bool load = UpdateCounter();
                if (confirm || load)
                {
                    switch (SelectionType)
                    {
                        case SelectionMenuType.LobbyModeSelect:
                            // An out-of-range mode index is ignored, leaving the current lobby
                            // match type unchanged.
                            if (menuSelectionID < typeCount)
                            {
                                GameNetwork.LobbyRules.MatchType = (GameNetwork.LobbyMatchType)menuSelectionID;
                            }
                            break;
                        case SelectionMenuType.OnlineCharacterSelect:
                            // The row past the last real entry is Random and is stored as -1;
                            // GetMatchRules later pools these values.
                            GameNetwork.LobbyCharacterID = (menuSelectionID < typeCount) ? menuSelectionID : -1;
                            break;
                        case SelectionMenuType.OnlineLevelSelect:
                            GameNetwork.LobbyLevelID = (menuSelectionID < typeCount) ? menuSelectionID : -1;
                            break;
                        default:
                            break;
                    }
                    StartMenu(AcceptMenuType, FadeSpeed.Instant);
                    return;
                }
                else if (cancel)
                {
                    StartMenu(ReturnMenuType, FadeSpeed.Instant);
                    return;
                }
                // Only the mode pick shows a per-row description; for the other picks the
                // description stays empty.
                if (SelectionType == SelectionMenuType.LobbyModeSelect)
                {
                    descriptionText.String = GameNetwork.GetLobbyMatchDescription((GameNetwork.LobbyMatchType)(menuSelectionID));
                }

            }
        }
        /// <summary>
        /// Tells the player the online session was lost. Any confirm or cancel ends the session and
        /// fades out, and the main menu opens once the fade completes.
        /// </summary>
        public class OnlineDisconnectionScreen : IMenuScreen
        {
            public void Load(object data)
            {
                menuSelectionID = 0;
                helpText.Add(new Vulpine.Text(TextFont.FelixFont, 
                    "Disconnected from Online", ColorSet.White));

                isPaused = GameManager.InGame;
                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Continue");

                SetLayout();
            }
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                if (confirm || cancel)
                {
                    GameNetwork.EndNetworkSession();
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                }
                // Checked every frame, so the switch happens on the first frame after the fade-out
                // requested above completes.
                if (GamePresentation.IsFadedOut)
                {
                    StartMenu(MenuType.MainMenu, FadeSpeed.Normal);
                    return;
                }
                descriptionText.String = null;
            }
        }
        /// <summary>
        /// Shows a network error message and returns to the menu stored in ReturnMenu when the
        /// player presses confirm or cancel.
        /// </summary>
        public class OnlineErrorScreen : IMenuScreen
        {
            /// <summary>
            /// Static so StartErrorScreen can set it before the screen object exists.
            /// </summary>
            public static MenuType ReturnMenu;
            public void Load(object data)
            {
                menuSelectionID = 0;
                string message = "Network Error";
                // Uses the passed message only when the data object is a string; otherwise the
                // generic text set above stays.
                if (data is string)
                {
                    message = (string)data;
                }
                helpText.Add(new Text(TextFont.FelixFont, message, ColorSet.White));

                isPaused = GameManager.InGame;
                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Continue");

                SetLayout();
            }
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                if (confirm || cancel)
                {
                    StartMenu(ReturnMenu, FadeSpeed.Instant);
                    return;
                }
                descriptionText.String = null;
            }
        }
        /// <summary>
        /// Waits for an attempted join to finish. It moves on to online character selection once a
        /// session exists and IsWelcomePacketReceived is set, and offers a return to the lobby if
        /// no session was created.
        /// </summary>
        public class OnlineJoinScreen : IMenuScreen
        {
            /// <summary>
            /// Update moves on only when this is true and a session exists; nothing in this class
            /// sets it.
            /// </summary>
            public static bool IsWelcomePacketReceived;
            public void Load(object data)
            {
                menuSelectionID = 0;
                helpText.Add(new Text(TextFont.FelixFont, "Joining Match...", ColorSet.White));
                AddSingleButtonText(GameSettings.ControlDesign.XInfo, "Cancel");
                buttonText[0].IsVisible = false;

                SetLayout();
            }
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;
                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            /// <summary>
            /// While GameNetwork is still joining nothing happens. If a session exists but the flag
            /// is not yet set, the screen keeps waiting frame after frame.
            /// </summary>
            public void Update(bool confirm, bool cancel)
            {
                bool joinFailed = false;
                if (!GameNetwork.IsJoiningSession)
                {
                    bool joined = GameNetwork.NetSession != null;
                    joinFailed = !joined;
                    if (joined && IsWelcomePacketReceived)
                    {
                        StartMenu(MenuType.OnlineCharacterSelect, FadeSpeed.Instant);
                        return;
                    }
                    if (joinFailed)
                    {
                        // Rewritten on every frame after a failed join; confirm then sends the
                        // player back through GameNetwork.ReturnToLobby.
                        helpText[0].Text.String = "Could not join match.";
                        SetLayout();
                        SetButtonText(buttonText[0], GameSettings.ControlDesign.AInfo, "Continue");
                        buttonText[0].IsVisible = true;

                        if (confirm)
                        {
                            GameNetwork.ReturnToLobby();
                            return;
                        }
                    }
                }

                descriptionText.String = null;
            }
        }
        /// <summary>
        /// The title menu. It lists the game modes (with trial-mode variants), toggles minion mode
        /// with B while Adventure is highlighted, blocks full-version entries in trial mode, and
        /// starts the chosen mode once its fade-out completes.
        /// </summary>
        public class MainMenu : IMenuScreen
        {
            /// <summary>
            /// Fixed row positions shared by the trial and full layouts for the first four rows.
            /// </summary>
            private const int adventureID = 0;
            private const int battleID = 1;
            private const int tutorialID = 2;
            private const int onlineID = 3;
            /// <summary>
            /// exitID is recomputed in Load from the row count: 5 in trial (six rows) and 4 in the
            /// full game. unlockID stays at 4, which is the Unlock row only in the trial layout;
            /// its checks are guarded by the trial flag.
            /// </summary>
            private static int exitID = 4;
            private static int unlockID = 4;
            /// <summary>
            /// A snapshot of the trial state at load time; Update reloads the menu when it differs,
            /// for example after buying the full game from the marketplace.
            /// </summary>
            private static bool wasTrialMode;
            public void Load(object data)
            {
                wasTrialMode = Guide.IsTrialMode;
                menuSelectionID = 0;
                if (Guide.IsTrialMode)
                {
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Trial Adventure", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Trial Battle", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Tutorial", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Xbox Live", ColorSet.DisabledGray));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Unlock Full Game", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Exit", ColorSet.Normal));
                }
                else
                {
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Adventure", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Battle", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Tutorial", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Xbox Live", ColorSet.Normal));
                    menuText.Add(new Vulpine.Text(TextFont.FelixFont, "Exit", ColorSet.Normal));
                }
                exitID = menuText.Count - 1;
                // buttonText[0] is the Select prompt and buttonText[1] is the B prompt, whose info
                // string UpdateAdventureText rewrites.
                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Select");
                AddSingleButtonText(GameSettings.ControlDesign.BInfo, "Minion Mode", GetButtonPosX());

                // Two backdrop images are added, but SetLayout sizes only the first, which sits
                // behind the list.
                menuImages.Add(new InterfaceItem(ColorSet.SolidBlack, 150));
                menuImages.Add(new InterfaceItem(ColorSet.SolidBlack, 150));
                SetLayout();
                UpdateAdventureText();
            }
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                // The trial layout has one more row, so it starts one line height higher to keep
                // the list's bottom in the same place.
                int firstTextLineHeight = Guide.IsTrialMode ? 325 + (int)menuText[0].Text.Height : 325;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
                // The backdrop starts 200 units left of centre at the last row's y and is 2 × 200
                // = 400 units wide. Its height is the row count times the first row's height,
                // covering the whole list from the bottom upward.
                menuImages[0].Position = new
                    Vector2(screenWidth / 2 - 200,
                    menuText[menuText.Count - 1].Text.Y);
                menuImages[0].Size.X = (screenWidth / 2 - menuImages[0].Position.X) * 2;
                menuImages[0].Size.Y = menuText.Count * menuText[0].Text.Height;
            }
            /// <summary>
            /// Renames the first row for minion mode and greys it in trial mode (so confirming it
            /// plays no sound), swaps the B prompt's text, and re-runs SetLayout because the new
            /// label's width changes its centring.
            /// </summary>
            void UpdateAdventureText()
            {
                bool isMinion = GameSession.Adventure.IsMinionMode;
                string adventureString =
                    Guide.IsTrialMode ? "Trial Adventure" : "Adventure";

                menuText[0].Text.String = (isMinion) ? "Minion Adventure" : adventureString;
                menuText[0].Text.Color = Guide.IsTrialMode && isMinion ? ColorSet.DisabledGray : ColorSet.Normal;
                buttonText[1].ButtonInfo.String = isMinion ? "Adventure Mode" : "Minion Mode";
                SetLayout();
            }
            /// <summary>
            /// In trial mode, blocked rows open the error screen and the Unlock row opens sign-in
            /// or the marketplace, all without fading. Every other confirm starts a fade-out, and
            /// the actual launch happens on the frame IsFadedOut becomes true, using whichever row
            /// is selected then.
            /// </summary>
            public void Update(bool confirm, bool cancel)
            {
                if (wasTrialMode != Guide.IsTrialMode)
                {
                    StartMenu(MenuType.MainMenu, FadeSpeed.Instant);
                    return;
                }
                // The B prompt is visible only while the Adventure row is highlighted, the same
                // condition that lets B toggle the mode.
                buttonText[1].IsVisible = menuSelectionID == adventureID;
                // B toggles minion mode while Adventure is highlighted.
                if (menuSelectionID == adventureID && PressedBButton)
                {
                    GameSession.Adventure.IsMinionMode = !GameSession.Adventure.IsMinionMode;
                    UpdateAdventureText();
                }
                if (confirm)
                {
                    if (Guide.IsTrialMode)
                    {
                        string errorString = "This requires the full version.";
                        SignedInGamer gamer = GameManager.GetSignedInGamer(GameManager.MainPlayerIndex);
                        // Minion Adventure and the online row need the full version. Both go to
                        // the shared error screen, which returns here.
                        if ((menuSelectionID == 0 && GameSession.Adventure.IsMinionMode))
                        {
                            StartErrorScreen(errorString, MenuType.MainMenu);
                            return;
                        }
                        else if (menuSelectionID == 3)
                        {
                            StartErrorScreen(errorString, MenuType.MainMenu);
                            return;
                        }
                        else if (menuSelectionID == unlockID)
                        {
                            // Purchasing needs a signed-in profile with purchase rights. Otherwise
                            // the sign-in guide opens instead of the marketplace.
                            if (gamer == null || !gamer.Privileges.AllowPurchaseContent)
                            {
                                Guide.ShowSignIn(1, true);
                                return;
                            }
                            else
                            {
                                Guide.ShowMarketplace(gamer.PlayerIndex);
                                return;
                            }
                        }
                    }
                    // Adventure, Tutorial and Exit use a slow fade; Battle and Online switch with
                    // a very fast one.
                    if (menuSelectionID == adventureID || menuSelectionID == tutorialID || menuSelectionID == exitID)
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                    }
                    else
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VeryFast);
                    }
                }
                if (GamePresentation.IsFadedOut)
                {
                    bool isTrialMode = Guide.IsTrialMode;
                    if (menuSelectionID == adventureID)
                    {
                        // Minion mode in the full game starts adventure mode directly with the
                        // argument true; in every other case the adventure intro plays.
                        if (GameSession.Adventure.IsMinionMode && !isTrialMode)
                        {
                            GameSession.Adventure.StartAdventureMode(true);
                            return;
                        }
                        else
                        {
                            GameSession.Adventure.StartAdventureIntro();
                            return;
                        }
                    }
                    else if (menuSelectionID == battleID)
                    {
                        StartMenu(MenuType.BattleMenu, FadeSpeed.VeryFast);
                        return;
                    }
                    else if (menuSelectionID == tutorialID)
                    {
                        GameSession.Tutorial.StartTutorialLesson(0);
                        return;
                    }
                    else if (menuSelectionID == onlineID && !isTrialMode)
                    {
                        //For testing purposes
                        GameNetwork.SessionType = GameManager.MainGameController.L.IsDown && Debug.IsDebugEnabled ? NetworkSessionType.SystemLink : NetworkSessionType.PlayerMatch;
                        StartMenu(MenuType.OnlineLobbyConnectionScreen, FadeSpeed.VeryFast);
                        return;
                    }
                    else if (menuSelectionID == exitID)
                    {
                        Program.Game.Exit();
                        return;
                    }
                }

                // The description is rewritten every frame from the highlighted row. The final
                // else-chain works because, in the full game, exitID and unlockID are the same row
                // and the Exit check comes first.
                if (menuSelectionID == adventureID)
                {
                    if (GameSession.Adventure.IsMinionMode)
                    {
                        descriptionText.String = "Multiplayer Adventure allowing players to join as enemies";
                    }
                    else
                    {
                        descriptionText.String = "A short tale presenting the Adventure Mode";
                    }
                }
                if (menuSelectionID == battleID)
                {
                    descriptionText.String = "Battle opponents in a variety of modes";
                }
                if (menuSelectionID == tutorialID)
                {
                    descriptionText.String = "How to Play";
                }
                if (menuSelectionID == exitID)
                {
                    descriptionText.String = "Exit the Game";
                }
                else if (onlineID == menuSelectionID)
                {
                    descriptionText.String = "Battle opponents over Xbox Live";
                }
                else if (Guide.IsTrialMode && unlockID == menuSelectionID)
                {
                    descriptionText.String = "Unlock the full version of the game";
                }
            }
        }
        /// <summary>
        /// Browses available online rooms in a scrolling list of 12 rows under a Create Match
        /// entry. It can join a room, open match creation, refresh by going back through the
        /// connection screen, or leave online play.
        /// </summary>
        public class OnlineLobbyMenu : IMenuScreen
        {
            /// <summary>
            /// Row 0 is Create Match and rows 1 to 12 are room slots. matchListLastID is computed
            /// from matchListStartID in a field initializer, so it depends on matchListStartID
            /// being declared above it: 1 + 12 - 1 = 12.
            /// </summary>
            private static int createID = 0;
            private const int MatchListCount = 12;
            private static int matchListStartID = 1;
            private static int matchListLastID = matchListStartID + MatchListCount - 1;
            /// <summary>
            /// How many rooms the visible list is scrolled past. It is static, so the scroll
            /// position survives leaving and re-entering the lobby.
            /// </summary>
            private static int roomShift = 0;
            public static List<GameRoom> Rooms = new List<GameRoom>();


            /// <summary>
            /// Builds the fixed rows and their backdrop plates once. The rows' contents are filled
            /// every frame by UpdateRooms from Rooms, so Load itself shows nothing but empty slots
            /// and headers.
            /// </summary>
            public void Load(object data)
            {
                float screenWidth = GameManager.GetScreenWidth();
                float horizontalBuffer = 80;

                titleString = "Online Lobby";
                menuSelectionID = matchListStartID;
                menuText.Add(new Text(TextFont.FelixFont, "Create Match",
                    1f, new Vector2(screenWidth - horizontalBuffer, 668), Vector2.One, ColorSet.Normal));

                for (int i = matchListStartID; i <= matchListLastID; i++)
                {
                    menuText.Add(new Text(TextFont.FelixFont, "", ColorSet.Normal));
                }
                helpText.Add(new Text(TextFont.FelixFont,
                    "Matches",
                    1f, new Vector2(horizontalBuffer, 663),
                    Vector2.UnitY, new ColorSet(Color.Black, Color.Orange)));
                // helpText[1] is the page counter; UpdateRooms replaces its placeholder every
                // frame.
                helpText.Add(new Text(TextFont.FelixFont,
                    string.Format("1-{0} of 0", MatchListCount),
                    .70f, new Vector2(screenWidth - horizontalBuffer, 170),
                    Vector2.UnitX, ColorSet.Normal));

                float lineHeight = menuText[0].Text.Height;
                // Rows stack downward from 10 units below the header, one line height apart.
                AlignMenuText(matchListStartID, menuText.Count - 1, new Vector2(horizontalBuffer, helpText[0].Text.Y - lineHeight - 10), new Vector2(0, -lineHeight));
                // Plate index i-1 belongs to room row i and is offset by (5, -5) and squashed to
                // 80% height so it sits behind the row's text.
                for (int i = matchListStartID; i < menuText.Count; i++)
                {
                    InterfaceItem highlight = new InterfaceItem(ColorSet.SolidBlack, 180);
                    highlight.Size = new Vector2(screenWidth - horizontalBuffer * 2, lineHeight);
                    highlight.Position = menuText[i].Text.Position + new Vector2(5, -5);
                    highlight.Scale(1, 0.8f);
                    menuImages.Add(highlight);
                }

                isPaused = false;
                AddDualButtonText("Select", "Exit");
                // buttonText[2] is the B prompt; Update handles B directly as refresh.
                buttonText.Add(CreateButtonText(GetButtonPosX(), GameSettings.ControlDesign.BInfo, "Refresh"));
                // Any session left over from a previous match or join attempt is ended on entering
                // the lobby.
                GameNetwork.EndNetworkSession();
                GameNetwork.IsSignedInOnline = true;
            }
            /// <summary>
            /// Fills each visible row from Rooms, offset by roomShift, with a number, type,
            /// difficulty, player count and state column at fixed x positions, and tags the row
            /// with its room so selection and joining can find it. A row with no room gets a null
            /// tag and blank columns, and only the first empty row shows the no-matches message.
            /// </summary>
            static void UpdateRooms()
            {
                int screenWidth = (int)GameManager.GetScreenWidth();
                for (int i = 0; matchListStartID + i < menuText.Count; i++)
                {
                    MenuItem item = menuText[matchListStartID + i];
                    /* Represent empty line */
                    string rmIDString = "";
                    string matchTypeString = "";
                    string difficultyString = "";
                    string playerCountString = "";
                    string rmStateString = "";
                    if (i < Rooms.Count)
                    {
                        GameRoom rm = Rooms[i + roomShift];
                        rmIDString = string.Format("{0:000}", i + 1);
                        matchTypeString = ((GameNetwork.LobbyMatchType)rm.Rules.MatchType).ToString();
                        difficultyString = ((GameDifficulty)rm.Rules.Difficulty).ToString();
                        // Reads as current players / player limit (participants); a room with 3 of
                        // 8 and 4 participants shows "3/8 (4)".
                        playerCountString = string.Format("{0}/{1} ({2})", rm.PlayerCount, rm.Rules.PlayerLimit, rm.Rules.Participants);
                        rmStateString = rm.InSession ? "Playing" : "Waiting";
                        item.Tag = rm;
                    }
                    else
                    {
                        item.Tag = null;
                        //Only if first room, display empty line message
                        if (i == 0)
                        {
                            rmIDString = "No Matches Available ";
                        }
                    }
                    item.Text.String = rmIDString;
                    SetAssociatedText(item, 0, 200, matchTypeString, item.Text.Color);
                    SetAssociatedText(item, 1, 450, difficultyString, item.Text.Color);
                    SetAssociatedText(item, 2, 620, playerCountString, item.Text.Color);
                    SetAssociatedText(item, 3, screenWidth - 180, rmStateString, item.Text.Color);
                }
                //headers
                MenuItem header = helpText[0];
                SetAssociatedText(header, 0, 200, "Type", header.Text.Color);
                SetAssociatedText(header, 1, 450, "Difficulty", header.Text.Color);
                SetAssociatedText(header, 2, 620, "Players", header.Text.Color);
                // With 20 rooms and roomShift 2 this reads "3-14 of 20"; the upper number is
                // always 12 past the shift even when fewer rooms remain.
                helpText[1].Text.String = string.Format("{0}-{1} of {2}", roomShift + 1, MatchListCount + roomShift, Rooms.Count);
            }
            /// <summary>
            /// Turns cursor wraps at the list ends into scrolling. Moving up from room row 1 onto
            /// Create Match scrolls up instead when the list is scrolled. Wrapping up from Create
            /// Match to the last row snaps back to Create Match, and wrapping down from the last
            /// row to Create Match keeps the cursor on the last row and scrolls down.
            /// </summary>
            void UpdateSelection()
            {
                //Scroll
                if (roomShift > 0)
                {
                    if (menuSelectionID == createID && lastMenuSelectionID == matchListStartID)
                    {
                        menuSelectionID = matchListStartID;
                        roomShift--;
                    }
                }
                if (lastMenuSelectionID == createID && menuSelectionID == matchListLastID)
                {
                    menuSelectionID = lastMenuSelectionID;
                    roomShift--;
                }
                if (lastMenuSelectionID == matchListLastID && menuSelectionID == createID)
                {
                    menuSelectionID = lastMenuSelectionID;
                    roomShift++;
                }
                // Keeps the offset between 0 and rooms minus 12: 20 rooms allow shifts 0 to 8, and
                // 5 rooms allow only 0.
                roomShift = (int)MathHelper.Clamp(roomShift, 0, Math.Max(0, Rooms.Count - MatchListCount));

                //Prevent from selecting empty lines
                while (menuSelectionID > matchListStartID)
                {
                    if (menuText[menuSelectionID].Tag is GameRoom)
                    {
                        break;
                    }
                    else
                    {
                        //skip over
                        menuSelectionID--;
                    }
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                UpdateSelection();
                // B is read straight from the main controller and re-opens the connection screen,
                // which signs in again and starts a new session search.
                if (GameManager.MainGameController.B.Pressed)
                {
                    StartMenu(MenuType.OnlineLobbyConnectionScreen, FadeSpeed.Instant);
                    return;
                }

                if (confirm)
                {
                    // Row 1 can still be empty; confirm on it does nothing because its tag is not
                    // a room.
                    if (Data.InRange(menuSelectionID, matchListStartID, matchListLastID))
                    {
                        GameRoom room = menuText[menuSelectionID].Tag as GameRoom;
                        if (room != null)
                        {
                            GameNetwork.JoinSession(room.Host);
                            StartMenu(MenuType.OnlineJoinScreen, FadeSpeed.Instant);
                            return;
                        }
                    }
                    else if (menuSelectionID == createID)
                    {
                        StartMenu(MenuType.OnlineLobbyCreateMatch, FadeSpeed.Instant);
                        return;
                    }
                }
                // Leaving the lobby ends the session and clears the online flag set in Load before
                // returning to the title menu.
                if (cancel)
                {
                    GameNetwork.EndNetworkSession();
                    GameNetwork.IsSignedInOnline = false;
                    StartMenu(MenuType.MainMenu, FadeSpeed.Slow);
                    return;
                }
                // Run after the input handling, so the rows and tags reflect Rooms for the next
                // frame's selection checks.
                UpdateRooms();

                if (menuSelectionID == createID)
                {
                    GameMenu.descriptionText.String = "Start a Custom Match";
                }
                else if (menuSelectionID >= matchListStartID)
                {
                    if (GameMenu.SelectedMenuItem.Tag is GameRoom)
                    {
                        GameRoom room = GameMenu.SelectedMenuItem.Tag as GameRoom;
                        if (room.InSession)
                        {
                            GameMenu.descriptionText.String = "This match is already in session";
                        }
                        else
                        {
                            GameMenu.descriptionText.String = "This match is open, select it to join";
                        }
                    }
                    else
                    {
                        GameMenu.descriptionText.String = "There is no match to join, Create a Match to start a session";
                    }
                }

            }
        }
        /// <summary>
        /// Edits the host rules for a new online match: match type through the selection screen,
        /// and difficulty, participants and player limit with left and right. Start creates the
        /// session and moves on to online character selection.
        /// </summary>
        public class OnlineLobbyCreateMatch : IMenuScreen
        {
            private static int matchTypeID;
            private static int difficultyID;
            private static int partcipantsID;
            private static int playerLimitID;
            public static List<GameRoom> Rooms = new List<GameRoom>();
            /// <summary>
            /// Dimmed white used for the value column, so values read as separate from their
            /// labels.
            /// </summary>
            private static ColorSet color = ColorHelp.Alpha(ColorSet.White, 170);

            public void Load(object data)
            {
                float screenWidth = GameManager.GetScreenWidth();

                /* Set Attributes */
                float left = 80;
                titleString = "Create Online Match";
                menuSelectionID = 0;
                // The out indices come from insertion order (0 to 3). UpdateText, UpdateInterface
                // and the edit checks all use these IDs to find their rows.
                AddMenuItem(new Text(TextFont.FelixFont, "Match Type", ColorSet.Normal), out matchTypeID);
                AddMenuItem(new Text(TextFont.FelixFont, "Difficulty", ColorSet.Normal), out difficultyID);
                AddMenuItem(new Text(TextFont.FelixFont, "Participants", ColorSet.Normal), out partcipantsID);
                AddMenuItem(new Text(TextFont.FelixFont, "Player Limit", ColorSet.Normal), out playerLimitID);
                AlignMenuText(0, menuText.Count - 1, new Vector2(left, 593), new Vector2(0, -35));
                isPaused = false;
                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Select");

                // Only the button graphic of this Start prompt is hidden; the prompt entry itself
                // stays in buttonText.
                AddSingleButtonText(GameSettings.ControlDesign.StartInfo, "Accept Rules",
                    GameMenu.GetButtonPosTopRight() + Vector2.UnitX * (-70 - left)).Button.IsVisible = false;

                menuText[matchTypeID].Description = "The created match's objective";
                menuText[difficultyID].Description = "The difficulty of CPU players";
                menuText[partcipantsID].Description = "The amount of players participating in the match";
                menuText[playerLimitID].Description = "The maximum amount of players allowed to join";

                UpdateText();
            }
            /// <summary>
            /// Writes each current lobby value into column 0 at x 250. The three values that change
            /// with left and right are wrapped in arrows; the match type has none because it is
            /// changed through its own screen.
            /// </summary>
            static void UpdateText()
            {
                int left2 = 250;

                SetAssociatedText(menuText[matchTypeID], 0, left2, GameNetwork.LobbyRules.MatchType.ToString(), color);
                SetAssociatedText(menuText[difficultyID], 0, left2, "< " + GameNetwork.LobbyRules.BotDifficulty.ToString() + " >", color);
                SetAssociatedText(menuText[partcipantsID], 0, left2, "< " + GameNetwork.LobbyRules.Participants.ToString() + " >", color);
                SetAssociatedText(menuText[playerLimitID], 0, left2, "< " + GameNetwork.LobbyRules.PlayerLimit.ToString() + " >", color);
            }
            /// <summary>
            /// The A Select prompt only appears on the match type row, the only row A acts on.
            /// </summary>
            static void UpdateInterface()
            {
                buttonText[0].IsVisible = (menuSelectionID == matchTypeID);
            }
            public void Update(bool confirm, bool cancel)
            {
                GameNetwork.LobbyHostRules rules = GameNetwork.LobbyRules;

                UpdateInterface();

                /* Minimum Bot value required by mode */
                int minBotValue = 2;
                if (rules.MatchType == GameNetwork.LobbyMatchType.Conquest)
                {
                    minBotValue = 3;
                }
                if (rules.MatchType == GameNetwork.LobbyMatchType.TeamBattleRoyal)
                {
                    minBotValue = 4;
                }
                if (rules.MatchType == GameNetwork.LobbyMatchType.TeamSurvival)
                {
                    minBotValue = 4;
                }

                /* Edit values */
                if (GameMenu.PressedLeft || GameMenu.PressedRight)
                {
                    int polarity = GameMenu.PressedLeft ? -1 : 1;
                    if (menuSelectionID == playerLimitID)
                    {
                        // Values wrap: 8 plus right becomes 2, and 2 plus left becomes 8.
                        rules.PlayerLimit = (byte)GameMenu.ChangeSelectionValue(rules.PlayerLimit, polarity, new Range(2, 8));
                    }
                    if (menuSelectionID == partcipantsID)
                    {
                        // Wraps within the mode's minimum and 8, so with Conquest, 8 plus right
                        // gives 3.
                        rules.Participants = (byte)GameMenu.ChangeSelectionValue(rules.Participants, polarity, new Range(minBotValue, 8));
                    }
                    if (menuSelectionID == difficultyID)
                    {
                        rules.BotDifficulty = (GameDifficulty)GameMenu.ChangeSelectionValue((int)rules.BotDifficulty, polarity, new Range(0, Data.GetFields(typeof(GameDifficulty)).Length - 1));
                    }
                    UpdateText();
                }

                /* Ensure a minimum Bot value */
                if (rules.Participants < minBotValue)
                {
                    rules.Participants = (byte)minBotValue;
                    UpdateText();
                }

                if (confirm)
                {
                    // UpdateMenu counts Start as a confirm, so a separate check on the Start
                    // button tells accepting the rules apart from A on a row. Pressing Start on
                    // any row creates the session.
                    if (GameMenu.MenuController.Start.Pressed)
                    {
                        GameNetwork.CreateSession();
                        StartMenu(MenuType.OnlineCharacterSelect, FadeSpeed.Instant);
                        return;
                    }
                    else if (menuSelectionID == matchTypeID)
                    {
                        StartMenu(MenuType.LobbyModeSelection, FadeSpeed.Instant);
                    }
                }
                if (cancel)
                {
                    StartMenu(MenuType.OnlineLobbyMenu, FadeSpeed.Instant);
                    return;
                }
                // Each row carries its own description, set in Load.
                descriptionText.String = GameMenu.menuText[GameMenu.menuSelectionID].Description;
            }
        }

        /// <summary>
        /// The waiting room after online picks. It lists the local gamer and remote gamers, counts
        /// down, and on the host starts the match once everyone is ready and the room is full or
        /// the countdown has run out. On the fade-out it seeds shared randomness and time, starts
        /// the battle, resets the network counters, and binds characters to players.
        /// </summary>
        public class OnlineMatchMenu : IMenuScreen
        {
            public const int DefaultWaitTime = 60000;
            /// <summary>
            /// With other gamers present, leaving is blocked during the last five seconds of the
            /// countdown.
            /// </summary>
            private const int ExitLockSeconds = 5;
            public static int StartTime;
            public static int CountdownEndTime;
            /// <summary>
            /// On the host this is filled by GetMatchRules just before sending, and the fade-out
            /// branch starts the battle from it.
            /// </summary>
            public static MatchRules MatchRules = new MatchRules();
            public static bool IsMatchReady = false;
            static bool dataSent = false;
            static int playerListStartIndex;
            public void Load(object data)
            {
                titleString = "Online Match";
                float screenWidth = GameManager.GetScreenWidth();

                helpText.Add(new Text(TextFont.FelixFont,
                    "Waiting for match to start...",
                    1f, new Vector2(screenWidth / 2, 200),
                    new Vector2(.5f, 1), ColorSet.Normal));
                // helpText[1] is the countdown; Update rewrites its string and colour every frame.
                helpText.Add(new Text(TextFont.FelixFont, "60", 1f, 
                    GameMenu.GetButtonPosTopRight(), ColorSet.White));

                // Help rows 2 to 9 are the eight player lines; row 2 is the local gamer, moved up
                // 30 units to stand apart from the rest.
                playerListStartIndex = 2;
                for (int i = 0; i < 8; i++)
                {
                    helpText.Add(new Text(TextFont.FelixFont, "", ColorSet.White));
                }
                int lineHeight = 50;
                AlignHelpText(playerListStartIndex,
                    playerListStartIndex + 8 - 1,
                    new Vector2(128, 563), new Vector2(0, -lineHeight));
                helpText[playerListStartIndex].Text.Y += 30;

                // Plates 0 to 7 line up with the eight player lines and start hidden;
                // UpdatePlayerList shows only those within the player limit.
                for (int i = playerListStartIndex; i < playerListStartIndex + 8; i++)
                {
                    InterfaceItem highlight = new InterfaceItem(ColorSet.SolidBlack, 180);
                    highlight.Size = new Vector2(400, lineHeight);
                    highlight.Position = helpText[i].Text.Position + new Vector2(-20, -5);
                    highlight.Scale(1, 0.8f);
                    highlight.IsVisible = false;
                    menuImages.Add(highlight);
                }

                AddSingleButtonText(GameSettings.ControlDesign.XInfo, "Exit", GetButtonPosB());

                IsMatchReady = false;
                dataSent = false;
            }
            /// <summary>
            /// Row 0 is the first local gamer and its plate flashes toward grey. Rows 1 to 7 show
            /// remote gamertags in session order, "Wait..." for open slots below the player limit,
            /// and a blank line above it. With a limit of 4 and one remote, rows 2 and 3 wait, rows
            /// 4 to 7 are blank, and plates 0 to 3 show.
            /// </summary>
            void UpdatePlayerList()
            {
                //set main text
                helpText[playerListStartIndex].Text.String = GameNetwork.NetSession.LocalGamers[0].Gamertag;
                menuImages[0].IsVisible = true;
                menuImages[0].Color = ColorHelp.Mix(ColorSet.SolidBlack, ColorSet.SolidGray, 180, GamePresentation.FlashPercent * 0.25f);

                for (int i = 0; i < 7; i++)
                {
                    int textIndex = playerListStartIndex + i + 1;
                    int clientIndex = i + 1;//right after local
                    if (i< GameNetwork.NetSession.RemoteGamers.Count)
                    {
                        helpText[textIndex].Text.String = GameNetwork.NetSession.RemoteGamers[i].Gamertag;
                    }
                    else if (clientIndex < GameNetwork.LobbyRules.PlayerLimit)
                    {
                        helpText[textIndex].Text.String = "Wait...";
                    }
                    else
                    {
                        helpText[textIndex].Text.String = " ";
                    }
                    menuImages[clientIndex].IsVisible = clientIndex < GameNetwork.LobbyRules.PlayerLimit;
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                // Whole seconds left, or 0 once the match is ready: 5,999 ms left gives 5, which
                // locks exit, while 6,000 ms gives 6, which does not.
                int countDown = IsMatchReady ? 0 : Math.Max(0, CountdownEndTime - Data.GetRealTime()) / 1000;
                // A player alone in the session can always leave, and the countdown is hidden for
                // them.
                bool alone = GameNetwork.NetSession != null && GameNetwork.NetSession.RemoteGamers.Count == 0;
                bool exitLocked = !alone && countDown <= ExitLockSeconds;

                helpText[1].Text.Color = exitLocked ? ColorSet.Red : ColorSet.White;
                helpText[1].Text.String = string.Format("{0:00}", countDown);
                helpText[1].Text.IsHidden = alone;
                buttonText[0].IsVisible = !exitLocked;

                UpdatePlayerList();
                // Input and readiness are only processed while fully faded in, so nothing restarts
                // during the outgoing fade.
                if (GamePresentation.IsFadedIn)
                {
                    if (cancel && !exitLocked)
                    {
                        GameNetwork.ReturnToLobby();
                        return;
                    }
                    // The host recomputes readiness each frame: every gamer must report ready and
                    // every remote PlayerInfo must show InWaiting. Starting also needs the
                    // deadline passed or the room at its player limit, plus at least one remote
                    // gamer.
                    if (GameNetwork.IsHost && !IsMatchReady)
                    {
                        IsMatchReady = GameNetwork.NetSession.IsEveryoneReady;

                        /* Check if all Joiners are in the waiting screen */
                        foreach (NetworkGamer gamer in GameNetwork.NetSession.RemoteGamers)
                        {
                            GameNetwork.PlayerInfo info = gamer.Tag as GameNetwork.PlayerInfo;
                            if (!info.InWaiting)
                            {
                                IsMatchReady = false;
                                break;
                            }
                        }

                        bool overwait = (Data.GetRealTime() > CountdownEndTime) || (GameNetwork.NetSession.AllGamers.Count >= GameNetwork.LobbyRules.PlayerLimit);
                        if (IsMatchReady && overwait && GameNetwork.NetSession.RemoteGamers.Count > 0)
                        {
                            MatchRules = GameMenu.GetMatchRules();
                            // ManualTime is stamped as the shared start time; the fade-out branch
                            // later seeds the random generator with it so host and clients roll
                            // the same sequence.
                            StartTime = (int)Data.ManualTime;
                            GameNetwork.SendMatchRules(MatchRules);
                            GameNetwork.NetSession.StartGame();
                            GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                        }
                        else
                        {
                            // Cleared again whenever the start conditions fail, so a brief
                            // all-ready moment cannot start the match later without the other
                            // checks passing.
                            IsMatchReady = false;
                        }
                    }
                    if (!GameNetwork.IsHost)
                    {
                        // A client sends its picks and marks its local gamers ready only once per
                        // visit; Load clears the flag on each entry.
                        if (!dataSent)
                        {
                            GameNetwork.SendClientSettings();
                            dataSent = true;
                            foreach (LocalNetworkGamer gamer in GameNetwork.NetSession.LocalGamers)
                            {
                                gamer.IsReady = true;
                            }
                        }
                        // Clients do not decide the start themselves; they fade out only after
                        // IsMatchReady becomes true.
                        if (IsMatchReady)
                        {
                            GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                        }
                    }
                    else
                    {
                        // The host marks itself ready every frame so IsEveryoneReady can become
                        // true.
                        foreach (LocalNetworkGamer gamer in GameNetwork.NetSession.LocalGamers)
                        {
                            gamer.IsReady = true;
                        }
                    }
                }

                if (IsMatchReady)
                {
                    helpText[0].Text.SetCentered("Match is now Starting", GameManager.GetScreenWidth() / 2);
                }

                // Runs on the frame the fade-out completes. The seed and ManualTime come first so
                // the battle setup in StartBattleMode uses synchronized values, and the network
                // counters and queues are reset afterwards so the new match starts with no stale
                // turns.
                if (GamePresentation.IsFadedOut)
                {
                    Data.RandomSeed(StartTime);//Sync-up

                    Data.ManualTime = StartTime;//SyncTime
                    GameSession.Battle.StartBattleMode(MatchRules, true);

                    //Reset clocks and timers
                    GameNetwork.SessionStartStamp = Data.GetRealTime();

                    GameAnimate.UpdateCounter = 0;
                    GameNetwork.LastSentTurn = null;
                    GameNetwork.IsStalled = false;
                    GameNetwork.TurnQueue.Clear();
                    GameNetwork.turnUpdateCounter = 0;
                    GameNetwork.lastRecieveTimeStamp = 0;
                    GameNetwork.lastSendTimeStamp = 0;
                    GameNetwork.fullSendCounter = 0;
                    GameNetwork.clientControlSendStamp = 0;
                    GameNetwork.ServerControlQueue.Clear();
                    GameNetwork.SendGap = 0;
                    GameNetwork.RecieveGap = 0;
                    GameNetwork.AveragePing = 0;

                    // The host controls scene character 0 and links each remote gamer to the scene
                    // character at its PlayerInfo.ID. A client links only its own player, by the
                    // character ID it holds.
                    if (GameNetwork.IsHost)
                    {
                        GameManager.Player.Character = GameScene.Scenes[0].Characters[0];

                        foreach (NetworkGamer gamer in GameNetwork.NetSession.RemoteGamers)
                        {
                            GameNetwork.PlayerInfo info = gamer.Tag as GameNetwork.PlayerInfo;
                            info.GameInfo.Character = GameScene.Scenes[0].Characters[info.ID];
                        }
                    }
                    else
                    {
                        GameManager.Player.Character = GameScene.Scenes[0].Characters[GameManager.Player.CharacterID];
                    }

                    foreach (Player playerController in GameManager.Players)
                    {
                        GameInterface.LoadInterface(playerController);
                    }
                }
            }
        }

        #endregion

        #region menus
        /// <summary>
        /// In-game pause with Resume and Quit. Resume hands control back to gameplay without
        /// calling StartMenu, and Quit opens the confirmation as a SubMenu so the pause timestamp
        /// and presentation are kept.
        /// </summary>
        public class PauseMenu : IMenuScreen
        {
            private const int resumeID = 0;
            private const int pauseQuitID = 1;

            public void Load(object data)
            {
                menuSelectionID = 0;
                menuText.Add(new Text(TextFont.FelixFont, "Resume", ColorSet.Normal));
                menuText.Add(new Text(TextFont.FelixFont, "Quit", ColorSet.Normal));

                helpText.Add(new Text(TextFont.FelixFont, "-Pause-", ColorSet.Red));

                // Set in Load after StartMenu's reset, so StartMenu's music check sees it and
                // leaves the game's audio playing.
                isPaused = true;

                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Select");

                SetLayout();
            }

            /// <summary>
            /// Rows stack downward from y 350; the red heading sits one text height plus 5 units
            /// above the first row.
            /// </summary>
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
                if (helpText.Count > 0)
                {
                    helpText[0].Text.X = screenWidth / 2 - helpText[0].Text.Width / 2;
                    helpText[0].Text.Y = firstTextLineHeight + helpText[0].Text.Height + 5;
                }
            }

            public void Update(bool confirm, bool cancel)
            {

                if (confirm)
                {
                    // Resume restores the cinema bars and sets InGame, which makes IsPaused false
                    // even though isPaused stays set, then calls CancelButtons on the player
                    // character's control before play continues.
                    if (menuSelectionID == resumeID)
                    {
                        GamePresentation.CinemaPercent = 1f;
                        GamePresentation.CinemaSpeed = CinemaSpeed.Normal;
                        GameManager.InGame = true;
                        GameManager.Player.Character.Control.CancelButtons();

                    }
                    if (menuSelectionID == pauseQuitID)
                    {
                        StartMenu(MenuType.PauseQuitMenu, FadeSpeed.Instant, MenuStyle.SubMenu);
                        return;
                    }
                }
                if (menuSelectionID == resumeID)
                {
                    descriptionText.String = "Continue the Game";
                }
                if (menuSelectionID == pauseQuitID)
                {
                    descriptionText.String = "Return to Main Menu";
                }
            }

        }
        /// <summary>
        /// Confirms quitting from pause. No returns to PauseMenu as a SubMenu; Yes fades out, and
        /// the main menu opens once the fade completes.
        /// </summary>
        public class PauseQuitMenu : IMenuScreen
        {
            private const int resumeID = 0;
            private const int pauseQuitID = 1;

            public void Load(object data)
            {
                menuSelectionID = 0;
                menuText.Add(new Text(TextFont.FelixFont, "No", ColorSet.Normal));
                menuText.Add(new Text(TextFont.FelixFont, "Yes", ColorSet.Normal));

                helpText.Add(new Text(TextFont.FelixFont, "Are you sure you want to quit?", ColorSet.Red));

                isPaused = true;

                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Select");

                SetLayout();
            }

            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
                if (helpText.Count > 0)
                {
                    helpText[0].Text.X = screenWidth / 2 - helpText[0].Text.Width / 2;
                    helpText[0].Text.Y = firstTextLineHeight + helpText[0].Text.Height + 5;
                }
            }

            public void Update(bool confirm, bool cancel)
            {
                // The faded-out check comes before confirm, so the main menu opens on the frame
                // after the slow fade finishes.
                if (GamePresentation.IsFadedOut)
                {
                    StartMenu(MenuType.MainMenu, FadeSpeed.VeryFast);
                }
                else if (confirm)
                {
                    if (menuSelectionID == resumeID)
                    {
                        StartMenu(MenuType.PauseMenu, FadeSpeed.Instant, MenuStyle.SubMenu);
                        return;
                    }
                    if (menuSelectionID == pauseQuitID)
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                    }
                }
                if (menuSelectionID == resumeID)
                {
                    descriptionText.String = "Back to Pause Menu";
                }
                if (menuSelectionID == pauseQuitID)
                {
                    descriptionText.String = "Return to Main Menu";
                }
            }

        }

        /// <summary>
        /// Shown after an adventure game over. Retry restarts adventure mode and Quit returns to
        /// the main menu, each after its own fade-out. The backdrop stays drawn while paused
        /// because isPauseAlphaEnabled is set.
        /// </summary>
        public class GameOverMenu : IMenuScreen
        {
            private const int retryID = 0;
            private const int quitID = 1;

            public void Load(object data)
            {
                menuSelectionID = 0;
                menuText.Add(new Text(TextFont.FelixFont, "Retry", ColorSet.Normal));
                menuText.Add(new Text(TextFont.FelixFont, "Quit", ColorSet.Normal));

                isPaused = true;
                isPauseAlphaEnabled = true;
                // Starts fully opaque; Update then lowers it from the menu's start time.
                targetBackgroundAlpha = 255;

                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Select");

                SetLayout();
            }

            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 350;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
            }

            public void Update(bool confirm, bool cancel)
            {
                // Lowers the backdrop by up to 50 over five seconds from when the menu opened:
                // about 230 halfway through, and 205 once the clamped percentage reaches 1.
                targetBackgroundAlpha = (byte)(255 - Data.PercentageClamp(menuSetTimeStamp, menuSetTimeStamp + 5000, Data.GetRealTime()) * 50);

                // Only the highlighted row matters once faded out, so the fade speed chosen on
                // confirm is the only difference between the two choices until then.
                if (GamePresentation.IsFadedOut)
                {
                    if (menuSelectionID == retryID)
                    {
                        GameSession.Adventure.StartAdventureMode();
                    }
                    if (menuSelectionID == quitID)
                    {
                        StartMenu(MenuType.MainMenu, FadeSpeed.Slow);
                    }
                }

                else if (confirm)
                {
                    if (menuSelectionID == retryID)
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                        return;
                    }
                    if (menuSelectionID == quitID)
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                    }
                }
                if (menuSelectionID == retryID)
                {
                    descriptionText.String = "Start from the Beginning";
                }
                if (menuSelectionID == quitID)
                {
                    descriptionText.String = "Quit to Main Menu";
                }
            }
        }

        /// <summary>
        /// Offline battle setup. It has a match type row, a difficulty row and an 8-slot player
        /// grid in 2 rows of 4. Extra controllers can join, pick characters and leave; teams, bots
        /// and disabled slots are edited here; and when the rules are valid, Start goes to level
        /// selection.
        /// </summary>
        public class BattleMenu : IMenuScreen
        {
            private const int matchID = 0;
            private const int matchStartTextId = 1;
            private const string startMatchString = "Match is ready to Start";

            /// <summary>
            /// Remembers the cursor while the main controller is cycling a character, and carries
            /// it across the reload when trial limits force a change. It is static so it survives
            /// that reload.
            /// </summary>
            private static int? withHeldMenuSelectionID;

            private static ColorSet color = ColorHelp.Alpha(ColorSet.White, 170);

            private static int rows = 2;
            private static int columns = 4;
            /// <summary>
            /// Eight slots; the grid code, SetTagImages and UpdateInterface all assume MatchRules
            /// has at least this many entrants.
            /// </summary>
            private static int playerCount = rows * columns;
            private static int playerIDEnd;

            /// <summary>
            /// Set in Load: difficultyID is 1, playerID is 2 and playerIDEnd is 9. Help indexes are
            /// 0 for the difficulty value, 1 for the start prompt, 2 for the match type, 3 for the
            /// Players heading, 4 for the trial notice and 5 to 8 for the join prompts.
            /// </summary>
            private static int difficultyID;
            private static int matchTypeHelpID;
            private static int joinHelpID;
            private static int playerID;
            private static int trialHelpID;

            /// <summary>
            /// Static, so the trial default of Easy is applied only the first time this menu opens
            /// in a run.
            /// </summary>
            private static bool isFirstTime = true;

            /// <summary>
            /// Controllers currently cycling a character. As an instance field it starts empty on
            /// each load, and GetIsMatchReady stays false while it holds any controller.
            /// </summary>
            private List<Controller> controlsSelectingCharacters = new List<Controller>();

            private bool isTrialLimited;
            /// <summary>
            /// The slot to return to when moving down from the difficulty row; UpdateNavigation
            /// stores it when moving up out of the grid.
            /// </summary>
            private int lastPlayerSelectionID;
            public void Load(object data)
            {
                titleString = (Guide.IsTrialMode) ? "Trial Battle" : "Battle";

                if (Guide.IsTrialMode && isFirstTime)
                {
                    GameSettings.MatchRules.Difficulty = GameDifficulty.Easy;
                    isFirstTime = false;
                }

                menuSelectionID = 0;

                isTrialLimited = Guide.IsTrialMode;
                // Trial limits are applied before rows are built, so labels and colours show the
                // forced values.
                if (isTrialLimited)
                {
                    SetTrialLimits();
                }

                menuText.Add(new Text(TextFont.FelixFont, "Match:", ColorSet.Normal));
                menuText.Add(new Text(TextFont.FelixFont, "Difficulty:", ColorSet.Normal));
                difficultyID = menuText.Count - 1;

                playerID = menuText.Count;
                playerIDEnd = playerID + playerCount - 1;
                //Add player slots
                for (int i = 0; i < playerCount; i++)
                {
                    string label = GetName(i);
                    ColorSet nameColor = (i == 0) ? ColorSet.Red : ColorSet.Normal;
                    // Disabled slots read "None" in grey. Each slot also gets a "P" number label
                    // as associated text 0, red for slot 0, which SetLayout positions and
                    // UpdateInterface recolours by the controller that owns the slot.
                    MenuItem text = new Text(TextFont.FelixFont, label, GetIsDisabled(i) ? ColorSet.DisabledGray : color);
                    menuText.Add(text);

                    //Create label for each item
                    text.AssociatedText = new List<Text>();
                    text.AssociatedText.Add(new Text(TextFont.FelixFont, "P" + (i + 1).ToString(), GetIsDisabled(i) ? ColorSet.DisabledGray : nameColor));
                }


                helpText.Add(new Text(TextFont.FelixFont, GameSettings.MatchRules.Difficulty.ToString(), color));

                helpText.Add(new Text(TextFont.FelixFont,
                    startMatchString, .9f, ColorSet.Orange));

                helpText.Add(new Text(TextFont.FelixFont, GameSettings.MatchRules.GetMatchTypeName(), 0.9f, color));
                matchTypeHelpID = helpText.Count - 1;

                //Notify player of controls
                helpText.Add(new Text(TextFont.FelixFont, 
                    "Players", 1f, ColorSet.White));

                helpText.Add(new Text(TextFont.FelixFont, 
                    "Rules may change from Trial Limitations", 0.9f, ColorSet.Gray));
                trialHelpID = helpText.Count - 1;

                // Must run before the join prompts are created, because each prompt is positioned
                // from its slot's P label.
                SetLayout();


                //character join-text
                joinHelpID = helpText.Count;
                // Plate width is a quarter of the screen at 80%: about 273 on a 1365-wide screen.
                // Each prompt sits 10 units inside the right edge of that plate and 20 units below
                // the label.
                float charTextPlateWidth = GameManager.GetScreenWidth() / columns * 0.8f;
                // Only the first four slots get a join prompt, matching the four controllers
                // UpdateMultiplayerControls polls.
                for (int i = 0; i < 4; i++)
                {
                    helpText.Add(
                        new Text(TextFont.FelixFont, 
                    "Press Start", 0.7f, 
                    menuText[playerID + i].AssociatedText[0].Position + new Vector2(charTextPlateWidth - 10, -20), new Vector2(1, 0), ColorSet.White));
                }



                // buttonText indexes: 0 is A Select, 1 is X Back, 2 is B Disable, 3 is L Edit
                // Team, 4 is the Start prompt and 5 is B Team Match. UpdateInterface toggles 2 to
                // 5 by these positions.
                AddDualButtonText("Select", "Back");

                buttonText.Add(CreateButtonText(GetButtonPosX(), GameSettings.ControlDesign.BInfo, "Disable"));

                buttonText.Add(CreateButtonText(new Vector2(250, buttonText[0].Button.Y), GameSettings.ControlDesign.LInfo, "Edit Team"));
                buttonText[buttonText.Count - 1].Button.IsVisible = false;

                buttonText.Add(CreateButtonText(GetButtonPosTopRight() - Vector2.UnitX * 200, GameSettings.ControlDesign.StartInfo, "Press Start to Begin"));
                buttonText[buttonText.Count - 1].Button.IsVisible = false;

                buttonText.Add(CreateButtonText(menuText[0].Text.Position + new Vector2(10, -40), GameSettings.ControlDesign.BInfo, "Team Match"));
                SetTagImages();

                lastPlayerSelectionID = playerID;
                RefreshSettingText();
                // A rule left over from an earlier visit could combine team battle with Conquest,
                // so it is cleared here.
                if (!GetIsTeamEnabledMatch())
                {
                    GameSettings.MatchRules.IsTeamBattle = false;
                }
            }
            void SetLayout()
            {
                // Set Menu Text positions
                float left = 80;
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                float menuWidth = screenWidth - left * 2;

                // Only the match row (index 0) is below difficultyID, so this places it at (80,
                // 600).
                for (int i = 0; i < difficultyID; i++)
                {
                    menuText[i].Text.Position = new Vector2(left, 600 - i * menuText[i].Text.Height);
                }

                menuText[difficultyID].Text.Position = new Vector2(left, 500);

                // Slots fill row by row: x = 80 + column × usable width / 4 and y = 280 - row ×
                // (line height + 20). On a 1365-wide screen the columns start near 80, 381, 683
                // and 984, and each name sits 50 units right of its P label.
                int firstY = 280;
                int firstX = playerID;
                int gapY = (int)menuText[playerID + 1].Text.Height + 20;
                int counter = 0;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        Vector2 pos = new Vector2(left + j * menuWidth / (float)columns, firstY - i * gapY);
                        menuText[firstX + counter].AssociatedText[0].Position = pos;
                        menuText[firstX + counter].Text.Position = new Vector2(pos.X + 50, pos.Y - 5);
                        counter++;

                    }
                }


                // Set Help Text positions
                helpText[0].Text.Position = menuText[difficultyID].Text.Position;
                helpText[0].Text.X += menuText[difficultyID].Text.Width + 20;

                helpText[1].Text.Position = new Vector2(screenWidth / 2 - helpText[1].Text.Width / 2, 650);

                helpText[trialHelpID].Text.Position = new Vector2(screenWidth / 2 
                    - helpText[trialHelpID].Text.Width / 2, 620);

                helpText[2].Text.Position = menuText[0].Text.Position +
                    new Vector2(menuText[0].Text.Width + 20, 0);
                helpText[3].Text.Position = new Vector2(menuText[difficultyID].Text.X,
                    firstY + 50 + menuText[playerID].Text.Height);
            }

            /// <summary>
            /// The arrows show that left and right change these values.
            /// </summary>
            void RefreshSettingText()
            {
                helpText[0].Text.String = string.Format("< {0} >", GameSettings.MatchRules.Difficulty.ToString());
                helpText[matchTypeHelpID].Text.String = string.Format("< {0} >", GameSettings.MatchRules.GetMatchTypeName());


            }
            /// <summary>
            /// Rebuilds one grey plate per slot behind the P label, so plate index i matches
            /// entrant i for UpdateInterface.
            /// </summary>
            void SetTagImages()
            {
                menuImages.Clear();
                float screenWidth = GameManager.GetScreenWidth();
                for (int i = playerID; i <= playerIDEnd; i++)
                {
                    InterfaceItem temp = new InterfaceItem(ColorSet.Gray, 180);
                    temp.Size = new Vector2(screenWidth / columns * 0.8f, menuText[i].Text.Height * 1.5f);
                    temp.Position = menuText[i].AssociatedText[0].Position + new Vector2(5, -20);
                    temp.Scale(1, 0.8f);
                    menuImages.Add(temp);
                }
            }
            /// <summary>
            /// Per-frame visuals: the start prompt flashes and shows only when the match is ready,
            /// button prompts follow the cursor and rules, plates show enabled entrants in team
            /// colour or black with an alpha pulsing between 130 and 200, and P labels of the first
            /// four slots take their controller's colour.
            /// </summary>
            void UpdateInterface(bool matchReady)
            {
                //Preseletive static text
                helpText[1].Text.Color = ColorHelp.Mix(ColorSet.Orange, ColorSet.White, GamePresentation.FlashPercent);
                helpText[1].Text.IsHidden = !matchReady;

                helpText[trialHelpID].Text.IsHidden = !isTrialLimited;

                //Selecteive Visible items
                buttonText[2].IsVisible = menuSelectionID >= playerID;
                buttonText[3].IsVisible = GameSettings.MatchRules.IsTeamBattle && menuSelectionID >= playerID;
                buttonText[4].IsVisible = matchReady;
                buttonText[5].IsVisible = menuSelectionID == matchID && GetIsTeamEnabledMatch();

                float lightPercent = Data.WaverTimePercent(Data.GetTime(), 2000);
                for (int i = 0; i < menuImages.Count; i++)
                {
                    MatchEntrant entrant = GameSettings.MatchRules.Entrants[i];
                    menuImages[i].IsVisible = !entrant.IsDisabled;
                    menuImages[i].Color = GameSettings.MatchRules.IsTeamBattle ? GameSettings.MatchRules.GetTeamColor(entrant) : ColorSet.Black;
                    menuImages[i].Color.Alpha = (byte)MathHelper.Lerp(130, 200, lightPercent);

                }

                for (int i = 0; i < 4; i++)
                {
                    Player player = GameManager.GetPlayerFromIndex((PlayerIndex)i);
                    ColorSet tagColor = ColorSet.Normal;
                    if (player != null)
                    {
                        // Active players get red, blue, yellow or green by controller index; slots
                        // with no player keep the normal colour.
                        if (player.PlayerIndex == PlayerIndex.One)
                        {
                            tagColor = ColorSet.Red;
                        }
                        else if (player.PlayerIndex == PlayerIndex.Two)
                        {
                            tagColor = ColorSet.Blue;
                        }
                        else if (player.PlayerIndex == PlayerIndex.Three)
                        {
                            tagColor = ColorSet.Yellow;
                        }
                        else
                        {
                            tagColor = ColorSet.Green;
                        }
                    }
                    menuText[playerID + i].AssociatedText[0].Color = tagColor;
                }

                //Flashing start prompt
                //Activate join prompt if player is not active
                for (int i = 0; i < 4; i++)
                {
                    // A join prompt shows only for a controller index with no player yet, fading
                    // in and out on a 4-second cycle.
                    helpText[joinHelpID + i].Text.IsHidden = GameManager
                        .GetPlayerFromIndex((PlayerIndex)i) != null;
                    helpText[joinHelpID + i].Text.Alpha = (byte)(Data.WaverTimePercent(Data.GetRealTime(),
                        4000, 0.5f) * 255);
                }
            }
            /// <summary>
            /// Replaces UpdateMenu's linear up and down with grid moves while the cursor is in the
            /// player grid, working from the index before input. For example, slot 3 (ID 5)
            /// pressing up goes to difficulty and remembers 5, then down returns to 5; ID 8
            /// pressing up gives 4.
            /// </summary>
            void UpdateNavigation()
            {
                if (lastMenuSelectionID >= playerID)
                {
                    /* Use D-Pad to directly select cursor */
                    int nextSelection = lastMenuSelectionID;
                    if (PressedUp)
                    {
                        if (lastMenuSelectionID < playerID + columns)
                        {
                            nextSelection = difficultyID;
                            lastPlayerSelectionID = lastMenuSelectionID;
                        }
                        else
                        {
                            nextSelection = lastMenuSelectionID - columns;
                        }
                    }
                    // In the bottom row, down keeps the cursor in place instead of letting the
                    // linear step wrap to the match row.
                    if (PressedDown)
                    {
                        if (lastMenuSelectionID < playerID)
                        {
                            nextSelection = lastPlayerSelectionID;
                        }
                        else if (lastMenuSelectionID <= playerIDEnd - columns)
                        {
                            nextSelection = lastMenuSelectionID + columns;
                        }
                        else
                        {
                            nextSelection = lastMenuSelectionID;
                        }
                    }

                    // Left and right step through slot IDs in order, so right from the end of the
                    // top row continues to the start of the bottom row; they stop at the first and
                    // last slot.
                    if (PressedRight && lastMenuSelectionID < playerIDEnd)
                    {
                        nextSelection = lastMenuSelectionID + 1;
                    }
                    else if (PressedLeft && lastMenuSelectionID > playerID)
                    {
                        nextSelection = lastMenuSelectionID - 1;
                    }
                    menuSelectionID = nextSelection;
                }

                // Stops up from the match row from wrapping to the last slot.
                if (PressedUp && lastMenuSelectionID == matchID)
                {
                    menuSelectionID = matchID;
                }
                // Down from difficulty jumps to the remembered slot instead of always the first
                // one.
                if (PressedDown)
                {
                    if (lastMenuSelectionID == difficultyID)
                    {
                        menuSelectionID = lastPlayerSelectionID;
                    }
                }
            }

            /// <summary>
            /// Handles the three non-main controllers. An idle pad joins with Start and leaves with
            /// B or a second Start, and a joined pad toggles character picking with A. While
            /// picking, X or B stops picking. The slot index for these pads is their controller
            /// index.
            /// </summary>
            public void UpdateMultiplayerControls()
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i != (int)GameManager.MainPlayerIndex)
                    {
                        PlayerIndex playerIndex = (PlayerIndex)i;
                        Controller controller = GameManager.Controllers[i];
                        // Read before AddPlayer, so the same frame's A press cannot also start
                        // picking for a pad that has only just joined.
                        bool isPlayerActive = GameManager.IsPlayerActive(playerIndex);

                        if (!IsSelectingCharacter(controller))
                        {
                            bool cancelInput = false;
                            if (controller.Start.Pressed)
                            {
                                if (isPlayerActive)
                                {
                                    cancelInput = true;
                                }
                                else
                                {
                                    GameSound.PlaySound("MenuConfirm");
                                    GameManager.AddPlayer(playerIndex);
                                    // Joining re-enables a slot that had been switched off.
                                    if (GetIsDisabled(i))
                                    {
                                        ToggleDisability(i);
                                    }
                                }
                            }
                            if (controller.B.Pressed)
                            {
                                cancelInput = true;
                            }

                            if (cancelInput)
                            {
                                GameSound.PlaySound("MenuCancel");
                                GameManager.RemovePlayer(playerIndex);
                            }

                        }
                        else if (controller.X.Pressed || controller.B.Pressed)
                        {
                            ToggleSelectingCharacter(i, controller);
                        }
                        if (controller.A.Pressed)
                        {
                            if (isPlayerActive)
                            {
                                ToggleSelectingCharacter(i, controller);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Walks the list backwards because ToggleSelectingCharacter can remove the current
            /// controller. The main pad edits the slot under the cursor and is dropped from picking
            /// if that slot belongs to another active player; other pads edit their own slot. Left
            /// and right wind the ID from -1 (Random) up to the last character.
            /// </summary>
            private void UpdateCharacterSelection()
            {
                for (int controlId = controlsSelectingCharacters.Count - 1; controlId >= 0; controlId--)
                {
                    /* Get the controlled character */
                    Controller controller = controlsSelectingCharacters[controlId];
                    int playerIndex = 0;
                    for (int i = 0; i < GameManager.Controllers.Length; i++)
                    {
                        if (GameManager.Controllers[i] == controller)
                        {
                            /* Map the selected character with room control choice */
                            if (controller == GameMenu.MenuController)
                            {
                                // Cursor IDs 2 to 9 map to slots 0 to 7.
                                playerIndex = (int)MathHelper.Clamp(GameMenu.menuSelectionID - playerID, 0, playerCount - 1);
                                if (GameManager.IsPlayerActive((PlayerIndex)playerIndex))
                                {
                                    if (playerIndex != i)
                                    {
                                        ToggleSelectingCharacter(playerIndex, controller);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                playerIndex = i;
                            }
                        }
                    }

                    if (controller.X.Pressed)
                    {
                        ToggleSelectingCharacter(playerIndex, controller);
                    }
                    else
                    {
                        int charID = GameSettings.MatchRules.Entrants[playerIndex].CharacterID;

                        int polarity = 0;
                        if (controller.Analog.PressedLeft)
                        {
                            polarity--;
                        }
                        else if (controller.Analog.PressedRight)
                        {
                            polarity++;
                        }
                        if (polarity != 0)
                        {
                            GameSound.PlaySound("MenuSelect");
                            charID = Data.WindNumberFixed(charID + polarity, -1, Main.BattleCharacterCollection.Count - 1);
                        }

                        GameMenu.menuText[playerID + playerIndex].Text.String = "< " + Main.GetCharacterName(charID) + " >";
                        GameSettings.MatchRules.Entrants[playerIndex].CharacterID = charID;
                    }

                }
            }
            /// <summary>
            /// Flips the entrant's disabled flag and refreshes its label and colours to match.
            /// </summary>
            void ToggleDisability(int index)
            {
                int menuIndex = playerID + index;
                GameSettings.MatchRules.ToggleDisablity(index);
                GameMenu.menuText[menuIndex].Text.String = GetName(index);
                GameMenu.menuText[menuIndex].Text.Color = GetIsDisabled(index) ? ColorSet.DisabledGray : color;
                GameMenu.menuText[menuIndex].AssociatedText[0].Color = (GetIsDisabled(index)) ? ColorSet.DisabledGray : ColorSet.Normal;


            }
            private bool IsSelectingCharacter(Controller controller)
            {
                return controlsSelectingCharacters.Contains(controller);
            }
            /// <summary>
            /// Restores the plain name first, dropping any arrows, then adds or removes the
            /// controller. A picking slot is drawn in a darker player colour with white: blue,
            /// orange and green for slots 1 to 3, and red for slot 0 or any higher slot. Picking
            /// also re-enables a disabled slot.
            /// </summary>
            private void ToggleSelectingCharacter(int playerIndex, Controller controller)
            {
                menuText[playerID + playerIndex].Text.String = Main.GetCharacterName(GameSettings.MatchRules.Entrants[playerIndex].CharacterID);
                bool select = false;
                if (IsSelectingCharacter(controller))
                {
                    controlsSelectingCharacters.Remove(controller);
                }
                else
                {
                    controlsSelectingCharacters.Add(controller);
                    select = true;
                }

                Color colorState = Color.DarkRed;
                switch (playerIndex)
                {
                    case 1:
                        colorState = Color.DarkBlue;
                        break;
                    case 2:
                        colorState = Color.DarkOrange;
                        break;
                    case 3:
                        colorState = Color.DarkGreen;
                        break;
                }
                menuText[playerID + playerIndex].Text.Color = select ? new ColorSet(colorState, Color.White) : color;

                if (GetIsDisabled(playerIndex))
                {
                    ToggleDisability(playerIndex);
                }

                GameSound.PlaySound("MenuConfirm");

            }
            /// <summary>
            /// The order matters. Readiness is measured before this frame's changes; a main pad
            /// that is picking keeps its B and Start presses from acting and holds the cursor
            /// still; then navigation, other pads, character cycling, start, value edits and the A,
            /// B, cancel and L actions run; and the fade-out switch and descriptions come last.
            /// </summary>
            public void Update(bool confirm, bool cancel)
            {

                bool matchReady = GetIsMatchReady();
                bool myChoosingCharacter = IsSelectingCharacter(GameMenu.MenuController);

                //Update input presses if not held for another prompt
                bool pressA = GameMenu.MenuController.A.Pressed;
                bool pressStart = GameMenu.MenuController.Start.Pressed;
                bool pressL = GameMenu.MenuController.L.Pressed;
                bool pressB = GameMenu.MenuController.B.Pressed;
                int selectionValue = 0;
                if (GameMenu.PressedLeft)
                {
                    selectionValue--;
                }
                else if (GameMenu.PressedRight)
                {
                    selectionValue++;
                }

                //Defaults to if it is not changing a character
                if (IsSelectingCharacter(GameMenu.MenuController))
                {
                    pressB = false;
                    pressStart = false;
                    menuSelectionID = withHeldMenuSelectionID ?? menuSelectionID;
                }
                else
                {
                    UpdateNavigation();
                }

                UpdateMultiplayerControls();
                UpdateCharacterSelection();

                //Prevent pressing "Battle" while changing character
                if (pressStart && confirm  && matchReady)
                {
                    // When SetTrialLimits had to change something, the menu reloads to show the
                    // corrected rules instead of starting, and the cursor is carried over through
                    // withHeldMenuSelectionID. The player then has to press Start again.
                    if (isTrialLimited && SetTrialLimits())
                    {
                        withHeldMenuSelectionID = menuSelectionID;
                        GameMenu.StartMenu(MenuType.BattleMenu, FadeSpeed.Instant);
                        menuSelectionID = withHeldMenuSelectionID ?? menuSelectionID;
                        return;
                    }
                    else
                    {
                        targetMenu = MenuType.LevelSelect;
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VeryFast);
                    }
                }
                if (selectionValue != 0)
                {
                    //Prevent switching menus if entering leftright 
                    bool success = true;
                    if (menuSelectionID == difficultyID)
                    {
                        // Difficulty winds over three values, 0 to 2; the mode also winds over
                        // three.
                        GameSettings.MatchRules.Difficulty = (GameDifficulty)Data.WindNumberFixed((int)GameSettings.MatchRules.Difficulty + selectionValue, 0, 2);
                    }
                    else if (menuSelectionID == matchID)
                    {
                        GameSettings.MatchRules.Mode = (MatchMode)Data.WindNumberFixed((int)GameSettings.MatchRules.Mode + selectionValue, 0, 2);
                        //Disable team battle if match dows not support
                        if (!GetIsTeamEnabledMatch())
                        {
                            GameSettings.MatchRules.IsTeamBattle = false;
                        }
                    }
                    else
                    {
                        // On player slots left and right move the cursor or cycle characters
                        // elsewhere, so no value changes and no sound plays here.
                        success = false;
                    }

                    if (success)
                    {
                        RefreshSettingText();
                        GameSound.PlaySound("MenuSelect");
                    }
                }
                /* Press [A]
                 * Toggle selecting character
                 */
                if (pressA)
                {
                    if (menuSelectionID >= playerID &&
                        menuSelectionID <= playerIDEnd)
                    {
                        for (int i = 0; i < playerCount; i++)
                        {
                            if (menuSelectionID == playerID + i)
                            {
                                ToggleSelectingCharacter(i, GameMenu.MenuController);
                                withHeldMenuSelectionID = menuSelectionID;
                                break;
                            }
                        }
                    }
                }
                else if (pressB)
                {

                    if (menuSelectionID == matchID)
                    {
                        /* Toggle Team Battle*/
                        if (GetIsTeamEnabledMatch())
                        {
                            GameSettings.MatchRules.IsTeamBattle = !GameSettings.MatchRules.IsTeamBattle;
                            GameSound.PlaySound("MenuConfirm");
                            RefreshSettingText();
                        }
                    }

                    else if (menuSelectionID >= playerID)
                    {
                        for (int i = 0; i < playerCount; i++)
                        {
                            if (menuSelectionID == playerID + i)
                            {
                                // The main player's own slot can only be emptied while at least
                                // two players are present. Alone on slot 0 B does nothing, but on
                                // slot 5 it toggles that slot off.
                                if (i != (int)GameManager.MainPlayerIndex || GameManager.Players.Count >= 2)
                                {
                                    // Slots owned by an active controller lose their player, with
                                    // any character pick stopped first; other slots are only
                                    // switched on or off.
                                    if (i >= 0 && i < 4 && GameManager.IsPlayerActive((PlayerIndex)i))
                                    {
                                        if (IsSelectingCharacter(GameManager.Controllers[i]))
                                        {
                                            //Needed to stop acting on locked controlforcibly
                                            ToggleSelectingCharacter(i, GameManager.Controllers[i]);
                                        }
                                        GameManager.RemovePlayer((PlayerIndex)i);
                                    }
                                    else
                                    {
                                        ToggleDisability(i);
                                    }
                                    break;
                                }
                            }
                        }

                    }
                }

                else if (cancel && !myChoosingCharacter)
                {
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                    targetMenu = MenuType.MainMenu;
                }
                else if (pressL && menuSelectionID >= playerID
                    && menuSelectionID <= playerIDEnd)
                {
                    // Team IDs cycle 0 to 3 and then back to 0.
                    int playerIndex = menuSelectionID - playerID;
                    var prop = GameSettings.MatchRules.Entrants[playerIndex];
                    prop.TeamID++;
                    if (prop.TeamID > 3)
                    {
                        prop.TeamID = 0;
                    }
                }
                // targetMenu was set when the fade was started, by Start (level select) or cancel
                // (main menu).
                if (GamePresentation.IsFadedOut)
                {
                    GameMenu.StartMenu(targetMenu.Value, FadeSpeed.VeryFast);
                    return;
                }
                if (menuSelectionID == matchID)
                {
                    GameMenu.descriptionText.String = GameNetwork.GetLobbyMatchDescription(GameSettings.MatchRules.Mode, GameSettings.MatchRules.IsTeamBattle);
                }
                if (menuSelectionID == difficultyID)
                {
                    GameMenu.descriptionText.String = "The difficulty of the CPU opponents";
                }
                if (menuSelectionID >= playerID && menuSelectionID <= playerIDEnd)
                {
                    GameMenu.descriptionText.String = "Select the character for this player";
                }
                UpdateInterface(matchReady);
            }

            /// <summary>
            /// Ready means at least two enabled entrants, three for Conquest, at least two distinct
            /// teams among enabled entrants in a team battle, and no controller still picking.
            /// Three enabled entrants all on team 0 in a team battle therefore are not ready.
            /// </summary>
            bool GetIsMatchReady()
            {
                bool success = true;

                int active = 0;
                List<int> teams = new List<int>();
                for (int i = 0; i < GameSettings.MatchRules.Entrants.Count; i++)
                {
                    MatchEntrant prop = GameSettings.MatchRules.Entrants[i];
                    if (!prop.IsDisabled)
                    {
                        active++;
                    }

                    if (!prop.IsDisabled && !teams.Contains(prop.TeamID))
                    {
                        teams.Add(prop.TeamID);
                    }
                }
                if (active < 2)
                {
                    success = false;
                }
                if (active < 3 && GameSettings.MatchRules.Mode == MatchMode.Conquest)
                {
                    success = false;
                }
                if (teams.Count <= 1 && GameSettings.MatchRules.IsTeamBattle)
                {
                    success = false;
                }
                if (controlsSelectingCharacters.Count > 0)
                {
                    success = false;
                }
                return success;
            }
            
            bool GetIsTeamEnabledMatch()
            {
                return GameSettings.MatchRules.Mode != MatchMode.Conquest;
            }
            bool GetIsDisabled(int id)
            {
                return GameSettings.MatchRules.Entrants[id].IsDisabled;
            }
            string GetName(int id)
            {
                string name = "None";
                if (!GetIsDisabled(id))
                {
                    name = Main.GetCharacterName(GameSettings.MatchRules.Entrants[id].CharacterID);
                }
                return name;
            }
            /// <summary>
            /// Forces Battle Royal, clamps each character ID to 0 or 1 (so Random, -1, becomes 0),
            /// and disables slots 4 and above. Returns whether any value had to change.
            /// </summary>
            public bool SetTrialLimits()
            {
                bool forcedChange = false;
                MatchRules rules = GameSettings.MatchRules;
                if (rules.Mode != MatchMode.BattleRoyal)
                {
                    rules.Mode = MatchMode.BattleRoyal;
                    forcedChange = true;
                }
                for (int i = 0; i < rules.Entrants.Count; i++)
                {
                    if (!Vulpine.Data.InRange(rules.Entrants[i].CharacterID, 0, 1))
                    {
                        rules.Entrants[i].CharacterID =
                            (int)MathHelper.Clamp(rules.Entrants[i].CharacterID, 0, 1);
                        forcedChange = true;
                    }

                    if (i >= 4 && !rules.Entrants[i].IsDisabled)
                    {
                        rules.Entrants[i].IsDisabled = true;
                        forcedChange = true;
                    }
                }
                return forcedChange;
            }
        }

        /// <summary>
        /// A single Return entry shown after an offline battle; confirm fades out and then reopens
        /// BattleMenu.
        /// </summary>
        public class BattleEndMenu : IMenuScreen
        {
            public void Load(object data)
            {
                menuText.Add(new Text(TextFont.FelixFont, "Return", ColorSet.Normal));
                isPaused = true;

                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Continue");

                SetLayout();
            }

            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 200;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                if (confirm)
                {
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                }
                if (GamePresentation.IsFadedOut && menuSelectionID == 0)
                {
                    GameMenu.StartMenu(MenuType.BattleMenu, FadeSpeed.Normal);
                }

                if (menuSelectionID == 0)
                {
                    descriptionText.String = "Return to Battle Menu";
                }
            }
        }

        /// <summary>
        /// Post-battle summary. It shows up to four awards based on each character's share of
        /// damage and on accuracy, the local player's stats, and a ranked list with a mode-specific
        /// column, flashing the entries that belong to the local player. Online it also counts down
        /// 30 seconds before leaving on its own.
        /// </summary>
        public class AwardsMenu : IMenuScreen
        {
            /// <summary>
            /// One award's current holder; Tied marks that another character matched the holder's
            /// value.
            /// </summary>
            private class AwardRank
            {
                public Character Character;
                public bool Tied;
                public float Value;
                public AwardRank(Character ent, float value)
                {
                    Character = ent;
                    Tied = false;
                    Value = value;
                }
            }
            public const int DefaultAwardWait = 30000;
            /// <summary>
            /// Kept by reference because the counter is appended last to helpText, after a variable
            /// number of award and ranking lines.
            /// </summary>
            private MenuItem counterText;
            private List<Text> flashingText = new List<Text>();

            public void Load(object data)
            {
                titleString = "Awards";
                isPaused = true;

                menuText.Add(new Text(TextFont.FelixFont, "Return", 1f, new Vector2(GameManager.GetScreenWidth() / 2, 150), new Vector2(.5f, 0), ColorSet.Normal));

                flashingText.Clear();
                LoadAwards(GameManager.GetScreenWidth());

                AddSingleButtonText(GameSettings.ControlDesign.AInfo, "Continue");

                //Add a timer
                if (GameNetwork.IsOnline)
                {
                    isCounterEnabled = true;
                    countdownEndTime = Data.GetRealTime() + DefaultAwardWait;
                    helpText.Add(new Text(TextFont.FelixFont, " ", 1f, GetButtonPosTopRight(), ColorSet.White));
                    counterText = helpText[helpText.Count - 1];
                }
            }
            /// <summary>
            /// The first candidate becomes the holder. An equal value marks a tie, and a later
            /// strictly better value replaces the holder and clears the tie. Replacement happens
            /// when a negative comparison is paired with useLeast false, or a non-negative,
            /// non-equal one with useLeast true.
            /// </summary>
            void SetAwardRank(ref AwardRank rank, Character ent, float value, bool useLeast)
            {
                if (rank == null)
                {
                    rank = new AwardRank(ent, value);
                    return;
                }
                int diff = Data.Compare(rank.Value, value);
                if (diff == 0)
                {
                    rank.Tied = true;
                    return;
                }
                //Swap character
                if ((diff < 0) != (useLeast))
                {
                    rank.Character = ent;
                    rank.Tied = false;
                    rank.Value = value;
                }
            }
            /// <summary>
            /// Formats the player type and number, name and value with no decimals: with percent
            /// on, a value of 0.456 becomes "46%".
            /// </summary>
            string GetRankString(AwardRank rank, bool percent)
            {
                if (rank == null)
                {
                    return "Uncontested";
                }
                float val = rank.Value;
                if (percent)
                {
                    val *= 100f;
                }
                return string.Format("{0}{1} - {2} {3:0}%", GameSession.Battle.GetPlayerTypeString(rank.Character),
                    rank.Character.MatchInfo.PlayerID + 1, rank.Character.Name, val);
            }
            /// <summary>
            /// Fills helpText in three blocks (awards, local stats, rankings) and lays each out by
            /// index range. All three depend on awardsEndTextIndex, which is -1 when no award is
            /// given, so the award loops do nothing and the stats start at index 0.
            /// </summary>
            void LoadAwards(float width)
            {
                List<Character> playerRanking = GameSession.Battle.GetPlayerRanking();
                Character user = GameManager.Player.Character;
                ColorSet solidColor = ColorSet.Normal;
                float charHeight = 0.9f;
                float awardHeight = 0.82f;
                //Position

                float leftBuffer = 200;

                //Percentage.
                float totalDamageGiven = 0f;
                float totalDamageReceived = 0f;
                {
                    // These totals are the denominators for every share below, so each character's
                    // damage is measured against the whole match.
                    foreach (var stats in playerRanking)
                    {
                        totalDamageGiven += stats.Log.TotalDamageGiven;
                        totalDamageReceived += stats.Log.TotalDamageReceived;
                    }
                }
                int awardsEndTextIndex;
                //**************Awards
                {

                    //Determine awards
                    AwardRank mostDangerous = null;
                    AwardRank mostHarmless = null;
                    AwardRank mostAccurate = null;
                    AwardRank mostAbused = null;

                    foreach (Character ent in playerRanking)
                    {
                        //give to largest DamageGiven
                        SetAwardRank(ref mostDangerous, ent, Data.Percentage(ent.Log.TotalDamageGiven, totalDamageGiven), false);
                        //give to lowest DamageGiven
                        SetAwardRank(ref mostHarmless, ent, Data.Percentage(ent.Log.TotalDamageGiven, totalDamageGiven), true);

                        SetAwardRank(ref mostAbused, ent, Data.Percentage(ent.Log.TotalDamageReceived, totalDamageReceived), false);
                        //a character gets accuracy if minimum attack are reached
                        if (ent.Log.AttacksAttempted > 5)
                        {
                            //give to highest accuracy
                            SetAwardRank(ref mostAccurate, ent, ent.Log.Accuracy, false);
                        }
                    }
                    // An award that ended tied is left out entirely, as is one nobody qualified
                    // for.
                    if (mostDangerous != null && !mostDangerous.Tied)
                    {
                        //Give the highest damage 
                        helpText.Add(new Text(TextFont.FelixFont, "Most Dangerous", charHeight, solidColor));
                        SetAssociatedText(helpText[helpText.Count - 1], 0, 0, GetRankString(mostDangerous, true), solidColor);
                        if (mostDangerous.Character == user)
                        {
                            flashingText.Add(helpText[helpText.Count - 1].AssociatedText[0]);
                        }
                    }
                    if (mostHarmless != null && !mostHarmless.Tied)
                    {
                        //Give the LOWEST damage 
                        helpText.Add(new Text(TextFont.FelixFont, "Most Harmless", charHeight, solidColor));
                        SetAssociatedText(helpText[helpText.Count - 1], 0, 0, GetRankString(mostHarmless, true), solidColor);
                        if (mostHarmless.Character == user)
                        {
                            flashingText.Add(helpText[helpText.Count - 1].AssociatedText[0]);
                        }
                    }
                    if (mostAccurate != null && !mostAccurate.Tied)
                    {
                        //Give the HIGHEST accuracy 
                        helpText.Add(new Text(TextFont.FelixFont, "Most Accurate", charHeight, solidColor));
                        SetAssociatedText(helpText[helpText.Count - 1], 0, 0, GetRankString(mostAccurate, true), solidColor);
                        if (mostAccurate.Character == user)
                        {
                            flashingText.Add(helpText[helpText.Count - 1].AssociatedText[0]);
                        }
                    }
                    if (mostAbused != null && !mostAbused.Tied)
                    {
                        //Give the HIGHEST DAMAGED 
                        helpText.Add(new Text(TextFont.FelixFont, "Most Abused", charHeight, solidColor));
                        SetAssociatedText(helpText[helpText.Count - 1], 0, 0, GetRankString(mostAbused, true), solidColor);
                        if (mostAbused.Character == user)
                        {
                            flashingText.Add(helpText[helpText.Count - 1].AssociatedText[0]);
                        }
                    }

                    //Set Position
                    awardsEndTextIndex = helpText.Count - 1;
                    // Awards stack down from (200, 650) with a spacing of 80 × 0.9 = 72, and each
                    // holder line sits 10 units right of and 22.5 below its title, at scale 0.8.
                    AlignHelpText(0,awardsEndTextIndex,new Vector2(leftBuffer, 650),new Vector2(0,-80 * charHeight));
                    for (int i = 0; i <= awardsEndTextIndex; i++)
                    {
                        helpText[i].AssociatedText[0].Position = helpText[i].Text.Position + new Vector2(10, -25 * charHeight);
                        helpText[i].AssociatedText[0].Scale = .8f;
                    }
                }
                //******************Stats
                {
                    float awardsEnd = width / 2 + 100;
                    helpText.Add(new Text(TextFont.FelixFont, "Score", awardHeight, solidColor));
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, user.Log.FallKoScore.ToString(), solidColor);
                    helpText.Add(new Text(TextFont.FelixFont, "Knockouts", awardHeight, solidColor));
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, user.Log.Knockouts.ToString(), solidColor);
                    helpText.Add(new Text(TextFont.FelixFont, "Falls", awardHeight, solidColor));
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, user.Log.Falls.ToString(), solidColor);
                    helpText.Add(new Text(TextFont.FelixFont, "Damage Given", awardHeight, solidColor));
                    // Given 150 out of a 600 total shows "25% (150/600 HP)".
                    string damageString = string.Format("{2:0}% ({0:0}/{1:0} HP)", user.Log.TotalDamageGiven, totalDamageGiven, Data.Percentage(user.Log.TotalDamageGiven, totalDamageGiven) * 100);
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, damageString, solidColor);
                    helpText.Add(new Text(TextFont.FelixFont, "Damage Received", awardHeight, solidColor));
                    string damageString2 = string.Format("{2:0}% ({0:0}/{1:0} HP)", user.Log.TotalDamageReceived, totalDamageReceived, Data.Percentage(user.Log.TotalDamageReceived, totalDamageReceived) * 100);
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, damageString2, solidColor);
                    helpText.Add(new Text(TextFont.FelixFont, "Accuracy", awardHeight, solidColor));
                    SetAssociatedText(helpText[helpText.Count - 1], 0, 0, string.Format("{0}%", (int)(user.Log.Accuracy * 100)), solidColor);
                    int statsEndTextIndex = helpText.Count - 1;
                    // Stats sit right of centre, starting at y 400 and 36 apart, with values 200
                    // units to the right.
                    AlignHelpText(awardsEndTextIndex+1,statsEndTextIndex,new Vector2(awardsEnd,400),new Vector2(0,-40 * charHeight));
                    for (int i = awardsEndTextIndex + 1; i <= statsEndTextIndex; i++)
                    {
                        Text txt = helpText[i].AssociatedText[0];
                        txt.Position = new Vector2(awardsEnd + 200, helpText[i].Text.Y);
                        txt.Scale = .8f;
                    }
                }
                //******************Rankings
                {
                    // Walks the ranking from its last element to its first, so row 0 at y 650
                    // shows the last character in the list and each next row is 25 units lower.
                    for (int i = playerRanking.Count - 1, row = 0; i >= 0; i--, row++)
                    {
                        ColorSet rankColor = GameSession.Battle.GetPlayerColor(playerRanking[i], true);
                        string playerTypeString = GameSession.Battle.GetPlayerTypeString(playerRanking[i]);
                        string playerNumber = string.Format("{0}{1}", playerTypeString, playerRanking[i].MatchInfo.PlayerID + 1);

                        string deathString = "-";

                        if (GameSettings.MatchRules.Mode == MatchMode.BattleRoyal)
                        {
                            deathString = string.Format("{0}", playerRanking[i].Log.FallKoScore);
                        }

                        // In Survival a dead character's column shows elapsed time from match
                        // start to death: 95,000 ms shows "1:35".
                        if (GameSettings.MatchRules.Mode == MatchMode.Survival && playerRanking[i].IsDead)
                        {
                            TimeSpan time = TimeSpan.FromMilliseconds(
                                playerRanking[i].Log.DeathTimeStamp - GameSession.Battle.MatchStartTimeStamp);

                            deathString = string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
                        }

                        helpText.Add(new Text(TextFont.FelixFont, playerNumber,
                            .8f, new Vector2(70, 650 - row * 25), rankColor));

                        MenuItem rankText = helpText[helpText.Count - 1];
                        SetAssociatedText(rankText, 0, 145, deathString, solidColor);
                        // Shifts the value left by half its width, centring it on x 145.
                        rankText.AssociatedText[0].X -= rankText.AssociatedText[0].Width / 2;

                        if (playerRanking[i] == user)
                        {
                            flashingText.Add(rankText.Text);
                        }
                    }
                }
            }
            /// <summary>
            /// Blends the local player's colour with the normal colour by the shared flash
            /// percentage, so every flashing line pulses together.
            /// </summary>
            void UpdateFlash()
            {
                foreach (Text text in flashingText)
                {
                    text.Color = ColorHelp.Mix(GameSession.Battle.GetPlayerColor(GameManager.Player.Character, false), ColorSet.Normal, GamePresentation.FlashPercent);
                }
            }

            /// <summary>
            /// Works like SelectionMenu's counter but writes to counterText, since the counter's
            /// help index varies. It is only enabled online.
            /// </summary>
            public bool UpdateCounter()
            {
                if (!isCounterEnabled)
                {
                    return false;
                }
                counterText.Text.String = string.Format("{0:00}", Math.Max(0, countdownEndTime - Data.GetRealTime()) / 1000);
                return Data.GetRealTime() > countdownEndTime;
            }
            public void Update(bool confirm,bool cancel)
            {
                bool load = UpdateCounter();
                if (confirm || load)
                {
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                }
                // Online play goes back to online character selection for the next round; offline
                // play returns to BattleMenu.
                if (GamePresentation.IsFadedOut)
                {
                    if (GameNetwork.IsOnline)
                    {
                        GameMenu.StartMenu(MenuType.OnlineCharacterSelect, FadeSpeed.Normal);
                    }
                    else
                    {
                        GameMenu.StartMenu(MenuType.BattleMenu, FadeSpeed.Normal);
                    }
                    return;
                }
                UpdateFlash();
                if (menuSelectionID == 0)
                {
                    descriptionText.String = "Return to Battle Menu";
                }
            }
        }

        /// <summary>
        /// A transition screen that fades out and then starts the offline battle from
        /// GameSettings.MatchRules.
        /// </summary>
        public class MatchStartScreen : IMenuScreen
        {
            public void Load(object data)
            {
                menuSelectionID = 0;
            }
            public void Update(bool confirm, bool cancel)
            {
                // Requested on every frame; the branch below runs once the fade completes.
                GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Slow);
                if (GamePresentation.IsFadedOut)
                {
                    // Every entrant is first made a bot, then slots 0 to 3 become human exactly
                    // when a player exists for that controller index.
                    for (int i = 0; i < GameSettings.MatchRules.Entrants.Count; i++)
                    {
                        GameSettings.MatchRules.Entrants[i].IsBot = true;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        Player player = GameManager.GetPlayerFromIndex((PlayerIndex)i);
                        GameSettings.MatchRules.Entrants[i].IsBot = player == null;
                    }

                    GameSession.Battle.StartBattleMode(GameSettings.MatchRules,false);
                    return;
                }
                descriptionText.String = "Match Starting Now";
            }
        }
        /// <summary>
        /// Offline level pick before a battle. The full game adds a Random row and starts on it;
        /// trial mode greys out every level after the first and accepts only index 0.
        /// </summary>
        public class LevelSelect : IMenuScreen
        {
            public void Load(object data)
            {
                titleString = "Level Select";
                helpText.Add(new Text(TextFont.FelixFont, "Levels", 
                    ColorSet.Blue));
                for (int i = 0; i < Main.LevelCollection.Count; i++)
                {

                    ColorSet color = Guide.IsTrialMode && (i >= 1) ? ColorSet.DisabledGray : ColorSet.Normal;
                    menuText.Add(new Text(TextFont.FelixFont, 
                        Main.LevelCollection[i].Name, color));
                }
                if (!Guide.IsTrialMode) 
                {
                    menuText.Add(new Text(TextFont.FelixFont, 
                        "Random", ColorSet.Normal));
                    menuSelectionID = menuText.Count - 1;
                }
                AddDualButtonText("Select", "Back");
                SetLayout();
            }
            void SetLayout()
            {
                float screenWidth = StandardHeight * Render.Device.Viewport.AspectRatio;
                int firstTextLineHeight = 450;

                int lastID = 0;
                int nextY = firstTextLineHeight;
                while (lastID < menuText.Count)
                {
                    menuText[lastID].Text.X = screenWidth / 2 - menuText[lastID].Text.Width / 2;
                    menuText[lastID].Text.Y = nextY;
                    nextY -= (int)menuText[lastID].Text.Height;
                    lastID++;
                }

                if (helpText.Count > 0)
                {
                    helpText[0].Text.Position = new Vector2(screenWidth / 2 - helpText[0].Text.Width / 2, firstTextLineHeight + helpText[0].Text.Height);
                }
            }
            public void Update(bool confirm, bool cancel)
            {
                if (confirm)
                {
                    // In trial mode confirm on any other row is ignored; being grey, it also plays
                    // no confirm sound.
                    if (!Guide.IsTrialMode || menuSelectionID == 0)
                    {
                        //Confirm chosen level
                        if (menuSelectionID < Main.LevelCollection.Count)
                        {
                            GameSettings.MatchRules.LevelId = menuSelectionID;
                        }
                        else
                        {
                            GameSettings.MatchRules.LevelId = -1;
                        }
                        GameMenu.StartMenu(MenuType.MatchStartScreen, FadeSpeed.Instant);
                        return;
                    }
                }
                else if (cancel)
                {
                    // Backing out fades first and records BattleMenu as the destination for the
                    // faded-out check below.
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VeryFast);
                    targetMenu = MenuType.BattleMenu;
                }

                if (GamePresentation.IsFadedOut)
                {
                    GameMenu.StartMenu(targetMenu.Value, FadeSpeed.VeryFast);
                    return;
                }
                descriptionText.String = "Select a Level";
            }

        }
        #endregion
    }
}
