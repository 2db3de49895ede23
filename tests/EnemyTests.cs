/*
 * Drives whole game runs through GameRun with scripted key lines, then checks the printed frame
 * and cue lines and the scene left behind once the run ends. RunLevel copies a level file over
 * level1Real.xml and adds Enter and three idle frames in front, so New Game loads the chosen
 * level, and each "xN" repeats a line's keys for N frames. The helpers pull the single
 * LevelScreen's scene, single objects by type, counts of exact lines and frame numbers out of that
 * output. The expected frame ranges read 60 frames as one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XEngine.Framework.GameState;
using XEngine.Framework.Graphics;
using Xunit;

namespace Nonsentience.Tests
{
    /// <summary>
    /// The turret, damage and death, the OCD bots and the test level. enemy_turret.xml puts the
    /// player behind a wall from the turret at (0,0,3); running forward (W) crosses an open gap into
    /// the cover of a second wall (x 4.5 to 12) and then out of the turret's detection sphere
    /// (x about 18.7).
    /// </summary>
    public class EnemyTests
    {
        static Scene LevelScene()
        {
            // Single throws unless exactly one LevelScreen is on the stack; the static
            // ScreenManager can still be read after the run has returned, which is when the tests
            // call this.
            return NonsentienceGame.ScreenManager.GetScreens().OfType<LevelScreen>().Single().Scene;
        }

        static T Find<T>(Scene scene)
        {
            // Single fails the test if the scene holds no object of type T, or more than one.
            return scene.Objects.OfType<T>().Single();
        }

        static int Count(string output, string line)
        {
            // Counts only whole lines equal to line, so a longer line that merely contains it does
            // not count.
            return GameRun.Lines(output).Count(l => l == line);
        }

        static int FrameNumber(string line)
        {
            // Frame lines begin "frame N:"; the six characters of "frame " are skipped, so "frame
            // 123: ..." gives 123.
            return int.Parse(line.Substring(6, line.IndexOf(':') - 6));
        }

        /// <summary>
        /// The turret's head yaw as the direction the head bone turns +Z to.
        /// </summary>
        static Vector3 HeadDirection(TourettesTurret turret)
        {
            // TransformNormal ignores the bone's translation, so only its rotation turns +Z, and
            // an unturned head gives +Z itself.
            return Vector3.TransformNormal(Vector3.UnitZ, turret.BonePoses["joint1"].DefaultTransform);
        }

        [Fact]
        public void TurretSpeaksWhileIdleThenFiresAtThePlayerInViewUntilThePlayerLeaves()
        {
            // After RunLevel's prefix, 930 idle frames pass, then 100 frames of running forward
            // with LeftShift held.
            string output = GameRun.RunLevel("enemy_turret.xml", "x930\nW LeftShift x100\n");

            // The cues starting "cue T" must be exactly these two, in this order: one speech while
            // idle, then a single fire cue.
            string[] cues = GameRun.Lines(output).Where(l => l.StartsWith("cue T")).ToArray();
            Assert.Equal(new[] { "cue TourettesSpeak", "cue TurretFire" }, cues);
            Scene scene = LevelScene();
            TourettesTurret turret = Find<TourettesTurret>(scene);
            PlayerCharacter player = Find<PlayerCharacter>(scene);
            Assert.Equal("Fire", turret.CurrentAnimationName);
            Vector3 toPlayer = player.Position - turret.Position;
            // Y is zeroed before normalizing, so only the yaw toward the player is compared with
            // the head's direction, to within 0.01.
            Assert.True(Vector3.Distance(Vector3.Normalize(new Vector3(toPlayer.X, 0, toPlayer.Z)), HeadDirection(turret)) < 0.01f);
            Assert.True(player.HitPoints < 100);
            TurretParticleSystem particles = Find<TurretParticleSystem>(scene);
            // The particle system sits 0.75 above the turret's base at (0,0,3).
            Assert.Equal(new Vector3(0, 0.75f, 3), particles.AbsolutePosition);
            // While firing, there must be fast particles above speed 25 and also slow ones below 5
            // lying near the ground, below Y 0.1.
            Assert.Contains(particles.Particles, p => p.Velocity.Length() > 25);
            Assert.Contains(particles.Particles, p => p.Velocity.Length() < 5 && p.Position.Y < 0.1f);

            // Through the gap, into the second wall's cover, out again and out of the sphere.
            output = GameRun.RunLevel("enemy_turret.xml", "x60\nW LeftShift x720\nx200\n");

            scene = LevelScene();
            turret = Find<TourettesTurret>(scene);
            // Past x 19, the player is beyond the sphere's edge near 18.7.
            Assert.True(Find<PlayerCharacter>(scene).PositionX > 19);
            // There are two fire cues: one while crossing the gap and one after leaving the second
            // wall's cover.
            Assert.Equal(2, Count(output, "cue TurretFire"));
            Assert.Equal("Idle", turret.CurrentAnimationName);
            // Once idle, the head yaws back to +Z.
            Assert.True(Vector3.Distance(Vector3.UnitZ, HeadDirection(turret)) < 0.01f);
            Assert.Empty(Find<TurretParticleSystem>(scene).Particles);

            // A copy added beside the turret detects and fires at the player just the same.
            TourettesTurret copy = null;
            // The callback gets the number of frames run so far, including RunLevel's four prefix
            // frames, so frame 30 falls within the 60 idle frames, before any running.
            GameRun.RunLevel("enemy_turret.xml", "x60\nW LeftShift x100\n", delegate(int frame)
            {
                // The copy is built from the level's turret and added to the same scene; if frame
                // 30 were never reached, copy would stay null.
                if (frame == 30)
                    (copy = new TourettesTurret(Find<TourettesTurret>(LevelScene()))).AddToScene(LevelScene(), true);
            });
            Assert.Equal("Fire", copy.CurrentAnimationName);
        }

        [Fact]
        public void DamageRaisesTheOverlayWhichFadesAndPlaysTheHitSoundAtMostEveryTwoSeconds()
        {
            // The run is 60 idle frames, then 150 frames running into the turret's fire, then 120
            // idle frames for the overlay to fade.
            string output = GameRun.RunLevel("enemy_turret.xml", "x60\nW LeftShift x150\nx120\n");

            string[] frames = GameRun.Lines(output).Where(l => l.Contains("Health: ")).ToArray();
            // Reads the number between "Health: " and "%", so "Health: 85%" gives 85.
            Func<string, int> health = l => int.Parse(l.Substring(l.IndexOf("Health: ") + 8).Split('%')[0]);
            // Requiring firstHit > 0 makes sure some frames at full health come before the first
            // hit.
            int firstHit = Array.FindIndex(frames, l => health(l) < 100);
            Assert.True(firstHit > 0);
            Assert.DoesNotContain(frames.Take(firstHit), l => l.Contains("DamageOverlay"));
            // On the first hurt frame, the overlay is the first item drawn, at (0,0).
            Assert.StartsWith("Textures\\DamageOverlay (0,0) | ", frames[firstHit].Substring(frames[firstHit].IndexOf(": ") + 2));
            // This is the last frame index whose health is below the frame before it, that is, the
            // last hit.
            int lastHit = Enumerable.Range(1, frames.Length - 1).Last(i => health(frames[i]) < health(frames[i - 1]));
            // Many hits keep the overlay at its most, 0.7, which fades at 0.7 per second.
            string cleared = frames.Skip(lastHit).First(l => !l.Contains("DamageOverlay"));
            // At 0.7 per second, the overlay takes 1 s, or 60 frames, to clear after the last hit;
            // the range of 58 to 62 allows two frames either way.
            Assert.InRange(FrameNumber(cleared) - FrameNumber(frames[lastHit]), 58, 62);
            // The hits came within two seconds, so only one plays the sound.
            Assert.Equal(1, Count(output, "cue DeltaHit"));
        }

        [Fact]
        public void DeathShowsTheDeathScreenAndContinueReloadsTheLevel()
        {
            // The player runs into view, stands in fire for 900 frames until dead, presses Enter
            // on the death screen, then waits 90 frames for the reload.
            string output = GameRun.RunLevel("enemy_turret.xml", "x60\nW LeftShift x100\nx900\nEnter\nx90\n");

            string[] lines = GameRun.Lines(output);
            // The quotes match the health text drawn at 0%, not some other line that mentions
            // health.
            int dead = Array.FindIndex(lines, l => l.Contains("\"Health: 0%\""));
            int shown = Array.FindIndex(lines, l => l.Contains("Textures\\death_bg (0,0) | Models\\UI\\death_continue"));
            Assert.True(dead > 0 && shown > dead);
            // The Death animation (1 s) plays first.
            Assert.InRange(FrameNumber(lines[shown]) - FrameNumber(lines[dead]), 60, 70);
            // The beep marks Continue being chosen; the search for it starts at the death screen's
            // first frame.
            int continued = Array.IndexOf(lines, "cue SystemBeep", shown);
            // On the last frame before the beep, Continue is selected at (327,236), with Quit
            // below it.
            Assert.EndsWith("Models\\UI\\death_continue_selected (327,236) | Models\\UI\\death_quit_up (327,358)",
                lines.Take(continued).Last(l => l.StartsWith("frame ")));
            // An earlier frame drew the same buttons at (230,584) and (230,706), so they do not
            // stay in one place throughout.
            Assert.Contains(lines.Take(continued), l => l.EndsWith("death_continue_selected (230,584) | Models\\UI\\death_quit_up (230,706)"));
            string[] after = lines.Skip(continued + 1).ToArray();
            // A frame drawing only death_bg follows, the loading screen shown while the level
            // reloads.
            Assert.Contains(after, l => l.EndsWith(": Textures\\death_bg (0,0)"));
            Assert.Equal("cue RealWorldMusic", after.First(l => l.StartsWith("cue")));
            Assert.EndsWith(": \"Health: 100%\" (5,5) | \"Health: 100%\" (5,5)", after.Last());
            // The reload goes through level1Real.xml, which RunLevel has overwritten with
            // enemy_turret.xml until the run ends.
            Assert.Equal(typeof(RealWorldLevelScreen), NonsentienceGame.CurrentLevelType);
            Assert.Equal("Content\\Scenes\\level1Real.xml", NonsentienceGame.CurrentLevelFile);
            Assert.True(Find<PlayerCharacter>(LevelScene()).IsAlive);
        }

        [Fact]
        public void ContinueAfterADeathInTheDataWorldReloadsThatDataWorldLevel()
        {
            // The terminal in objects_terminal.xml opens a door to the data world objects_data.xml.
            bool killed = false;
            // Tab and Enter reach the terminal, and the second Enter picks its first option, the
            // door; then come 300 frames, Enter on Continue, and 90 frames.
            string output = GameRun.RunLevel("objects_terminal.xml", "x60\nTab\nx10\nEnter\nx40\nEnter\nx100\nx200\nEnter\nx90\n", frame =>
            {
                LevelScreen level = NonsentienceGame.ScreenManager.GetScreens().OfType<LevelScreen>().SingleOrDefault();
                // The killed flag makes the kill happen only once, so the player in the reloaded
                // data world level stays alive.
                if (!killed && level is DataWorldLevelScreen)
                {
                    Find<PlayerCharacter>(level.Scene).HitPoints = 0;
                    killed = true;
                }
            });

            // DataWorldMusic plays twice: on the first load and on the reload after Continue.
            Assert.Equal(2, Count(output, "cue DataWorldMusic"));
            Assert.IsType<DataWorldLevelScreen>(NonsentienceGame.ScreenManager.GetScreens().Single());
            // The reload uses the data world's own file, not level1Real.xml.
            Assert.Equal("Levels\\objects_data.xml", NonsentienceGame.CurrentLevelFile);
            Assert.True(Find<PlayerCharacter>(LevelScene()).IsAlive);
        }

        [Theory]
        [InlineData("Down\n\nEnter\nx60\n")]
        [InlineData("Escape\nx60\n")]
        public void QuitOrEscapeOnTheDeathScreenGoesToTheMainMenu(string input)
        {
            // Each case starts from the death screen after 900 frames in fire; in the first case,
            // the blank line gives a frame with no key between Down and Enter.
            string output = GameRun.RunLevel("enemy_turret.xml", "x60\nW LeftShift x100\nx900\n" + input);

            // The dead level stays under the main menu, which is a popup.
            Assert.EndsWith("Textures\\menu_bg (0,0) | Models\\UI\\new_game_selected (337,307) | Models\\UI\\options_up (337,369) | " +
                "Models\\UI\\controls_up (337,431) | Models\\UI\\exit_up (337,493)", GameRun.LastFrame(output));
            Assert.IsType<MainMenuScreen>(NonsentienceGame.ScreenManager.GetScreens().Last());
            Assert.DoesNotContain(NonsentienceGame.ScreenManager.GetScreens(), s => s is DeathScreen);
        }

        [Fact]
        public void OcdBotsSweepWithinSoundRangeAndSpeakEveryTenSeconds()
        {
            // The bots stand out of range of the camera until it is turned round to their side of
            // the player; Home turns it back.
            string output = GameRun.RunLevel("enemy_ocdbots.xml", "x60\nLeft x95\nx1200\nHome\nx60\nLeft x95\nx60\n");

            string[] cues = GameRun.Lines(output).Where(l => l.StartsWith("cue ")).ToArray();
            // Expected order: the menu beep and level music, two sweeps, two speech pairs of a
            // single cue then a multiple cue, then two more sweeps.
            Assert.Equal(new[]
            {
                "cue SystemBeep", "cue RealWorldMusic", "cue OCDSweep", "cue OCDSweep",
                "cue SingularOCDBot", "cue MultipleOCDBots", "cue SingularOCDBot", "cue MultipleOCDBots",
                "cue OCDSweep", "cue OCDSweep",
            }, cues);
        }

        [Fact]
        public void TestLevelBuildsEveryObjectAndRunsAndIsReloadedAfterADeathInIt()
        {
            // Run is used rather than RunLevel, so no level file is copied and the test level
            // comes from the screen added in the callback.
            ScreenManager screenManager = null;
            // From the main menu, loaded the way the death screen loads it; later the player is
            // killed, and Continue on the death screen loads it again.
            string output = GameRun.Run("x3\n\nx120\n\nx150\nEnter\nx60\n", null, frame =>
            {
                // Frame 3 is the blank line after three menu frames; frame 124 is the blank line
                // after the next 120 frames.
                if (frame == 3)
                    (screenManager = NonsentienceGame.ScreenManager).AddScreen(new CustomLoadingScreen(screenManager,
                        new TestLevelScreen(screenManager.Game), "Textures\\death_bg"));
                else if (frame == 124)
                    Find<PlayerCharacter>(LevelScene()).HitPoints = 0;
            });

            string[] lines = GameRun.Lines(output);
            // DataWorldMusic plays twice, once for each load of the test level.
            Assert.Equal(2, lines.Count(l => l == "cue DataWorldMusic"));
            Assert.Contains("cue TurretFire", lines);
            Assert.Contains(lines, l => l.Contains("death_continue_selected (327,236)"));
            // The last frame shows health and nothing of the death screen, so Continue has
            // reloaded the level.
            Assert.Contains("\"Health: ", GameRun.LastFrame(output));
            Assert.DoesNotContain("death", GameRun.LastFrame(output));
            Scene scene = LevelScene();
            Assert.IsType<TestLevelScreen>(screenManager.GetScreens().Single());
            // TestLevelScreen is built here without a file, and CurrentLevelFile stays null
            // through the reload.
            Assert.Null(NonsentienceGame.CurrentLevelFile);
            Type[] types =
            {
                typeof(CollisionModel), typeof(DirectionalLight), typeof(SwapableModel), typeof(Terminal), typeof(LaserArray),
                typeof(Door), typeof(TourettesTurret), typeof(OCDBot), typeof(OCDBots), typeof(TutorialZone),
            };
            // GetType() == type needs an object of exactly each type; a subclass does not count.
            foreach (Type type in types)
                Assert.Contains(scene.Objects, o => o.GetType() == type);
        }
    }
}
