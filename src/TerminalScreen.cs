/*
 * A popup terminal menu whose set of buttons is chosen by constructor flags. AddMenuEntries stacks
 * each enabled option button downward, then createBlankButtons fills the rest of five slots with
 * blank sprites, and Draw renders the background and blanks before the base menu. Most handlers
 * call OnCancel first, which removes this screen and any BackgroundScreen. A handler may then
 * queue a loading screen for another level, toggle every laser array in the scene, or push a log
 * screen. World switches carry the stored player position into the new level screen; opening a
 * door does not.
 */
using System;
using Microsoft.Xna.Framework;
using XEngine.Framework.GameState;
using XEngine.Framework.Graphics;
using XEngine.Framework.UI;
using XEngine.Framework.Audio;
using XEngine.Framework.InputDevices;
using BoxCollider;

namespace Nonsentience
{
    /// <summary>
    /// This is the in-game navigation terminal screen. It needs a level as a parameter.
    /// </summary>
    public class TerminalScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Used only by the laser toggle, which walks its Objects.
        /// </summary>
        Scene scene;

        string realWorldFilename;
        /// <summary>
        /// The default paths here are overwritten by the constructor arguments.
        /// </summary>
        string loadingRealScreenFile = "Textures\\LoadingScreens\\loading screen 1real";

        string dataWorldFilename;
        string loadingDataScreenFile = "Textures\\LoadingScreens\\loading screen 1data";

        string openDoorFilename;

        /// <summary>
        /// The constructor replaces this with logFile; an empty value is handled by the log
        /// handler, which falls back to the same default path.
        /// </summary>
        string logScreenFile = "Textures\\log_bg";

        /// <summary>
        /// Sprites that fill the unused option slots; Draw, LoadContent and UnloadContent iterate
        /// over them.
        /// </summary>
        Sprite[] blankButtons;
        Sprite background;

        /// <summary>
        /// Each flag decides whether AddMenuEntries creates the matching button, and the order of
        /// the checks there fixes the button order.
        /// </summary>
        bool openDoorEnabled;
        /// <summary>
        /// Chooses between a data-world level screen and a real-world level screen when a door
        /// opens.
        /// </summary>
        bool openDoorToDataWorld;
        bool switchToDataEnabled;
        bool switchToRealEnabled;
        bool toggleLasersEnabled;
        bool canNotOpenDoorEnabled;
        bool showLogEnabled;

        /// <summary>
        /// Handed to the new level screen on a world switch; door opening ignores it.
        /// </summary>
        Vector3 playerPosition;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public TerminalScreen(Scene level, bool openDoor, bool switchToData, string dataWorldFile, bool switchToReal, string realWorldFile, bool toggleLasers, bool canNotOpenDoor, bool doorToDataWorld, string doorFile, string loadDataFile, string loadRealFile, bool showLog, string logFile, Vector3 playerPosition)
            : base("Fonts\\Tahoma")
        {
            openDoorEnabled = openDoor;
            openDoorToDataWorld = doorToDataWorld;
            switchToDataEnabled = switchToData;
            switchToRealEnabled = switchToReal;
            toggleLasersEnabled = toggleLasers;
            canNotOpenDoorEnabled = canNotOpenDoor;
            showLogEnabled = showLog;
            logScreenFile = logFile;

            MenuPosition = new Vector2(200, 360);
            MenuOffPosition = new Vector2(200, 360);
            
            realWorldFilename = realWorldFile;
            dataWorldFilename = dataWorldFile;
            openDoorFilename = doorFile;
            loadingRealScreenFile = loadRealFile;
            loadingDataScreenFile = loadDataFile;

            IsPopup = true;
            
            scene = level;
            
            // Starts empty, so the sprite loops do nothing until createBlankButtons replaces the
            // array, and do nothing ever when all five slots are filled.
            blankButtons = new Sprite[0];
            background = new Sprite("Textures\\terminal_bg");

            this.playerPosition = playerPosition;
        }

