/*
 * Runs the game from fresh home directories through GameRun and checks the first start, the
 * settings file, main menu navigation and quitting. Settings are kept in
 * SavedGames/Nonsentience/Settings.xml under the home passed to GameRun.Run. The file is read back
 * with XmlSerializer to compare with GameSettings. EffectManager.DetailLevel is checked to follow
 * the IsHighQualityOn setting.
 */
using System.IO;
using System.Xml.Serialization;
using XEngine.Framework.Graphics;
using Xunit;

namespace Nonsentience.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Builds the same path that the options dialog shows for a given home.
        /// </summary>
        static string SettingsFile(string home)
        {
            return Path.Combine(home, "SavedGames", "Nonsentience", "Settings.xml");
        }

        [Fact]
        public void FirstStartWritesDefaultSettingsAndShowsMainMenu()
        {
            string home = GameRun.NewHome();
            string output = GameRun.Run("x120\n", home);

            GameSettings settings;
            using (FileStream stream = File.OpenRead(SettingsFile(home)))
                settings = (GameSettings)new XmlSerializer(typeof(GameSettings)).Deserialize(stream);
            // A fresh home gets a settings file written with these default values.
            Assert.Equal(new GameSettings(true, true, 2.2f, 4f, 0.6f, 1.5f), settings);
            Assert.Equal(EffectManager.DetailLevels.High, EffectManager.DetailLevel);
            Assert.Equal("frame 1: Textures\\menu_bg (0,0) | Models\\UI\\new_game_selected (337,307) | " +
                "Models\\UI\\options_up (337,369) | Models\\UI\\controls_up (337,431) | Models\\UI\\exit_up (337,493)",
                GameRun.LastFrame(output));
        }

        [Fact]
        public void ExistingSettingsAreReadNotRewritten()
        {
            string home = GameRun.NewHome();
            // An empty script still starts the game once, which creates the settings file.
            GameRun.Run("", home);
            string file = SettingsFile(home);
            // Turns IsHighQualityOn off in the saved XML.
            string edited = File.ReadAllText(file).Replace("<IsHighQualityOn>true", "<IsHighQualityOn>false");
            File.WriteAllText(file, edited);

            GameRun.Run("x2\n", home);

            // The file is left exactly as edited, and the detail level follows the edited value.
            Assert.Equal(edited, File.ReadAllText(file));
            Assert.Equal(EffectManager.DetailLevels.Low, EffectManager.DetailLevel);
        }

        [Fact]
        public void UpAndDownMoveTheSelectionWithABeep()
        {
            // Each key is followed by one blank line.
            string output = GameRun.Run("Down\n\nDown\n\nUp\n\n");

            string[] lines = GameRun.Lines(output);
            string[] expected =
            {
                "cue SystemBeep", "new_game_selected (337,307)", "options_selected (337,369)", "cue SystemBeep",
                "controls_selected (337,431)", "cue SystemBeep", "options_selected (337,369)",
            };
            // Every line must contain its expected fragment, in order, and no extra lines may
            // appear.
            Assert.Equal(expected.Length, lines.Length);
            for (int i = 0; i < lines.Length; i++)
                Assert.Contains(expected[i], lines[i]);
        }

        /// <summary>
        /// Both paths quit: choosing Exit (three Downs from New Game, then Enter), or pressing
        /// Escape on the main menu.
        /// </summary>
        [Theory]
        [InlineData("Down\n\nDown\n\nDown\n\nEnter\nx60\n")]
        [InlineData("Escape\nx60\n")]
        public void ExitQuitsAtOnce(string input)
        {
            string output = GameRun.Run(input);

            string[] lines = GameRun.Lines(output);
            Assert.Equal("cue SystemBeep", lines[lines.Length - 1]);
            // No frame 2 is printed after the last beep, even though the script waits 60 more
            // frames.
            Assert.DoesNotContain("frame 2", output.Substring(output.LastIndexOf("cue SystemBeep")));
        }
    }
}
