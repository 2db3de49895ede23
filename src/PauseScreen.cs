/*
 * Presents a popup pause menu over a paused level with four buttons: resume, controls, options and
 * exit. Each button beeps when highlighted and runs its own handler when selected. Resuming or
 * cancelling clears the level's paused flag and removes this screen, while exit also opens the
 * main menu and asks every other non-menu screen to exit. The background sprite is loaded and
 * unloaded with the screen's content and drawn before the menu so the buttons appear on top.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.Audio;
using XEngine.Framework.GameState;
using XEngine.Framework.UI;

namespace Nonsentience
{
    public class PauseScreen : MenuScreen
    {
        private Sprite background;

        private LevelScreen levelScreen;

        public PauseScreen(LevelScreen levelScreen)
            : base(@"Fonts\Tahoma")
        {
            MenuPosition = new Vector2(200, 360);
            MenuOffPosition = new Vector2(200, 360);
            IsPopup = true;
            background = new Sprite(@"Textures\pause_bg");
            this.levelScreen = levelScreen;
        }

        protected override List<MenuEntry> AddMenuEntries()
        {
            List<MenuEntry> entries = new List<MenuEntry>();

            // Buttons stack downward from the first position in 100-unit steps: Y is -237, -137,
            // -37 and 63 for resume, controls, options and exit.
            int offset = 100;
            Vector2 position = new Vector2(130, -237);

            MenuButton resumeMenuEntry = 
                new MenuButton("",this, @"Models\UI\pause_resume");

            resumeMenuEntry.setPosition(position);
            resumeMenuEntry.Selected += resumeMenuEntry_selected;
            resumeMenuEntry.Highlighted += delegate(object a, EventArgs b) { AudioManager.PlayCue("SystemBeep"); };
            entries.Add(resumeMenuEntry);
            position.Y += offset;

            MenuButton controlsMenuEntry =
                new MenuButton("", this, @"Models\UI\pause_controls");

            controlsMenuEntry.setPosition(position);
            controlsMenuEntry.Selected += controlsMenuEntry_selected;
            controlsMenuEntry.Highlighted += delegate(object a, EventArgs b) { AudioManager.PlayCue("SystemBeep"); };
            entries.Add(controlsMenuEntry);
            position.Y += offset;
            
            MenuButton optionsMenuEntry =
                new MenuButton("", this, @"Models\UI\pause_options");
            
            optionsMenuEntry.setPosition(position);
            optionsMenuEntry.Selected += optionsMenuEntry_selected;

            optionsMenuEntry.Highlighted += delegate(object a, EventArgs b) { AudioManager.PlayCue("SystemBeep"); };
            
            entries.Add(optionsMenuEntry);
            position.Y += offset;

            MenuButton exitMenuEntry =
                new MenuButton("", this, @"Models\UI\pause_exit");

            exitMenuEntry.setPosition(position);
            exitMenuEntry.Selected += exitMenuEntry_Selected;

            exitMenuEntry.Highlighted += delegate(object a, EventArgs b) { AudioManager.PlayCue("SystemBeep"); };
            
            entries.Add(exitMenuEntry);

            return entries;
        }

        void resumeMenuEntry_selected(object sender, EventArgs e)
        {
            // Resume reuses the cancel path, so it beeps, unpauses the level and removes this
            // screen.
            OnCancel();
        }

        void controlsMenuEntry_selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
            // The controls screen is added without removing the pause menu.
            ScreenManager.AddScreen(new ControlsScreen());
        }

        void optionsMenuEntry_selected(object sender, EventArgs e)
        {
            // Options are not edited in game; a message box shows where the settings file is kept.
            ScreenManager.AddScreen(new MessageBoxScreen(String.Format(
"You can change the options by editing the settings file located at:\n\n{0}", 
NonsentienceGame.SettingsFileLocation), 
@"Fonts\Tahoma", new Color(153, 217, 247), new Color(60, 60, 60),
new Color(0, 0, 0), new Color(153, 217, 247)));
        }

        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            // Cancelling first unpauses the level and removes this screen, then the main menu is
            // added, and every remaining screen that is neither a main menu nor a pause screen is
            // told to exit.
            OnCancel();
            ScreenManager.AddScreen(new MainMenuScreen());

            Screen[] screens = ScreenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
                if (!(screens[i] is MainMenuScreen) && !(screens[i] is PauseScreen))
                    screens[i].ExitScreen();
        }

        /// <summary>
        /// Clears the level's paused flag before removing the screen, so the level resumes once the
        /// popup is gone.
        /// </summary>
        protected override void OnCancel()
        {
            AudioManager.PlayCue("SystemBeep");
            levelScreen.IsPaused = false;
            ScreenManager.RemoveScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            // The background is drawn in its own alpha-blended batch before the base draw, so the
            // menu buttons land on top of it.
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            background.Draw(gameTime, ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            background.LoadContent(Content);

        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            background.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

    }
}
