// Stand-in for XNA Framework 1.0's application model: a headless window whose Game loop runs
// Update and Draw at a fixed 60 updates a second of real time, fed by InputFeed from standard input.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
        public bool IsRunningSlowly { get; private set; }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime; ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime; ElapsedGameTime = elapsedGameTime;
            IsRunningSlowly = isRunningSlowly;
        }
    }

    public class GameComponent : IDisposable
    {
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public virtual void Dispose() { }
    }

    public class GameComponentCollection : Collection<GameComponent> { }

    public class GraphicsDeviceManager
    {
        public const int DefaultBackBufferWidth = 800;
        public const int DefaultBackBufferHeight = 600;

        private readonly Game m_game;
        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsFullScreen { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        public GraphicsDeviceManager(Game game)
        {
            m_game = game;
            PreferredBackBufferWidth = DefaultBackBufferWidth;
            PreferredBackBufferHeight = DefaultBackBufferHeight;
            game.GraphicsManager = this;
        }
        /// <summary>
        /// Only flips the flag; XNA's also switches the display mode.
        /// </summary>
        public void ToggleFullScreen() { IsFullScreen = !IsFullScreen; }
        internal void CreateDevice()
        {
            if (GraphicsDevice == null)
                GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class Game : IDisposable
    {
        public static readonly TimeSpan UpdateStep = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private bool m_started;
        private long m_frames;
        private readonly Stopwatch m_clock = new Stopwatch();
        internal GraphicsDeviceManager GraphicsManager;

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        /// <summary>True once Exit was called: the window is closing.</summary>
        public bool IsExiting { get; private set; }

        public Game()
        {
            Components = new GameComponentCollection();
            Content = new ContentManager(() => GraphicsManager == null ? null : GraphicsManager.GraphicsDevice);
        }

        /// <summary>Runs until Exit, or until standard input ends.</summary>
        public void Run()
        {
            InputFeed feed = new InputFeed(Console.In);
            Start();
            while (!IsExiting)
            {
                if (!feed.Step())
                {
                    Exit();
                    break;
                }
                RunOneFrame();
                TimeSpan wait = TimeSpan.FromTicks(UpdateStep.Ticks * m_frames) - m_clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
            UnloadGraphicsContent(true);
        }

        /// <summary>One Update and one Draw, starting the game first if it has not started.</summary>
        public void RunOneFrame()
        {
            Start();
            if (IsExiting) return;
            TimeSpan total = TimeSpan.FromTicks(UpdateStep.Ticks * m_frames);
            // ElapsedRealTime is always one step here, while XNA reports the real time since the
            // last update.
            GameTime time = new GameTime(m_clock.Elapsed, UpdateStep, total, UpdateStep, m_clock.Elapsed > total + UpdateStep);
            Update(time);
            if (!IsExiting)
                Draw(time);
            m_frames++;
            SpriteBatch.Frame++;
        }

        private void Start()
        {
            if (m_started) return;
            m_started = true;
            if (GraphicsManager != null)
                GraphicsManager.CreateDevice();
            Initialize();
            LoadGraphicsContent(true);
            m_clock.Start();
        }

        public void Exit() { IsExiting = true; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
                component.Initialize();
        }
        protected virtual void LoadGraphicsContent(bool loadAllContent) { }
        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                if (component.Enabled)
                    component.Update(gameTime);
        }
        protected virtual void Draw(GameTime gameTime) { }
        public void Dispose() { }
    }
}
