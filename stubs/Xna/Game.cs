// Stand-in for the XNA Framework 3.1 game loop: Game, its components, GameTime and the graphics
// device manager. There is no window: the loop runs fixed 1/60 s steps, one per keyboard frame
// read from standard input, until Exit is called or the input ends.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameWindow
    {
        public bool AllowUserResizing { get; set; }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
    }

    /// <summary>
    /// Updated by the game once per step, in the order the components were added.
    /// </summary>
    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Game != null)
                Game.Components.Remove(this);
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }

        protected override void Dispose(bool disposing)
        {
            UnloadContent();
            base.Dispose(disposing);
        }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exitRequested;

        public Game()
        {
            Components = new GameComponentCollection();
            Content = new ContentManager("");
            Window = new GameWindow();
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public bool IsMouseVisible { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager.GraphicsDevice; } }

        public void Run()
        {
            Keyboard.Reset();
            Initialize();
            TimeSpan total = TimeSpan.Zero;
            while (!exitRequested && Keyboard.NextFrame())
            {
                total += step;
                GameTime gameTime = new GameTime(total, step);
                Update(gameTime);
                if (exitRequested)
                    break;
                Draw(gameTime);
                GraphicsDevice.Present();
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in ToArray())
                component.Initialize();
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in ToArray())
                if (component.Enabled && Components.Contains(component))
                    component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in ToArray())
                if (component is DrawableGameComponent)
                    ((DrawableGameComponent)component).Draw(gameTime);
        }

        GameComponent[] ToArray()
        {
            GameComponent[] components = new GameComponent[Components.Count];
            Components.CopyTo(components, 0);
            return components;
        }

        public void Dispose()
        {
            foreach (GameComponent component in ToArray())
                component.Dispose();
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            GraphicsDevice = new GraphicsDevice();
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public ShaderProfile MinimumVertexShaderProfile { get; set; }
        public ShaderProfile MinimumPixelShaderProfile { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool IsFullScreen { get; set; }

        public void ApplyChanges()
        {
            GraphicsDevice.Viewport = new Viewport(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
