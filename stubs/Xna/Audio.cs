// Stand-in for the XNA Framework 3.1 sound cue: it plays until it is stopped, and stopping
// disposes it. No sound is output.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class Cue : IDisposable
    {
        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Stop(AudioStopOptions options)
        {
            Dispose();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
