/*
 * Loads test levels through GameRun.RunLevel with scripted input and checks the player character's
 * states, movement, camera, targeting, detachable hand, health and HUD. The static helpers read
 * the last LevelScreen from NonsentienceGame.ScreenManager, so they return null until a level is
 * on the stack. The per-frame callbacks therefore skip early frames or test for null before
 * reading the player. The printed output in GameRun.Printed is searched in two ways: Count counts
 * sound cues, and Hud reduces the last drawn frame to its texts and textures in draw order. Many
 * assertions use exact frame numbers, so changing speeds, animation lengths or input timing shifts
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using XEngine.Framework.GameState;
using XEngine.Framework.Graphics;
using Xunit;

namespace Nonsentience.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// The level screen on top, or null.
        /// </summary>
        static LevelScreen Level
        {
            get
            {
                ScreenManager manager = NonsentienceGame.ScreenManager;
                // Takes the last LevelScreen in GetScreens order, so screens of other types listed
                // after it, such as a pause screen, are skipped. It returns null when there is no
                // manager or no level.
                return manager == null ? null : Array.FindLast(manager.GetScreens(), s => s is LevelScreen) as LevelScreen;
            }
        }

        static PlayerCharacter Player
        {
            // Returns null both when no level is loaded and when the scene object is not a
            // PlayerCharacter.
            get { return Level == null ? null : Level.Scene.GetObject(PlayerCharacter.SceneName) as PlayerCharacter; }
        }

        static PlayerCharacterHand Hand
        {
            get { return Level == null ? null : Level.Scene.GetObject(PlayerCharacterHand.SceneName) as PlayerCharacterHand; }
        }

        /// <summary>
        /// How often the line was printed so far.
        /// </summary>
        static int Count(string line)
        {
            // Counts exact whole-line matches in everything printed so far. A callback can compare
            // the result with an earlier count to see the frame where a new cue first printed.
            return Array.FindAll(GameRun.Lines(GameRun.Printed.ToString()), l => l == line).Length;
        }

        /// <summary>
        /// Lists the player's states from the given frame on, each once as it begins.
        /// </summary>
        static void TrackStates(List<PlayerCharacter.State> states, int frame, int from = 60)
        {
            // Adds a state only when it differs from the last one recorded. A state held for many
            // frames appears once, but a state that returns after another appears again, as Walk
            // does in the walking test.
            if (frame >= from && (states.Count == 0 || states[states.Count - 1] != Player.CurrentState))
                states.Add(Player.CurrentState);
        }

        [Fact]
        public void LevelFilesHoldTheGamesObjectsAndCharactersGetTheirHelpers()
        {
            GameRun.RunLevel("player_terminal.xml", "x5\n");

            ObjectX[] objects = Level.Scene.Objects;
            Assert.IsType<Terminal>(Level.Scene.GetObject("terminal"));
            Assert.IsType<TourettesTurret>(Level.Scene.GetObject("turret"));
            // Helper objects carry the turret's name as their parent name, and there must be
            // exactly three of them.
            ObjectX[] helpers = Array.FindAll(objects, o => o.ParentObjectName == "turret");
            Assert.Equal(3, helpers.Length);
            Assert.Contains(helpers, o => o is Sphere);
            Assert.Contains(helpers, o => o is TurretParticleSystem);
            Assert.Contains(helpers, o => o is TargetableModel && ((TargetableModel)o).OverlayName == "Tourette's Turret");
        }

        [Theory]
        [InlineData("player_terminal.xml", 2, 0, 3)]
        [InlineData("player_room.xml", 0, 1, 0)]
        public void SpawnsAtTheMarkerWhichLeavesTheSceneOrAboveTheOrigin(string level, float x, float y, float z)
        {
            // The spawn is captured on the first frame the player exists, before it can fall.
            Vector3? spawn = null;
            GameRun.RunLevel(level, "x60\n", delegate
            {
                if (spawn == null && Player != null)
                    spawn = Player.Position;
            });

            Assert.Equal(new Vector3(x, y, z), spawn);
            Assert.False(Level.Scene.ContainsObject("playerCharacterPosition"));
            // The player ends at height 0 either way. In the room case, which spawns at height 1,
            // this means the player dropped onto the floor.
            Assert.Equal(new Vector3(x, 0, z), Player.Position);
        }

        [Fact]
        public void TerminalShiftSpawnsAtTheSpotItGives()
        {
            // The run ends in player_room.xml. The assertions below check that the player is
            // placed at the spot the terminal gives.
            string output = GameRun.RunLevel("player_terminal.xml", "x60\nTab\nx5\nEnter\nx60\nEnter\nx60\n");

            Assert.Contains("cue Shift", output);
            Assert.Equal("Levels\\player_room.xml", NonsentienceGame.CurrentLevelFile);
            Assert.IsType<Door>(Level.Scene.GetObject("door"));
            // One unit along the terminal's backward axis, which its scale of 0.175 shortens.
            AssertNear(new Vector3(2, 0, 3.175f), Player.Position);
        }

        [Fact]
        public void WalksAndRunsOnTheFloorWithStepCuesAtEachStatesInterval()
        {
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            List<KeyValuePair<int, PlayerCharacter.State>> steps = new List<KeyValuePair<int, PlayerCharacter.State>>();
            float lowest = 1;
            // The script stands for 60 frames, walks for 150, runs with LeftShift for 150, walks
            // for 60 more, then stands for 30.
            GameRun.RunLevel("player_room.xml", "x60\nW x150\nW LeftShift x150\nW x60\nx30\n", delegate(int frame)
            {
                if (frame < 60)
                    return;
                TrackStates(states, frame);
                // A new Walking cue adds an entry holding the frame and the state at that moment.
                if (Count("cue Walking") > steps.Count)
                    steps.Add(new KeyValuePair<int, PlayerCharacter.State>(frame, Player.CurrentState));
                lowest = Math.Min(lowest, Player.PositionY);
            });

            Assert.Equal(new[]
            {
                PlayerCharacter.State.Idle, PlayerCharacter.State.IdleToWalk, PlayerCharacter.State.Walk,
                PlayerCharacter.State.WalkToRun, PlayerCharacter.State.Run, PlayerCharacter.State.RunToWalk,
                PlayerCharacter.State.Walk, PlayerCharacter.State.WalkToIdle, PlayerCharacter.State.Idle,
            }, states.ToArray());
            // Half a second between steps walking, a third running.
            for (int i = 1; i < steps.Count; i++)
                if (steps[i].Value == steps[i - 1].Value && steps[i].Value != PlayerCharacter.State.RunToWalk)
                    Assert.Equal(steps[i].Value == PlayerCharacter.State.Walk ? 31 : 20, steps[i].Key - steps[i - 1].Key);
            // Fifteen Walking cues in total, including the ones played in transition states that
            // the interval check above skips.
            Assert.Equal(15, steps.Count);
            // Away from the camera, along +X, standing on the floor all the way.
            Assert.Equal(0, lowest);
            // Ending near x 6.6 to 6.9 with z at 0 shows that W moved the player straight along
            // +X.
            Assert.InRange(Player.PositionX, 6.6f, 6.9f);
            Assert.InRange(Player.PositionZ, -0.01f, 0.01f);
        }

        [Fact]
        public void SpaceCrouchesAndOnReleaseJumpsAndLandsOnTheFloor()
        {
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            float highest = 0;
            // Space is held for 20 frames and then released, followed by 120 frames for the jump
            // to land.
            string output = GameRun.RunLevel("player_room.xml", "x60\nSpace x20\nx120\n", delegate(int frame)
            {
                if (frame < 60)
                    return;
                TrackStates(states, frame);
                highest = Math.Max(highest, Player.PositionY);
            });

            Assert.Equal(new[]
            {
                PlayerCharacter.State.Idle, PlayerCharacter.State.ToCrouch, PlayerCharacter.State.Crouch,
                PlayerCharacter.State.ToJump, PlayerCharacter.State.Jump, PlayerCharacter.State.Land,
                PlayerCharacter.State.Idle,
            }, states.ToArray());
            // The jump cue and the landing cue print on consecutive lines of the output.
            Assert.Contains("cue Jumping\ncue Landing\n", output);
            // The peak height of the jump must fall between 0.4 and 0.6.
            Assert.InRange(highest, 0.4f, 0.6f);
            Assert.Equal(new Vector3(0, 0, 0), Player.Position);
        }

        [Fact]
        public void WithATargetLockedADStrafes()
        {
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            // Tab locks a target, then A and D are each held for 40 frames with pauses between.
            GameRun.RunLevel("player_room.xml", "x60\nTab\nA x40\nx30\nD x40\nx30\n", f => TrackStates(states, f));

            // The third recorded state must be a left strafe, and IdleToWalk must never occur, so
            // A and D strafe instead of walking.
            Assert.Equal(PlayerCharacter.State.StrafeLeft, states[2]);
            Assert.Contains(PlayerCharacter.State.StrafeRight, states);
            Assert.DoesNotContain(PlayerCharacter.State.IdleToWalk, states);
        }

        /// <summary>
        /// The last frame printed, without the frame number, positions and shadows.
        /// </summary>
        static string Hud()
        {
            string frame = GameRun.LastFrame(GameRun.Printed.ToString());
            // Drops everything up to the first colon and the space after it. Then it removes every
            // " (x,y)" position, including negative ones.
            frame = Regex.Replace(frame.Substring(frame.IndexOf(':') + 2), @" \(-?\d+,-?\d+\)", "");
            // Collapses a quoted text that repeats right after " | " into one copy. For example,
            // "\"Health: 100%\" | \"Health: 100%\"" becomes "\"Health: 100%\"".
            return Regex.Replace(frame, @"(""[^""]*"") \| \1", "$1");
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// The camera's bearing about the point it looks at.
        /// </summary>
        static float CameraYaw(Vector3 camera, Vector3 player)
        {
            // The offset is measured from the camera's focus point, which is the player's position
            // plus CameraFocusOffset. Atan2(X, Z) is the angle from +Z toward +X, so an offset of
            // (-1.5, y, 0) gives -π/2.
            Vector3 offset = camera - (player + Player.CameraFocusOffset);
            return (float)Math.Atan2(offset.X, offset.Z);
        }

        [Fact]
        public void CameraFollowsBehindRevolvesWithTheArrowsUnlessLockedAndHomeResetsIt()
        {
            // Lines: wait to 64, walk to 124, stand to 154, revolve to 184, Home at 194, Tab at
            // 200, revolve locked to 231.
            Dictionary<int, Vector3[]> at = new Dictionary<int, Vector3[]>();
            GameRun.RunLevel("player_room.xml", "x60\nW x60\nx30\nLeft x30\nx10\nHome\nx5\nTab\nLeft x30\nx5\n", delegate(int frame)
            {
                if (frame >= 60)
                    at[frame] = new[] { Level.Scene.Camera.Position, Player.Position };
            });

            // At frame 64 the player is at the origin, and the camera sits 1.5 back along -X and
            // 1.25 up.
            AssertNear(new Vector3(-1.5f, 1.25f, 0), at[64][0]);
            Vector3 behind = at[154][0] - at[154][1];
            // After walking, the camera has moved forward 0.3 to 0.5 but stays 1.5 to 1.8 behind
            // the player on -X.
            Assert.InRange(at[154][0].X - at[64][0].X, 0.3f, 0.5f);
            Assert.InRange(behind.X, -1.8f, -1.5f);
            Assert.InRange(behind.Z, -0.01f, 0.01f);
            // Two radians a second, half a second.
            Assert.InRange(CameraYaw(at[184][0], at[184][1]) - CameraYaw(at[154][0], at[154][1]), 0.95f, 1.05f);
            // Right after Home, the camera is back at the default offset from the player.
            AssertNear(at[195][1] + new Vector3(-1.5f, 1.25f, 0), at[195][0]);
            // With a target locked, holding Left turns the camera by less than 0.2 radians.
            Assert.InRange(Math.Abs(CameraYaw(at[231][0], at[231][1]) - CameraYaw(at[200][0], at[200][1])), 0f, 0.2f);
        }

        [Fact]
        public void TabLocksTheTargetNearestTheCentreInSightAndCyclesAndTildeCancels()
        {
            List<string> hud = new List<string>();
            // The script presses Tab three times, LeftShift+Tab twice, then OemTilde, with five
            // waiting frames after each.
            GameRun.RunLevel("player_room.xml", "x60\nTab\nx5\nTab\nx5\nTab\nx5\nLeftShift Tab\nx5\nLeftShift Tab\nx5\nOemTilde\nx5\n",
                delegate(int frame)
                {
                    // Takes one HUD sample from each six-frame step of the script, which is one
                    // key frame plus five waits.
                    if (frame > 64 && frame % 6 == 3)
                        hud.Add(Hud());
                });

            // The hidden one is behind the wall; the gate is beyond a door's reach of 2.
            string health = "\"Health: 100%\"", reticule = " | Textures\\reticule | ";
            string open = " | \"Open\" | Textures\\Buttons\\small_face_x";
            // Tab cycles Beacon, Door, Gate, and LeftShift+Tab steps back through Door to Beacon.
            // Tilde clears the lock. Only the door is in reach, so only the door shows the Open
            // prompt.
            Assert.Equal(new[]
            {
                health + reticule + "\"Beacon\"", health + reticule + "\"Door\"" + open, health + reticule + "\"Gate\"",
                health + reticule + "\"Door\"" + open, health + reticule + "\"Beacon\"", health,
            }, hud.ToArray());
            // There are five TargetShift cues, one for each lock change, and none for the cancel.
            Assert.Equal(5, Count("cue TargetShift"));
        }

        [Fact]
        public void ATargetLeavingRangeIsDroppedAndTheNameSitsByTheReticule()
        {
            string locked = null;
            float distance = 0;
            GameRun.RunLevel("player_room.xml", "x60\nTab\nx30\nS x90\nx5\n", delegate(int frame)
            {
                // Frame 95 falls in the wait after Tab, so this snapshot is taken while the Beacon
                // is locked.
                if (frame == 95)
                    locked = GameRun.LastFrame(GameRun.Printed.ToString());
                // The distance keeps updating while a target is held. It ends at the last value
                // seen before the lock was dropped.
                if (Player != null && Player.TargetedModel != null)
                    distance = Vector3.Distance(Player.Position, Player.TargetedModel.Position);
            });

            Match match = Regex.Match(locked, @"reticule \((\d+),(\d+)\) \| ""Beacon"" \((\d+),(\d+)\)");
            Assert.True(match.Success, locked);
            // The name is drawn 129 pixels right of the reticule and 109 pixels up from it.
            Assert.Equal(int.Parse(match.Groups[1].Value) + 129, int.Parse(match.Groups[3].Value));
            Assert.Equal(int.Parse(match.Groups[2].Value) - 109, int.Parse(match.Groups[4].Value));
            Assert.Null(Player.TargetedModel);
            // The lock dropped as the distance reached just under 15.
            Assert.InRange(distance, 14.9f, 15f);
            Assert.Equal("\"Health: 100%\"", Hud());
            // Only the first lock played TargetShift; dropping the target did not.
            Assert.Equal(1, Count("cue TargetShift"));
        }

        [Fact]
        public void EnterOnAReachableTargetPlaysActionIntroThenActsThenActionOutro()
        {
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            PlayerCharacter.State? actedIn = null;
            // Two Tabs move the lock from Beacon to Door, which is within reach.
            GameRun.RunLevel("player_room.xml", "x60\nTab\n\nTab\nx5\nEnter\nx100\n", delegate(int frame)
            {
                TrackStates(states, frame);
                // Records the player's state on the frame the first DoorOpen cue appears.
                if (actedIn == null && Count("cue DoorOpen") == 1)
                    actedIn = Player.CurrentState;
            });

            Assert.Equal(new[]
            {
                PlayerCharacter.State.Idle, PlayerCharacter.State.ActionIntro, PlayerCharacter.State.ActionOutro,
                PlayerCharacter.State.Idle,
            }, states.ToArray());
            // The door opens at the start of the outro, not during the intro.
            Assert.Equal(PlayerCharacter.State.ActionOutro, actedIn);

            // The target cancelled during the intro: the action is dropped, the outro still plays.
            states.Clear();
            // OemTilde comes three frames after Enter, while the intro is still playing.
            string output = GameRun.RunLevel("player_room.xml", "x60\nTab\n\nTab\nx5\nEnter\nx3\nOemTilde\nx100\n",
                f => TrackStates(states, f));
            Assert.Equal(new[]
            {
                PlayerCharacter.State.Idle, PlayerCharacter.State.ActionIntro, PlayerCharacter.State.ActionOutro,
                PlayerCharacter.State.Idle,
            }, states.ToArray());
            Assert.DoesNotContain("cue DoorOpen", output);
        }

        [Fact]
        public void EnterWithNothingTargetedOrOutOfReachDoesNothing()
        {
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            // Enter is pressed first with nothing locked. Three Tabs then reach the Gate, which is
            // out of reach, and Enter is pressed again.
            string output = GameRun.RunLevel("player_room.xml", "x60\nEnter\nx40\nTab\n\nTab\n\nTab\nx5\nEnter\nx40\n",
                f => TrackStates(states, f));

            // The player never leaves Idle.
            Assert.Equal(new[] { PlayerCharacter.State.Idle }, states.ToArray());
            Assert.Equal("Gate", Player.TargetedModel.OverlayName);
            Assert.DoesNotContain("cue DoorOpen", output);
        }

        [Fact]
        public void TheHandDetachesIsSteeredSwitchedToAndFromAndReattachedAtItsMarker()
        {
            // Lines: H at 64, H at 155 (hand over the player), W for the hand 161 to 260, H at
            // 281, Tab at 287, W for the player 293 to 372, Enter at 393.
            Dictionary<int, string> at = new Dictionary<int, string>();
            PlayerCharacter.State? detachedIn = null;
            string hud = null;
            GameRun.RunLevel("player_room.xml", "x60\nH\nx90\nH\nx5\nW x100\nx20\nH\nx5\nTab\nx5\nW x80\nx20\nEnter\nx80\n", delegate(int frame)
            {
                // Records the state on the frame the HandDetach cue first prints.
                if (detachedIn == null && Count("cue HandDetach") == 1)
                    detachedIn = Player.CurrentState;
                if (frame == 393)
                    hud = Hud();
                // Each snapshot holds: hand visible, hand controlled, player controlled, and the
                // hand's X to one decimal.
                if (frame == 64 || frame == 160 || frame == 281 || frame == 286 || frame == 393 || frame == 474)
                    at[frame] = string.Format("{0} {1} {2} {3:0.0}", Hand.IsVisible, Hand.IsControlled,
                        Player.IsControlled, Hand.PositionX);
            });

            Assert.Equal(PlayerCharacter.State.DetachOutro, detachedIn);
            // Before the first H the hand is hidden and the player has control.
            Assert.Equal("False False True 0.0", at[64]);
            Assert.Equal("True True False 0.0", at[160]);
            // By frame 281 the hand has walked to x 1.6 under control.
            Assert.Equal("True True False 1.6", at[281]);
            // After the next H control returns to the player, and the hand stays where it was
            // left.
            Assert.Equal("True False True 1.6", at[286]);
            Assert.Equal("True False True 1.6", at[393]);
            // The player has locked the hand, which shows a Reattach prompt.
            Assert.Equal("\"Health: 100%\" | Textures\\reticule | \"Hand\" | \"Reattach\" | Textures\\Buttons\\small_face_x", hud);
            // After Enter the hand is hidden again and back at 0.7, where the player walked to.
            Assert.Equal("False False True 0.7", at[474]);
            // Only one HandMove cue plays, although the hand was steered for 100 frames.
            Assert.Equal(1, Count("cue HandMove"));
            Assert.False(Player.IsHandDetached);
            Assert.Equal(PlayerCharacter.State.Idle, Player.CurrentState);
        }

        [Fact]
        public void HitPointsRegenerateTenASecondUpToTheMaximumAndTheHudFollows()
        {
            Dictionary<int, string> hud = new Dictionary<int, string>();
            GameRun.RunLevel("player_room.xml", "x60\nx400\n", delegate(int frame)
            {
                // Hit points are set to 50 once the level is running.
                if (frame == 64)
                    Player.HitPoints = 50;
                if (frame >= 64)
                    hud[frame] = Hud();
            });

            // At 50% the damage overlay is drawn under the health text.
            Assert.Equal("Textures\\DamageOverlay | \"Health: 50%\"", hud[65]);
            // Health reaches 60% at frame 125, ten points over the 60 frames from 65, and stops at
            // 100% at frame 365.
            Assert.Equal("\"Health: 59%\"", hud[124]);
            Assert.Equal("\"Health: 60%\"", hud[125]);
            Assert.Equal("\"Health: 99%\"", hud[364]);
            Assert.Equal("\"Health: 100%\"", hud[365]);
            Assert.Equal(100, Player.HitPoints);
        }

        [Fact]
        public void EscapeWhileWalkingDoesNotPauseButWhileIdleItDoes()
        {
            bool pausedWalking = false;
            List<PlayerCharacter.State> states = new List<PlayerCharacter.State>();
            // Escape is pressed while W is held, then pressed again after the player stands still.
            GameRun.RunLevel("player_room.xml", "x60\nW x30\nW Escape\nW x30\nx30\nEscape\nx5\n", delegate(int frame)
            {
                if (frame >= 60 && frame < 125)
                {
                    TrackStates(states, frame);
                    // Uses |= so a single paused frame in the walking window fails the test.
                    pausedWalking |= Level.IsPaused;
                }
            });

            Assert.False(pausedWalking);
            Assert.Equal(PlayerCharacter.State.Walk, states[states.Count - 1]);
            // The later Escape, pressed while idle, pauses the level and puts a PauseScreen on the
            // stack.
            Assert.True(Level.IsPaused);
            Assert.Contains(NonsentienceGame.ScreenManager.GetScreens(), s => s is PauseScreen);
        }
    }
}
