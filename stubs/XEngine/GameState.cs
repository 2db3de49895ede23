// Stand-in for the engine's screen system: a stack of screens with transitions on and off, popups
// and focus (only the top active screen handles input), the per-frame input state, the loading
// screen and the scene screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.Lighting;
using XEngine.Framework.Graphics.RenderPasses;

namespace XEngine.Framework.GameState
{
    public enum ScreenState { TransitionOn, Active, TransitionOff, Hidden }

    /// <summary>
    /// The keyboard and game pad as they are this frame and were the frame before.
    /// </summary>
    public static class InputState
    {
        public static KeyboardState CurrentKeyboardState { get; private set; }
        public static KeyboardState LastKeyboardState { get; private set; }
        /// <summary>
        /// Both game pad properties give a new default GamePadState each time, which in XNA reports
        /// no connected pad and no button down, so unlike states read with GamePad.GetState, game
        /// pad input never registers here and only the keyboard changes from frame to frame.
        /// </summary>
        public static GamePadState CurrentGamePadState { get { return new GamePadState(); } }
        public static GamePadState LastGamePadState { get { return new GamePadState(); } }

        internal static void Reset()
        {
            CurrentKeyboardState = LastKeyboardState = new KeyboardState();
        }

        internal static void Update()
        {
            LastKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();
        }

        internal static bool IsNewKeyPress(Keys key)
        {
            return CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key);
        }
    }

    public abstract class Screen
    {
        ContentManager content;
        bool otherScreenHasFocus;

        protected Screen()
        {
            TransitionPosition = 1;
        }

        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; protected set; }
        public byte TransitionAlpha { get { return (byte)(255 - TransitionPosition * 255); } }
        public ScreenState ScreenState { get; protected set; }
        public bool IsExiting { get; protected internal set; }

        public bool IsActive
        {
            get { return !otherScreenHasFocus && (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active); }
        }

        public ScreenManager ScreenManager { get; internal set; }
        public GraphicsDevice Device { get { return ScreenManager.GraphicsDevice; } }

        public ContentManager Content
        {
            get
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Content.RootDirectory);
                return content;
            }
        }

        public virtual void LoadContent() { }

        public virtual void UnloadContent()
        {
            if (content != null)
                content.Unload();
        }

        public virtual void HandleInput() { }
        public virtual void Draw(GameTime gameTime) { }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!Transition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
                ScreenState = Transition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            else
                ScreenState = Transition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
        }

        /// <summary>
        /// Moves the transition position; false once it has reached the end.
        /// </summary>
        bool Transition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0, 1);
            return direction < 0 ? TransitionPosition > 0 : TransitionPosition < 1;
        }

        /// <summary>
        /// Transitions off, then is removed; at once when the transition off takes no time.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }

    public class ScreenManager : DrawableGameComponent
    {
        readonly List<Screen> screens = new List<Screen>();
        readonly List<Screen> screensToUpdate = new List<Screen>();
        bool isInitialized;

        public ScreenManager(Game game) : base(game)
        {
            InputState.Reset();
        }

        public SpriteBatch SpriteBatch { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            foreach (Screen screen in screens)
                screen.LoadContent();
        }

        protected override void UnloadContent()
        {
            foreach (Screen screen in screens)
                screen.UnloadContent();
        }

        /// <summary>
        /// Updates the screens from the top down; the first one transitioning on or active gets
        /// the input, and screens below one that is not a popup are covered.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            InputState.Update();
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);
            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;
            while (screensToUpdate.Count > 0)
            {
                Screen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput();
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (Screen screen in GetScreens())
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
        }

        public void AddScreen(Screen screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;
            if (isInitialized)
                screen.LoadContent();
            screens.Add(screen);
        }

        public void RemoveScreen(Screen screen)
        {
            if (isInitialized && screens.Contains(screen))
                screen.UnloadContent();
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        public Screen[] GetScreens()
        {
            return screens.ToArray();
        }
    }

    /// <summary>
    /// Exits every current screen as it is made; once they are gone it is drawn alone for one
    /// frame, then it adds its screens and removes itself.
    /// </summary>
    public class LoadingScreen : Screen
    {
        readonly Screen[] screensToLoad;
        bool otherScreensAreGone;

        public LoadingScreen(ScreenManager screenManager, string fontName, Screen[] screensToLoad)
        {
            this.screensToLoad = screensToLoad;
            foreach (Screen screen in screenManager.GetScreens())
                screen.ExitScreen();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);
                foreach (Screen screen in screensToLoad)
                    ScreenManager.AddScreen(screen);
            }
            else
                otherScreensAreGone = ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1;
        }
    }

    /// <summary>
    /// A screen showing a scene, read from a level file with XmlSerializer in the constructor.
    /// With a shadow light set, LoadContent puts the shadow pass at index 0 and the soft shadow
    /// pass at 1.
    /// </summary>
    public class SceneScreen : Screen
    {
        public SceneScreen()
        {
            Scene = new Scene();
        }

        public SceneScreen(string filename) : this(filename, new Type[0]) { }

        public SceneScreen(string filename, Type[] extraTypes)
        {
            using (Stream stream = File.OpenRead(filename))
                Scene = (Scene)new XmlSerializer(typeof(Scene), extraTypes).Deserialize(stream);
        }

        public Scene Scene { get; private set; }

        public override void LoadContent()
        {
            base.LoadContent();
            if (!string.IsNullOrEmpty(Scene.ShadowLightName))
            {
                Scene.RenderPasses.Insert(0, new ShadowRenderPass());
                Scene.RenderPasses.Insert(1, new SoftShadowRenderPass());
            }
            foreach (RenderPass pass in Scene.RenderPasses)
                pass.LoadContent(Device, Content);
            Scene.LoadContent(Device, Content);
        }

        public override void UnloadContent()
        {
            Scene.UnloadContent();
            foreach (RenderPass pass in Scene.RenderPasses)
                pass.UnloadContent();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            Scene.Update(gameTime, Device);
        }
    }
}
