using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// Keyboard lines with xN spelled out, one line a frame, calling back before each frame
        /// with the number of frames run so far.
        /// </summary>
        class FrameReader : TextReader
        {
            readonly Queue<string> lines = new Queue<string>();
            readonly Action<int> eachFrame;
            int frame;

            public FrameReader(string input, Action<int> eachFrame)
            {
                this.eachFrame = eachFrame;
                string[] inputLines = input.Split('\n');
                // A last line break ends the last line rather than starting an empty one.
                foreach (string line in input.EndsWith("\n") ? inputLines.Take(inputLines.Length - 1) : inputLines)
                {
                    int frames = 1;
                    List<string> keys = new List<string>();
                    foreach (string word in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        if (!(word[0] == 'x' && int.TryParse(word.Substring(1), out frames)))
                            keys.Add(word);
                    for (int i = 0; i < frames; i++)
                        lines.Enqueue(string.Join(" ", keys));
                }
            }

            public override string ReadLine()
            {
                eachFrame(frame++);
                return lines.Count > 0 ? lines.Dequeue() : null;
            }
        }

        /// <summary>
        /// What the game has printed in the current or last run.
        /// </summary>
        public static StringWriter Printed { get; private set; }

        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "nonsentience-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public static string Run(string input, string home = null, Action<int> eachFrame = null)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Environment.SetEnvironmentVariable("HOME", home ?? NewHome());
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = Printed = new StringWriter();
            Console.SetIn(new FrameReader(input, eachFrame ?? delegate { }));
            Console.SetOut(output);
            try
            {
                using (NonsentienceGame game = new NonsentienceGame())
                {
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
        public static string RunLevel(string levelFile, string input, Action<int> eachFrame = null)
        {
            string scene = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Scenes", "level1Real.xml");
            string original = File.ReadAllText(scene);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Levels", levelFile), scene, true);
            try
            {
                return Run("Enter\nx3\n" + input, null, eachFrame);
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
