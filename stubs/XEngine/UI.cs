// Stand-in for the engine's user interface: menus (Up and Down move the selection, Enter selects,
// Escape cancels), the message box, and the sprite and text string the screens draw through the
// sprite batch.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XEngine.Framework.GameState;

namespace XEngine.Framework.UI
{
    public class Sprite
    {
        readonly string textureName;
        Texture2D texture;

        public Sprite(string textureName)
        {
            this.textureName = textureName;
            Scale = Vector2.One;
            Color = Color.White;
        }

        public Vector2 Position { get; set; }
        public Vector2 Scale { get; set; }
        public Vector2 Origin { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// The drawn size: the texture's size times the scale.
        /// </summary>
        public Vector2 Size
        {
            get { return new Vector2(texture.Width, texture.Height) * Scale; }
            set { Scale = new Vector2(value.X / texture.Width, value.Y / texture.Height); }
        }

        public float SizeX { get { return Size.X; } }

        public void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>(textureName);
        }

        public void UnloadContent()
        {
            texture = null;
        }

        public void Update(GameTime gameTime) { }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, Position, null, Color, 0f, Origin, Scale, SpriteEffects.None, 0f);
        }
    }

    public class TextString
    {
        readonly string fontName;
        SpriteFont font;

        public TextString(string fontName)
        {
            this.fontName = fontName;
            Color = Color.White;
            ShadowColor = Color.Black;
        }

        public string Text { get; set; }
        public Vector2 Position { get; set; }
        public float PositionX { get { return Position.X; } set { Position = new Vector2(value, Position.Y); } }
        public Color Color { get; set; }
        public Color ShadowColor { get; set; }
        public Vector2 ShadowOffset { get; set; }
        public bool IsShadowEnabled { get; set; }
        public float SizeX { get { return font.MeasureString(Text).X; } }
        public float SizeY { get { return font.MeasureString(Text).Y; } }

        public void LoadContent(ContentManager content)
        {
            font = content.Load<SpriteFont>(fontName);
        }

        public void UnloadContent()
        {
            font = null;
        }

        /// <summary>
        /// Draws the shadow first, when it is enabled, then the text over it.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (IsShadowEnabled)
                spriteBatch.DrawString(font, Text, Position + ShadowOffset, ShadowColor);
            spriteBatch.DrawString(font, Text, Position, Color);
        }
    }

    public class MenuEntry
    {
        readonly MenuScreen screen;
        Vector2 position;

        public MenuEntry(string text, MenuScreen screen)
        {
            Text = text;
            this.screen = screen;
        }

        public string Text { get; set; }

        public event EventHandler Selected;
        public event EventHandler Highlighted;

        internal void OnSelectEntry()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes this entry the menu's selected one and raises Highlighted.
        /// </summary>
        public virtual void InvokeHighlighted()
        {
            screen.Select(this);
            if (Highlighted != null)
                Highlighted(this, EventArgs.Empty);
        }

        public virtual void LoadContent(ContentManager content) { }
        public virtual void UnloadContent() { }

        public virtual void Update(GameTime gameTime, bool isSelected, Vector2 position)
        {
            this.position = position;
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!string.IsNullOrEmpty(Text))
                spriteBatch.DrawString(screen.Font, Text, position, Color.White);
        }

        public virtual int GetHeight()
        {
            return screen.Font.LineSpacing;
        }
    }

    /// <summary>
    /// Entries stack down from MenuPosition (MenuOffPosition when transitioned off), each
    /// GetHeight below the last.
    /// </summary>
    public abstract class MenuScreen : Screen
    {
        readonly string fontName;
        List<MenuEntry> menuEntries = new List<MenuEntry>();
        int selectedEntry;

        protected MenuScreen(string fontName)
        {
            this.fontName = fontName;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public Vector2 MenuPosition { get; set; }
        public Vector2 MenuOffPosition { get; set; }
        internal SpriteFont Font { get; private set; }

        protected abstract List<MenuEntry> AddMenuEntries();

        internal void Select(MenuEntry entry)
        {
            selectedEntry = menuEntries.IndexOf(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Font = Content.Load<SpriteFont>(fontName);
            menuEntries = AddMenuEntries();
            foreach (MenuEntry entry in menuEntries)
                entry.LoadContent(Content);
            UpdateEntries(new GameTime(TimeSpan.Zero, TimeSpan.Zero));
        }

        public override void UnloadContent()
        {
            foreach (MenuEntry entry in menuEntries)
                entry.UnloadContent();
            base.UnloadContent();
        }

        public override void HandleInput()
        {
            int count = menuEntries.Count;
            if (InputState.IsNewKeyPress(Keys.Up))
                menuEntries[(selectedEntry + count - 1) % count].InvokeHighlighted();
            if (InputState.IsNewKeyPress(Keys.Down))
                menuEntries[(selectedEntry + 1) % count].InvokeHighlighted();
            if (InputState.IsNewKeyPress(Keys.Enter))
                menuEntries[selectedEntry].OnSelectEntry();
            else if (InputState.IsNewKeyPress(Keys.Escape))
                OnCancel();
        }

        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            UpdateEntries(gameTime);
        }

        /// <summary>
        /// Places the entries; LoadContent does it too, so a menu is laid out before it is first
        /// drawn.
        /// </summary>
        void UpdateEntries(GameTime gameTime)
        {
            Vector2 position = MenuPosition + (MenuOffPosition - MenuPosition) * TransitionPosition;
            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Update(gameTime, IsActive && i == selectedEntry, position);
                position.Y += menuEntries[i].GetHeight();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();
            foreach (MenuEntry entry in menuEntries)
                entry.Draw(gameTime, ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// A popup showing its text in the middle of the screen; Enter or Escape closes it.
    /// </summary>
    public class MessageBoxScreen : Screen
    {
        readonly string message;
        readonly string fontName;
        readonly Color textColor;
        SpriteFont font;

        public MessageBoxScreen(string message, string fontName, Color textColor, Color backgroundColor,
            Color shadowColor, Color borderColor)
        {
            this.message = message;
            this.fontName = fontName;
            this.textColor = textColor;
            IsPopup = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            font = Content.Load<SpriteFont>(fontName);
        }

        public override void HandleInput()
        {
            if (InputState.IsNewKeyPress(Keys.Enter) || InputState.IsNewKeyPress(Keys.Escape))
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            Vector2 viewport = new Vector2(Device.Viewport.Width, Device.Viewport.Height);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.DrawString(font, message, (viewport - font.MeasureString(message)) / 2, textColor);
            ScreenManager.SpriteBatch.End();
        }
    }
}
