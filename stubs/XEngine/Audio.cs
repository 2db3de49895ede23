// Stand-in for the engine's audio manager: playing a cue prints "cue NAME" and returns a cue that
// plays until it is stopped. No sound files are read and no sound is output.
using System;
using Microsoft.Xna.Framework.Audio;
using XEngine.Framework.Graphics;

namespace XEngine.Framework.Audio
{
    public static class AudioManager
    {
        public static void Initialize(string settingsFile, string soundBankFile, string waveBankFile) { }

        public static void SetCategoryVolume(string category, float volume) { }

        public static Cue PlayCue(string cueName)
        {
            Console.WriteLine("cue " + cueName);
            return new Cue(cueName);
        }

        /// <summary>
        /// Plays the cue from the emitter's place; without sound output that is the same as above.
        /// </summary>
        public static Cue PlayCue(string cueName, ObjectX emitter)
        {
            return PlayCue(cueName);
        }
    }
}
