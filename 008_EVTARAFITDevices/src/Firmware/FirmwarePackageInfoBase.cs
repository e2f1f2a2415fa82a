using System;

using EVTARA.FIT.SST;

namespace EVTARA.FIT.Devices.Firmware
{
	/// <summary>
	/// A firmware package description read from, and written to, a property map (an entry of a firmware
	/// catalog, or the info of a package file). The entries are named as the properties; a missing one
	/// leaves the default. IsFactoryResetPackage is written from the kind of description.
	/// </summary>
	public abstract class FirmwarePackageInfoBase : IFirmwarePackageInfo
	{
		protected FirmwarePackageInfoBase()
		{
		}

		protected FirmwarePackageInfoBase(IPropertyMap info)
		{
			if (info.CanGetString("Family"))
				Family = (FirmwareFamily)Enum.Parse(typeof(FirmwareFamily), info.GetString("Family"));
			if (info.CanGetString("DisplayVersion"))
				DisplayVersion = info.GetString("DisplayVersion");
			if (info.CanGetInt("Revision"))
				Revision = info.GetInt("Revision");
			if (info.CanGetBool("IsLocked"))
				IsLocked = info.GetBool("IsLocked");
			if (info.CanGetString("LocalPath"))
				LocalPath = info.GetString("LocalPath");
			if (info.CanGetString("RemotePath"))
				RemotePath = info.GetString("RemotePath");
			if (info.CanGetBool("NeedsDownload"))
				NeedsDownload = info.GetBool("NeedsDownload");
			if (info.HasProperty("SizeMB"))
				SizeMB = info.GetDouble("SizeMB");
		}

		public FirmwareFamily Family { get; protected set; }
		public string DisplayVersion { get; protected set; }
		public int Revision { get; protected set; }
		public bool IsLocked { get; set; }
		public string LocalPath { get; set; }
		public string RemotePath { get; set; }
		public bool NeedsDownload { get; set; }
		public double SizeMB { get; set; }

		/// <summary>
		/// Writes the description into the map, as the constructor reads it.
		/// </summary>
		public virtual void CopyTo(IPropertyMap info)
		{
			info.SetString("Family", Family.ToString());
			info.SetBool("IsFactoryResetPackage", this is IFactoryResetPackageInfo);
			if (DisplayVersion != null)
				info.SetString("DisplayVersion", DisplayVersion);
			info.SetInt("Revision", Revision);
			info.SetBool("IsLocked", IsLocked);
			if (LocalPath != null)
				info.SetString("LocalPath", LocalPath);
			if (RemotePath != null)
				info.SetString("RemotePath", RemotePath);
			info.SetBool("NeedsDownload", NeedsDownload);
			info.SetDouble("SizeMB", SizeMB);
		}
	}
}
