// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage (StorageDevice, StorageContainer), which
// MonoGame does not have. A container is a real folder for its title under the user's local
// application data folder.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(titleName);
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }

        internal StorageContainer(string titleName)
        {
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                                    Environment.SpecialFolderOption.Create), titleName);
            System.IO.Directory.CreateDirectory(Path);
        }

        public void Dispose()
        {
        }
    }
}
