/*
 * Shows a popup menu after the player dies that either restarts the current level behind a loading
 * screen or returns to the main menu. Both choices end this screen with ExitScreen before adding
 * the next screen to the ScreenManager. Which level to rebuild is read from the static
 * CurrentLevelType and CurrentLevelFile on NonsentienceGame, so those must be set before this
 * screen opens. The background sprite is drawn in its own sprite batch pass underneath the menu
 * entries drawn by the base class.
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
using System.Xml.Serialization;

namespace Nonsentience
{
    public class DeathScreen : MenuScreen
    {
        Sprite background;
        public DeathScreen()
            : base("Fonts\\Tahoma")
        {
            MenuPosition = new Vector2(200f, 360f);
            MenuOffPosition = new Vector2(100f, 720f);
            IsPopup = true;
            background = new Sprite("Textures\\death_bg");
        }

        /// <summary>
        /// Button positions are offsets that MenuButton.Update adds to the position the menu passes
        /// in; the continue button sits at y = -2 * 62 = -124, which is 122 units above the exit
        /// button at y = -2.
        /// </summary>
        protected override List<MenuEntry> AddMenuEntries()
        {
            List<MenuEntry> entries = new List<MenuEntry>();

            MenuButton continueMenuEntry = new MenuButton("", this, "Models\\UI\\death_continue");
            continueMenuEntry.setPosition(new Vector2(127.0f, -2f * 62f));
            continueMenuEntry.Selected += new EventHandler(continueMenuEntry_Selected);
            continueMenuEntry.Highlighted += new EventHandler(menuEntry_Highlighted);
            entries.Add(continueMenuEntry);

            MenuButton exitMenuEntry = new MenuButton("", this, "Models\\UI\\death_quit");
            exitMenuEntry.setPosition(new Vector2(127.0f, -2f));
            exitMenuEntry.Selected += new EventHandler(exitMenuEntry_Selected);
            entries.Add(exitMenuEntry);

            return entries;
        }

        void menuEntry_Highlighted(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
        }

        void continueMenuEntry_Selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("SystemBeep");
            ExitScreen();
            // The level is rebuilt from scratch: a DataWorld or RealWorld type reloads
            // CurrentLevelFile, while any other type, including a null one, falls back to
            // TestLevelScreen, which takes no file.
            if (NonsentienceGame.CurrentLevelType == typeof(DataWorldLevelScreen))
            {
                ScreenManager.AddScreen(
                    new CustomLoadingScreen(ScreenManager,
                        new DataWorldLevelScreen(ScreenManager.Game,
                        NonsentienceGame.CurrentLevelFile),
                        "Textures\\death_bg"));
            }

            else if (NonsentienceGame.CurrentLevelType == typeof(RealWorldLevelScreen))
            {
                ScreenManager.AddScreen(
                    new CustomLoadingScreen(ScreenManager,
                        new RealWorldLevelScreen(ScreenManager.Game,
                        NonsentienceGame.CurrentLevelFile),
                        "Textures\\death_bg"));
            }
            else
            {
                ScreenManager.AddScreen(
                    new CustomLoadingScreen(ScreenManager,
                        new TestLevelScreen(ScreenManager.Game),
                        "Textures\\death_bg"));
            }
        }

        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Cancel and the exit button share this path, so both play the beep and swap this screen
        /// for a fresh MainMenuScreen.
        /// </summary>
        protected override void OnCancel()
        {
            AudioManager.PlayCue("SystemBeep");
            ExitScreen();
            ScreenManager.AddScreen(new MainMenuScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            // The background gets its own Begin/End pair before base.Draw, so the menu entries are
            // drawn on top of it.
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred, SaveStateMode.SaveState);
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
    }
}
