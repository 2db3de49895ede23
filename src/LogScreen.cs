/*
 * Shows a popup menu screen with a background sprite, loaded from the path passed in, under a
 * single exit button. Selecting exit, or cancelling, removes the screen from the screen manager.
 * The background loads and unloads alongside the base menu content and draws in its own sprite
 * batch before the menu draws on top.
 */
using System;
using System.Collections.Generic;
using XEngine.Framework.GameState;
using XEngine.Framework.UI;
using XEngine.Framework.View;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Nonsentience
{
    public class LogScreen : MenuScreen
    {
        Sprite background;

        public LogScreen(string screenBG)
            : base("Fonts\\Tahoma")
        {
            // Both positions are the same point, so the menu sits at one spot whichever of the two
            // the base class uses.
            MenuPosition = new Vector2(872, 643);
            MenuOffPosition = new Vector2(872, 643);

            IsPopup = true;

            background = new Sprite(screenBG);
        }

        /// <summary>
        /// Returns a list of menu entries that will be useful
        /// </summary>
        protected override List<MenuEntry> AddMenuEntries()
        {
            List<MenuEntry> entries = new List<MenuEntry>();

            // The label is empty; the button's look comes from the terminal_exit texture path.
            MenuButton exitMenuEntry = new MenuButton("", this, "Models\\UI\\terminal_exit");
            exitMenuEntry.setPosition(Vector2.Zero);
            exitMenuEntry.Selected += new EventHandler(exitMenuEntry_Selected);

            entries.Add(exitMenuEntry);


            return entries;
        }

        /// <summary>
        /// Event for the exit menu option
        /// </summary>
        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            // Goes through OnCancel so the button and the cancel input close the screen the same
            // way.
            OnCancel();
        }


        /// <summary>
        /// Cancel brings you back to the previous screen
        /// </summary>
        protected override void OnCancel()
        {

            ScreenManager.RemoveScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            // SaveStateMode.SaveState restores the device render state at End, so the background
            // batch does not change the state the base menu draws with afterward.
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
