// Stand-in for the XNA Framework 3.1 Guide and storage device: the device is connected at once,
// and a container is a folder under the user's home (HOME).
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string home = Environment.GetEnvironmentVariable("HOME") ??
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string path = Path.Combine(Path.Combine(home, "SavedGames"), titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        class DeviceSelection : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>
        /// The device is chosen at once: the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            DeviceSelection result = new DeviceSelection { AsyncState = state };
            callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }
    }
}
