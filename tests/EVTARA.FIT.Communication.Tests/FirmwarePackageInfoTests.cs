/*
 * Checks that a firmware package info built from a JSON-filled property map writes back through
 * CopyTo every value its constructor reads. This includes the settable LocalPath and
 * NeedsDownload. It also checks that IsFactoryResetPackage is set in the copy only for a type
 * implementing IFactoryResetPackageInfo.
 */
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SST;
using Xunit;

namespace EVTARA.FIT.Communication.Tests
{
	public class FirmwarePackageInfoTests
	{
		class PackageInfo : FirmwarePackageInfoBase
		{
			public PackageInfo(IPropertyMap info) : base(info) { }
		}

		/// <summary>
		/// Implementing the marker interface is its only difference from PackageInfo.
		/// </summary>
		class ResetPackageInfo : FirmwarePackageInfoBase, IFactoryResetPackageInfo
		{
			public ResetPackageInfo(IPropertyMap info) : base(info) { }
		}

		[Fact]
		public void CopyTo_WritesWhatTheConstructorReads_AndMarksFactoryResetPackages()
		{
			var map = new PropertyMap();
			SSTUtils.ReadJSONString("{\"Family\":\"ORCA\",\"Revision\":7,\"DisplayVersion\":\"1.7\",\"RemotePath\":\"http://127.0.0.1/o.fwp\",\"SizeMB\":2.5}", map);
			var info = new PackageInfo(map) { LocalPath = "o.fwp", NeedsDownload = true };

			var copy = new PropertyMap();
			info.CopyTo(copy);
			var again = new PackageInfo(copy);
			var reset = new PropertyMap();
			new ResetPackageInfo(copy).CopyTo(reset);

			Assert.Equal(FirmwareFamily.ORCA, again.Family);
			Assert.Equal(7, again.Revision);
			Assert.Equal("1.7", again.DisplayVersion);
			Assert.Equal("o.fwp", again.LocalPath);
			Assert.True(again.NeedsDownload);
			Assert.Equal(2.5, again.SizeMB);
			// The plain package, rebuilt and copied again, does not carry the factory-reset mark.
			Assert.False(copy.GetBool("IsFactoryResetPackage"));
			Assert.True(reset.GetBool("IsFactoryResetPackage"));
		}
	}
}
