/*
 * Plays the "BossMusic" cue and shows seven splash images one after another, then returns to the
 * main menu. Each frame in which the screen manager holds a single screen (the previous splash has
 * exited), Update adds the next splash. After the last splash it stops the music, exits, and adds
 * a MainMenuScreen.
 */
using System;
using XEngine.Framework.GameState;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using XEngine.Framework.Audio;

namespace Nonsentience
{
    public class EndingScreen : Screen
    {
        private readonly Cue music;
        private readonly SplashScreen[] screens = new SplashScreen[7];
        /// <summary>
        /// Starts at -1 so that the first increment in Update selects screens[0].
        /// </summary>
        private int index = -1;

        public EndingScreen()
        {
            music = AudioManager.PlayCue("BossMusic");
            // Example: i = 0 gives "Textures\\EndScreens\\1" shown for 4 s, and i = 6 gives
            // "...\\7" shown for 10 s.
            for (int i = 0; i < screens.Length; i++)
                screens[i] = new SplashScreen("Textures\\EndScreens\\" + (i + 1), i == screens.Length - 1 ? TimeSpan.FromSeconds(10) : TimeSpan.FromSeconds(4));
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (ScreenManager.GetScreens().Length == 1)
            {
                if (++index == screens.Length)
                {
                    if (music != null && !music.IsDisposed)
                        music.Stop(AudioStopOptions.Immediate);
                    ExitScreen();
                    ScreenManager.AddScreen(new MainMenuScreen());
                }
                else ScreenManager.AddScreen(screens[index]);
            }
        }

        public override void Draw(GameTime gameTime) { }
    }
}
