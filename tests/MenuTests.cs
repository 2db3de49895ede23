/*
 * Drives the game with scripted key input through GameRun and checks the main menu, options
 * dialog, controls screen and pause menu. Each test reads either the printed draw output or the
 * stack from NonsentienceGame.ScreenManager. Some runs pass a per-frame callback that samples
 * screen or player state. Several runs share the same opening keys and differ only at the end. The
 * assertions after the last run read the static ScreenManager, so they see whatever the most
 * recent Run left there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using XEngine.Framework.GameState;
using Xunit;

namespace Nonsentience.Tests
{
    public class MenuTests
    {
        [Fact]
        public void NewGameLoadsTheFirstLevelBehindTheLoadingScreen()
        {
            // Each entry is the whole stack for one callback, with type names joined by commas, so
            // an entry equal to a single type name means that screen was alone on the stack.
            List<string> screens = new List<string>();
            string output = GameRun.Run("Enter\nx600\n", null, frame =>
                screens.Add(string.Join(",", Array.ConvertAll(NonsentienceGame.ScreenManager.GetScreens(), s => s.GetType().Name))));

            // The loading screen's intro image is drawn before the level starts.
            Assert.Contains("frame 2: Textures\\LoadingScreens\\Intro Screen (0,0)\n", output);
            Assert.Contains("cue RealWorldMusic\n", output);
            // The health text appears twice at the same spot, which is the text drawn with its
            // shadow.
            Assert.Equal("frame 4: \"Health: 100%\" (5,5) | \"Health: 100%\" (5,5)", GameRun.LastFrame(output));
            Assert.Equal("RealWorldLevelScreen", screens[screens.Count - 1]);
            // With 602 samples and 598 of them level-only, only four callbacks saw the menu or the
            // loading screen on the stack.
            Assert.Equal(602, screens.Count);
            Assert.Equal(598, screens.FindAll(s => s == "RealWorldLevelScreen").Count);
            Assert.Equal("Content\\Scenes\\level1Real.xml", NonsentienceGame.CurrentLevelFile);
        }

        [Fact]
        public void OptionsShowsTheSettingsPathUntilClosed()
        {
            string home = GameRun.NewHome();
            // Down selects Options and Enter opens the dialog. Escape closes it, and the final
            // Down moves the selection from Options to Controls.
            string output = GameRun.Run("Down\n\nEnter\nx3\nEscape\nx3\nDown\n\n", home);

            string settings = System.IO.Path.Combine(home, "SavedGames", "Nonsentience", "Settings.xml");
            // The message includes the full settings path under the fresh home. The doubled
            // backslash before n matches the output, which prints the dialog's newlines as a
            // backslash followed by n.
            Assert.Contains("\"You can change the options by editing the settings file located at:\\n\\n" + settings + "\" (", output);
            Assert.DoesNotContain("You can change", GameRun.LastFrame(output));
            // Controls being selected shows that the main menu took input again after the dialog
            // closed.
            Assert.Contains("Models\\UI\\controls_selected", GameRun.LastFrame(output));
        }

        [Fact]
        public void ControlsToggleBetweenLayoutsAndSkipTheParkedToggle()
        {
            // Two Downs and Enter open Controls, which starts on the xbox layout. Down then Enter
            // selects the keyboard toggle and switches to the keyboard layout.
            string output = GameRun.Run("Down\n\nDown\n\nEnter\nx3\nDown\n\nEnter\nx3\n");
            string keyboard = GameRun.LastFrame(output);
            // In the keyboard layout the two toggles swap rows. Down then Up must land on the xbox
            // toggle at 650, not back on the keyboard toggle parked at 800.
            output = GameRun.Run("Down\n\nDown\n\nEnter\nx3\nDown\n\nEnter\nx3\nDown\n\nUp\n\n");
            string skipped = GameRun.LastFrame(output);
            output = GameRun.Run("Down\n\nDown\n\nEnter\nx3\nEscape\nx3\n");

            // This searches the whole output, not just the last frame, because the xbox layout
            // only appears in the frames right after Controls opens.
            Assert.Contains("Textures\\control_xbox_bg (0,0) | Models\\UI\\control_back_selected (20,650) | " +
                "Models\\UI\\control_goto_keyboard_up (500,650) | Models\\UI\\control_goto_xbox_up (500,800)", output);
            Assert.Contains("Textures\\control_keyboard_bg (0,0) | Models\\UI\\control_back_up (20,650) | " +
                "Models\\UI\\control_goto_keyboard_selected (500,800) | Models\\UI\\control_goto_xbox_up (500,650)", keyboard);
            Assert.Contains("Models\\UI\\control_goto_keyboard_up (500,800) | Models\\UI\\control_goto_xbox_selected (500,650)", skipped);
            // After Escape no controls graphics are left in the final frame.
            Assert.DoesNotContain("control_", GameRun.LastFrame(output));
        }

        /// <summary>
        /// Adds one height per LevelScreen on the stack for each call. Comparing neighbouring
        /// entries shows whether the level is still updating.
        /// </summary>
        static void WatchPlayer(List<float> heights)
        {
            foreach (Screen screen in NonsentienceGame.ScreenManager.GetScreens())
                if (screen is LevelScreen)
                    heights.Add(((LevelScreen)screen).Scene.GetObject("playerCharacter").PositionY);
        }

        [Fact]
        public void PauseStopsTheLevelUntilResumed()
        {
            List<float> heights = new List<float>();
            // Enter starts a new game, and Escape ten frames later opens the pause menu.
            string output = GameRun.Run("Enter\nx10\nEscape\nx10\n", null, frame => WatchPlayer(heights));

            Assert.Contains("Textures\\pause_bg (0,0) | Models\\UI\\pause_resume_selected (330,123) | Models\\UI\\pause_controls_up (330,223) | " +
                "Models\\UI\\pause_options_up (330,323) | Models\\UI\\pause_exit_up (330,423)", GameRun.LastFrame(output));
            // The last ten samples are equal, so the player stopped moving while paused. The two
            // samples just before them still differ, so the player was moving before the pause.
            Assert.Equal(heights[heights.Count - 1], heights[heights.Count - 10]);
            Assert.NotEqual(heights[heights.Count - 11], heights[heights.Count - 12]);

            // Enter picks the selected Resume item, and Escape closes the menu directly. Both must
            // unpause.
            foreach (string close in new[] { "Enter", "Escape" })
            {
                // Each run starts a fresh game, so the samples from the previous run are cleared.
                heights.Clear();
                output = GameRun.Run("Enter\nx10\nEscape\nx10\n" + close + "\nx5\n", null, frame => WatchPlayer(heights));
                Assert.DoesNotContain("pause_bg", GameRun.LastFrame(output));
                Assert.NotEqual(heights[heights.Count - 1], heights[heights.Count - 2]);
            }
        }

        [Fact]
        public void PauseOpensControlsAndOptionsOverItAndExitsToTheMainMenu()
        {
            string controls = GameRun.Run("Enter\nx10\nEscape\nx10\nDown\n\nEnter\nx3\n");
            string closed = GameRun.Run("Enter\nx10\nEscape\nx10\nDown\n\nEnter\nx3\nEscape\nx3\n");
            // The second Enter closes the options dialog and returns to the pause menu.
            string options = GameRun.Run("Enter\nx10\nEscape\nx10\nDown\n\nDown\n\nEnter\nx3\nEnter\nx3\n");
            LevelScreen level = null;
            // Up from Resume selects Exit, the last pause item. The last LevelScreen seen is kept
            // so its music can be checked after it leaves the stack.
            string exit = GameRun.Run("Enter\nx10\nEscape\nx10\nUp\n\nEnter\nx40\n", null, frame =>
            {
                foreach (Screen screen in NonsentienceGame.ScreenManager.GetScreens())
                    if (screen is LevelScreen)
                        level = (LevelScreen)screen;
            });

            Assert.Contains("pause_bg (0,0)", GameRun.LastFrame(controls));
            Assert.Contains("Textures\\control_xbox_bg", GameRun.LastFrame(controls));
            Assert.Contains("Models\\UI\\pause_controls_selected", GameRun.LastFrame(closed));
            Assert.DoesNotContain("control_xbox_bg", GameRun.LastFrame(closed));
            Assert.Contains("You can change the options", options);
            Assert.Contains("Models\\UI\\pause_options_selected", GameRun.LastFrame(options));
            Assert.DoesNotContain("You can change", GameRun.LastFrame(options));

            // After Exit the stack holds only the main menu.
            Assert.Equal(new[] { typeof(MainMenuScreen) }, Array.ConvertAll(NonsentienceGame.ScreenManager.GetScreens(), s => s.GetType()));
            // The "frame N: " prefix is cut off before checking what is drawn first.
            Assert.StartsWith("Textures\\menu_bg (0,0)", GameRun.LastFrame(exit).Substring(GameRun.LastFrame(exit).IndexOf(": ") + 2));
            // BackgroundMusic is non-public, so it is read by reflection. Its cue must be disposed
            // once the level is gone.
            Cue music = (Cue)typeof(LevelScreen).GetProperty("BackgroundMusic", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(level, null);
            Assert.True(music.IsDisposed);
        }
    }
}
