/*
 * A popup menu screen that shows one of two control-reference backgrounds, Xbox or keyboard, and
 * lets the player switch between them or close it. AddMenuEntries builds a back button and two
 * toggle buttons. Selecting a toggle sets the shared mode field, and Draw reads that field every
 * frame to choose the background and to reposition both toggles. The Highlighted handlers hand the
 * highlight on to the other toggle when the highlighted one matches the mode already shown.
 * Closing goes through OnCancel, which beeps and removes the screen.
 */
using XEngine.Framework.GameState;
using Microsoft.Xna.Framework;
using System;
using XEngine.Framework.UI;
using XEngine.Framework.Audio;

namespace Nonsentience
{
    public class ControlsScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// The layout being displayed; the constructor starts it at XBOX and only the two toggle
        /// Selected handlers change it.
        /// </summary>
        private enum ControlsMode
        {
            XBOX,
            KEYBOARD,
        }

        Sprite xboxBackground;
        Sprite keyboardBackground;

        MenuButton goToKeyboardMenuEntry;
        MenuButton goToXboxMenuEntry;

        /// <summary>
        /// Shared between the selection handlers, the highlight handlers and Draw, so a change
        /// shows up on the next frame.
        /// </summary>
        ControlsMode mode;

        #endregion

        #region Initialization

        public ControlsScreen()
            : base("Fonts\\Tahoma")
        {
            MenuPosition = new Vector2(200, 360);
            MenuOffPosition = new Vector2(200, 360);
            IsPopup = true;

            mode = ControlsMode.XBOX;

            xboxBackground = new Sprite("Textures\\control_xbox_bg");
            keyboardBackground = new Sprite("Textures\\control_keyboard_bg");
        }

        protected override System.Collections.Generic.List<MenuEntry> AddMenuEntries()
        {
            System.Collections.Generic.List<MenuEntry> menuEntries = new System.Collections.Generic.List<MenuEntry>();

            // The button has empty text, so what it shows comes from the model path.
            MenuButton returnMenuEntry = new MenuButton("", this, @"Models\UI\control_back");

            returnMenuEntry.setPosition(new Vector2(-180, 290));

            returnMenuEntry.Selected += exitMenuEntry_Selected;
            menuEntries.Add(returnMenuEntry);


            // Both toggles start at the same position (350, 280); Draw overwrites their positions
            // on every frame, so these values are only initial.
            goToKeyboardMenuEntry = new MenuButton("", this, @"Models\UI\control_goto_keyboard");

            goToKeyboardMenuEntry.setPosition(new Vector2(350, 280));

            goToKeyboardMenuEntry.Selected += goToKeyboardMenuEntry_Selected;
            goToKeyboardMenuEntry.Highlighted += goToKeyboardMenuEntry_Highlighted;
            menuEntries.Add(goToKeyboardMenuEntry);


            goToXboxMenuEntry = new MenuButton("", this, @"Models\UI\control_goto_xbox");

            goToXboxMenuEntry.setPosition(new Vector2(350, 280));

            goToXboxMenuEntry.Selected += goToXboxMenuEntry_Selected;
            goToXboxMenuEntry.Highlighted += goToXboxMenuEntry_Highlighted;
            menuEntries.Add(goToXboxMenuEntry);

            return menuEntries;
        }

        #endregion

        #region Handle Input

        void goToKeyboardMenuEntry_Selected(object sender, EventArgs e)
        {
            mode = ControlsMode.KEYBOARD;
        }

        void goToXboxMenuEntry_Selected(object sender, EventArgs e)
        {
            mode = ControlsMode.XBOX;
        }

        /// <summary>
        /// When the keyboard toggle is highlighted while the keyboard layout is already shown, this
        /// raises Highlighted on the Xbox toggle instead. It cannot loop: in KEYBOARD mode, the
        /// Xbox handler's XBOX check fails, so the chain stops after one hop.
        /// </summary>
        void goToKeyboardMenuEntry_Highlighted(object sender, EventArgs e)
        {
            if (mode == ControlsMode.KEYBOARD)
                goToXboxMenuEntry.InvokeHighlighted();
        }

        /// <summary>
        /// This mirrors the keyboard handler. In XBOX mode, highlighting this toggle passes the
        /// highlight to the keyboard toggle, whose own check then fails.
        /// </summary>
        void goToXboxMenuEntry_Highlighted(object sender, EventArgs e)
        {
            if (mode == ControlsMode.XBOX)
                goToKeyboardMenuEntry.InvokeHighlighted();
        }

        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            // The back button goes through OnCancel so that it behaves exactly like a cancel
            // input.
            OnCancel();
        }

        /// <summary>
        /// Closes the controls screen.
        /// </summary>
        protected override void OnCancel()
        {
            AudioManager.PlayCue("SystemBeep");
            ScreenManager.RemoveScreen(this);
        }

        #endregion

        #region Content Loading

        /// <summary>
        /// The batch is begun with SaveState so the device state is restored at End, before
        /// base.Draw renders the menu entries.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.AlphaBlend, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.SaveStateMode.SaveState);
            // In KEYBOARD mode the keyboard toggle goes to y 800 and the Xbox toggle to y 650;
            // XBOX mode swaps them. This runs every frame, right after any mode change.
            switch (mode)
            {
                case ControlsMode.KEYBOARD:
                    keyboardBackground.Draw(gameTime, ScreenManager.SpriteBatch);
                    goToKeyboardMenuEntry.setPosition(new Vector2(500, 800));
                    goToXboxMenuEntry.setPosition(new Vector2(500, 650));
                    break;
                case ControlsMode.XBOX:
                    xboxBackground.Draw(gameTime, ScreenManager.SpriteBatch);
                    goToKeyboardMenuEntry.setPosition(new Vector2(500, 650));
                    goToXboxMenuEntry.setPosition(new Vector2(500, 800));
                    break;
            }
            ScreenManager.SpriteBatch.End();
            // base.Draw runs after the background batch has ended, so whatever it draws lands over
            // the background.
            base.Draw(gameTime);
        }

        /// <summary>
        /// base.LoadContent runs first so that Content exists before both background sprites load
        /// through it.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            xboxBackground.LoadContent(Content);
            keyboardBackground.LoadContent(Content);
        }

        /// <summary>
        /// Both backgrounds are unloaded regardless of which one is showing.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            xboxBackground.UnloadContent();
            keyboardBackground.UnloadContent();
        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion
    }
}
