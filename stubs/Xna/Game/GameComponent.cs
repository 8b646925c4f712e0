// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): written from the game's calls; nothing here is XNA's own code.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    /// <summary>A part of the game that is initialised with it.</summary>
    public interface IGameComponent
    {
        /// <summary>Called once when the game initialises (or when added later).</summary>
        void Initialize();
    }

    /// <summary>A part of the game that is updated every tick.</summary>
    public interface IUpdateable
    {
        /// <summary>Whether Update is called.</summary>
        bool Enabled { get; }

        /// <summary>Called once per fixed Update.</summary>
        void Update(GameTime gameTime);
    }

    /// <summary>A part of the game that is drawn every frame.</summary>
    public interface IDrawable
    {
        /// <summary>Whether Draw is called.</summary>
        bool Visible { get; }

        /// <summary>Called once per Draw.</summary>
        void Draw(GameTime gameTime);
    }

    /// <summary>
    /// An updatable part of the game.
    /// </summary>
    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        /// <summary>Makes a component of a game.</summary>
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        /// <summary>The game that owns the component.</summary>
        public Game Game { get; private set; }

        /// <summary>Whether Update is called.</summary>
        public bool Enabled { get; set; }

        /// <summary>Called once when the game initialises.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Called once per fixed Update.</summary>
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>Releases the component.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Releases the component.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// The game's components; a component added after the game initialised is initialised at once.
    /// </summary>
    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal Game Owner;

        /// <summary>Adds a component (initialising it when the game already runs).</summary>
        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (Owner != null && Owner.IsInitialized)
                item.Initialize();
        }
    }
}
