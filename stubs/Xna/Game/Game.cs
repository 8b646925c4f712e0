// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): written from the game's calls; nothing here is XNA's own code.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The game loop: Run makes the graphics device, calls Initialize (and LoadContent through
    /// it), then Update and Draw at a fixed step paced in real time until Exit.
    /// </summary>
    public class Game : IDisposable
    {
        /// <summary>
        /// Raised once per fixed Update, before the game's Update (the input stand-in reads its
        /// next state here).
        /// </summary>
        public static event Action FrameStarting;

        /// <summary>
        /// When set true (e.g. by the input stand-in at the end of its script), the running loop
        /// calls Exit() before its next Update.
        /// </summary>
        public static bool ExitRequested;

        private bool isExiting;
        private bool resetElapsed;
        private readonly GameTime updateTime = new GameTime();
        private readonly GameTime drawTime = new GameTime();

        internal GraphicsDeviceManager GraphicsManager;
        internal bool IsInitialized;

        /// <summary>Makes the game with its services, components and content manager.</summary>
        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Components.Owner = this;
            Content = new ContentManager(Services);
            TargetElapsedTime = TimeSpan.FromTicks(166667);
            IsFixedTimeStep = true;
        }

        /// <summary>The game's services.</summary>
        public GameServiceContainer Services { get; private set; }

        /// <summary>The game's components.</summary>
        public GameComponentCollection Components { get; private set; }

        /// <summary>The game's content manager.</summary>
        public ContentManager Content { get; set; }

        /// <summary>Length of one fixed Update.</summary>
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>Whether Update runs at the fixed TargetElapsedTime step.</summary>
        public bool IsFixedTimeStep { get; set; }

        /// <summary>The device of the registered graphics device service.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        /// <summary>Runs the game until Exit.</summary>
        public void Run()
        {
            if (GraphicsManager != null && GraphicsManager.GraphicsDevice == null)
                GraphicsManager.CreateDevice();

            Initialize();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan lastDraw = TimeSpan.Zero;
            TimeSpan lastUpdate = TimeSpan.Zero;
            TimeSpan accumulated = TimeSpan.Zero;
            TimeSpan previous = TimeSpan.Zero;
            long frame = 0;

            while (!isExiting)
            {
                TimeSpan now = clock.Elapsed;
                if (resetElapsed)
                {
                    accumulated = TimeSpan.Zero;
                    resetElapsed = false;
                }
                else
                {
                    accumulated += now - previous;
                }
                previous = now;

                int updates = 0;
                if (IsFixedTimeStep)
                {
                    if (accumulated < TargetElapsedTime)
                    {
                        Thread.Sleep(TargetElapsedTime - accumulated);
                        continue;
                    }
                    updates = (int)(accumulated.Ticks / TargetElapsedTime.Ticks);
                    accumulated -= TimeSpan.FromTicks(TargetElapsedTime.Ticks * updates);
                    if (updates > 5)
                        updates = 5;
                }
                else
                {
                    updates = 1;
                    accumulated = TimeSpan.Zero;
                }

                for (int i = 0; i < updates && !isExiting; i++)
                {
                    if (ExitRequested)
                    {
                        Exit();
                        break;
                    }

                    TimeSpan realNow = clock.Elapsed;
                    updateTime.ElapsedGameTime = IsFixedTimeStep ? TargetElapsedTime : realNow - lastUpdate;
                    updateTime.TotalGameTime += updateTime.ElapsedGameTime;
                    updateTime.ElapsedRealTime = realNow - lastUpdate;
                    updateTime.TotalRealTime = realNow;
                    updateTime.IsRunningSlowly = updates > 1;
                    lastUpdate = realNow;

                    frame++;
                    if (FrameStarting != null)
                        FrameStarting();
                    Update(updateTime);
                }

                if (isExiting)
                    break;

                TimeSpan drawNow = clock.Elapsed;
                drawTime.ElapsedGameTime = updateTime.ElapsedGameTime;
                drawTime.TotalGameTime = updateTime.TotalGameTime;
                drawTime.ElapsedRealTime = drawNow - lastDraw;
                drawTime.TotalRealTime = drawNow;
                drawTime.IsRunningSlowly = updateTime.IsRunningSlowly;
                lastDraw = drawNow;

                Draw(drawTime);
                ScreenText.EndFrame(frame);
            }

            UnloadContent();
        }

        /// <summary>Ends the loop after the current frame.</summary>
        public void Exit()
        {
            isExiting = true;
        }

        /// <summary>Drops the time owed so the loop does not catch up after a long step.</summary>
        public void ResetElapsedTime()
        {
            resetElapsed = true;
        }

        /// <summary>Initialises the components, then calls LoadContent.</summary>
        protected virtual void Initialize()
        {
            IsInitialized = true;
            IGameComponent[] components = new IGameComponent[Components.Count];
            Components.CopyTo(components, 0);
            foreach (IGameComponent component in components)
                component.Initialize();
            LoadContent();
        }

        /// <summary>Loads the game's content.</summary>
        protected virtual void LoadContent()
        {
        }

        /// <summary>Unloads the game's content.</summary>
        protected virtual void UnloadContent()
        {
        }

        /// <summary>Updates the enabled components.</summary>
        protected virtual void Update(GameTime gameTime)
        {
            IGameComponent[] components = new IGameComponent[Components.Count];
            Components.CopyTo(components, 0);
            foreach (IGameComponent component in components)
            {
                IUpdateable updateable = component as IUpdateable;
                if (updateable != null && updateable.Enabled)
                    updateable.Update(gameTime);
            }
        }

        /// <summary>Draws the visible components.</summary>
        protected virtual void Draw(GameTime gameTime)
        {
            IGameComponent[] components = new IGameComponent[Components.Count];
            Components.CopyTo(components, 0);
            foreach (IGameComponent component in components)
            {
                IDrawable drawable = component as IDrawable;
                if (drawable != null && drawable.Visible)
                    drawable.Draw(gameTime);
            }
        }

        /// <summary>Releases the game, its components and content.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the game, its components and content.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            foreach (IGameComponent component in Components)
            {
                IDisposable disposable = component as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            if (Content != null)
                Content.Unload();
            if (GraphicsManager != null)
                GraphicsManager.Dispose();
        }
    }
}
