// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have: a device that is
// always connected and opens each container as a real folder under the user's local application data.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageDevice
	{
		public bool IsConnected { get { return true; } }

		public StorageContainer OpenContainer(string containerName)
		{
			return new StorageContainer(containerName);
		}
	}

	public class StorageContainer : IDisposable
	{
		public string Path { get; private set; }

		public StorageContainer(string containerName)
		{
			Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), containerName);
			Directory.CreateDirectory(Path);
		}

		// Files are written straight into the folder, so there is nothing left to commit.
		public void Dispose() { }
	}
}
