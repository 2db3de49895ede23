// Stand-in for the XNA Framework 3.1 keyboard and game pad. The keyboard reads standard input, one
// line per step: the names of the keys held down, separated by spaces, with an optional xN to hold
// them for N frames (default 1); an empty line is one frame with no key down. No game pad is
// connected.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        A, D, H, L, S, W, Tab, Enter, Escape, Space, LeftShift, RightShift, Left, Right, Up, Down,
        Home, OemTilde,
    }

    public enum Buttons { A, B, X, Y, Start, LeftShoulder, RightShoulder, RightStick }

    public struct KeyboardState
    {
        readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys)
        {
            pressed = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && Array.IndexOf(pressed, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
        public Vector2 Right { get { return Vector2.Zero; } }
    }

    /// <summary>
    /// The state of a disconnected game pad: no button down, both sticks centred.
    /// </summary>
    public struct GamePadState
    {
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public bool IsButtonDown(Buttons button) { return false; }
        public bool IsButtonUp(Buttons button) { return true; }
    }

    public static class Keyboard
    {
        static KeyboardState current;
        static int framesLeft;

        public static KeyboardState GetState()
        {
            return current;
        }

        /// <summary>
        /// A game starts with no key down.
        /// </summary>
        internal static void Reset()
        {
            current = new KeyboardState();
            framesLeft = 0;
        }

        /// <summary>
        /// Moves to the next frame's keys; false when the input has ended.
        /// </summary>
        internal static bool NextFrame()
        {
            if (framesLeft > 0)
            {
                framesLeft--;
                return true;
            }
            string line = Console.In.ReadLine();
            if (line == null)
                return false;
            List<Keys> keys = new List<Keys>();
            int frames = 1;
            foreach (string word in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Keys key;
                if (word.Length > 1 && word[0] == 'x' && int.TryParse(word.Substring(1), out frames))
                    continue;
                if (Enum.TryParse(word, false, out key))
                    keys.Add(key);
                else
                    Console.Error.WriteLine("unknown key: " + word);
            }
            current = new KeyboardState(keys.ToArray());
            framesLeft = Math.Max(frames, 1) - 1;
            return true;
        }
    }
}
