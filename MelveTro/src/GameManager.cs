/*
 * Hosts the game loop. The constructor picks a back-buffer size and registers gamer services.
 * Initialize loads saved data, sets up the device and projection, loads animations, settings,
 * sound, textures, fonts and scripts, creates the first player and four controllers, then opens
 * the main menu. Each Update reads the keyboard, polls pads, gives control states to characters
 * and AI when offline, syncs the network, then advances either game logic or the menu, pumping the
 * online session before and after. Player lists, controllers, keyboard snapshots and the manual
 * clock are static and shared with the other game classes.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Vulpine;
using Vulpine.Graphics;
using Vulpine.Character;
using Vulpine.Level;
using Vulpine.Input;
using Vulpine.Entity;

namespace MelveTro
{
    public class GameManager : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// The light direction with Y dropped and renormalized, so only its direction in the XZ
        /// plane remains.
        /// </summary>
        public static Vector3 LightDir2D
        {
            get { return Data.Normalize(GameManager.LightDir.X, 0, GameManager.LightDir.Z); }
        }
        public static bool IsPaused
        {
            get { return GameMenu.IsPaused; }
        }

        /// <summary>
        /// Initialize replaces this with the content root directory plus a Content folder before
        /// any loading happens.
        /// </summary>
        public static string FilePath = Debug.IsUsingWindowsFolder ? "C:\\TandemIMG\\" : "Content\\";

        public static Vector3 Gravity = new Vector3(0, -70, 0);
        public static Vector3 LightDir = Data.Normalize(new Vector3(0, -1, -0.5f));
        public static List<SpecialEffect> SpecialEffects = new List<SpecialEffect>(20);

        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return graphics; }
        }
        

        public static string testString = "test";
        public static bool Stalled = false;
        public static bool CameraLocked = true;
        /// <summary>
        /// Index of the player at Players[0], which SetMainPlayer can reassign.
        /// </summary>
        public static PlayerIndex MainPlayerIndex { get { return Player.PlayerIndex; } }
        public static List<Player> Players = new List<Player>();
        public static bool InGame = true;
        public static Vulpine.Input.Controller[] Controllers = new Vulpine.Input.Controller[4];


        /// <summary>
        /// Picks the Controllers slot by the main player's index, so PlayerIndex.One maps to slot
        /// 0.
        /// </summary>
        public static Vulpine.Input.Controller MainGameController { get { return Controllers[(int)Player.PlayerIndex]; } }
        /// <summary>
        /// Reads Players[0], so Players must not be empty whenever this is used; InitializeGame
        /// adds the first entry.
        /// </summary>
        public static Player Player
        {
            get { return Players[0]; }
        }

        /// <summary>
        /// Shared placeholder character assigned to players who join while InGame.
        /// </summary>
        public static Character VoidCharacter = new Character();
                
        #region Input

        public GameManager()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = AppContext.BaseDirectory;

            // Wide-screen adapters get 1280x720 and others 1024x768; SetDevice's ApplyChanges
            // commits the choice.
            if (GraphicsAdapter.DefaultAdapter.IsWideScreen)
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 1024;
                graphics.PreferredBackBufferHeight = 768;
            }

            graphics.PreferMultiSampling = true;
            Components.Add(new GamerServicesComponent(this));

            // A gamer signing out calls GameNetwork.Disconnect.
            SignedInGamer.SignedOut += GameNetwork.Disconnect;
        }

        public Vector2 GetResolution()
        {
            return new Vector2(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
        }

        /// <summary>
        /// Linear search of Players; returns null when no player has the index.
        /// </summary>
        public static Player GetPlayerFromIndex(PlayerIndex index)
        {
            foreach (Player p in Players)
            {
                if (p.PlayerIndex == index)
                    return p;
            }

            return null;
        }
        public static SignedInGamer GetSignedInGamer(PlayerIndex index)
        {
            foreach (SignedInGamer p in Gamer.SignedInGamers)
            {
                if (p.PlayerIndex == index)
                    return p;
            }

            return null;
        }
        public static bool IsPlayerActive(PlayerIndex index)
        {
            return GetPlayerFromIndex(index) != null;
        }
        public static void RemovePlayer(PlayerIndex index)
        {
            Player p = GetPlayerFromIndex(index);
            if (p == null) return;

            Players.Remove(p);
        }
        /// <summary>
        /// An existing player with the index is returned instead of adding a duplicate. A player
        /// added while InGame gets VoidCharacter in place of its fresh Character and has its
        /// interface loaded.
        /// </summary>
        public static Player AddPlayer(PlayerIndex index)
        {
            Player p = GetPlayerFromIndex(index);
            if (p != null) return p;

            p = new Player(new Character(), index);
            Players.Add(p);

            if (InGame)
            {
                p.Character = VoidCharacter;
                GameInterface.LoadInterface(p);
            }

            return p;
        }
        /// <summary>
        /// Gives the main player the requested index; a player that already held it takes the main
        /// player's old index. For example, with the main player on One and another on Two,
        /// SetMainPlayer(Two) leaves the main player on Two and the other on One.
        /// </summary>
        public static void SetMainPlayer(PlayerIndex index)
        {
            if (index == Player.PlayerIndex) return;

            Player player1 = Player;
            Player player2 = GetPlayerFromIndex(index);

            if (player2 == null)
            {
                player1.PlayerIndex = index;
            }
            else
            {
                player2.PlayerIndex = player1.PlayerIndex;
                player1.PlayerIndex = index;
            }
        }

        #endregion

        #region Graphics

        public static Matrix GetProjection()
        {
            float fov;
            return GetProjection(out fov);
        }
        /// <summary>
        /// Uses a fixed 20 degree field of view, an aspect ratio from the preferred back-buffer
        /// size, a near plane of 500 and a far plane of 1000000.
        /// </summary>
        public static Matrix GetProjection(out float fov)
        {
            Vector2 res = Program.Game.GetResolution();
            float width = res.X;
            float height = res.Y;

            fov = MathHelper.ToRadians(20);

            return Matrix.CreatePerspectiveFieldOfView(fov, width / height, 500, 1000000f);
        }
        public static void SetProjection()
        {
            // View and world matrices are reset to identity along with the new projection.
            Vulpine.Graphics.Render.SetProjection(GetProjection());
            Vulpine.Graphics.Render.SetView(Matrix.Identity);
            Vulpine.Graphics.Render.SetMatrix(Matrix.Identity);
        }

        public IServiceProvider Service
        {
            get { return Content.ServiceProvider; }
        }

        /// <summary>
        /// Width of a virtual screen 768 units tall at the viewport's aspect ratio: 1024 at 4:3,
        /// and about 1365 at 16:9.
        /// </summary>
        public static float GetScreenWidth()
        {
            return 768 * Render.Device.Viewport.AspectRatio;
        }

        /// <summary>
        /// Runs from Initialize, where graphics.GraphicsDevice already exists. ApplyChanges commits
        /// the formats, vsync and the fullscreen setting (fullscreen unless debug is enabled)
        /// before Render is initialized with the device.
        /// </summary>
        private void SetDevice()
        {
            device = graphics.GraphicsDevice;

            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            graphics.IsFullScreen = !Debug.IsDebugEnabled;
            graphics.SynchronizeWithVerticalRetrace = true;
            IsFixedTimeStep = true;

            graphics.ApplyChanges();

            Render.Initialize(device);
            Render.InitiateManager();

            Debug.ForegroundBatch = new SpriteBatch(GraphicsDevice);
            SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Saved data loads before the device is set up. The device and projection are ready before
        /// animations load and before InitializeGame loads textures and fonts. Debug.ExLoadTime
        /// measures everything up to base.Initialize.
        /// </summary>
        protected override void Initialize()
        {            
            int timeCheck = Data.GetRealTime();

            FilePath = Program.Game.Content.RootDirectory + "/Content/";

            GameData.LoadSavedData(FilePath);

            SetDevice();
            SetProjection();
            
            GameCamera.Camera.Z = 800;

            Main.LoadAnimations(FilePath);

            GameSettings.InitializeSettings();            

            GameSound.Initialize();
            
            InitializeGame();
                        
            Debug.ExLoadTime = Data.ElapsedRealTime(timeCheck);

            IsFixedTimeStep = true;

            base.Initialize();
        }

        public static void ResetTargetElapsedTime()
        {
            // For example, 60 gives about 16.67 ms per frame.
            Program.Game.TargetElapsedTime = TimeSpan.FromMilliseconds(1000.0 / targetFrameRate);
        }

        private void InitializeGame()
        {
            // Manual time lets UpdateGame advance Data.ManualTime itself by a fixed step.
            Data.IsManualTimeEnabled = true;

            Main.LoadTextures(FilePath);
            Main.LoadCollections(FilePath);

            Debug.CheckUpdatedCode();

            TextFont.LoadFonts();
            TextFont.FelixFont = Content.Load<SpriteFont>("Content\\Font\\FelixFont");

            // The first player and all four controllers are created before the main menu starts,
            // because Player and MainGameController index into them.
            Player player = new Player(new Character(), PlayerIndex.One);
            Players.Add(player);

            for (int i =0 ; i < Controllers.Length; i++)
            {
                Controllers[i] = new Vulpine.Input.Controller();
            }

            Script.LoadScript();

            GameMenu.StartMenu(MenuType.MainMenu, FadeSpeed.Instant);

            if (Debug.IsDebugEnabled) 
            {
                Debug.StartDebugScenario();
            }
        }        
            
        /// <summary>
        /// Scales every polygon vertex and every spawn, character and weapon position by the
        /// factor, and refreshes polygon bounds and layer vertices. The level bound is refreshed
        /// last so it reflects the scaled geometry. The ref local edits the element stored in the
        /// array directly.
        /// </summary>
        public static void ScaleAndBoundLevel(Level level, float scale)
        {
            foreach (LevelPolygon po in level.Polygons)
            {
                for (int i = 0; i < po.Vertices.Length; i++) 
                {
                    ref Vertex vert = ref po.Vertices[i];
                    vert.Position *= scale;
                }

                po.UpdateBound();
            }
            foreach (LevelPosition pos in level.SpawnPositions)
            {
                pos.Position *= scale;
            }
            foreach (LevelPosition pos in level.CharacterPositions)
            {
                pos.Position *= scale;
            }
            foreach (LevelPosition pos in level.WeaponPositions)
            {
                pos.Position *= scale;
            }
            foreach (LevelPolygonLayer layer in level.PolygonLayers)
            {
                layer.UpdateVertices(true, false);
            }

            level.RefreshBound();
        }

        #endregion

        #region Loading / Unloading / Updating

        protected override void LoadContent()
        {

        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Counts Draw calls. Once a second or more of real time has built up, it publishes the
        /// count to FrameRate and restarts from zero, dropping any time past the second.
        /// </summary>
        protected void UpdateFPS(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedRealTime.TotalSeconds;

            total += elapsed;
            fps++;

            if (total >= 1)
            {
                FrameRate = fps;
                fps = 0;
                total = 0;
            }
        }

        private void UpdateInputAndNetwork()
        {
            //Elements
            //Update the controller input
            //Update Enemy Intelligence
            //Update Online network

            bool isSplitControl = Debug.SeperateControls && InGame && Players.Count < 2 && GamePad.GetCapabilities(PlayerIndex.One).IsConnected;

            //Update the controllers
            for (int i = 0; i < Controllers.Length; i++)
            {
                // Every pad slot is polled each frame. Split control applies when debug separate
                // controls is on, the game is running, there are fewer than two players and pad
                // One is connected; in that case the keyboard is not merged into slot 0.
                Controllers[i].State = Vulpine.Input.Controller.GetControlState((PlayerIndex)i);
            }

            if (!Guide.IsVisible && !isSplitControl)
            {
                // Keyboard input, using the newState snapshot from UpdateInput, is folded into
                // controller 0's state except while the guide is shown.
                Controllers[0].State = Vulpine.Input.Controller.GetKeyboardControlState(Controllers[0].State, ref newState);
            }

            // Only offline are character control states and AI driven here;
            // GameNetwork.UpdateNetworkData runs in both cases.
            if (!GameNetwork.IsOnline && InGame)
            {
                SetCharacterControlStates(isSplitControl);
                //Update enemy intelligence
                GameIntelligence.UpdateEnemies(Player.Scene);
                GameIntelligence.UpdateAutomation(Player.Scene.Characters);
            }

            GameNetwork.UpdateNetworkData();

            //Update the entire game control...
            for (int i = 0; i < Controllers.Length; i++)
            {
                // UpdateControls receives each slot's state after the polling, keyboard merge and
                // network update above.
                Controllers[i].UpdateControls(Controllers[i].State);
            }

            foreach (Player p in Players)
            {
                // Players whose character has no damage manager are skipped entirely, including
                // the vibration reset below.
                if (p.Character.DamageManager == null) continue;

                bool isVibrating = false;

                int time = Data.ElapsedTime(p.Character.DamageManager.DamageTimeStamp);

                // Rumble applies only within 2000 ms of the last damage and fades from the type's
                // intensity down to zero over its duration. For example, a Heavy hit runs 400 ms
                // at 0.5, so at 100 ms the strength is (1 - Data.Percentage(100, 400)) * 0.5.
                if (time < 2000)
                {
                    int totalTime = 0;
                    float intensity = 0;

                    switch (p.Character.DamageManager.SubtractionType)
                    {
                        case SubtractionType.Damage:
                            switch (p.Character.DamageManager.DamageType)
                            {
                                case DamageType.Light: totalTime = 200; intensity = 0.25f; break;
                                case DamageType.Medium: totalTime = 300; intensity = 0.4f; break;
                                case DamageType.Heavy: totalTime = 400; intensity = 0.5f; break;
                            }

                            // A blocked hit shortens the rumble to 200 ms and scales the intensity
                            // by 0.6; for example, Heavy drops from 0.5 to 0.3.
                            if (p.Character.DamageManager.WasLastAttackBlocked)
                            {
                                intensity *= 0.6f;
                                totalTime = 200;
                            }

                            break;

                        case SubtractionType.Death:
                            intensity = 0.6f;
                            totalTime = 700;
                            break;

                        case SubtractionType.Mechanic:
                            intensity = 0.3f;
                            totalTime = 300;
                            break;
                    }

                    if (time < totalTime && InGame)
                    {
                        float intensityPerc = ((1 - Data.Percentage(time, totalTime)) * intensity);
                        GamePad.SetVibration(p.PlayerIndex, intensityPerc, intensityPerc);
                        isVibrating = true;
                    }
                }

                // A pad not vibrating this frame is set to zero so that a previous rumble stops.
                if (!isVibrating)
                {
                    GamePad.SetVibration(p.PlayerIndex, 0, 0);
                }
            }
        }

        /// <summary>
        /// The online session is pumped both before input and after the game update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (GameNetwork.IsOnline)
                GameNetwork.NetSession.Update();

            UpdateInput();
                        
            UpdateInputAndNetwork();

            GameNetwork.UpdateNetGame();

            UpdateGame();           

            if (GameNetwork.IsOnline)
                GameNetwork.NetSession.Update();


            base.Update(gameTime);
        }

        private static void UpdateGame()
        {
            // While the network is stalled nothing advances, not even the clock.
            if (GameNetwork.IsStalled) return;

            if (!IsPaused)
            {
                // Adds a fixed 1000/60 ms (about 16.67) per unpaused update, regardless of real
                // elapsed time or targetFrameRate.
                Data.ManualTime += 1000.0 / 60;
            }

            if (GameNetwork.IsOnline)
            {
                Debug.GameTurnCounter++;
            }

            if (InGame)
            {
                GameLogic.UpdateGameLogic(Delta, GameNetwork.IsOnline);
            }
            else
            {
                GameMenu.UpdateMenu();
            }

            GameSound.UpdateAudio();
            GamePresentation.UpdatePresentation();
        }       


        #endregion

        #region Drawing
        #endregion

        #region Shutdown

        private void EndGame()
        {
            Exit();
        }

        #endregion

        /// <summary>
        /// Draw also drives the FPS counter. With draw updates disabled, only debug text is drawn.
        /// The scene is drawn in game or while paused, and the menu whenever not in game, so a
        /// pause menu is drawn over the scene.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {     
            UpdateFPS(gameTime);
            device.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);

            Render.ResetSettings();
            Render.TextureEnabled = true;

            if (Debug.IsDrawUpdateDisabled)
            {
                Debug.DrawDebugText();
                return;
            }

            if (InGame || IsPaused)
            {
                GameDraw.DrawScene(Player.Scene);
            }

            if (!InGame)
            {
                GameMenu.DrawMenu();
            }

            Debug.DrawDebugText();

            if (Debug.DrawInterface) 
            {
                GamePresentation.DrawPresentation(768f * device.Viewport.AspectRatio);
                GameDraw.DrawInterface(Player.Scene);
            }

            base.Draw(gameTime);
        }
        

        #region Input Conditional

        public static KeyboardState oldState;
        public static KeyboardState newState = Keyboard.GetState();

        public static bool KeyPressed(Keys key)
        {
            // True only on the frame a key goes from up to down, comparing against the snapshot
            // UpdateInput moved into oldState.
            return newState.IsKeyDown(key) && oldState.IsKeyUp(key);
        }
        public static bool KeyDown(Keys key)
        {
            return newState.IsKeyDown(key);
        }

        /// <summary>
        /// Stores a size without applying it; ChangeResolution applies the size and rebuilds the
        /// projection for the new aspect.
        /// </summary>
        public void SetPreferredResolution(int w, int h)
        {
            graphics.PreferredBackBufferWidth = w;
            graphics.PreferredBackBufferHeight = h;
        }

        public void ChangeResolution(int w, int h)
        {
            graphics.PreferredBackBufferWidth = w;
            graphics.PreferredBackBufferHeight = h;
            graphics.ApplyChanges();

            Render.SetProjection(GetProjection());
        }

        protected void SetCharacterControlStates(bool isSplitControl)
        {
            // In split control, the main character reads its own pad directly. In debug Left
            // keyboard mode with at least two characters, the keyboard drives whichever of the
            // first two characters is not the player: slot 0 if Characters[1] is the player,
            // otherwise slot 1. Without split control, each player's character takes the state of
            // the controller slot matching its PlayerIndex.
            if (isSplitControl)
            {
                Player.Character.Control.State = Vulpine.Input.Controller.GetControlState(Player.PlayerIndex);

                if (Player.Scene != null)
                {
                    if (Debug.IsDebugEnabled && Debug.KeyboardMode == Debug.ControlMode.Left && Player.Scene.Characters.Count > 1)
                    {
                        int mainChar = (Player.Scene.Characters[1] == Player.Character ? 0 : 1);

                        Player.Scene.Characters[mainChar].Control.State = Vulpine.Input.Controller.GetKeyboardControlState(new ControllerState(), ref newState);
                    }
                }
            }
            else
            {
                foreach (Player p in Players)
                {
                    p.Character.Control.State = Controllers[(int)p.PlayerIndex].State;
                }
            }

            
        }

        protected void UpdateInput()
        {
            // Shifts the snapshot each frame so KeyPressed can see edges. While the guide is
            // visible newState is left as is, so oldState equals newState and no new presses
            // register.
            oldState = newState;
            if (!Guide.IsVisible)
                newState = Keyboard.GetState();

            if (Debug.IsDebugEnabled)
                Debug.UpdateResizeInput();

            if (Debug.IsDebugEnabled)
                Debug.UpdateInput();
        }

        #endregion

        public static float DebugFov = 20;
        public static float targetFrameRate = 60;

        public static float Delta = 1;

        #region Variables

        public static int FrameRate;
        private GraphicsDeviceManager graphics;
        private GraphicsDevice device;
        public static SpriteBatch SpriteBatch;

        private int fps;
        private float total;
        private static int sleepDelay = 0;

        /// <summary>
        /// Member counts of these enums, taken once through Data.GetFields when the type
        /// initializes.
        /// </summary>
        public readonly static int TotalCharacterStates = Data.GetFields(typeof(CharacterState)).Length;
        public readonly static int TotalCharacterProcesses = Data.GetFields(typeof(CharacterProcess)).Length;
        public readonly static int TotalCharacterModes = Data.GetFields(typeof(CharacterMode)).Length;
        public readonly static int TotalAttackIDs = Data.GetFields(typeof(AttackID)).Length;
        
        #endregion
    }
}
