/*
 * Runs the game's play modes as one static state machine: an adventure with its intro, a
 * two-lesson tutorial, and local or online battles. Each nested class has start methods that build
 * a scene and its characters and then call StartMode, which resets the shared globals and stamps
 * modeStartTime. Every frame, GameSession.Update then routes to the nested update that matches the
 * current mode. The nested classes share mode, state, modeStartTime and the presentationStep
 * counter, which Adventure and Battle each read through their own step enum to sequence timed
 * text, fades and the hand-over of control. Values that StartMode resets, such as the master
 * attack power, must be set after it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Vulpine;
using Vulpine.Level;
using Vulpine.Input;
using Vulpine.Entity;
using Vulpine.Character;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace MelveTro
{
    /// <summary>
    /// This is an overall class that manages full modes of play, 
    /// including such specifics as basic pre-play requirements 
    /// and each mode's actions in general.
    /// </summary>
    public static class GameSession
    {
        /// <summary>
        /// Only Battle.StartBattleMode assigns this private flag, so it keeps its last value when
        /// another mode starts. Battle.CheckMatchEnding reads it to decide whether reaching
        /// MatchEndTimeStamp ends the match.
        /// </summary>
        private static bool isTimed = false;

        /// <summary>
        /// This determines whether a specific mode would end after a time frame.
        /// </summary>
        public static bool IsTimed { get { return isTimed; } }

        /// <summary>
        /// Written only by StartMode. GameSession.Update switches on it every frame, and the
        /// session begins in Intro.
        /// </summary>
        private static GameMode mode = GameMode.Intro;

        /// <summary>
        /// The current gameplay mode.
        /// </summary>
        public static GameMode Mode { get { return mode; } }

        /// <summary>
        /// Battle.Update runs its respawn, view-change and ending checks only while this is
        /// MidSession. MatchDeathEvent stops announcing deaths once it is Ended.
        /// </summary>
        private static SessionState state = SessionState.Preparing;

        /// <summary>
        /// This is the state of the current gameplay.
        /// </summary>
        public static SessionState State { get { return state; } }

        /// <summary>
        /// A Data.GetTime stamp taken by StartMode. The adventure title sequence, tutorial B's
        /// opening wait and the battle countdown all measure Data.ElapsedTime against it, so each
        /// of them restarts whenever a mode starts.
        /// </summary>
        private static int modeStartTime = 0;
        /// <summary>
        /// EndBattle sets this to the end time plus BattleReadyDuration. The battle stays on its
        /// Winner step until Data.GetTime passes it.
        /// </summary>
        private static int presentationEventTimeStamp = 0;
        /// <summary>
        /// One step counter is shared by all modes and reset to 0 by StartMode. Adventure reads it
        /// as AdventureStep and Battle as BattleStep. The -1 set by StartDebugMode equals no value
        /// of either enum, so neither mode's timed transitions fire.
        /// </summary>
        private static int presentationStep = 0;

        /// <summary>
        /// This is a general indicator for where a future or present phase of a session is at.
        /// </summary>
        public static int PresentationStep { get { return presentationStep; } }

        /// <summary>
        /// The time the current main presentation would end.
        /// </summary>
        public static int SessionEndTimeStamp = 0;

        /// <summary>
        /// This starts a session base on that mode.
        /// </summary>
        /// <param name="gameMode">The gameplay to start.</param>
        private static void StartMode(GameMode gameMode)
        {
            // Resets the shared session globals before a mode's first update. The timers restart
            // from now, the step goes to 0 and the state to Preparing. The camera target,
            // animation counter, master attack power (back to 1) and first-event flag return to
            // their defaults. Callers that need other values, such as Battle's tripled attack
            // power, set them after this call; otherwise they would be overwritten.
            GameManager.InGame = true;
            modeStartTime = Data.GetTime();
            presentationStep = 0;
            mode = gameMode;
            state = SessionState.Preparing;

            GameCamera.PrepareCamera();
            GameCamera.CustomCameraTarget = null;
            GameAnimate.UpdateCounter = 0;
            GameMechanics.MasterAttackPower = 1f;
            GameEvents.IsFirstEvent = true;

            // Interfaces are loaded for whoever is in GameManager.Players at this moment. This is
            // why StartAdventureMode removes the extra players before it calls StartMode.
            foreach (Player player in GameManager.Players)
            {
                GameInterface.LoadInterface(player);
            }

            // Ledge grabbing is on in every mode except Battle. It is a global character setting,
            // so it holds until the next StartMode.
            GameCharacter.IsLedgeGrabbingEnabled = (gameMode != GameMode.Battle);
        }

        /// <summary>
        /// This initializes the gameplay as debug mode.
        /// </summary>
        public static void StartDebugMode()
        {
            // Jumps straight to MidSession without calling StartMode, so mode, scene and timers
            // keep their previous values. Step -1 matches no AdventureStep or BattleStep, which
            // stops the get-ready, title and fight transitions from firing.
            state = SessionState.MidSession;
            presentationStep = -1;
        }

        /// <summary>
        /// This updates the overall gameplay.
        /// </summary>
        public static void Update()
        {
            // Routes one frame to the handler for the current mode. The checks are separate ifs,
            // so their order matters. Intro is tested last, so the frame in which UpdateIntro
            // switches the mode to Adventure (through StartAdventureMode) does not also run
            // Adventure.Update from here.
            if (mode == GameMode.Battle)
            {
                Battle.Update();
            }

            if (mode == GameMode.Tutorial)
            {
                Tutorial.Update();
            }

            if (mode == GameMode.Adventure)
            {
                Adventure.Update();
            }

            if (mode == GameMode.Intro)
            {
                Adventure.UpdateIntro();
            }
        }

        /// <summary>
        /// This contains behaviors and member variables for adventure mode.
        /// </summary>
        public static class Adventure
        {
            /// <summary>
            /// Adventure's meaning of the shared step counter. GetReady covers the first second,
            /// Title covers the chapter and title text, and Play covers the rest.
            /// UpdateAdventurePresentation moves it forward from modeStartTime.
            /// </summary>
            private enum AdventureStep
            {
                GetReady = 0,
                Title = 1,
                Play = 2,
            }

            /// <summary>
            /// The cast does not validate the value, so the -1 from StartDebugMode reads as an
            /// undefined AdventureStep that equals none of the three named steps.
            /// </summary>
            private static AdventureStep PresentationStep { get { return (AdventureStep)presentationStep; } }

            /// <summary>
            /// When true, other local controllers can join with Y and take over bots
            /// (UpdateMinonMode, SetMinion). Losing then posts a notice, and killing the boss leads
            /// to the game-over menu with a winner notice instead of the ending cinema.
            /// StartAdventureMode overwrites this flag. Its parameterless overload passes the
            /// current value back in, so the setting survives a restart.
            /// </summary>
            public static bool IsMinionMode = false;

            #region Events

            /// <summary>
            /// SetChapterText creates chapterText and titleText together, and
            /// UpdateAdventurePresentation relies on that when it reads titleText after checking
            /// only chapterText. Each field is set to null after its text is flagged IsClear, so
            /// the update stops touching that text.
            /// </summary>
            private static SpecialText chapterText = null;
            private static SpecialText titleText = null;
            private static SpecialText bossText = null;

            #endregion

            #region Scene Behavior

            /// <summary>
            /// Limits the boss cinema to one play per StartAdventureMode, which resets this flag.
            /// </summary>
            private static bool isEnemyIntroPlayed = false;
            /// <summary>
            /// Set when Start is pressed during the intro. From then on, UpdateIntro only drives
            /// the fade-out until the hand-over.
            /// </summary>
            private static bool isIntroCanceled = false;
            /// <summary>
            /// An absolute Data.GetTime stamp 7000 ms after ActivateHaggardIntro. The boss text's
            /// fade windows are counted backwards from it.
            /// </summary>
            private static int haggardIntroEndTime = 0;

            public static void StartAdventureIntro()
            {
                // Cleared first so that a cancel left over from an earlier intro cannot end this
                // one on its first frame.
                isIntroCanceled = false;
                GameScene.ClearScenes();
                GameScene.AddScene("Scene0", "ITN", 1f, false);
                Debug.SetSkyColor(new ColorSet(Color.Orange, new Color(255, 255, 255)), new ColorSet(Color.OrangeRed, Color.White), 0f, 1f);
                GameDraw.SetSkyBoxColor(Color.Black);

                // The scene just added is read back from index 0, straight after ClearScenes.
                Scene scene = GameScene.Scenes[0];
                Character felix = GameScene.AddCharacter(scene, "Felix.chr", ControlType.Player, Vector3.Zero, AnimationSet.Felix, AttackSet.Felix, StatSet.Felix);
                felix.Name = "Felix";

                Character wiley = GameScene.AddCharacter(scene, "Wiley.chr", ControlType.Computer, Vector3.Zero, AnimationSet.Wiley, AttackSet.Wiley, StatSet.Wiley);
                wiley.Name = "Wiley";

                // FindDestination returns a nullable position, so a missing marker name leaves the
                // character at the origin instead of failing.
                felix.Position = scene.Level.FindDestination("Felix") ?? Vector3.Zero;
                wiley.Position = scene.Level.FindDestination("WileyOut") ?? Vector3.Zero;
                felix.Direct = Direct.Right;

                // The main player is bound to the scene's first character, not to the felix
                // variable directly.
                GameManager.Player.Character = scene.Characters[0];

                GameScene.UpdateScene(scene);

                // Setting the mode to Intro here is what makes GameSession.Update route later
                // frames to UpdateIntro. The cinema starts only after the scene and camera have
                // been reset.
                GameSession.StartMode(GameMode.Intro);
                GamePresentation.StartCinema(Script.LoadIntroCinema(scene), scene);
                GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.VerySlow);
                GameSession.state = SessionState.Preparing;
            }

            public static void StartAdventureMode()
            {
                // Restarts the adventure in its first scene and keeps the current minion setting.
                StartAdventureMode("ITN/Scene1", IsMinionMode);
            }

            public static void StartAdventureMode(bool isMinionMode)
            {
                // Same first scene, with minion mode chosen by the caller; UpdateIntro passes
                // false.
                StartAdventureMode("ITN/Scene1", isMinionMode);
            }

            public static void StartAdventureMode(string level, bool isMinionMode)
            {
                IsMinionMode = isMinionMode;

                isEnemyIntroPlayed = false;

                // Removes every player except index 0. It walks backwards so that each removal
                // does not shift entries still to be visited; with three players it removes index
                // 2, then 1. Minions from an earlier run must join again with Y.
                for (int a = GameManager.Players.Count - 1; a > 0; a--)
                {
                    GameManager.RemovePlayer(GameManager.Players[a].PlayerIndex);
                }

                GameScene.ClearScenes();
                // The scene is loaded at scale 1, and the boolean is the same flag Battle passes
                // as useStars.
                Scene scene = GameScene.AddScene(level, 1f, true);
                Debug.SetSkyColor(
                    new ColorSet(Color.Black, new Color(75, 75, 75)),
                    new ColorSet(Color.Black, Color.Black),
                    0.3f, 0.7f);

                // Felix is created at a fixed fallback point. If the level has any spawn points,
                // he is then moved 100 units above the first one.
                Character felix = GameScene.AddCharacter(scene, "Felix.chr", ControlType.Player,
                    new Vector3(-200, 500, 0), AnimationSet.Felix, AttackSet.Felix, StatSet.Felix);
                felix.Name = "Felix";

                GameManager.Player.Character = felix;
                // The match-info player id is taken from the main player's controller index.
                GameManager.Player.Character.MatchInfo.PlayerID = (int)GameManager.Player.PlayerIndex;

                if (scene.Level.SpawnPositions.Count > 0)
                {
                    felix.Position = scene.Level.SpawnPositions[0].Position + Vector3.Up * 100f;
                }

                // StartMode stamps modeStartTime here. UpdateAdventurePresentation's 1000 ms and
                // 5500 ms title thresholds count from that stamp, whenever the texts below were
                // created.
                GameSession.StartMode(GameMode.Adventure);
                GameScene.UpdateScene(scene);
                GameSession.presentationStep = 0;
                // The cinema bars are opened instantly for the title phase, and
                // UpdateAdventurePresentation closes them again when Play begins.
                SetChapterText("Preliminary Tale", "Into the Night");
                GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.Normal);
                GamePresentation.SetCinemaBars(CinemaState.Open, CinemaSpeed.Instant);

                // Runs one gameplay update straight away, before the music starts.
                Update();

                GameSound.PlayMusic("Leaves in the Night");
                // Resets XNA's elapsed-time tracking, so the time spent loading the scene is not
                // counted as a long frame.
                Program.Game.ResetElapsedTime();

                if (IsMinionMode)
                {
                    // Tells waiting controllers how to join; the join check itself runs in
                    // UpdateMinonMode.
                    GameNetwork.AddNotificationMessage("Press Y to Join as Minion");
                }
            }

            public static void UpdateIntro()
            {
                // Cancelling happens in two stages. Start ends the cinema and sets the flag, then
                // later frames request a fade-out until the screen is fully dark, and isDone lets
                // the hand-over below run.
                bool isDone = false;

                if (isIntroCanceled)
                {
                    if (GamePresentation.IsFadedOut)
                    {
                        isDone = true;
                    }
                    else
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Normal);
                    }
                }
                else
                {
                    if (GameManager.MainGameController.Start.Pressed)
                    {
                        isIntroCanceled = true;
                        GamePresentation.EndCinema(true);
                    }
                }

                // The gameplay camera is switched off whenever the cinema shows with no fade in
                // progress.
                if (GamePresentation.IsCinemaPlaying && GamePresentation.FadeState == FadeState.NoFade)
                {
                    GameCamera.IsCameraDisabled = true;
                }

                // Without a cancel, the intro ends once its cinema has stopped and the screen has
                // faded out. In both cases the cinema is ended and the adventure starts with
                // minion mode off.
                if ((GamePresentation.IsFadedOut && !GamePresentation.IsCinemaPlaying) || isDone)
                {
                    GamePresentation.EndCinema(false);
                    StartAdventureMode(false);
                }
            }

            #endregion
            #region Gameplay

            /// <summary>
            /// This is the gameplay update.
            /// </summary>
            public static void Update()
            {
                // Per-frame adventure logic runs in this order: death, portals, the trial cut-off
                // in Scene3, the boss scene SceneX, then minion mode and the title presentation.
                // The early returns after switching to a menu skip the last two.
                Character player = GameManager.Player.Character;

                if (player.IsDead)
                {
                    // These requests repeat every frame while the character is dead. The game-over
                    // menu opens only once the screen is fully faded out.
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);
                    GamePresentation.SetCinemaBars(CinemaState.Open, CinemaSpeed.Slow);

                    if (GamePresentation.IsFadedOut)
                    {
                        GameMenu.StartMenu(MenuType.GameOverMenu, FadeSpeed.Normal);

                        if (IsMinionMode)
                        {
                            GameNetwork.AddNotificationMessage("The Minions Win");
                        }
                    }

                    // The stopping and stopped checks make StopMusic run once, not again on every
                    // dead frame.
                    if (!GameSound.IsMusicStopping && !GameSound.IsMusicStopped)
                    {
                        GameSound.StopMusic(true, 7000);
                    }
                }

                // A player standing in a portal is taken to its destination scene and position.
                if (player.IsUsingPortal)
                {
                    // Reads .Value of the nullable destination, so the portal's
                    // DestinationPosition must name a marker in the target level; otherwise
                    // Nullable throws InvalidOperationException. The character is placed 100 units
                    // above that marker.
                    LevelPortal portal = player.IdlePortal;
                    Scene next = GameScene.GetScene(portal.Destination, 1f, true);
                    GameScene.PlaceCharacterOnScene(next, player, next.Level.FindDestination(portal.DestinationPosition).Value + Vector3.Up * 100f);
                }

                // end the trial version at Scene3
                if (Guide.IsTrialMode && player.Scene.Tag == "Scene3")
                {
                    // Guide.IsTrialMode is XNA's trial-licence flag. The never-ending-point branch
                    // handles the end of the end-trial cinema: music fades over 3000, the screen
                    // fades out, and the main menu opens once it is fully dark.
                    if (GamePresentation.InNeverEndingPoint)
                    {
                        if (!GameSound.IsMusicStopping && !GameSound.IsMusicStopped)
                        {
                            GameSound.StopMusic(true, 3000);
                        }

                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);

                        if (GamePresentation.IsFadedOut)
                        {
                            GamePresentation.EndCinema(false);
                            GameMenu.StartMenu(MenuType.MainMenu, FadeSpeed.Normal);
                            return;
                        }
                    }

                    // At the first frame with no cinema, no action event and a live player, the
                    // player's state is reset and turned back if Turn is set. Every character in
                    // the scene is disabled and disarmed, and the end-trial cinema starts. The
                    // IsCinemaPlaying check keeps the cinema from restarting on later frames.
                    if (!GamePresentation.IsCinemaPlaying && !player.EventManager.IsInActionEvent && !player.IsDead)
                    {
                        player.ResetState();
                        if (player.Turn)
                        {
                            player.ChangeTurn();
                        }

                        foreach (Character ent in player.Scene.Characters)
                        {
                            ent.IsDisabled = true;
                            ent.IsDisarmed = true;
                        }

                        GamePresentation.StartCinema(Script.EndTrialCinema, player.Scene);
                    }
                }

                if (player.Scene.Tag == "SceneX")
                {
                    // Pathfinding is switched off globally on every frame the player spends in
                    // SceneX.
                    Debug.IsPathfindingEnabled = false;

                    Character haggard = player.Scene.GetCharacter("Haggard");

                    if (haggard != null)
                    {
                        // The boss's automation is pointed at the main character again on every
                        // frame.
                        haggard.AutomationManager.CommandObject = player;

                        // The boss intro fires once, after the title sequence and once the player
                        // has landed.
                        if (PresentationStep == AdventureStep.Play && player.CollidePack.IsPlaced && !isEnemyIntroPlayed)
                        {
                            // Any carried object is dropped before the cinema takes over.
                            if (player.IsCarrying)
                            {
                                player.ReleaseObject();
                            }

                            GameSound.StopMusic(true);
                            GamePresentation.StartCinema(Script.LoadHaggardCinema(player.Scene), player.Scene);
                            GameIntelligence.ActivateHaggard(haggard, player);

                            isEnemyIntroPlayed = true;
                        }

                        // The ending starts once the boss has been dead for over 1000 ms, or
                        // continues while a cinema sits at its never-ending point. With no cinema
                        // playing, the screen fades out and the player is disabled. Once faded,
                        // minion mode ends with a winner notice, and otherwise the ending cinema
                        // starts and fades in after a 2000 delay. When that cinema reaches its end
                        // point, the screen fades out again and the main menu opens.
                        if (GamePresentation.InNeverEndingPoint ||
                            (haggard.IsDead && Data.ElapsedTime(haggard.Log.DeathTimeStamp) > 1000))
                        {
                            // Reach game ending
                            if (GamePresentation.InNeverEndingPoint)
                            {
                                if (!GameSound.IsMusicStopping && !GameSound.IsMusicStopped)
                                {
                                    GameSound.StopMusic(true, 3000);
                                }

                                GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);

                                if (GamePresentation.IsFadedOut)
                                {
                                    GamePresentation.EndCinema(false);
                                    GameMenu.StartMenu(MenuType.MainMenu, FadeSpeed.Normal);
                                    GamePresentation.SetFadeDelay(1200);
                                    return;
                                }
                            }
                            // Start ending cinema
                            else if (!GamePresentation.IsCinemaPlaying)
                            {
                                if (!GameSound.IsMusicStopping && !GameSound.IsMusicStopped)
                                {
                                    GameSound.StopMusic(true, 3000);
                                }

                                if (GamePresentation.IsFadedOut)
                                {
                                    // The main player is announced by controller index plus one,
                                    // so PlayerIndex.One shows "P1".
                                    if (IsMinionMode)
                                    {
                                        GameMenu.StartMenu(MenuType.GameOverMenu, FadeSpeed.Normal);
                                        GameNetwork.AddNotificationMessage(
                                            string.Format("P{0} is the Winner",
                                            ((int)GameManager.Player.PlayerIndex + 1).ToString()));
                                        return;
                                    }
                                    else
                                    {
                                        GamePresentation.StartCinema(Script.LoadEndingCinema(player.Scene), player.Scene);
                                        GamePresentation.SetFadeDelay(2000);
                                        GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.Slow);
                                    }
                                }
                                else
                                {
                                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);
                                    player.IsDisabled = true;
                                }
                            }
                            else
                            {
                                // While a cinema plays during the ending, Turn is cleared on the
                                // boss and on the main character every frame.
                                haggard.Turn = false;
                                GameManager.Player.Character.Turn = false;
                            }
                        }
                    }
                }

                // Reached only when no branch above returned.
                UpdateMinonMode();
                UpdateAdventurePresentation();
            }

            public static void UpdateMinonMode()
            {
                if (!IsMinionMode) return;

                // Any controller that presses Y while not an active player joins as a minion. Each
                // join strengthens the main character: heal is 20% of its current Health, so
                // Health 100 gives a heal of 20. Health becomes 120, Hp and RecoveryHp each gain
                // 20, and AttackPower is multiplied by 1.2. These boosts compound with every join.
                for (int a = 0; a < GameManager.Controllers.Length; a++)
                {
                    if (GameManager.Controllers[a].Y.Pressed &&
                        !GameManager.IsPlayerActive((PlayerIndex)a))
                    {
                        GameManager.AddPlayer((PlayerIndex)a);
                        GameNetwork.AddNotificationMessage(
                            string.Format("P{0} has joined the Minions", (a + 1).ToString()));

                        // recovery
                        float heal = GameManager.Player.Character.Status.Health * 1.2f -
                            GameManager.Player.Character.Status.Health;
                        GameManager.Player.Character.Status.Health += heal;
                        GameManager.Player.Character.Status.AttackPower *= 1.2f;

                        GameManager.Player.Character.Status.RecoveryHp += heal;
                        GameManager.Player.Character.Status.Hp += heal;
                    }
                }

                int xI;
                Player player;

                // Index 0 is the main player, and every later player is a minion. A minion
                // steering a boss bot also runs the boss AI update, and pressing Y hands that
                // minion to another bot through SetMinion.
                for (xI = 1; xI < GameManager.Players.Count; xI++)
                {
                    player = GameManager.Players[xI];

                    if (player.Character != null && player.Character.BotInfo.IsBoss)
                    {
                        GameIntelligence.UpdateBoss(player.Character);
                    }

                    // player enlistment
                    if (GameManager.Controllers[(int)player.PlayerIndex].Y.Pressed)
                    {
                        SetMinion(player);
                    }
                }
            }

            public static void SetMinion(Player player)
            {
                // Candidates are characters in the main player's scene that are on screen, alive,
                // activated bots and uncontrolled (ControlType.Null). The first candidate after
                // the minion's current index wins, otherwise the first candidate overall. With
                // candidates at 1 and 4 and the current character at 2, it picks 4; from 4 it
                // wraps to 1. A minion with no character counts as index -1.
                List<Character> characters = GameManager.Player.Scene.Characters;

                int characterIndex = player.Character == null ? -1 : characters.IndexOf(player.Character);
                Character newChar = null;

                for (int a = 0; a < characters.Count; a++)
                {
                    Character mob = characters[a];

                    if (mob.InFrustum && !mob.IsDead && mob.BotInfo.IsActivated
                        && mob.ControlType == ControlType.Null)
                    {
                        // It takes the first free visible bot after the current one, or wraps
                        // around to the earliest one.
                        if (a > characterIndex)
                        {
                            newChar = mob;
                            break;
                        }
                        else if (newChar == null)
                        {
                            newChar = mob;
                        }
                    }
                }

                // switch characters
                if (player.Character != null)
                {
                    // Releasing the old body stops its vibration, returns it to Null control with
                    // an empty controller state (making it a candidate again) and multiplies its
                    // attack speed by 1.5. Taking a body divides the speed by 1.5, so a character
                    // that is taken and later released ends at its earlier speed.
                    GamePad.SetVibration(player.PlayerIndex, 0f, 0f);
                    player.Character.ControlType = ControlType.Null;
                    player.Character.Control.State = new ControllerState();
                    player.Character.Status.AttackSpeed *= 1.5f;
                }

                if (player.Character != newChar && newChar != null)
                {
                    player.Character = newChar;
                    player.Character.MatchInfo.PlayerID = (int)player.PlayerIndex;
                    player.Character.AutomationManager.ClearAICommands();
                    player.Character.Status.AttackSpeed /= 1.5f;
                    player.Character.ControlType = ControlType.Player;
                }
                else
                {
                    // When no different candidate is found, the minion is parked on
                    // GameManager.VoidCharacter.
                    player.Character = GameManager.VoidCharacter;
                }
            }

            /// <summary>
            /// Head up display texts for during the adventure intro's get ready (page 1) portion.
            /// </summary>
            public static void UpdateAdventurePresentation()
            {
                // All times here are ms since modeStartTime. GetReady becomes Title after 1000,
                // and Title becomes Play after 5500. That second change closes the cinema bars,
                // sets MidSession and clears the chapter and title texts.
                int firstPartTime = 1000;
                int titleDuration = 4500;
                int elapsedTime = Data.ElapsedTime(modeStartTime);

                if (PresentationStep == AdventureStep.GetReady && elapsedTime > firstPartTime)
                {
                    presentationStep = (int)AdventureStep.Title;
                }

                if (PresentationStep == AdventureStep.Title && elapsedTime > firstPartTime + titleDuration)
                {
                    presentationStep = (int)AdventureStep.Play;
                    GamePresentation.SetCinemaBars(CinemaState.Close, CinemaSpeed.Normal);
                    state = SessionState.MidSession;

                    if (chapterText != null)
                    {
                        chapterText.IsClear = true;
                        chapterText = null;
                    }

                    if (titleText != null)
                    {
                        titleText.IsClear = true;
                        titleText = null;
                    }
                }

                // Each window below is offset by firstPartTime. The chapter text fades in over
                // 1000–2000 and out over 5000–5500. The title fades in over 1700–3000 and out over
                // 3200–6000, but it is cleared at 5500 when Play begins.
                const int titleFadeInStart = 700;
                const int titleFadeInEnd = 2000;
                const int chapterTextFadeInStart = 0;
                const int chapterTextFadeInEnd = 1000;
                const int chapterTextFadeOutStart = 4000;
                const int chapterTextFadeOutEnd = 4500;

                if (chapterText != null)
                {
                    int titleFadeToCharaterTextStart = firstPartTime + titleFadeInStart;

                    // this part requires special care because the title/chap image switch
                    int titleFadeOutEnd = firstPartTime + titleDuration + 500;

                    // Once the title is visible, its Movement is set to -0.5 on X and its colour
                    // is mixed from white toward black across 1700–5500 by the
                    // Data.PercentageClamp fraction.
                    if (titleText.Text.Color.Alpha > 0)
                    {
                        titleText.Movement = new Vector2(-0.5f, 0);

                        titleText.Text.Color = ColorHelp.Mix(ColorSet.White, ColorSet.Black,
                            Data.PercentageClamp(titleFadeToCharaterTextStart,
                            titleFadeOutEnd - 500, elapsedTime));
                    }

                    UpdateTextFading(chapterText, firstPartTime + chapterTextFadeInStart, firstPartTime + chapterTextFadeInEnd,
                        firstPartTime + chapterTextFadeOutStart, firstPartTime + chapterTextFadeOutEnd,
                        elapsedTime);

                    UpdateTextFading(titleText, titleFadeToCharaterTextStart, firstPartTime + titleFadeInEnd,
                        firstPartTime + titleFadeInEnd + 200, titleFadeOutEnd,
                        elapsedTime);
                }

                if (bossText != null)
                {
                    // Times here are relative to ActivateHaggardIntro on the absolute Data.GetTime
                    // clock. The boss text fades in 1000–2000 ms after the call and fades out over
                    // 6000–7000, and it is cleared once the end stamp has passed.
                    if (haggardIntroEndTime > Data.GetTime())
                    {
                        UpdateTextFading(bossText, haggardIntroEndTime - 6000, haggardIntroEndTime - 5000,
                            haggardIntroEndTime - 1000, haggardIntroEndTime, Data.GetTime());
                    }
                    else
                    {
                        bossText.IsClear = true;
                        bossText = null;
                    }
                }
            }

            /// <summary>
            /// This fades the visibility of a gameplay message in for a certain duration and out afterwards.
            /// </summary>
            /// <param name="text">The message box to edit.</param>
            /// <param name="fadeInStart">The time when the message fade-in should start.</param>
            /// <param name="fadeInEnd">The time when the message fade in should end.</param>
            /// <param name="fadeOutStart">The time when the message fade-out should start.</param>
            /// <param name="fadeOutEnd">The time the message fade-out should end.</param>
            /// <param name="elapsedtime">The elapsed gameplay time.</param>
            private static void UpdateTextFading(SpecialText text,
                int fadeInStart, int fadeInEnd,
                int fadeOutStart, int fadeOutEnd,
                int elapsedtime)
            {
                // Before fadeInEnd, the alpha is 255 times the fade-in fraction. From fadeInEnd
                // on, it is 255 minus 255 times the fade-out fraction. If Data.PercentageClamp
                // gives 0.5 halfway through the fade-in, the byte cast truncates 127.5 to 127.
                if (elapsedtime < fadeInEnd)
                {
                    text.Text.Alpha = (byte)(Data.PercentageClamp(fadeInStart, fadeInEnd, elapsedtime) * 255);
                }
                else
                {
                    text.Text.Alpha = (byte)(255f - Data.PercentageClamp(fadeOutStart, fadeOutEnd, elapsedtime) * 255);
                }
            }

            /// <summary>
            /// This is a utility for adding a chapter title (header) and a short explanation (title).
            /// </summary>
            /// <param name="header">This states the order of the chapter.  e.g. Chapter 1, Part 4, etc.</param>
            /// <param name="title">This gives a brief description of the chapter.  e.g. (Chapter 1) The Longest Night</param>
            private static void SetChapterText(string header, string title)
            {
                // The header sits at (100, 753) at scale 1.5, and the title 50 px from the
                // screen's right edge at y 20 at scale 1.2. Both start white with a -1 duration
                // and are added to the presentation's text items, after which
                // UpdateAdventurePresentation drives their fades.
                chapterText = new SpecialText(new Text(TextFont.FelixFont,
                    header, 1.5f, new Vector2(100f, 753f), Vector2.UnitY, ColorSet.White), -1);
                titleText = new SpecialText(new Text(TextFont.FelixFont,
                    title, 1.2f, new Vector2(GameManager.GetScreenWidth() - 50f, 20f), Vector2.UnitX, ColorSet.White), -1);
                GamePresentation.TextItems.Add(chapterText);
                GamePresentation.TextItems.Add(titleText);
            }

            public static void ActivateHaggardIntro(object sender, EventInstruction i)
            {
                // Stamps the end of the 7000 ms window and puts a "Haggard" label at the top
                // centre of the screen. Both arguments are ignored, as they are in
                // ActivateBossMusic.
                haggardIntroEndTime = Data.GetTime() + 7000;
                bossText = new SpecialText(new Text(TextFont.FelixFont, "Haggard",
                    1.5f, new Vector2(GameManager.GetScreenWidth() / 2f, 20f), new Vector2(.5f, 0f), ColorSet.Normal), -1);
                GamePresentation.TextItems.Add(bossText);
            }

            public static void ActivateBossMusic(object sender, EventInstruction i)
            {
                GameSound.PlayMusic("Haggard");
            }

            #endregion
        }

        /// <summary>
        /// This contains behaviors and member variables for the tutorial session.
        /// </summary>
        public class Tutorial
        {
            #region Scene Behavior

            /// <summary>
            /// Time when Wiley last began waiting or started a demo opener. UpdateTutorialA waits
            /// 1000 ms after it before the next demo move, and in step 4 waits 1 s before walking
            /// back.
            /// </summary>
            private static int tutorialWileyWaitStamp = 0;

            /// <summary>
            /// 0 selects lesson A and any other value selects lesson B, both here and in Update.
            /// </summary>
            public static int TutorialType = 0;

            /// <summary>
            /// This initializes the scene behavior, characters, and session mode for the tutorial.
            /// </summary>
            public static void StartTutorialLesson(int lesson)
            {
                TutorialType = lesson;

                GameScene.ClearScenes();

                // Lesson A uses the plain sky and lesson B the orange sky with a dark red skybox,
                // each in its own level.
                if (TutorialType == 0)
                {
                    GameScene.AddScene("Tutorial", "Official", 1f, false);
                    Debug.SetSkyColor(false);
                }
                else
                {
                    GameScene.AddScene("TutorialB", "Official", 1f, false);
                    Debug.SetSkyColor(new ColorSet(Color.Orange, new Color(255, 255, 255)),
                        new ColorSet(Color.OrangeRed, Color.White), 0f, 1f);
                    GameDraw.SetSkyBoxColor(Color.DarkRed);
                }

                Scene scene = GameScene.Scenes[0];
                Character player = GameScene.AddCharacter(scene, "FelixKit.chr", ControlType.Player,
                    Vector3.Zero, AnimationSet.Felix, AttackSet.Felix, StatSet.Felix);
                player.Name = "Felix";

                // Lesson A adds two computer-controlled helpers. Wren uses Felix's animation and
                // attack sets with Wiley's stats, and its second animation entry is renamed.
                // Lesson B instead adds an uncontrolled Felix copy on team -1 as the sparring
                // target, recoloured black limb by limb.
                if (TutorialType == 0)
                {
                    Character wiley = GameScene.AddCharacter(scene, "WileyCub.chr", ControlType.Computer,
                        Vector3.Zero, AnimationSet.Wiley, AttackSet.Wiley, StatSet.Wiley);
                    Character wren = GameScene.AddCharacter(scene, "Wren.chr", ControlType.Computer,
                        Vector3.Zero, AnimationSet.Felix, AttackSet.Felix, StatSet.Wiley);

                    wiley.Name = "Wiley";
                    wren.Name = "Wren";
                    wren.AnimationSet[1].Name = "Mastermind";
                    wren.Direct = Direct.Right;
                }
                else
                {
                    Character wren = GameScene.AddCharacter(scene, "FelixKit.chr", ControlType.Null,
                        Vector3.Zero, AnimationSet.Felix, AttackSet.Felix, StatSet.Felix);
                    wren.MatchInfo.TeamID = -1;
                    wren.Direct = Direct.Right;
                    foreach (Limb limb in wren.Limbs)
                    {
                        limb.CustomColor = new ColorSet(Color.Black, Color.Black);
                        limb.ColorScheme = ColorScheme.Custom;
                        limb.RefreshColor();
                    }
                }

                // set the mob and the player to the spawn points
                int spawnID = 0;
                // Characters take spawn points in order, each 100 units above its point. Leftover
                // characters stay at the origin, and leftover points are unused. UpdateTutorialA
                // reads spawn points 0 and 1, so lesson A's level needs at least two.
                foreach (LevelPosition spawnPos in scene.Level.SpawnPositions)
                {
                    if (spawnID >= scene.Characters.Count) break;

                    scene.Characters[spawnID].Position = spawnPos.Position + Vector3.Up * 100f;
                    spawnID++;
                }

                // The main player takes the scene's first character, and its log is cleared so
                // lesson A's attack counters start from zero.
                GameManager.Player.Character = scene.Characters[0];
                GameManager.Player.Character.Log.Reset();

                GameScene.UpdateScene(scene);

                GameSession.StartMode(GameMode.Tutorial);
                // StartMode does not touch either tutorial counter, so they are cleared here. This
                // is also how lesson A's end hands over to a fresh lesson B.
                tutorialStep = 0;
                tutorialStepB = 0;

                if (TutorialType == 0)
                {
                    GamePresentation.StartCinema(Script.IntroCinema, scene);
                }
                else
                {
                    SpecialText banner = new SpecialText(new Text(TextFont.FelixFont, "Shadowboxing", 1.5f,
                        new Vector2(100f, 753f), Vector2.UnitY, ColorSet.White), 3800, .7f);
                    GamePresentation.TextItems.Add(banner);
                }

                // The state goes straight to MidSession, because the tutorial has no timed
                // presentation step.
                GameSession.state = SessionState.MidSession;
            }
   
            /// <summary>
            /// This updates the gameplay for the tutorial session.
            /// </summary>
            public static void Update()
            {
                if (TutorialType == 0)
                {
                    UpdateTutorialA();
                }
                else
                {
                    UpdateTutorialB();
                }
            }

            #endregion
            #region Tutorial A

            /// <summary>
            /// tutorialStep counts the lesson A steps completed (0–6). tutorialStepPercent holds
            /// the held-time progress for steps 3 and 4.
            /// </summary>
            private static int tutorialStep = 0;
            private static float tutorialStepPercent = 0f;

            /// <summary>
            /// This updates the session for tutorial A.
            /// </summary>
            private static void UpdateTutorialA()
            {
                // While steps remain, each frame takes the step's progress (failCheck) and target
                // (passCheck), shows them, runs Wiley's demo, and advances once the player is idle
                // with progress at the target. Steps 0–2 and 5 count attacks from the player's
                // log, and steps 3 and 4 use the hold timer.
                const int steps = 6;

                if (tutorialStep < steps)
                {
                    Character player = GameManager.Player.Character;
                    Scene scene = GameManager.Player.Scene;
                    GameLog playerLog = GameManager.Player.Character.Log;

                    // True for any movement input above 0.1. Step 3 counts only without it, and
                    // step 4 only with it.
                    bool holdingBack = player.TargetMoveForce.Length() > .1f;

                    float failCheck = 0f;
                    float passCheck = 0f;

                    GamePresentation.HardcodedTutorialPresentation();

                    switch (tutorialStep)
                    {
                        case 0:
                            failCheck = playerLog.LightAttackCount;
                            passCheck = 9f;
                            break;
                        case 1:
                            failCheck = playerLog.StandardAttackCount;
                            passCheck = 10f;
                            break;
                        case 2:
                            failCheck = playerLog.StrongAttackCount;
                            passCheck = 5f;
                            break;
                        case 3:
                            failCheck = tutorialStepPercent;
                            passCheck = 2.5f;
                            break;
                        case 4:
                            failCheck = tutorialStepPercent;
                            passCheck = 1.1f;
                            break;
                        case 5:
                            failCheck = playerLog.StandardAirAttackCount;
                            passCheck = 7f;
                            break;
                    }

                    // Clamped so the display never shows more than the target: 12 light attacks
                    // still read 9/9. The same clamped value drives the completion test below.
                    if (failCheck > passCheck)
                    {
                        failCheck = passCheck;
                    }

                    switch (tutorialStep)
                    {
                        case 0:
                            GamePresentation.UpdateInfoBand("Press the X to do an attack combo (" + failCheck + "/" + passCheck + ")");
                            break;
                        case 1:
                            GamePresentation.UpdateInfoBand("Hold forward and press X to do a standard attack (" + failCheck + "/" + passCheck + ")");
                            break;
                        case 2:
                            GamePresentation.UpdateInfoBand("Hold the X to do a strong attack (" + failCheck + "/" + passCheck + ")");
                            break;
                        case 3:
                            // Shows timed progress as a whole percent, so 1.25 of 2.5 reads 50%.
                            GamePresentation.UpdateInfoBand("Hold LT or RT to defend (" +
                                (int)(failCheck * 100 / passCheck) + "%)");
                            break;
                        case 4:
                            GamePresentation.UpdateInfoBand("Hold LT or RT and move back to retreat (" +
                                (int)(failCheck * 100 / passCheck) + "%)");
                            break;
                        case 5:
                            GamePresentation.UpdateInfoBand("Press A jump, then attack with X (" + failCheck + "/" + passCheck + ")");
                            break;
                    }

                    // build up the timed steps while defending or retreating
                    if (player.Mode == CharacterMode.Gameset &&
                        ((tutorialStep == 3 && !holdingBack) ||
                        (tutorialStep == 4 && holdingBack)))
                    {
                        // Adds Delta/60 per update while the player is in Gameset mode and the
                        // step's input rule holds. With a Delta of 1, step 3's target of 2.5 needs
                        // 150 updates in a row. Breaking the rule before the target resets
                        // progress to 0, so the hold must be unbroken.
                        tutorialStepPercent += 1f / 60f * GameManager.Delta;
                    }
                    else
                    {
                        if (tutorialStepPercent < passCheck)
                        {
                            tutorialStepPercent = 0;
                        }
                    }

                    // Wiley demonstrates each step once no cinema is open and it is idle. It walks
                    // back to spawn point 1 when it is over 200 units away (450 in step 4, the
                    // retreat step). Otherwise, while facing left and 1000 ms after its wait
                    // stamp, it tries the step's move.
                    Character mob = GameManager.Player.Scene.GetCharacter("Wiley");

                    if (mob != null)
                    {
                        if (GamePresentation.IsCinemaClosed && !mob.AutomationManager.IsMovingTowardsDestination)
                        {
                            if (mob.Mode == CharacterMode.Standing || mob.Mode == CharacterMode.Gameset)
                            {
                                Vector3 target = scene.Level.SpawnPositions[1].Position;

                                if (mob.OnGround && Vector3.Distance(mob.Position, target) > (tutorialStep == 4 ? 450 : 200))
                                {
                                    // Leaving a Wait command stamps the time, which makes Wiley
                                    // stand for 1 s in step 4 before walking back.
                                    if (mob.AutomationManager.ActionCommand == AutomatedActionCommand.Wait)
                                    {
                                        tutorialWileyWaitStamp = Data.GetTime();
                                    }

                                    mob.AutomationManager.ActionCommand = null;

                                    if (tutorialStep != 4 || Data.ElapsedSeconds(tutorialWileyWaitStamp) > 1f)
                                    {
                                        mob.AutomationManager.SetCommandDestination(target, true);
                                        mob.AutomationManager.TargetDirection = Direct.Left;
                                    }
                                }
                                else
                                {
                                    if (mob.Direct == Direct.Left &&
                                        Data.ElapsedTime(tutorialWileyWaitStamp) > 1000)
                                    {
                                        switch (tutorialStep)
                                        {
                                            case 0:
                                                GameIntelligence.AttemptLightAttack(mob);
                                                break;
                                            case 1:
                                                GameIntelligence.AttemptStandardAttack(mob);
                                                break;
                                            case 2:
                                                GameIntelligence.AttemptStrongAttack(mob);
                                                break;
                                            case 3:
                                                GameIntelligence.AttemptDefend(mob);
                                                break;
                                            case 4:
                                                GameIntelligence.AttemptRetreat(mob);
                                                break;
                                            case 5:
                                                GameIntelligence.AttemptAirAttack(mob);
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // restart the wait after certain attacks
                        if (mob.Mode == CharacterMode.Attack)
                        {
                            // Restamping when these openers start delays Wiley's next attempt by
                            // 1000 ms in the light-combo and air-attack steps.
                            if ((tutorialStep == 0 && mob.AttackManager.AttackID == AttackID.CloseOnTargetA) ||
                                (tutorialStep == 5 && mob.AttackManager.AttackID == AttackID.FarOnTargetC))
                            {
                                tutorialWileyWaitStamp = Data.GetTime();
                            }
                        }
                    }

                    // evaluate the player at the end of a step
                    if (player.Mode == CharacterMode.Standing && player.State == CharacterState.Null &&
                        failCheck >= passCheck)
                    {
                        // Each completed step resets the timer and the player's log, so counts
                        // restart for the next step. It then plays that step's completion cinema
                        // and sends both characters to spawn points 0 and 1, facing left with no
                        // turn. Reaching 6 plays the lesson-complete cinema and clears the info
                        // band.
                        tutorialStep++;
                        tutorialStepPercent = 0f;
                        player.Log.Reset();

                        if (tutorialStep == 1)
                        {
                            GamePresentation.StartCinema(Script.BasicAttackComplete, scene);
                        }

                        if (tutorialStep == 2)
                        {
                            GamePresentation.StartCinema(Script.StandardAttackComplete, scene);
                        }

                        if (tutorialStep == 3)
                        {
                            GamePresentation.StartCinema(Script.StrongAttackComplete, scene);
                        }

                        if (tutorialStep == 4)
                        {
                            GamePresentation.StartCinema(Script.BlockingComplete, scene);
                        }

                        if (tutorialStep == 5)
                        {
                            GamePresentation.StartCinema(Script.BackAwayComplete, scene);
                        }

                        if (tutorialStep >= steps)
                        {
                            GamePresentation.StartCinema(Script.LessonComplete, scene);
                            GamePresentation.ClearInfoBand();
                        }

                        if (tutorialStep > 0 && tutorialStep <= steps)
                        {
                            player.AutomationManager.SetCommandDestination(scene.Level.SpawnPositions[0].Position, true);
                            mob.AutomationManager.SetCommandDestination(scene.Level.SpawnPositions[1].Position, true);
                            player.AutomationManager.TargetDirection = Direct.Left;
                            mob.AutomationManager.TargetDirection = Direct.Left;

                            player.AutomationManager.TargetTurn = false;
                            mob.AutomationManager.TargetTurn = false;
                        }
                    }
                }
                else
                {
                    // After the last step, this waits for the lesson-complete cinema to reach its
                    // end point, fades out, and then starts lesson B from a fresh scene.
                    if (GamePresentation.InNeverEndingPoint)
                    {
                        GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);
                    }

                    if (GamePresentation.IsFadedOut)
                    {
                        GamePresentation.EndCinema(false);
                        StartTutorialLesson(1);
                    }
                }
            }

            #endregion
            #region Tutorial B

            /// <summary>
            /// Lesson B progress runs from 0 to 9. The checks in UpdateTutorialB run in sequence,
            /// so one frame can pass several steps when consecutive conditions hold together.
            /// </summary>
            private static int tutorialStepB = 0;

            /// <summary>
            /// This is the update behavior for tutorial B.
            /// </summary>
            private static void UpdateTutorialB()
            {
                Character player = GameManager.Player.Character;
                Scene scene = GameManager.Player.Scene;

                // punching bag
                foreach (Character victim in scene.Characters)
                {
                    // Refills every character's Hp and Sp on every frame, the player included, so
                    // nobody can be worn down in this lesson.
                    victim.Status.Hp = victim.Status.Health;
                    victim.Status.Sp = victim.Status.Spirit;
                }

                if (tutorialStepB == 0) // get ready, wait for Felix to reach the spawn area
                {
                    GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.VerySlow);
                    GamePresentation.SetCinemaBars(CinemaState.Open, CinemaSpeed.Instant);

                    // After 4000 ms the bars close, and the step then waits for the level's first
                    // event volume to be activated.
                    if (Data.ElapsedTime(GameSession.modeStartTime) > 4000)
                    {
                        GamePresentation.SetCinemaBars(CinemaState.Close, CinemaSpeed.Normal);

                        if (scene.Level.EventVolumes[0].IsActivated)
                        {
                            tutorialStepB++;
                        }
                    }
                }

                if (tutorialStepB == 1 && player.IsHoldingWeapon)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 2 && player.IsProcessing(CharacterProcess.ThrowingWeapon))
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 3 && player.Mode == CharacterMode.Attack && player.IsHoldingWeapon)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 4 && !player.IsHoldingWeapon)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 5 && player.Mode == CharacterMode.AttackCommand)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 6 && player.Mode == CharacterMode.Attack &&
                    player.AttackManager.AttackID == AttackID.UnarmedGroundSpecial)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 7 && player.Mode == CharacterMode.Attack &&
                    player.AttackManager.AttackID == AttackID.UnarmedGroundSignature)
                {
                    tutorialStepB++;
                }

                if (tutorialStepB == 8)
                {
                    // Step 8 runs once and starts a fade-out after a 2000 delay. Step 9 waits for
                    // that fade to finish, opens the main menu and returns before the info band
                    // update.
                    GamePresentation.SetFadeDelay(2000);
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);
                    tutorialStepB++;
                }

                if (tutorialStepB == 9 && GamePresentation.IsFadedOut)
                {
                    GameMenu.StartMenu(MenuType.MainMenu, FadeSpeed.Normal);
                    GamePresentation.SetFadeDelay(1200);
                    return;
                }

                switch (tutorialStepB)
                {
                    case 0:
                        // During step 0 the wall-jump hint shows only while the player is below Y
                        // 1000; otherwise null is passed.
                        GamePresentation.UpdateInfoBand(player.Position.Y < 1000f ?
                            "Press A against the wall to Wall Jump up to 5 times" : null);
                        break;
                    case 1:
                        GamePresentation.UpdateInfoBand("Press B to Pick Up the stick");
                        break;
                    case 2:
                        GamePresentation.UpdateInfoBand("Hold B to Throw the stick");
                        break;
                    case 3:
                        GamePresentation.UpdateInfoBand("Pick up the stick and Attack with X");
                        break;
                    case 4:
                        GamePresentation.UpdateInfoBand("Tap B to Drop the stick");
                        break;
                    case 5:
                        GamePresentation.UpdateInfoBand("Press B near the opponent to do a Technique attack");
                        break;
                    case 6:
                        GamePresentation.UpdateInfoBand("Hold X then press A to do Felix's Special Attack");
                        break;
                    case 7:
                        GamePresentation.UpdateInfoBand("Press A and X at the same time to do Felix's Signature Attack");
                        break;
                    default:
                        // Steps 8 and 9 show the closing line.
                        GamePresentation.UpdateInfoBand("This concludes the Tutorial.");
                        break;
                }
            }

            #endregion
        }

        /// <summary>
        /// This contains behaviors and member variables for battle session.
        /// </summary>
        public static class Battle
        {
            #region Scene Behavior

            /// <summary>
            /// Times are in ms. Timed matches last 120000 (2 minutes) from the fight phase. The
            /// get-ready phase lasts 3000 and the FIGHT signal 1000, so control is handed over 4000
            /// ms after StartMode. BattleReadyDuration also sets the winner hold and the lifetime
            /// of info text.
            /// </summary>
            private const int MatchTimeLimit = 2 * 60 * 1000;
            private const int BattleReadyDuration = 3000;
            private const int FightSignalDuration = 1000;

            public static int MatchEndTimeStamp
            {
                // An alias of GameSession.SessionEndTimeStamp. EngageBattle sets it to now plus
                // the limit, and EndBattle sets it to the moment the match ends.
                get { return GameSession.SessionEndTimeStamp; }
                set { GameSession.SessionEndTimeStamp = value; }
            }
            /// <summary>
            /// Set by EngageBattle when fighting begins.
            /// </summary>
            public static int MatchStartTimeStamp = 0;

            /// <summary>
            /// True for every mode except Survival. In those modes dead characters return after 3 s
            /// and attack power is tripled. In Survival deaths are final and announced.
            /// </summary>
            private static bool isRespawningMatch = false;
            /// <summary>
            /// Battle characters keyed by entrant index, which is also their PlayerID, so iteration
            /// follows entrant order and disabled entrants leave gaps. StartBattleMode fills it,
            /// and the death, ranking and Conquest helpers all read it.
            /// </summary>
            private static SortedList<short, Character> participants = new SortedList<short, Character>();

            /// <summary>
            /// This initializes the session and participants in battle mode.
            /// </summary>
            public static void StartBattleMode(MatchRules rules, bool hasForcedTimeLimit)
            {
                // Conquest forces IsTeamBattle on, so colours follow TeamID and ChangeView keeps
                // to the viewer's team.
                GameSettings.MatchRules = rules;

                // auto monarch setup
                if (rules.Mode == MatchMode.Conquest)
                {
                    GameSettings.MatchRules.IsTeamBattle = true;
                }

                // time cap assignment
                if (hasForcedTimeLimit)
                {
                    // A forced limit or BattleRoyal makes the match timed. Otherwise Survival ends
                    // by elimination and Conquest by a single remaining team.
                    isTimed = true;
                }
                else
                {
                    isTimed = GameSettings.MatchRules.Mode == MatchMode.BattleRoyal;
                }
                isRespawningMatch = GameSettings.MatchRules.Mode != MatchMode.Survival;

                // session reset
                inCheckmate = false;
                participants.Clear();

                // level
                LevelInfo levelInfo;
                // A negative LevelId picks a random level from the collection.
                if (rules.LevelId < 0)
                {
                    levelInfo = Main.LevelCollection[Data.Random(Main.LevelCollection.Count)];
                }
                else
                {
                    levelInfo = Main.LevelCollection[rules.LevelId];
                }

                // Two named levels load without stars, and every battle scene uses scale 0.75.
                bool useStars = levelInfo.Name != "Mesh Mountain" && levelInfo.Name != "Alpine Forest";
                GameScene.ClearScenes();
                Scene scene = GameScene.AddScene(levelInfo.FileName, "Official", 0.75f, useStars);

                // Music index 0, 1 or 2 picks a track; any other value starts no music here.
                if (levelInfo.Music == 0)
                {
                    GameSound.PlayMusic("The Great Wilderness");
                }
                else if (levelInfo.Music == 1)
                {
                    GameSound.PlayMusic("TwoTowers");
                }
                else if (levelInfo.Music == 2)
                {
                    GameSound.PlayMusic("Leaves in the Night");
                }

                Debug.SetSkyColor(levelInfo.SkyColor, levelInfo.SkyColorB, 0f, 1f);
                GameDraw.SetSkyBoxColor(levelInfo.SkyBoxColor);

                List<string> colorPickList = new List<string>();

                // sign up participants to the loaded level
                // Instantiate characters
                MatchEntrant[] enrollment = rules.Entrants.ToArray();

                for (int a = 0; a < enrollment.Length; a++)
                {
                    // Disabled entrants are skipped but keep their index. PlayerID, the
                    // participants key and the controller match all use the entrant's position in
                    // rules.Entrants.
                    if (!enrollment[a].IsDisabled)
                    {
                        CharacterInfo charInfo;

                        // A negative CharacterID picks a random battle character.
                        if (enrollment[a].CharacterID < 0)
                        {
                            charInfo = Main.BattleCharacterCollection[Data.Random(Main.BattleCharacterCollection.Count)];
                        }
                        else
                        {
                            charInfo = Main.BattleCharacterCollection[enrollment[a].CharacterID];
                        }

                        ControlType controlType = ControlType.Player;

                        // Bots are spawned uncontrolled (ControlType.Null). Every battler, human
                        // or bot, gets an activated bot profile at the match difficulty.
                        if (enrollment[a].IsBot == true)
                        {
                            controlType = ControlType.Null;
                        }

                        // Spawn character
                        Character battler = GameScene.AddCharacter(scene, charInfo.FileName, controlType,
                            new Vector3(1000, 500, 0), charInfo.AnimationSet, charInfo.AttackSet, charInfo.StatSet);
                        battler.Name = charInfo.Name;

                        // Assign player ID
                        battler.MatchInfo.PlayerID = a;
                        // In Conquest every entrant starts as the king of its own team, with
                        // TeamID equal to PlayerID.
                        if (GameSettings.MatchRules.Mode == MatchMode.Conquest)
                        {
                            battler.MatchInfo.TeamID = battler.MatchInfo.PlayerID;
                        }
                        else
                        {
                            battler.MatchInfo.TeamID = enrollment[a].TeamID;
                        }

                        // Set bot settings
                        battler.BotInfo.IsActivated = true;
                        battler.BotInfo.Difficulty = (int)GameSettings.MatchRules.Difficulty;

                        // The first battler using a character file keeps its colours. Each later
                        // copy gets a random hue on Color1, also applied to Color4 for Wiley and
                        // Color2 for Karina.
                        if (colorPickList.Contains(charInfo.FileName))
                        {
                            float hue = Data.Random(360) / 360f;
                            battler.Color1 = ColorHelp.SetHue(battler.Color1, hue);
                            if (charInfo.Name == "Wiley")
                            {
                                battler.Color4 = ColorHelp.SetHue(battler.Color4, hue);
                            }
                            if (charInfo.Name == "Karina")
                            {
                                battler.Color2 = ColorHelp.SetHue(battler.Color2, hue);
                            }

                            battler.RefreshColors();
                        }
                        else
                        {
                            colorPickList.Add(charInfo.FileName);
                        }

                        // Routes this battler's deaths to MatchDeathEvent for announcements,
                        // ending checks and Conquest conversion.
                        battler.Died += new CharacterEventHandler(MatchDeathEvent);

                        participants.Add((short)a, battler);

                        // Any local player whose controller index equals the entrant index
                        // controls this battler.
                        foreach (Player player in GameManager.Players)
                        {
                            if ((int)player.PlayerIndex == a)
                            {
                                player.Character = battler;
                            }
                        }
                    }
                }

                // Add the level's spawn points to the candidate list
                List<Vector3> spawnPoints = new List<Vector3>();

                // Characters take distinct random spawn points, each removed after use and 100
                // units above its marker. Once the points run out, the remaining characters stay
                // where they were created.
                for (int a = 0; a < scene.Level.SpawnPositions.Count; a++)
                {
                    spawnPoints.Add(scene.Level.SpawnPositions[a].Position);
                }

                // Put characters into spawn position
                for (int a = 0; a < scene.Characters.Count && spawnPoints.Count > 0; a++)
                {
                    int index = Data.Random(spawnPoints.Count);
                    scene.Characters[a].Position = spawnPoints[index] + Vector3.Up * 100f;
                    spawnPoints.RemoveAt(index);
                }

                // StartMode resets MasterAttackPower to 1, so the match's value is set after it: 3
                // in respawning matches and 1 in Survival.
                GameSession.StartMode(GameMode.Battle);

                if (isRespawningMatch)
                {
                    GameMechanics.MasterAttackPower = 3f;
                }
                else
                {
                    GameMechanics.MasterAttackPower = 1f;
                }

                GameScene.UpdateScene(scene);
                // Everyone starts fully disabled for the get-ready phase, and
                // UpdateBattlePresentation lifts this in two stages.
                GameScene.SetAllCharacterDisabilities(GameScene.DisabilityType.Disabled);
                GameSession.presentationStep = 0;
                CastBattleStartSignal();

                GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.Normal);
                Program.Game.ResetElapsedTime();
            }

            /// <summary>
            /// This communicates a character's death to the match mode manager.
            /// </summary>
            /// <param name="sender">The character.</param>
            private static void MatchDeathEvent(Character sender)
            {
                // The ending check runs first. In Survival, a death that leaves one survivor ends
                // the match, and the State check then suppresses the "is Out" notice.
                CheckMatchEnding();

                if (!isRespawningMatch)
                {
                    if (GameSession.State == SessionState.Ended) return;

                    CastDeath(sender);
                }

                // In Conquest, when the attacker is not one of the victim's servants, the victim
                // joins the attacker's team. If the victim was a king, the attacker becomes king
                // of its own team, and the victim's servants (found before the change) follow the
                // attacker. Example: P1, serving P2, kills king P0, who leads P3. P0 joins team 2,
                // P1 becomes king of team 1 and P3 moves to team 1.
                if (GameSettings.MatchRules.Mode == MatchMode.Conquest)
                {
                    Character attacker = sender.DamageManager.GetLatestCharacterAttacker();
                    bool isKing = sender.MatchInfo.TeamID == sender.MatchInfo.PlayerID;
                    bool hasServants = GetHasServants(sender);

                    if (attacker != null)
                    {
                        bool isFellowKiller = attacker.MatchInfo.TeamID == sender.MatchInfo.PlayerID;

                        if (isFellowKiller)
                        {
                            foreach (Character gent in participants.Values)
                            {
                                if (gent.MatchInfo.TeamID == sender.MatchInfo.PlayerID)
                                {
                                    gent.MatchInfo.TeamID = attacker.MatchInfo.TeamID;
                                }
                            }
                        }

                        if (!isFellowKiller)
                        {
                            sender.MatchInfo.TeamID = attacker.MatchInfo.TeamID;
                            if (isKing)
                            {
                                attacker.MatchInfo.TeamID = attacker.MatchInfo.PlayerID;

                                if (hasServants)
                                {
                                    foreach (Character gent in participants.Values)
                                    {
                                        if (gent != sender && gent.MatchInfo.TeamID == sender.MatchInfo.PlayerID)
                                        {
                                            gent.MatchInfo.TeamID = attacker.MatchInfo.PlayerID;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            public static void RespawnCharacter(Vulpine.Character.Character ent,
                List<SpawnPosition> spawnPoints)
            {
                // Revives the character at a random spawn point, raised by its collision radius.
                // It clears velocity and roll and resets the collision pack to unplaced, then
                // clears the latest attacker and the camera override. Unlike the match start,
                // points can repeat here.
                GameScene.ReviveCharacter(ent);

                // respawn
                int spawnIndex = Vulpine.Data.Random(spawnPoints.Count);
                ent.Position = spawnPoints[spawnIndex].Position + Vector3.Up * ent.CollidePack.eRadius.Y;

                //reset momentum and such
                ent.Velocity = Vector3.Zero;
                ent.Roll = 0f;

                // reset fall through plantforms
                ent.CollidePack.IsPlaced = false;
                ent.CollidePack.Reset();

                ent.DamageManager.LatestAttacker = null;
                GameCamera.CustomCameraTarget = null;
            }

            /// <summary>
            /// Whether Conquest is in checkmate. Only changes to it are announced, once per change.
            /// </summary>
            private static bool inCheckmate = false;

            /// <summary>
            /// This is the update behavior for the battle mode gameplay.
            /// </summary>
            public static void Update()
            {
                if (GameSession.state == SessionState.MidSession)
                {
                    // press A to change views
                    if (GameManager.Player.Character.Control.A.Pressed &&
                        GameManager.Player.Character.IsDead &&
                        GameSettings.MatchRules.Mode == MatchMode.BattleRoyal)
                    {
                        ChangeView();
                    }

                    // check ending
                    CheckMatchEnding();

                    // A dead character starts fading 2.7 s after death, with alpha (3 − deadTime)
                    // / 0.5 clamped to 0–1, so 2.8 s gives 0.4. It respawns after 3 s. The cleanup
                    // loop at the end of Update adds 0.03 to the alpha in the same update.
                    if (isRespawningMatch)
                    {
                        foreach (Character ent in participants.Values)
                        {
                            if (ent.IsDead)
                            {
                                float deadTime = Data.ElapsedSeconds(ent.Log.DeathTimeStamp);
                                if (deadTime > 3f - 0.3f)
                                {
                                    ent.MasterAlpha = MathHelper.Clamp((3f - deadTime) / 0.5f, 0f, 1f);
                                    if (deadTime > 3f)
                                    {
                                        RespawnCharacter(ent, GameScene.Scenes[0].Level.SpawnPositions);
                                    }
                                }
                            }
                        }
                    }
                }

                // This counts kings that have servants (kingCount) and all kings (kingMinCount),
                // and stops once a second king with servants appears. Checkmate holds when exactly
                // one king has servants and there are fewer than 3 kings. With P0 leading P1 and
                // P2 and P3 alone, the counts are 1 and 2, so P0 "has Checkmate".
                if (MatchRules.Mode == MatchMode.Conquest)
                {
                    int kingCount = 0;
                    int kingMinCount = 0;
                    Character activeKing = null;

                    foreach (Character host in participants.Values)
                    {
                        if (GetIsKing(host))
                        {
                            if (GetHasServants(host))
                            {
                                kingCount++;
                                activeKing = host;
                            }
                            kingMinCount++;
                        }

                        if (kingCount > 1)
                            break;
                    }

                    bool newStatus = kingCount == 1 && kingMinCount < 3;
                    if (newStatus != inCheckmate)
                    {
                        inCheckmate = newStatus;

                        if (inCheckmate)
                        {
                            CastInfo(activeKing, "has Checkmate");
                        }
                        else
                        {
                            CastInfo(null, "King is out of Check", ColorSet.Normal);
                        }
                    }
                }

                // During checkmate, any participant whose DamageManager reports HitCommanded
                // without WasLastAttackBlocked dies outright, provided its latest attacker leads
                // servants.
                if (inCheckmate)
                {
                    foreach (Character king in participants.Values)
                    {
                        if (king.DamageManager.HitCommanded && !king.DamageManager.WasLastAttackBlocked)
                        {
                            Character attacker = king.DamageManager.GetLatestCharacterAttacker();
                            if (attacker != null && GetHasServants(attacker))
                            {
                                king.IsDead = true;
                            }
                        }
                    }
                }

                // character cleanup
                foreach (Character ent in participants.Values)
                {
                    // Brings faded characters back to full alpha at 0.03 per update, so a
                    // respawned character at 0.1 needs 30 updates.
                    if (ent.MasterAlpha < 1f)
                    {
                        ent.MasterAlpha = MathHelper.Clamp(ent.MasterAlpha + 0.03f, 0f, 1f);
                    }
                }

                UpdateBattlePresentation();
            }

            private static List<Character> GetLiveCharacters()
            {
                // Returns the participants not marked dead, in key order; it is empty when
                // everyone is dead.
                List<Character> liveCharacters = new List<Character>(participants.Count);

                foreach (Character character in participants.Values)
                {
                    if (!character.IsDead)
                    {
                        liveCharacters.Add(character);
                    }
                }

                return liveCharacters;
            }

            /// <summary>
            /// This determines whether an object is a king in conquest mode.
            /// </summary>
            /// <param name="ent">The character to evaluate.</param>
            /// <returns>The character is a king.</returns>
            public static bool GetIsKing(Character ent)
            {
                // A king is a character that leads its own team, which is how every Conquest
                // entrant starts.
                return ent.MatchInfo.TeamID == ent.MatchInfo.PlayerID;
            }

            /// <summary>
            /// This checks whether the session's time limit has been reached and evaluates the result.
            /// </summary>
            private static void CheckMatchEnding()
            {
                // When a timed match reaches MatchEndTimeStamp, the winner depends on the mode.
                // Conquest picks the unique king with the most servants, team battles the best
                // team, and other modes the best player; a tie at the top gives a draw. Update
                // calls this only in MidSession, which EngageBattle sets together with the end
                // stamp. The mode checks below still run in the same call.
                if (isTimed && Data.GetTime() >= MatchEndTimeStamp)
                {
                    if (MatchRules.Mode == MatchMode.Conquest)
                    {
                        Character king = GetLeadingKing();

                        if (king == null)
                        {
                            EndBattleDraw(); // no winners
                        }
                        else
                        {
                            EndBattle(king); // king is most powerful
                        }
                    }
                    else if (GameSettings.MatchRules.IsTeamBattle)
                    {
                        int? winner = GetBestTeam();

                        if (winner == null)
                        {
                            EndBattleDraw(); // no winners
                        }
                        else
                        {
                            EndBattle(winner.Value); // strongest team wins
                        }
                    }
                    else
                    {
                        Character solo = GetBestPlayer();

                        if (solo == null)
                        {
                            EndBattleDraw(); // no winners
                        }
                        else
                        {
                            EndBattle(solo);
                        }
                    }
                }

                // Conquest ends once every participant shares one TeamID. The entry keyed 0,
                // entrant 0, supplies the reference team. If some participant leads that team, the
                // king wins in its own colour; otherwise the win goes to the team's name.
                if (MatchRules.Mode == MatchMode.Conquest)
                {
                    bool allOnOneTeam = true;
                    int teamID = participants[0].MatchInfo.TeamID;

                    foreach (Character ent in participants.Values)
                    {
                        if (ent.MatchInfo.TeamID != teamID)
                        {
                            allOnOneTeam = false;
                            break;
                        }
                    }

                    if (allOnOneTeam)
                    {
                        Character king = null;

                        foreach (Character ent in participants.Values)
                        {
                            if (ent.MatchInfo.TeamID == ent.MatchInfo.PlayerID)
                            {
                                king = ent;
                            }
                        }

                        if (king == null)
                        {
                            EndBattle(teamID);
                        }
                        else
                        {
                            EndBattle(king, GetPlayerColor(king, false));
                        }
                    }
                }

                // In Survival, nobody alive is a draw. Otherwise the last live team wins in team
                // battles, and the last live character wins in free-for-all.
                if (MatchRules.Mode == MatchMode.Survival)
                {
                    List<Character> liveMembers = GetLiveCharacters();

                    if (liveMembers.Count == 0)
                    {
                        EndBattleDraw();
                    }
                    else
                    {
                        if (GameSettings.MatchRules.IsTeamBattle)
                        {
                            List<int> liveTeams = GetLiveTeams();

                            if (liveTeams.Count == 1)
                            {
                                EndBattle(liveTeams[0]);
                            }
                        }
                        else
                        {
                            if (liveMembers.Count == 1)
                            {
                                EndBattle(liveMembers[0]);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// This determines whether one number is larger than another.
            /// </summary>
            /// <param name="valueA">The base number.</param>
            /// <param name="valueB">The number to evaluate against the base.</param>
            /// <returns>If B is larger than A.</returns>
            private static bool? IsBetter(float valueA, float valueB)
            {
                // Returns null on a tie and otherwise whether B beats A, so (3, 5) gives true and
                // (5, 3) false. The float comparison is exact.
                if (valueA == valueB)
                {
                    return null;
                }

                return valueB > valueA;
            }

            /// <summary>
            /// Compare returns -1 when b is better, so List.Sort orders from worst to best and the
            /// leader ends up last. GetBestPlayer reads it from there.
            /// </summary>
            private class PlayerScoreComparer : IComparer<Character>
            {
                /// <summary>
                /// This compares the member stats between two objects.
                /// </summary>
                /// <param name="a">The base object.</param>
                /// <param name="b">The object to evaluate agains the base.</param>
                /// <returns>B is a better object than A.</returns>
                public int Compare(Character a, Character b)
                {
                    bool? better = GetBetterStats(a, b);

                    if (!better.HasValue)
                    {
                        // On equal stats, the higher PlayerID sorts first, so the lower id ends up
                        // nearer the end: tied P1 and P3 sort as P3, then P1.
                        better = IsBetter(a.MatchInfo.PlayerID, b.MatchInfo.PlayerID);

                        better = !better;
                    }

                    if (!better.HasValue)
                    {
                        return 0;
                    }

                    return better.Value ? -1 : 1;
                }

                /// <summary>
                /// This gets the stat value of a member in a battle based on the match mode.
                /// </summary>
                /// <param name="a">The value holder.</param>
                /// <param name="b">The character to evaluate.</param>
                /// <returns>B is a better object than A.</returns>
                public static bool? GetBetterStats(Character a, Character b)
                {
                    // BattleRoyal ranks by FallKoScore. Survival ranks two dead characters by
                    // later death, and otherwise by HpPercent, then SpPercent. Any other mode
                    // gives null, which leaves only the PlayerID tie-break.
                    bool? better = null;

                    if (GameSettings.MatchRules.Mode == MatchMode.BattleRoyal)
                    {
                        better = IsBetter(a.Log.FallKoScore, b.Log.FallKoScore);
                    }
                    else if (GameSettings.MatchRules.Mode == MatchMode.Survival)
                    {
                        if (a.IsDead && b.IsDead)
                        {
                            better = IsBetter(a.Log.DeathTimeStamp, b.Log.DeathTimeStamp);
                        }
                        else
                        {
                            better = IsBetter(a.Status.HpPercent, b.Status.HpPercent);
                            if (!better.HasValue)
                            {
                                better = IsBetter(a.Status.SpPercent, b.Status.SpPercent);
                            }
                        }
                    }

                    return better;
                }
            }

            public class TeamStats
            {
                /// <summary>
                /// GetTeamRanking fills these fields. HealthPercent is the sum of the members'
                /// HpPercent values, and TeamHealthPercent relates that sum to MemberCount through
                /// Data.Percentage.
                /// </summary>
                public int Id;
                public int MemberCount;
                public int AliveCount;
                public int Score;
                public float HealthPercent;
                public float AlivePercent
                {
                    get
                    {
                        return Data.Percentage(AliveCount, MemberCount);
                    }
                }
                public float TeamHealthPercent
                {
                    get
                    {
                        return Data.Percentage(HealthPercent, MemberCount);
                    }
                }

                public TeamStats(int id)
                {
                    Id = id;
                }
            }

            private class TeamScoreComparer : IComparer<TeamStats>
            {
                /// <summary>
                /// Uses the same worst-to-best convention as PlayerScoreComparer. BattleRoyal
                /// compares summed scores, and Survival compares AlivePercent, then
                /// TeamHealthPercent. Other modes always give 0.
                /// </summary>
                public int Compare(TeamStats a, TeamStats b)
                {
                    bool? better = null;

                    if (GameSettings.MatchRules.Mode == MatchMode.BattleRoyal)
                    {
                        better = IsBetter(a.Score, b.Score);
                    }
                    else if (GameSettings.MatchRules.Mode == MatchMode.Survival)
                    {
                        better = IsBetter(a.AlivePercent, b.AlivePercent);
                        if (!better.HasValue)
                        {
                            better = IsBetter(a.TeamHealthPercent, b.TeamHealthPercent);
                        }
                    }

                    if (!better.HasValue)
                    {
                        return 0;
                    }

                    return better.Value ? -1 : 1;
                }
            }

            /// <summary>
            /// This gets the king with the most servants in conquest mode, or null on a tie.
            /// </summary>
            public static Character GetLeadingKing()
            {
                // Keeps a unique maximum: a higher count takes the lead, and a count equal to the
                // best so far clears it. Counts 2, 0 give the first character; 2, 2 give null; 2,
                // 2, 3 give the third. When every count is 0, the first entry already ties the
                // starting 0, so null is returned.
                Character king = null;
                int maxServants = 0;

                foreach (Character ent in participants.Values)
                {
                    int count = GetServantCount(ent);
                    if (count == maxServants)
                    {
                        king = null;
                    }
                    else if (count > maxServants)
                    {
                        maxServants = count;
                        king = ent;
                    }
                }

                return king;
            }

            /// <summary>
            /// This lists characters by performance / points.
            /// </summary>
            /// <returns>A list of players in order of first to last place.</returns>
            public static List<Character> GetPlayerRanking()
            {
                // Copies the participants and sorts them with PlayerScoreComparer, so the list
                // runs from worst to best.
                List<Character> ranking = new List<Character>(participants.Values);

                // top-down order
                ranking.Sort(new PlayerScoreComparer());

                return ranking;
            }

            /// <summary>
            /// This lists team statistics in order of performanc/points.
            /// </summary>
            /// <returns>A list of team statistics in order of first to last place.</returns>
            public static List<TeamStats> GetTeamRanking()
            {
                // Groups participants by TeamID, adding up alive count, HpPercent, member count
                // and FallKoScore for each team. It then sorts the teams from worst to best with
                // TeamScoreComparer.
                SortedList<int, TeamStats> teamStats = new SortedList<int, TeamStats>();

                foreach (Character ent in participants.Values)
                {
                    int teamId = ent.MatchInfo.TeamID;

                    if (!teamStats.ContainsKey(teamId))
                    {
                        teamStats.Add(teamId, new TeamStats(teamId));
                    }

                    if (!ent.IsDead)
                    {
                        teamStats[teamId].AliveCount++;
                    }
                    teamStats[teamId].HealthPercent += ent.Status.HpPercent;
                    teamStats[teamId].MemberCount++;
                    teamStats[teamId].Score += ent.Log.FallKoScore;
                }

                List<TeamStats> ranking = new List<TeamStats>(teamStats.Values);
                ranking.Sort(new TeamScoreComparer());

                return ranking;
            }

            /// <summary>
            /// This determines whether a Character has members other than itself in the same team.
            /// </summary>
            /// <param name="ent">The character to analysis.</param>
            /// <returns>There are other members with similar teams.</returns>
            public static bool GetHasServants(Character ent)
            {
                // A servant is any other participant whose TeamID equals this character's
                // PlayerID. This check stops at the first one found.
                foreach (Character gent in participants.Values)
                {
                    if (gent != ent && gent.MatchInfo.TeamID == ent.MatchInfo.PlayerID)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// This counts the amount of members other than the character sharing its team.
            /// </summary>
            /// <param name="ent">The character to analyze.</param>
            /// <returns>The amount is the character's team members other itself.</returns>
            public static int GetServantCount(Character ent)
            {
                // Counts the same servants as GetHasServants, giving 0 when there are none.
                int count = 0;

                foreach (Character gent in participants.Values)
                {
                    if (gent != ent && gent.MatchInfo.TeamID == ent.MatchInfo.PlayerID)
                    {
                        count++;
                    }
                }

                return count;
            }

            private static Character GetBestPlayer()
            {
                // Reads the last two entries of the worst-to-best ranking. A single participant
                // wins alone, and none gives null. If the top two tie on GetBetterStats, the
                // result is null, which becomes a draw; the PlayerID tie-break is not used here.
                List<Character> ranking = GetPlayerRanking();

                switch (ranking.Count)
                {
                    case 0:
                        return null;

                    case 1:
                        return ranking[ranking.Count - 1];

                    default:
                        Character character = ranking[ranking.Count - 1];
                        bool? better = PlayerScoreComparer.GetBetterStats(ranking[ranking.Count - 2], character);

                        if (better == null)
                        {
                            return null;
                        }

                        return character;
                }
            }

            private static int? GetBestTeam()
            {
                // The last team is the leader, and an exact tie with the runner-up under
                // TeamScoreComparer gives null. BattleRoyal team scores 4, 7, 7 leave a tie at the
                // top, so the match is a draw.
                List<TeamStats> ranking = GetTeamRanking();

                if (ranking.Count == 0)
                    return null;

                // Man, this works bottom-up
                TeamStats team = ranking[ranking.Count - 1];

                if (ranking.Count == 1)
                {
                    return team.Id;
                }

                int result = new TeamScoreComparer().Compare(ranking[ranking.Count - 2], team);
                if (result == 0)
                {
                    return null;
                }

                return team.Id;
            }

            private static List<int> GetLiveTeams()
            {
                // Collects the distinct TeamIDs of live participants in key order and stops after
                // finding two. CheckMatchEnding only tests whether exactly one remains.
                List<int> teamIds = new List<int>(4);

                for (int a = 0; a < participants.Values.Count && teamIds.Count < 2; a++)
                {
                    if (!participants.Values[a].IsDead)
                    {
                        int teamId = participants.Values[a].MatchInfo.TeamID;
                        if (!teamIds.Contains(teamId))
                        {
                            teamIds.Add(teamId);
                        }
                    }
                }

                return teamIds;
            }

            private static bool GetIsTeamEliminated(int teamID)
            {
                // True when no live participant has this TeamID, including a team id nobody has.
                for (int a = 0; a < participants.Values.Count; a++)
                {
                    if (!participants.Values[a].IsDead && participants.Values[a].MatchInfo.TeamID == teamID)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// The color of a character specialized to the gameplay context.
            /// </summary>
            /// <param name="ent">The character to analyze.</param>
            /// <param name="noteBot">Attach a dormant indicator to the returned value.</param>
            /// <returns>A color scheme object.</returns>
            public static ColorSet GetPlayerColor(Character ent, bool noteBot)
            {
                // In team battles the team colour replaces the character's own Color1.
                var color = ent.Color1;

                if (GameSettings.MatchRules.IsTeamBattle)
                {
                    color = MatchRules.GetTeamColor(ent.MatchInfo.TeamID);
                }

                return color;
            }

            /// <summary>
            /// This is a helper method for a character's type indicator.
            /// </summary>
            /// <param name="playerID">The player ID of the character to analyze.</param>
            /// <returns>The letter representation.</returns>
            public static string GetPlayerTypeString(int playerID)
            {
                // Looks the character up by participants key, which equals the entrant index and
                // PlayerID.
                return GetPlayerTypeString(participants[(short)playerID]);
            }

            /// <summary>
            /// This is a helper method for a character's type indicator.
            /// </summary>
            /// <param name="ent">The character to analyze.</param>
            /// <returns>The letter representation.</returns>
            public static string GetPlayerTypeString(Character ent)
            {
                // The letter comes from the match rules' entrant at this PlayerID: "C" for a bot
                // and "P" for a human.
                if (!GameSettings.MatchRules.Entrants[ent.MatchInfo.PlayerID].IsBot)
                {
                    return "P";
                }
                else
                {
                    return "C";
                }
            }

            private static void EndBattleDraw()
            {
                // A draw is shown in gray with the text "Draw".
                EndBattle("Draw", ColorSet.Gray);
            }

            private static void EndBattle(int teamID)
            {
                // A team win shows the rules' name and colour for that team id.
                EndBattle(GameSettings.MatchRules.GetTeamName(teamID), GameSettings.MatchRules.GetTeamColor(teamID));
            }

            private static void EndBattle(Character winner)
            {
                // A single winner is shown in the character's own Color1.
                EndBattle(winner, winner.Color1);
            }

            /// <summary>
            /// This sets the session to the ending phase if a valid winner is specified.
            /// </summary>
            /// <param name="winner">The winning character or null if it's a draw.</param>
            private static void EndBattle(Character winner, ColorSet winColor)
            {
                // Focuses the camera on the winner. The line reads type letter, number and name,
                // so a human at PlayerID 0 named Felix gives "P1 - Felix".
                GameCamera.CustomCameraTarget = winner;

                string type = GetPlayerTypeString(winner);
                string playerInfo = string.Format("{0}{1} - {2}",
                    type, (winner.MatchInfo.PlayerID + 1), winner.Name);

                EndBattle(playerInfo, winColor);
            }

            private static void ChangeView()
            {
                // Moves the spectator camera to the next character after the current camera
                // target, or after the player's own character. It scans to the end of the list and
                // then once more from the start. In team battles, while the player's team still
                // has someone alive, only teammates are offered. A character qualifies if alive,
                // or if it is the player's own character and did not die by falling. If nothing
                // qualifies, the target stays as it was.
                Character player = GameManager.Player.Character;
                int characterIndex = GameManager.Player.Scene.Characters.IndexOf(player);

                int index = characterIndex;
                bool isTeamEliminated = GetIsTeamEliminated(player.MatchInfo.TeamID);

                if (GameCamera.CustomCameraTarget != null)
                {
                    index = GameManager.Player.Scene.Characters.IndexOf(GameCamera.CustomCameraTarget);
                }

                int ptr = index + 1;
                for (int a = 0; a < 2; a++)
                {
                    for (; ptr < GameManager.Player.Scene.Characters.Count; ptr++)
                    {
                        Character ent = GameManager.Player.Scene.Characters[ptr];
                        if (!(
                            GameSettings.MatchRules.IsTeamBattle &&
                            player.MatchInfo.TeamID != ent.MatchInfo.TeamID &&
                            !isTeamEliminated
                            ))
                        {
                            if (!ent.IsDead || (ptr == characterIndex && ent.Log.DeathType != DeathType.Fall))
                            {
                                GameCamera.CustomCameraTarget = ent;
                                return;
                            }
                        }
                    }

                    ptr = 0;
                }
            }

            /// <summary>
            /// Battle's meaning of the shared step counter: get ready, the FIGHT signal, play, the
            /// winner display, and the exit.
            /// </summary>
            private enum BattleStep
            {
                GetReady = 0,
                Fight = 1,
                Play = 2,
                Winner = 3,
                End = 4,
            }

            private static BattleStep PresentationStep { get { return (BattleStep)presentationStep; } }
            /// <summary>
            /// Reads GameSettings.MatchRules on every access, so it always reflects the rules
            /// StartBattleMode stored.
            /// </summary>
            private static MatchRules MatchRules { get { return GameSettings.MatchRules; } }

            /// <summary>
            /// This updates the HUD's presentation state.
            /// </summary>
            public static void UpdateBattlePresentation()
            {
                // After 3000 ms since modeStartTime, characters move from Disabled to NoFight and
                // FIGHT! shows. After 4000 ms, EngageBattle gives full control and starts the
                // match clock. EndBattle sets Winner, which becomes End 3000 ms later, and
                // ExitBattleMode then runs on this and each later call while the step stays End.
                if (PresentationStep == BattleStep.GetReady &&
                    Data.ElapsedTime(modeStartTime) > BattleReadyDuration)
                {
                    // disable controls
                    GameScene.SetAllCharacterDisabilities(GameScene.DisabilityType.NoFight);
                    CastFightSignal();
                    presentationStep = (int)BattleStep.Fight;
                }

                if (PresentationStep == BattleStep.Fight &&
                    Data.ElapsedTime(modeStartTime) > BattleReadyDuration + FightSignalDuration)
                {
                    // enable controls
                    EngageBattle();
                    presentationStep = (int)BattleStep.Play;
                }

                if (PresentationStep == BattleStep.Winner && Data.GetTime() > presentationEventTimeStamp)
                {
                    presentationStep = (int)BattleStep.End;
                }

                if (PresentationStep == BattleStep.End)
                {
                    ExitBattleMode();
                }
            }

            private static void ExitBattleMode()
            {
                // Before leaving, every Conquest entrant is made king of its own team again.
                // Online play returns to the room, and offline play opens the in-game awards menu.
                if (PresentationStep == BattleStep.End)
                {
                    foreach (Character entrant in participants.Values)
                    {
                        if (MatchRules.Mode == MatchMode.Conquest)
                        {
                            entrant.MatchInfo.TeamID = entrant.MatchInfo.PlayerID;
                        }
                    }

                    if (GameNetwork.IsOnline)
                    {
                        GameNetwork.ReturnToRoom(true);
                    }
                    else
                    {
                        GameMenu.StartMenu(MenuType.AwardsMenu, FadeSpeed.Instant, MenuStyle.InGame);
                    }
                }
            }

            /// <summary>
            /// This updates the HUD's presentation to reflect the engaged mode of gameplay.
            /// </summary>
            private static void EngageBattle()
            {
                // Starts the match clock, so timed matches end 120000 ms from now. MidSession
                // enables respawns, view changes and ending checks in Battle.Update, and every
                // character regains full control.
                MatchStartTimeStamp = Data.GetTime();
                MatchEndTimeStamp = Data.GetTime() + MatchTimeLimit;

                state = SessionState.MidSession;
                GameScene.SetAllCharacterDisabilities(GameScene.DisabilityType.None);
            }

            /// <summary>
            /// This updates the HUD's presentation to display the given winner.
            /// </summary>
            /// <param name="winner">The 'winner' of the round.</param>
            private static void EndBattle(string winner, ColorSet color)
            {
                // Every ending path finishes here. The end stamp becomes now, the state becomes
                // Ended, and the winner display holds for 3000 ms before the step moves to End.
                // Characters are disabled, their logs marked stopped, and the music stops.
                MatchEndTimeStamp = Data.GetTime();
                state = SessionState.Ended;

                presentationEventTimeStamp = Data.GetTime() + BattleReadyDuration;

                CastWinner(winner, color);

                presentationStep = (int)BattleStep.Winner;

                GameScene.SetAllCharacterDisabilities(GameScene.DisabilityType.Disabled);

                foreach (Character host in participants.Values)
                {
                    host.Log.IsStopped = true;
                }

                GameSound.StopMusic(true);
            }

            private static void CastBattleStartSignal()
            {
                // Shows the match type in red between dashes, with its description below, centred
                // on the screen's middle for the 3000 ms get-ready phase.
                float screenCenter = GameManager.GetScreenWidth() / 2f;

                SpecialText matchType = new SpecialText(
                    new Text(TextFont.FelixFont, string.Format("- {0} -", MatchRules.GetMatchTypeName()),
                    1f, new Vector2(screenCenter, 648), Vector2.UnitX / 2f, ColorSet.Red), BattleReadyDuration);

                SpecialText matchDescription = new SpecialText(
                    new Text(TextFont.FelixFont, MatchRules.GetMatchDescription(),
                    1f, new Vector2(screenCenter, 628), Vector2.UnitX / 2f, ColorSet.Normal), BattleReadyDuration);

                GamePresentation.TextItems.Add(matchType);
                GamePresentation.TextItems.Add(matchDescription);
            }

            private static void CastFightSignal()
            {
                // Shows "FIGHT!" in the giant red font at the screen centre for the 1000 ms fight
                // phase.
                float screenCenter = GameManager.GetScreenWidth() / 2f;

                SpecialText text = new SpecialText(
                    new Text(TextFont.GiantFont, "FIGHT!",
                    1f, new Vector2(screenCenter, 384), Vector2.One * .5f, ColorSet.Red), FightSignalDuration);
                GamePresentation.TextItems.Add(text);
            }

            /// <summary>
            /// The label and message currently on screen, kept so the next CastInfo can remove them
            /// and only one notice shows at a time.
            /// </summary>
            private static SpecialText infoCastName;
            private static SpecialText infoCastMessage;

            private static void CastInfo(string label, string info, ColorSet labelColor)
            {
                // Null label or info become empty strings. The pair is centred as one block: on a
                // 1280-wide screen with a 100-wide label and a 200-wide message, the label starts
                // at 640 − 50 − 100 = 490. The message starts at 590, plus a 10 px gap when there
                // is a label, so at 600.
                if (info == null)
                    info = "";
                if (label == null)
                    label = "";

                if (GamePresentation.TextItems.Contains(infoCastName))
                {
                    GamePresentation.TextItems.Remove(infoCastName);
                }
                if (GamePresentation.TextItems.Contains(infoCastMessage))
                {
                    GamePresentation.TextItems.Remove(infoCastMessage);
                }

                infoCastName = new SpecialText(new Text(TextFont.FelixFont, label,
                    1f, Vector2.Zero, Vector2.UnitX, labelColor), BattleReadyDuration);

                infoCastMessage = new SpecialText(new Text(TextFont.FelixFont, info, ColorSet.Normal), BattleReadyDuration);
                infoCastName.Text.Position =
                    new Vector2(GameManager.GetScreenWidth() / 2f - infoCastName.Text.Width / 2f - infoCastMessage.Text.Width / 2f, 10f);
                infoCastMessage.Text.Position =
                    new Vector2(infoCastName.Text.X + infoCastName.Text.Width, 10f);
                if (!string.IsNullOrEmpty(label))
                {
                    infoCastMessage.Text.Position.X += 10f;
                }

                GamePresentation.TextItems.Add(infoCastName);
                GamePresentation.TextItems.Add(infoCastMessage);
            }

            private static void CastInfo(Character ent, string info)
            {
                // Uses the character's name as the label in its match colour.
                CastInfo(ent.Name, info, GetPlayerColor(ent, false));
            }

            private static void CastDeath(Character ent)
            {
                // The label is the type letter plus entrant number, so bot entrant 2 shows "C3".
                // The message is "<name> is Out", with "Player" used when the name is null.
                string username = ent.Name ?? "Player";
                string playerInfo = string.Format("{0}{1}",
                    GetPlayerTypeString(ent), (ent.MatchInfo.PlayerID + 1));
                CastInfo(playerInfo, username + " is Out", GetPlayerColor(ent, false));
            }

            private static void CastWinner(string winner, ColorSet color)
            {
                // Clears every text item, including info and countdown text. It then adds "-
                // Winner -" in the winner's colour with the winner line below, and centres each
                // item as X = centre − width / 2. A 200-wide line on a 1280 screen gets X 540.
                GamePresentation.TextItems.Clear();
                string info = winner ?? " ";
                GamePresentation.TextItems.Add(new Text(TextFont.FelixFont, "- Winner -",
                    new Vector2(0, 598), color));
                GamePresentation.TextItems.Add(new Text(TextFont.FelixFont, info,
                    new Vector2(0, 568), ColorSet.Normal));

                float screenCenter = GameManager.GetScreenWidth() / 2f;

                for (int a = 0; a < GamePresentation.TextItems.Count; a++)
                {
                    GamePresentation.TextItems[a].Text.X = screenCenter - GamePresentation.TextItems[a].Text.Width / 2f;
                }
            }

            #endregion
        }
    }
}
