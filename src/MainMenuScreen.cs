/*
 * Runs the title menu with four image buttons: starting the first real-world level, showing where
 * the settings file lives, opening the controls screen, and quitting the game. Each button is a
 * MenuButton built from a model resource, scaled to 0.64 and given a fixed offset, and all four
 * share a highlight handler that beeps. Starting a game exits this screen first and then queues
 * the level behind a loading screen, while the options and controls choices stack a screen on top
 * without exiting. Cancelling and the exit button both end the whole game through OnCancel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine;
using XEngine.Framework;
using XEngine.Framework.Core;
using XEngine.Framework.Graphics;
using XEngine.Framework.Input;
using XEngine.Framework.Content;
using XEngine.Framework.Design;
using XEngine.Framework.Network;
using XEngine.Framework.UI;
using XEngine.Framework.GameState;
using XEngine.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Nonsentience
{
    public class MainMenuScreen : MenuScreen
    {
        Sprite background;

        public MainMenuScreen()
            : base("Fonts\\Tahoma")
        {
            MenuPosition = new Vector2(50f, 50f);
            MenuOffPosition = new Vector2(50f, 50f);
            IsPopup = true;
            background = new Sprite("Textures\\menu_bg");
        }

        protected override List<MenuEntry> AddMenuEntries()
        {
            // All four buttons share x = 187 + 100 = 287 and step down by 62 units, so y is 257,
            // 319, 381 and 443 for new game, options, controls and exit.
            List<MenuEntry> entries = new List<MenuEntry>();

            MenuButton newGameMenuEntry = new MenuButton("", this, "Models\\UI\\new_game");
            newGameMenuEntry.setScale(new Vector2(0.64f, 0.64f));
            newGameMenuEntry.setPosition(new Vector2(187.0f + 100.0f, 257.0f));
            newGameMenuEntry.Selected += new EventHandler(newGameMenuEntry_Selected);
            newGameMenuEntry.Highlighted += new EventHandler(menuEntry_Highlighted);
            entries.Add(newGameMenuEntry);

            MenuButton optionsMenuEntry = new MenuButton("", this, "Models\\UI\\options");
            optionsMenuEntry.setScale(new Vector2(0.64f, 0.64f));
            optionsMenuEntry.setPosition(new Vector2(187.0f + 100.0f, 257.0f + 62.0f));
            optionsMenuEntry.Selected += new EventHandler(optionsMenuEntry_Selected);
            optionsMenuEntry.Highlighted += new EventHandler(menuEntry_Highlighted);
            entries.Add(optionsMenuEntry);

            MenuButton controlsMenuEntry = new MenuButton("", this, "Models\\UI\\controls");
            controlsMenuEntry.setScale(new Vector2(0.64f, 0.64f));
            controlsMenuEntry.setPosition(new Vector2(187.0f +100.0f, 257.0f + 62.0f*2f));
            controlsMenuEntry.Selected += new EventHandler(controlsMenuEntry_Selected);
            controlsMenuEntry.Highlighted += new EventHandler(menuEntry_Highlighted);
            entries.Add(controlsMenuEntry);

            MenuButton exitMenuEntry = new MenuButton("", this, "Models\\UI\\exit");
            exitMenuEntry.setScale(new Vector2(0.64f, 0.64f));
            exitMenuEntry.setPosition(new Vector2(187.0f + 100.0f, 257.0f + 62.0f*3f));
            exitMenuEntry.Selected += new EventHandler(exitMenuEntry_Selected);
            exitMenuEntry.Highlighted += new EventHandler(menuEntry_Highlighted);
            entries.Add(exitMenuEntry);

            return entries;
        }

        void menuEntry_Highlighted(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
        }

        /// <summary>
        /// The level file is fixed here as level1Real.xml; nothing from
        /// NonsentienceGame.CurrentLevelFile is read.
        /// </summary>
        void newGameMenuEntry_Selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
            ExitScreen();
            ScreenManager.AddScreen(
                new CustomLoadingScreen(ScreenManager,
                    new RealWorldLevelScreen(ScreenManager.Game, "Content\\Scenes\\level1Real.xml"),
                    "Textures\\LoadingScreens\\Intro Screen"));
        }

        /// <summary>
        /// The message shows SettingsFileLocation, which stays empty when no storage device was
        /// chosen at startup, so the path line can be blank.
        /// </summary>
        void optionsMenuEntry_Selected(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new MessageBoxScreen(string.Format("You can change the options " +
                "by editing the settings file located at:\n\n{0}", 
                NonsentienceGame.SettingsFileLocation),
                "Fonts\\Tahoma", new Color(153, 217, 247), new Color(60, 60, 60),
                new Color(0, 0, 0), new Color(153, 217, 247)));
        }

        void controlsMenuEntry_Selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
            ScreenManager.AddScreen(new ControlsScreen());
        }

        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Cancel exits the game outright instead of returning to an earlier screen, since this
        /// menu is the first screen added after settings load.
        /// </summary>
        protected override void OnCancel()
        {
            AudioManager.PlayCue("SystemBeep");
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// The background is drawn in its own sprite batch pass before base.Draw draws the buttons
        /// over it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred,
                SaveStateMode.SaveState);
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
