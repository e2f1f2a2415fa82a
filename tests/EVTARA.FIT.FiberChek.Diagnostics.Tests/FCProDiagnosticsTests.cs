/*
 * Tests the FiberChek PRO diagnostics collector, which zips files from an install folder together
 * with generated reports. Each test gets its own temporary root, created by the constructor and
 * deleted with its contents by Dispose. Quick runs are awaited through the handle RunQuickDiag
 * returns, and full runs through an event set from Completed. The cases are a populated install
 * folder, a missing one, and a zip target whose folder does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.FiberChek.Diagnostics;
using Xunit;

namespace EVTARA.FIT.FiberChek.Diagnostics.Tests
{
	public class FCProDiagnosticsTests : IDisposable
	{
		/// <summary>
		/// The GUID in N format gives each test instance its own folder, so tests running side by
		/// side never share files.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "FCProDiagTest_" + Guid.NewGuid().ToString("N"));

		public FCProDiagnosticsTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		/// <summary>Runs the quick diagnostics (as the error report path does) and returns the zip's entries.</summary>
		private Ionic.Zip.ZipFile RunQuickDiag(string installDir, out DiagCompletedEventArgs completed)
		{
			var zipPath = Path.Combine(_root, "out.zip");
			DiagCompletedEventArgs result = null;
			var diag = FCProDiagnostics.Create(installDir);
			diag.Completed += (s, e) => result = e;
			// Completed is hooked before the run starts; the 60 s limit fails the test instead of
			// hanging if the handle is never signalled.
			Assert.True(diag.RunQuickDiag(zipPath, DateTime.Today).WaitOne(TimeSpan.FromSeconds(60)));
			completed = result;
			return Ionic.Zip.ZipFile.Read(zipPath);
		}

		private static string ReadEntry(Ionic.Zip.ZipFile zip, string name)
		{
			// BOM detection is on, so a byte order mark at the start of an entry is not returned
			// as text and exact comparisons such as Key=Value hold.
			using (var reader = new StreamReader(zip[name].OpenReader(), Encoding.UTF8, true))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void QuickDiag_ZipsInstallFilesLogsAndMd5Listing()
		{
			var installDir = Path.Combine(_root, "FiberChek PRO");
			Directory.CreateDirectory(Path.Combine(installDir, "Templates"));
			File.WriteAllText(Path.Combine(installDir, "Environment.xml"), "<Environment><InstalledFeaturePacks>FP1, FP2</InstalledFeaturePacks></Environment>");
			File.WriteAllText(Path.Combine(installDir, "UserConfig.ini"), "Key=Value");
			File.WriteAllText(Path.Combine(installDir, "BuildProperties.ini"), "BuildType=Beta");
			File.WriteAllText(Path.Combine(installDir, "setup.log"), "installed");
			File.WriteAllText(Path.Combine(installDir, "Templates", "report.xslt"), "<xsl/>");
			// %LOCALAPPDATA%\FiberChekPRO holds the startup logs; on Mono that folder follows XDG_DATA_HOME.
			var oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			// The variable changes for the whole process, so the finally block puts it back. The
			// startup log written below should appear under StartupLogs in the zip.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "LocalAppData"));
			Directory.CreateDirectory(Path.Combine(_root, "LocalAppData", "FiberChekPRO"));
			File.WriteAllText(Path.Combine(_root, "LocalAppData", "FiberChekPRO", "Startup.log"), "started");
			try
			{
				DiagCompletedEventArgs completed;
				using (var zip = RunQuickDiag(installDir, out completed))
				{
					Assert.True(completed.Success, completed.ErrorMsg);
					var names = zip.EntryFileNames.ToList();
					foreach (var expected in new[] { "Environment.xml", "UserConfig.ini", "BuildProperties.ini", "InstallerLogs/setup.log", "StartupLogs/Startup.log", "ComputerInfo.txt", "CurrentAppInfo.txt", "InstallDirListing.xml", "DiagnosticsLog.txt" })
					{
						Assert.Contains(expected, names);
					}
					Assert.Equal("Key=Value", ReadEntry(zip, "UserConfig.ini"));
					Assert.Contains("InstalledFeaturePacks: FP1, FP2", ReadEntry(zip, "CurrentAppInfo.txt"));

					// The listing holds every install-dir file, sub folders included, with its MD5.
					var listing = System.Xml.Linq.XDocument.Parse(ReadEntry(zip, "InstallDirListing.xml"));
					// Backslashes are turned into slashes before taking the bare file name, so
					// Windows-style paths split correctly on Mono. ToDictionary would throw on a
					// repeated name, which these five files avoid.
					var files = listing.Root.Elements("File").ToDictionary(f => Path.GetFileName(f.Attribute("Name").Value.Replace('\\', '/')), f => f.Attribute("MD5Hash").Value);
					// Four top-level files plus Templates/report.xslt; the startup log lives
					// outside the install folder and is not listed.
					Assert.Equal(5, files.Count);
					// The sub-folder file's hash is computed with the same FileUtils helper.
					Assert.Equal(FileUtils.GetFileMD5Hash(Path.Combine(installDir, "Templates", "report.xslt")), files["report.xslt"]);
					Assert.Equal("DD5451AAC2A60C386B7C77DB7A2932B3", files["UserConfig.ini"]);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			}
		}

		[Fact]
		public void QuickDiag_MissingInstallFolder_IsLoggedAndTheRunStillZips()
		{
			DiagCompletedEventArgs completed;
			using (var zip = RunQuickDiag(Path.Combine(_root, "NotInstalled"), out completed))
			{
				// A missing install folder still counts as success: the failing steps go to the
				// diagnostics log and the listing entry is left out.
				Assert.True(completed.Success);
				Assert.DoesNotContain("InstallDirListing.xml", zip.EntryFileNames);
				var log = ReadEntry(zip, "DiagnosticsLog.txt");
				Assert.Contains("ERROR - Error getting install directory listing.", log);
				Assert.Contains("ERROR - Error copying installer logs.", log);
			}
		}

		[Fact]
		public void QuickDiag_ZipInMissingFolder_IsNotReportedAsSuccess()
		{
			DiagCompletedEventArgs completed = null;
			using (var diag = FCProDiagnostics.Create(Path.Combine(_root, "NotInstalled")))
			{
				diag.Completed += (s, e) => completed = e;
				// The handle is still signalled when the zip cannot be written, and the result
				// carries Success false with an error message. The using block disposes the
				// collector before the result is checked.
				Assert.True(diag.RunQuickDiag(Path.Combine(_root, "NoSuchFolder", "out.zip"), DateTime.Today).WaitOne(TimeSpan.FromSeconds(60)));
			}
			Assert.False(completed.Success);
			Assert.NotNull(completed.ErrorMsg);
		}

		[Fact]
		public void FullDiag_WithoutSystemInfoTool_StillZips()
		{
			var zipPath = Path.Combine(_root, "full.zip");
			// The full run is awaited through Completed, which sets this event; 120 s allows for
			// the longer run.
			var done = new System.Threading.ManualResetEvent(false);
			DiagCompletedEventArgs completed = null;
			var diag = FCProDiagnostics.Create(Path.Combine(_root, "NotInstalled"));
			diag.Completed += (s, e) => { completed = e; done.Set(); };
			diag.RunFullDiagnostics(zipPath);
			Assert.True(done.WaitOne(TimeSpan.FromSeconds(120)));
			// Even without an install folder, the run must succeed and leave the zip on disk.
			Assert.True(completed.Success, completed.ErrorMsg);
			Assert.True(File.Exists(zipPath));
		}
	}
}