        /// <summary>
        /// Adds the menu entries to the menu.
        /// </summary>
        protected override System.Collections.Generic.List<MenuEntry> AddMenuEntries()
        {
            System.Collections.Generic.List<MenuEntry> menuEntries = new System.Collections.Generic.List<MenuEntry>();

            // Buttons start at (200, -220) and step down by 82. An extra 8 is added before the
            // third button, and also before the fifth in the last two checks. For example, open
            // door, data and real give y -220, -138 and -48 (-56 + 8).
            int dist = 82;
            int numButtons = 0;
            Vector2 pos = new Vector2(200, -220);

            if (openDoorEnabled)
            {
                MenuButton openDoorMenuEntry = new MenuButton("", this, @"Models\UI\open_door");
                openDoorMenuEntry.setPosition(pos);
                openDoorMenuEntry.Selected += openDoorMenuEntry_selected;
                menuEntries.Add(openDoorMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            // The first two checks never add the extra 8 because numButtons can only be 0 or 1
            // there.
            if (switchToDataEnabled)
            {
                MenuButton dataWorldMenuEntry = new MenuButton("", this, @"Models\UI\shift_to_data");
                dataWorldMenuEntry.setPosition(pos);
                dataWorldMenuEntry.Selected += dataWorldMenuEntry_Selected;
                menuEntries.Add(dataWorldMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            if (switchToRealEnabled)
            {
                // This spacing is applied only when this button would be the third.
                if (numButtons == 2)
                    pos.Y = pos.Y + 8;
                MenuButton realWorldMenuEntry = new MenuButton("", this, @"Models\UI\shift_to_real");
                realWorldMenuEntry.setPosition(pos);
                realWorldMenuEntry.Selected += realWorldMenuEntry_Selected;
                menuEntries.Add(realWorldMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            if (toggleLasersEnabled)
            {
                if (numButtons == 2)
                    pos.Y = pos.Y + 8;

                MenuButton toggleLasersMenuEntry = new MenuButton("", this, @"Models\UI\toggle_laser");
                toggleLasersMenuEntry.setPosition(pos);
                toggleLasersMenuEntry.Selected += toggleLasersMenuEntry_Selected;
                menuEntries.Add(toggleLasersMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            if (canNotOpenDoorEnabled)
            {
                // These last two checks also apply the extra 8 when their button would be the
                // fifth.
                if (numButtons == 2 || numButtons == 4)
                    pos.Y = pos.Y + 8;

                // This uses the same model as the real open-door button, but its handler only
                // closes the terminal.
                MenuButton fakeOpenDoorMenuEntry = new MenuButton("", this, @"Models\UI\open_door");
                fakeOpenDoorMenuEntry.setPosition(pos);
                fakeOpenDoorMenuEntry.Selected += fakeOpenDoorMenuEntry_selected;
                menuEntries.Add(fakeOpenDoorMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            if (showLogEnabled)
            {
                if (numButtons == 2 || numButtons == 4)
                    pos.Y = pos.Y + 8;

                MenuButton showLogMenuEntry = new MenuButton("", this, @"Models\UI\viewlog");
                showLogMenuEntry.setPosition(pos);
                showLogMenuEntry.Selected += showLogMenuEntry_selected;
                menuEntries.Add(showLogMenuEntry);
                numButtons++;
                pos.Y = pos.Y + dist;
            }

            // The count covers only option buttons; the exit button added below is not counted, so
            // it never takes a slot.
            createBlankButtons(numButtons);

            // The exit button has a fixed position independent of how many options exist.
            MenuButton resumeMenuEntry = new MenuButton("", this, @"Models\UI\terminal_exit");

            resumeMenuEntry.setPosition(new Vector2(393, 255));

            resumeMenuEntry.Selected += exitMenuEntry_Selected;
            menuEntries.Add(resumeMenuEntry);

            //add beepy code
            foreach (MenuEntry m in menuEntries)
            {
                // Every entry, including exit, beeps when highlighted.
                m.Highlighted += delegate(object sender, EventArgs e)
                {
                    AudioManager.PlayCue("SystemBeep");
                };
            }


            return menuEntries;
        }

        /// <summary>
        /// This fills slots numOptions through 4 with blank sprites at fixed positions. For
        /// numOptions 3 the array holds 2 sprites, for indices 3 and 4, at y 394 and 483. For 5 it
        /// returns early and keeps the current array.
        /// </summary>
        private void createBlankButtons(int numOptions)
        {
            if (numOptions == 5)
            {
                return;
            }
            blankButtons = new Sprite[5 - numOptions];
            // The index starts at numOptions so that the blanks occupy the slots below the real
            // buttons.
            int index = numOptions;
            for (int i = 0; i < blankButtons.Length; index++, i++)
            {
                blankButtons[i] = new Sprite(@"Models\UI\terminal_blank");
                switch (index)
                {
                    case 0:
                        blankButtons[i].Position = new Vector2(400, 139);
                        break;
                    case 1:
                        blankButtons[i].Position = new Vector2(400, 221);
                        break;
                    case 2:
                        blankButtons[i].Position = new Vector2(400, 311);
                        break;
                    case 3:
                        blankButtons[i].Position = new Vector2(400, 394);
                        break;
                    case 4:
                        blankButtons[i].Position = new Vector2(400, 483);
                        break;
                }
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// This closes the terminal first. With an empty door filename it only calls ExitScreen.
        /// Otherwise it goes to the ending when the filename equals EndingVideoTrigger, or else
        /// loads the door's level in the data or real world depending on openDoorToDataWorld.
        /// </summary>
        void openDoorMenuEntry_selected(object sender, EventArgs e)
        {
            OnCancel();

            if (!openDoorFilename.Equals(""))
            {
                ExitScreen();
                if (openDoorFilename == NonsentienceGame.EndingVideoTrigger)
                {
                    // Every remaining screen is told to exit before EndingScreen is added.
                    foreach (Screen screen in ScreenManager.GetScreens())
                    {
                        screen.ExitScreen();
                    }
                    ScreenManager.AddScreen(new EndingScreen());
                }
                else if (this.openDoorToDataWorld)
                    ScreenManager.AddScreen(new CustomLoadingScreen(ScreenManager, new DataWorldLevelScreen(ScreenManager.Game, openDoorFilename), loadingDataScreenFile ));

                else
                    ScreenManager.AddScreen(new CustomLoadingScreen(ScreenManager, new RealWorldLevelScreen(ScreenManager.Game, openDoorFilename), loadingRealScreenFile ));
            }
            else
                ExitScreen();
        }

        /// <summary>
        /// This only closes the terminal; nothing else changes.
        /// </summary>
        void fakeOpenDoorMenuEntry_selected(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// This plays the Shift cue and closes the terminal. If dataWorldFilename is empty, nothing
        /// else happens.
        /// </summary>
        void dataWorldMenuEntry_Selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("Shift");
            OnCancel();

            if (!dataWorldFilename.Equals(""))
            {
                ExitScreen();
                ScreenManager.AddScreen(
                    new CustomLoadingScreen(ScreenManager, new DataWorldLevelScreen(ScreenManager.Game, dataWorldFilename, playerPosition),  loadingDataScreenFile));
            }
        }

        /// <summary>
        /// This is the real-world counterpart of the data-world switch, with the same
        /// empty-filename rule.
        /// </summary>
        void realWorldMenuEntry_Selected(object sender, EventArgs e)
        {
            AudioManager.PlayCue("Shift");
            OnCancel();

            if (!realWorldFilename.Equals(""))
            {
                ExitScreen();
                ScreenManager.AddScreen(
                    new CustomLoadingScreen(ScreenManager, new RealWorldLevelScreen(ScreenManager.Game, realWorldFilename, playerPosition), loadingRealScreenFile));
            }
        }

        /// <summary>
        /// This closes the terminal, then flips each LaserArray in the scene on its own. Mixed
        /// states stay mixed: one active and one inactive array swap to inactive and active.
        /// </summary>
        void toggleLasersMenuEntry_Selected(object sender, EventArgs e)
        {
            OnCancel();
	    foreach ( ObjectX o in scene.Objects ) 
	    {
		if ( o is LaserArray ) 
		{
			LaserArray laserArray = o as LaserArray;
			if ( laserArray.isActive() ) 
			{
				laserArray.Deactivate();
			} 
			else 
			{
				laserArray.Activate();
			}
		}
	    }
        }

        /// <summary>
        /// This does not call OnCancel, so the terminal stays open under the pushed LogScreen.
        /// </summary>
        void showLogMenuEntry_selected(object sender, EventArgs e)
        {
            if (logScreenFile != "")
                ScreenManager.AddScreen(new LogScreen(logScreenFile));
            else
                ScreenManager.AddScreen(new LogScreen("Textures\\log_bg"));
        }

        void exitMenuEntry_Selected(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Closes the terminal and removes any background screens.
        /// </summary>
        protected override void OnCancel()
        {
            AudioManager.PlayCue("SystemBeep");
            ScreenManager.RemoveScreen(this);
            // The screen list is read after this screen is removed.
            Screen[] screens = ScreenManager.GetScreens();
            foreach (Screen screen in screens)
            {
                // Comparing the full type name matches only that exact type, not subclasses of
                // BackgroundScreen.
                if (screen.GetType().FullName == "XEngine.Framework.GameState.BackgroundScreen")
                    ScreenManager.RemoveScreen(screen);
            }
        }

        #endregion

        #region Content Loading

        /// <summary>
        /// The background and blanks are drawn in one batch with SaveState, so base.Draw renders
        /// the buttons over them with the device state restored.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.AlphaBlend, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.SaveStateMode.SaveState);

            background.Draw(gameTime, ScreenManager.SpriteBatch);

            foreach (Sprite b in blankButtons)
            {
                b.Draw(gameTime, ScreenManager.SpriteBatch);
            }

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// This loads whatever blank sprites exist at this point, along with the background,
        /// through Content.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            foreach (Sprite b in blankButtons)
            {
                b.LoadContent(Content);
            }
            background.LoadContent(Content);
        }

        /// <summary>
        /// This unloads the same sprites that LoadContent loaded.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            foreach (Sprite b in blankButtons)
            {
                b.UnloadContent();
            }
            background.UnloadContent();
        }

        #endregion
    }
}
