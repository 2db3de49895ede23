/*
 * Runs the objects_*.xml levels through GameRun.RunLevel with scripted keys, then checks terminal
 * menus, doors, lasers, the tutorial zone, the data world swap and the ending. The checks read the
 * printed frame and cue lines and the scene left after each run. Access is the shared start that
 * waits for the level, targets with Tab and acts with Enter, and most inputs add menu keys after
 * it. Level and Get read the one LevelScreen still on the stack after a run, and reflection reads
 * the laser's private state and hum fields. When a method runs twice, the checks after the second
 * run read that run's scene.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.RenderPasses;
using Xunit;

namespace Nonsentience.Tests
{
    /// <summary>
    /// Terminals, doors, laser arrays, the tutorial zone, swapping and the ending, in the levels
    /// objects_*.xml. The player spawns at the origin facing +X; Tab targets the object nearest the
    /// middle of the view, Enter acts (after a half-second action animation).
    /// </summary>
    public class LevelObjectTests
    {
        /// <summary>
        /// The sequence is 60 frames for the level, Tab, 10 frames, Enter, then 40 frames, which
        /// cover the half-second action animation (30 frames at 60 a second).
        /// </summary>
        const string Access = "x60\nTab\nx10\nEnter\nx40\n";

        static LevelScreen Level()
        {
            return NonsentienceGame.ScreenManager.GetScreens().OfType<LevelScreen>().Single();
        }

        static T Get<T>(string name) where T : ObjectX
        {
            // The cast throws if the object with that name is not a T.
            return (T)Level().Scene.GetObject(name);
        }

        static string[] Cues(string output)
        {
            // Walking cues are dropped, so an expected list holds every other cue in order,
            // whether or not the player moved.
            return GameRun.Lines(output).Where(l => l.StartsWith("cue ") && l != "cue Walking").ToArray();
        }

        static string LaserState(LaserArray laser)
        {
            // Reads the private state field and compares it by its text; if the field were
            // renamed, GetField would return null and this call would throw.
            return typeof(LaserArray).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(laser).ToString();
        }

        [Fact]
        public void TerminalShowsItsOptionsInOrderAndTheLogOverIt()
        {
            // Three Down presses, each followed by a keyless frame, move from open door to view
            // log; Enter opens the log, the first Escape closes it, and the second closes the
            // terminal.
            string output = GameRun.RunLevel("objects_terminal.xml", Access + "Down\n\nDown\n\nDown\n\nEnter\nx5\nEscape\nx40\nEscape\nx40\n");

            string[] lines = GameRun.Lines(output);
            int opened = Array.FindIndex(lines, l => l.Contains("open_door_selected"));
            // The last non-frame line before the terminal appears is the beep of opening it.
            Assert.Equal("cue SystemBeep", lines.Take(opened).Last(l => !l.StartsWith("frame")));
            // The buttons are drawn top to bottom in this order: open door, shift to data, toggle
            // laser, view log, with exit at the lower right.
            Assert.EndsWith("Textures\\terminal_bg (0,0) | Models\\UI\\terminal_blank (400,483) | " +
                "Models\\UI\\open_door_selected (400,140) | Models\\UI\\shift_to_data_up (400,222) | " +
                "Models\\UI\\toggle_laser_up (400,312) | Models\\UI\\viewlog_up (400,394) | Models\\UI\\terminal_exit_up (593,615)",
                lines[opened]);
            // The log frame draws log_bg and its own exit button over the whole terminal frame.
            int log = Array.FindIndex(lines, l => l.EndsWith("viewlog_up (400,394) | Models\\UI\\terminal_exit_up (593,615) | " +
                "Textures\\log_bg (0,0) | Models\\UI\\terminal_exit_selected (872,643)"));
            Assert.True(log > opened);
            // Escape closes the log only, then the terminal.
            Assert.DoesNotContain("log_bg", lines.Skip(log).First(l => l.Contains("viewlog_selected")));
            Assert.DoesNotContain("terminal_bg", GameRun.LastFrame(output));
            Assert.Contains("\"Access\"", GameRun.LastFrame(output));
        }

        [Theory]
        [InlineData("Enter\nx40\n")]
        [InlineData("Down\n\nEnter\nx40\n")]
        [InlineData("Up\n\nEnter\nx40\n")]
        public void AnEmptyDoorTheFakeDoorAndExitOnlyCloseTheTerminal(string choice)
        {
            // Buttons: open door with no file, fake door, three blank slots, exit.
            string output = GameRun.RunLevel("objects_closing.xml", Access + choice);

            // The second button reuses the open_door graphic at (400,222), and nothing is drawn
            // for the blank slots before exit.
            Assert.Contains("open_door_selected (400,140) | Models\\UI\\open_door_up (400,222) | Models\\UI\\terminal_exit_up (593,615)", output);
            Assert.DoesNotContain("terminal_bg", GameRun.LastFrame(output));
            // After each choice the terminal is gone, the same real world level remains, and the
            // level file is unchanged.
            Assert.IsType<RealWorldLevelScreen>(NonsentienceGame.ScreenManager.GetScreens().Single());
            Assert.Equal("Content\\Scenes\\level1Real.xml", NonsentienceGame.CurrentLevelFile);
        }

        [Fact]
        public void ShiftLoadsThatWorldAtTheTerminalsSpotOrOnlySoundsWithoutAFile()
        {
            // Terminal options in objects_data.xml: open door (to the ending), shift to real.
            string output = GameRun.RunLevel("objects_data.xml", "x60\nTab\nx10\nTab\nx10\nEnter\nx40\nDown\n\nEnter\nx40\n");

            // After the first six cues, the shift plays Shift, then the beep, then the real world
            // level's music.
            Assert.Equal(new[] { "cue Shift", "cue SystemBeep", "cue RealWorldMusic" }, Cues(output).Skip(6).Take(3));
            // The frame with only death_bg is the loading screen between the two worlds.
            Assert.Contains(GameRun.Lines(output), l => l.EndsWith(": Textures\\death_bg (0,0)"));
            Assert.IsType<RealWorldLevelScreen>(Level());
            Assert.Equal("Levels\\objects_terminal.xml", NonsentienceGame.CurrentLevelFile);
            // One unit behind the player along the terminal's (scaled) backward axis, not the
            // level's default spawn at the origin.
            Assert.InRange(Get<PlayerCharacter>(PlayerCharacter.SceneName).PositionZ, 0.175f, 0.5f);

            // In objects_terminal.xml, the second option is shift to data, which has no file to
            // load here.
            output = GameRun.RunLevel("objects_terminal.xml", Access + "Down\n\nEnter\nx40\n");
            // Shift is the next-to-last cue, and the level file stays level1Real.xml, so no world
            // was loaded.
            Assert.Equal("cue Shift", Cues(output).Reverse().Skip(1).First());
            Assert.DoesNotContain("terminal_bg", GameRun.LastFrame(output));
            Assert.Equal("Content\\Scenes\\level1Real.xml", NonsentienceGame.CurrentLevelFile);
        }

        [Fact]
        public void DoorOpensOnEnterAndClosesOnEnterWithinTwoUnits()
        {
            // Open from 2 units, then run up to the open door (5 units along X) and close it; the
            // second Enter comes while the door still moves.
            string output = GameRun.RunLevel("objects_door.xml", Access + "Enter\nx100\nLeftShift W x200\nx30\nEnter\nx90\n");

            // DoorOpen and DoorClose each play once, in that order.
            Assert.Equal(new[] { "cue SystemBeep", "cue RealWorldMusic", "cue TargetShift", "cue DoorOpen", "cue TutorialHand", "cue DoorClose" },
                Cues(output));
            // The door ends at (2,0,0), where it stood before opening, even though the closing
            // Enter came while it was still moving.
            Assert.Equal(new Vector3(2, 0, 0), Get<Door>("actionDoor").Position);

            // A copy of the door, in the original's place, slides the same 5 units.
            GameRun.RunLevel("objects_door.xml", Access + "x60\n", delegate(int frame)
            {
                // Frame 30 is within Access's first 60 frames, before Tab, so the Enter opens the
                // copy registered under the original's name.
                if (frame == 30)
                    Level().Scene.AddObject("actionDoor", null, new Door(Get<Door>("actionDoor")));
            });
            // The copy ends at 2 plus the 5-unit slide.
            Assert.Equal(new Vector3(7, 0, 0), Get<Door>("actionDoor").Position);
        }

        [Fact]
        public void ProxyDoorOpensForTheHandBehindItAndClosesOnceTheHandHasLeft()
        {
            // After H, 400 frames of W take the hand past x 6.1 and through the proxy door, and 40
            // more frames let the door close.
            string output = GameRun.RunLevel("objects_door.xml", "x60\nH\nx30\nW x400\nx40\n");

            Assert.Contains("cue DoorOpen", Cues(output));
            Assert.True(Get<PlayerCharacterHand>(PlayerCharacterHand.SceneName).PositionX > 6.1f);
            // Having played DoorOpen, the door is back at x 4 once the hand is beyond it.
            Assert.Equal(4f, Get<Door>("proxyDoor").PositionX);
        }

        [Fact]
        public void TutorialZonePlaysOnceForTheHandAndNeverForThePlayerAfter()
        {
            // The hand crosses the zone first; after the second H, the player runs past x 3.5 and
            // the zone stays silent.
            string output = GameRun.RunLevel("objects_door.xml", "x60\nH\nx30\nW x240\nx30\nH\nx30\nLeftShift W x150\nx10\n");

            Assert.Single(Cues(output), "cue TutorialHand");
            Assert.True(Get<PlayerCharacter>(PlayerCharacter.SceneName).PositionX > 3.5f);
        }

        [Fact]
        public void LasersHumInRangeTriggerOnThePlayerAndFlipWithTheTerminal()
        {
            // Two Down presses reach toggle laser; the run toggles, opens the terminal again with
            // Enter and toggles a second time.
            string toggle = "Down\n\nDown\n\nEnter\nx40\n";
            string output = GameRun.RunLevel("objects_terminal.xml", Access + toggle + "Enter\nx40\n" + toggle);

            // Only the laser within 10 units of the camera hums, and it is not restarted.
            Assert.Single(Cues(output), "cue LazerWall");
            LaserArray laser = Get<LaserArray>("laser"), farLaser = Get<LaserArray>("farLaser");
            CollisionModel[] colliders = Level().Scene.CollisionModels;
            Assert.True(laser.IsVisible);
            Assert.Contains(laser, colliders);
            Assert.Equal("Triggered", LaserState(laser));
            Assert.False(farLaser.IsVisible);
            Assert.DoesNotContain(farLaser, colliders);
            Assert.Equal("Deactivated", LaserState(farLaser));

            // Running 11 units away takes the camera out of range, and the hum stops.
            GameRun.RunLevel("objects_terminal.xml", "x60\nLeftShift W x400\nx40\n");
            // The 400 running frames take the camera more than 10 units from the laser.
            Assert.True(Vector3.Distance(Level().Scene.Camera.Position, Get<LaserArray>("laser").Position) > 10);
            // Reads the private hum cue, which must be disposed once the camera is out of range.
            Microsoft.Xna.Framework.Audio.Cue hum = (Microsoft.Xna.Framework.Audio.Cue)typeof(LaserArray)
                .GetField("hum", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<LaserArray>("laser"));
            Assert.True(hum.IsDisposed);
        }

        [Fact]
        public void DataWorldSwapTradesPlacesAndRipples()
        {
            // The terminal's door leads to the data world; the crate stands 4 units ahead.
            string toData = Access + "Enter\nx100\nTab\nx40\nL\n";
            // After the door loads the data world, Tab targets the crate and L swaps; 45 frames
            // catch the swap while it is still settling, and 120 frames come after it has settled.
            string output = GameRun.RunLevel("objects_terminal.xml", toData + "x45\n");

            string[] lines = GameRun.Lines(output);
            // The data world's loading screen appears as part of a frame line.
            Assert.Contains("frame", lines.First(l => l.Contains("loading screen 1data")));
            Assert.Equal("Levels\\objects_data.xml", NonsentienceGame.CurrentLevelFile);
            Assert.IsType<DataWorldLevelScreen>(Level());
            Assert.Contains("\"Swap\"", lines.First(l => l.Contains("\"Object\"")));
            Assert.Equal("cue ItemSwap", Cues(output).Last());
            // The player now stands where the crate was, 4 units ahead.
            Assert.Equal(new Vector3(4, 0, 0), Get<PlayerCharacter>(PlayerCharacter.SceneName).Position);
            SwapableModel crate = Get<SwapableModel>("crate");
            // At 45 frames, the crate is in the air with gravity on; at 120 frames it rests near Y
            // 0 with gravity off.
            Assert.True(crate.PositionY > 0f && crate.IsGravityOn);
            var passes = Level().Scene.RenderPasses;
            // The ripple pass must sit right after the scene pass, and at 45 frames its amplitude
            // is between 0.045 and 0.05.
            RippleRenderPass ripple = Assert.IsType<RippleRenderPass>(passes[passes.FindIndex(p => p is SceneRenderPass) + 1]);
            Assert.InRange(ripple.Amplitude, 0.045f, 0.05f);

            GameRun.RunLevel("objects_terminal.xml", toData + "x120\n");
            crate = Get<SwapableModel>("crate");
            Assert.False(crate.IsGravityOn);
            Assert.InRange(crate.PositionY, 0f, 0.01f);
            // By 120 frames, the ripple pass has been removed.
            Assert.DoesNotContain(Level().Scene.RenderPasses, p => p is RippleRenderPass);
        }

        [Fact]
        public void SwapDoesNothingInARealWorldLevel()
        {
            // Copied over level1Real.xml, objects_data.xml loads as a real world level, so L does
            // nothing.
            string output = GameRun.RunLevel("objects_data.xml", "x60\nTab\nx10\nL\nx60\n");

            Assert.DoesNotContain("Swap", output);
            Assert.Equal(new Vector3(4, 0, 0), Get<SwapableModel>("crate").Position);
        }

        [Fact]
        public void EndingTerminalShowsSevenSlidesWithMusicThenTheMainMenu()
        {
            // The second Tab targets the terminal, Enter opens it, and the second Enter picks the
            // door to the ending; 2700 frames are 45 s, long enough for every slide.
            string output = GameRun.RunLevel("objects_data.xml", "x60\nTab\nx10\nTab\nx10\nEnter\nx40\nEnter\nx2700\n");

            // The frames drawing textures after the boss music are the seven slides, then the main
            // menu.
            string[] frames = GameRun.Lines(output).SkipWhile(l => l != "cue BossMusic").Where(l => l.Contains("Textures")).ToArray();
            Assert.Equal(8, frames.Length);
            // Frame numbers are read as in FrameNumber elsewhere: "frame 123:" gives 123.
            int[] at = frames.Select(l => int.Parse(l.Substring(6, l.IndexOf(':') - 6))).ToArray();
            for (int i = 1; i <= 7; i++)
                Assert.EndsWith(": Textures\\EndScreens\\" + i + " (0,0)", frames[i - 1]);
            // 4 s each (10 s the last), counted from the start of the 1 s fade in, then 1 s out.
            for (int i = 1; i < 7; i++)
                Assert.InRange(at[i] - at[i - 1], 300, 303);
            // The 660 frames are the last slide's 10 s plus 1 s of fade out before the menu.
            Assert.InRange(at[7] - at[6], 660, 663);
            Assert.Contains("Textures\\menu_bg", frames[7]);
            // The menu is then the only screen left; the level has been removed.
            Assert.IsType<MainMenuScreen>(NonsentienceGame.ScreenManager.GetScreens().Single());
        }
    }
}
