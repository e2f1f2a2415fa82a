using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	public static class FileUtils
	{
		/// <summary>
		/// Returns details about the specified file, such as its local file path
		/// (relative to rootDir if rootDir is provided), its file size, its file version,
		/// and its file md5 hash.
		/// 
		/// The version is based on the file version resource data.
		/// </summary>
		public static FileInfoX GetFileInfo (string file, string rootDir = "")
		{
			return GetFileInfo (file, rootDir, true, false);
		}

		/// <summary>
		/// Name is relative to rootDir. LastWriteTime is stored in the invariant culture, so the
		/// saved text does not depend on the machine's locale.
		/// </summary>
		public static FileInfoX GetFileInfo (string file, string rootDir, bool useDotNetAssyName, bool includeDateModified)
		{
			FileInfoX localFile = new FileInfoX();

			FileSystemInfo fsInfo = new FileInfo (file);
			localFile.Name = GetRelativePath (file, rootDir);
			localFile.SizeUncompressed = ((FileInfo) fsInfo).Length;
			localFile.Version = GetFileVersion (file, useDotNetAssyName);
			localFile.MD5Hash = GetFileMD5Hash (file);
			if (includeDateModified)
			{
				localFile.Metadata ["LastWriteTime"] = ((FileInfo) fsInfo).LastWriteTime.ToString (CultureInfo.InvariantCulture);
			}

			return localFile;
		}

		/// <summary>
		/// With useDotNetAssyName, only .dll and .exe files get a version, taken from the assembly
		/// identity with all four parts, and a file that is not a managed assembly gives null.
		/// Without it, every file's file-version resource is read, which may also be null.
		/// </summary>
		public static string GetFileVersion (string filePath, bool useDotNetAssyName = true)
		{
			var ext = Path.GetExtension (filePath).ToLowerInvariant();
			if (useDotNetAssyName)
			{
				if (ext == ".dll" || ext == ".exe")
				{
					try
					{
						var assyName = AssemblyName.GetAssemblyName (filePath);
						return assyName.Version.ToString (4);
					}
					catch { }
				}
			}
			else
			{
				return FileVersionInfo.GetVersionInfo (filePath).FileVersion;
			}

			return null;
		}

		public static string GetFileMD5Hash (string filePath, bool base64Format = false)
		{
			using (MD5 md5 = MD5.Create())
			{
				// FileShare.ReadWrite lets the hash be computed on files that another process has
				// open for writing.
				using (FileStream fs = new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					var hash = md5.ComputeHash (fs);
					if (base64Format)
						return Convert.ToBase64String (hash);

					//else hex foratted hash
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < hash.Length; i++)
					{
						// The default output is uppercase hex, 32 characters for MD5. IsMatch
						// compares hashes without case.
						sb.Append (hash [i].ToString ("X2"));
					}
					return sb.ToString();
				}
			}
		}

		/// <summary>
		/// The prefix check ignores case but not path boundaries, so "C:\\Foo" also accepts
		/// "C:\\Foobar\\x". Leading and trailing backslashes are trimmed from the result.
		/// </summary>
		public static string GetRelativePath (string file, string parentDir)
		{
			if (string.IsNullOrEmpty (parentDir))
				return file;

			var parentDirLower = parentDir.ToLowerInvariant();
			if (!file.ToLowerInvariant().StartsWith (parentDirLower))
				throw new ArgumentException ("The file is not a child of the parent");

			return file.Substring (parentDir.Length).Trim ('\\');
		}

		public static IList<FileInfoX> GetFileInfos(string directory)
		{
			return GetFileInfos(directory, true, false);
		}

		public static IList<FileInfoX> GetFileInfos (string directory, bool useDotNetAssyName, bool includeDateModified)
		{
			var fileIndex = new List<FileInfoX>();
			GetFileInfos (directory, directory, fileIndex, useDotNetAssyName, includeDateModified);
			return fileIndex;
		}

		/// <summary>
		/// Subdirectories are walked first, so nested files come before the files of the current
		/// directory in the list.
		/// </summary>
		private static void GetFileInfos (string rootDir, string curDir, IList<FileInfoX> fileIndex, bool useDotNetAssyName, bool includeDateModified)
		{
			foreach (string dir in Directory.GetDirectories (curDir))
			{
				GetFileInfos (rootDir, dir, fileIndex, useDotNetAssyName, includeDateModified);
			}

			foreach (string file in Directory.GetFiles (curDir))
			{
				fileIndex.Add (GetFileInfo (file, rootDir, useDotNetAssyName, includeDateModified));
			}
		}

		/// <summary>
		/// Returns a list of file infos read from an XML file specified by the path.
		/// </summary>
		public static IList<FileInfoX> OpenFileInfos(string xdocPath)
		{
			var xdoc = XDocument.Load(xdocPath);

			var fileInfos = new List<FileInfoX>();
			foreach (var xfile in xdoc.Root.Elements("File"))
			{
				fileInfos.Add(new FileInfoX(xfile));
			}

			return fileInfos;
		}

		/// <summary>
		/// Writes a list of file infos to an XML file specified by the path.
		/// </summary>
		public static void SaveFileInfos(IList<FileInfoX> fileInfos, string xdocPath, bool append)
		{
			XDocument xdoc = null;

			if (append && File.Exists(xdocPath))
			{
				xdoc = XDocument.Load(xdocPath);
			}
			else
			{
				xdoc = new XDocument
					   (
						new XElement("Files")
					   );
			}

			foreach (var fi in fileInfos)
			{
				xdoc.Root.Add(fi.ToXElement());
			}

			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.CloseOutput = true;
			settings.IndentChars = "    ";
			settings.Encoding = Encoding.Unicode;

			var xmlWriter = XmlWriter.Create(xdocPath, settings);
			xdoc.Save(xmlWriter);
			xmlWriter.Close();
		}

		/// <summary>
		/// Determines the files that must be transferred in order to duplicate the state in the fileIndex
		/// in the specified directory.
		/// 
		/// Does not remove from the returned list files that are present in the specified directory according
		/// to the file index, but that do not apear in the file index. 
		/// </summary>
		public static IList<FileInfoX> DetermineNeededFiles(string directory, IList<FileInfoX> fileIndex, Func<string, FileInfoX, bool> matchFunction = null)
		{
			if (matchFunction == null)
				matchFunction = IsMatch;

			var neededFiles = new List<FileInfoX>();

			foreach (var file in fileIndex)
			{
				var installedName = file.Name;
                // An InstalledName in the metadata replaces Name as the local path when it is not
                // blank.
                if (file.Metadata.Get("InstalledName").IsNullOrWhiteSpace() == false)			
					installedName = file.Metadata.Get ("InstalledName");

				var localPath = Path.Combine (directory, installedName);

				if (!matchFunction (localPath, file))
				{
					// Copies are returned, so later changes to the results do not touch the index
					// entries.
					neededFiles.Add (new FileInfoX (file));
				}
			}

			return neededFiles;
		}

		/// <summary>
		/// Compares the file version and/or MD5 hash of a local file with the remote file and determines
		/// if they match.
		/// </summary>
		public static bool IsMatch(string filePath, FileInfoX info)
		{
			if (!File.Exists(filePath))
				return false;

			string localVer = GetFileVersion(filePath, true);
			if (!string.IsNullOrWhiteSpace(localVer) && !string.IsNullOrWhiteSpace(info.Version))
			{
				Version vLocal, vRemote;
				if (Version.TryParse(localVer, out vLocal) && Version.TryParse(info.Version, out vRemote))
				{
					return vLocal == vRemote;
				}
			}

			var localMD5 = GetFileMD5Hash(filePath);
			return string.Equals(localMD5, info.MD5Hash, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Returns whether the file properties of one info structure matches the second.
		/// 
		/// If a version number is present in either info structure, first the version numbers are
		/// compared.  If one or the other info object has a null or whitespace version number, then
		/// the files are compared using a case-insensitive MD5 hash comparison.
		/// </summary>
		public static bool IsMatch (FileInfoX info1, FileInfoX info2)
		{
			if (!string.IsNullOrWhiteSpace (info1.Version) && !string.IsNullOrWhiteSpace (info2.Version))
			{
				Version vLocal, vRemote;
				if (Version.TryParse (info1.Version, out vLocal) && Version.TryParse (info2.Version, out vRemote))
				{
					return vLocal == vRemote;
				}
			}

			return string.Equals (info1.MD5Hash, info2.MD5Hash, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// http client encodes whole URL with single escape, and the server double-unescapes the string. The
		/// client uses UriBuilder to create the path, which allows the path part of the uri to be unescaped,
		/// which is what we need for our escaped file names to work.
		/// </summary>
		public static string DoubleEscapeString(string uri)
		{
			// Empty segments are dropped, so leading, trailing and doubled slashes are lost.
			string[] words = uri.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i++)
			{
				words[i] = UriEscapeDataString(UriEscapeDataString(words[i]));
			}

			return string.Join("/", words);
		}

		/// <summary>
		/// Provides a wrapper around the native C# data escape version that ensures that NTFS compatible
		/// characters are not unncessarily escaped. 
		/// </summary>
		public static string UriEscapeDataString(string s)
		{
			s = Uri.EscapeDataString(s);

			//Put back open and closing parens as they are valid NTFS.
			return s.Replace("%28", "(").Replace("%29", ")");

		}
	}
}
