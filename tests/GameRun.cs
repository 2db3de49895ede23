using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nonsentience.Tests
{
    /// <summary>
    /// Runs the game as Program does, from the output folder, with the given keyboard lines on
    /// standard input and HOME at the given folder (a new empty one by default); returns what it
    /// printed.
    /// </summary>
    static class GameRun
    {
        /// <summary>
        /// A component the tests add to the game to look at it after every update.
        /// </summary>
        public class Probe : Microsoft.Xna.Framework.GameComponent
        {
            readonly Action onUpdate;

            public Probe(NonsentienceGame game, Action onUpdate) : base(game)
            {
                this.onUpdate = onUpdate;
            }

            public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
            {
                onUpdate();
            }
        }

        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "nonsentience-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public static string Run(string input, string home = null, Action<NonsentienceGame> setup = null)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Environment.SetEnvironmentVariable("HOME", home ?? NewHome());
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                using (NonsentienceGame game = new NonsentienceGame())
                {
                    if (setup != null)
                        setup(game);
                    game.Run();
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs a level file of the tests' own in place of the first level: New Game, then the
        /// given lines.
        /// </summary>
        public static string RunLevel(string levelFile, string input, Action<NonsentienceGame> setup = null)
        {
            string scene = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Scenes", "level1Real.xml");
            string original = File.ReadAllText(scene);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Levels", levelFile), scene, true);
            try
            {
                return Run("Enter\nx3\n" + input, null, setup);
            }
            finally
            {
                File.WriteAllText(scene, original);
            }
        }

        public static string[] Lines(string output)
        {
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The last frame line printed.
        /// </summary>
        public static string LastFrame(string output)
        {
            return Array.FindLast(Lines(output), l => l.StartsWith("frame "));
        }
    }
}
