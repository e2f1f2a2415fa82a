// Stand-in for the Windows Portable Devices access (phones and cameras attached over MTP, reached through the
// Windows PortableDeviceApi COM server, which this machine does not have). A device's storage is taken to be a
// folder of this machine (its id is the folder's path, as where such a device is mounted); the discovery finds
// no portable devices here, so it lists none and raises no events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EVTARA.FIT.Devices.WPD
{
	/// <summary>
	/// A portable device; its storage is the folder named by its id.
	/// </summary>
	public class WpdDevice : IDiscoverable
	{
		public WpdDevice(string deviceId)
		{
			DeviceId = deviceId;
			FriendlyName = System.IO.Path.GetFileName(deviceId.TrimEnd('\\', '/'));
		}

		public string DeviceId { get; private set; }
		public string FriendlyName { get; private set; }

		/// <summary>The top folder of the device's storage.</summary>
		public WpdFolderInfo GetFileSystemRoot()
		{
			return new WpdFolderInfo(new DirectoryInfo(DeviceId), null);
		}
	}

	/// <summary>
	/// Finds the attached portable devices.
	/// </summary>
	public class WpdDeviceDiscovery : IDisposable
	{
		public event EventHandler45<WpdDevice> ItemArrived;
		public event EventHandler45<WpdDevice> ItemRemoved;

		public IEnumerable<WpdDevice> GetAvailableItems()
		{
			return Enumerable.Empty<WpdDevice>();
		}

		public void Dispose()
		{
			ItemArrived = null;
			ItemRemoved = null;
		}
	}

	/// <summary>
	/// A file or folder on a portable device.
	/// </summary>
	public abstract class WpdObjectInfo
	{
		protected WpdObjectInfo(FileSystemInfo info, WpdFolderInfo parent)
		{
			Info = info;
			Parent = parent;
		}

		protected FileSystemInfo Info { get; set; }

		public string Name { get { return Info.Name; } }

		/// <summary>The path from the top of the device's storage, with '\' between the names.</summary>
		public string Path { get { return Parent == null ? "" : (Parent.Parent == null ? "" : Parent.Path + "\\") + Name; } }

		/// <summary>The folder holding this one; null for the top folder.</summary>
		public WpdFolderInfo Parent { get; private set; }
	}

	public class WpdFolderInfo : WpdObjectInfo
	{
		internal WpdFolderInfo(DirectoryInfo info, WpdFolderInfo parent)
			: base(info, parent)
		{
		}

		private DirectoryInfo Directory { get { return (DirectoryInfo)Info; } }

		public IEnumerable<WpdObjectInfo> GetChildren()
		{
			var children = new List<WpdObjectInfo>();
			foreach (var dir in Directory.GetDirectories())
				children.Add(new WpdFolderInfo(dir, this));
			foreach (var file in Directory.GetFiles())
				children.Add(new WpdFileInfo(file, this));
			return children;
		}

		/// <summary>The folder at the relative path ('\' between names); null when there is none.</summary>
		public WpdFolderInfo TryGetFolder(string path)
		{
			WpdFolderInfo folder = this;
			foreach (string name in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				folder = folder.GetChildren().OfType<WpdFolderInfo>().FirstOrDefault(f => f.Name == name);
				if (folder == null)
					return null;
			}
			return folder;
		}

		/// <summary>The file of the name in this folder; null when there is none.</summary>
		public WpdFileInfo TryGetFile(string name)
		{
			return GetChildren().OfType<WpdFileInfo>().FirstOrDefault(f => f.Name == name);
		}

		/// <summary>Writes the stream, from its current position, into a new file of the name in this folder.</summary>
		public void WriteFromStream(Stream stream, string name)
		{
			using (var file = File.Create(System.IO.Path.Combine(Directory.FullName, name)))
				stream.CopyTo(file);
		}
	}

	public class WpdFileInfo : WpdObjectInfo
	{
		internal WpdFileInfo(FileInfo info, WpdFolderInfo parent)
			: base(info, parent)
		{
		}

		private FileInfo File { get { return (FileInfo)Info; } }

		public void ReadToStream(Stream stream)
		{
			using (var file = File.OpenRead())
				file.CopyTo(stream);
		}

		public void Delete()
		{
			File.Delete();
		}

		public void Rename(string newName)
		{
			string target = System.IO.Path.Combine(File.DirectoryName, newName);
			File.MoveTo(target);
			Info = new FileInfo(target);
		}
	}
}
