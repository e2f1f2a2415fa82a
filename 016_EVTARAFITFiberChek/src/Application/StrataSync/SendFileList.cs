/*
 * Builds a fixed list of files to send to StrataSync by walking a device's directory tree once, in
 * the constructor. It keeps files written inside the sync time window whose parsed metadata names
 * this device. Callers then step through the snapshot with getFirstFile and getNextFile, or with
 * the IEnumerator members. All of these share one position, and the shared sentinel is returned
 * once the list runs out.
 */
using System;
using System.Collections;
using System.IO;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class SendFileList : IEnumerator
    {
        /// <summary>
        /// One shared instance returned by getFirstFile and getNextFile when there is no file at
        /// the current position.
        /// </summary>
        public static FileData NullFileData = new FileData("", "", new byte[0], 0, 0, "", "", "", "", 0L, 0L, "");

        private ArrayList _fileList;
        private FileData[] _fileArray;
        private string _baseDirPath;

        /// <summary>
        /// Starts at -1, so the first MoveNext lands on index 0.
        /// </summary>
        int position = -1;
        public SendFileList(StrataSyncDevice device, DateTimeOffset lastSuccessfulSync, DateTime startOfSync, bool sendAllFiles, string fileTypeToSend)
        {
            // If the import directory lies under the base directory, the scan starts at the base
            // directory; otherwise it starts at the import directory. Separators are made uniform
            // so the path test in reportableDirectory can match.
            if (device.ImportDirPath.StartsWith(device.BaseDirPath))
            {
                _baseDirPath = device.BaseDirPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }
            else
            {
                _baseDirPath = device.ImportDirPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }
            _fileList = new ArrayList();
            // A blank type scans the whole tree. "CONFIG" in any letter case scans only the two
            // config folders. Any other value leaves the list empty.
            if (string.IsNullOrWhiteSpace(fileTypeToSend))
            {
                findModifiedFiles(device, _baseDirPath, lastSuccessfulSync, startOfSync, sendAllFiles);
            }
            else if (fileTypeToSend.ToUpper().Equals("CONFIG"))
            {
                // StrataSync config files are in BaseDir\Calibrations and BaseDir\Profiles
                string search_dir = device.BaseDirPath + Path.DirectorySeparatorChar + "Calibrations";
                findModifiedFiles(device, search_dir, lastSuccessfulSync, startOfSync, sendAllFiles);
                search_dir = device.BaseDirPath + Path.DirectorySeparatorChar + "Profiles";
                findModifiedFiles(device, search_dir, lastSuccessfulSync, startOfSync, sendAllFiles);
            }
            // The array is the snapshot the enumeration reads, so the file set cannot change after
            // construction.
            _fileArray = (FileData[])_fileList.ToArray(typeof(FileData));
        }

        /// <summary>
        /// Appends matching files to the list, recursing into subdirectories first. A failure on one
        /// file, such as a parser failure, is logged and skips only that file. Any other exception,
        /// such as a missing directory, ends this directory's scan silently and keeps what was
        /// already added.
        /// </summary>
        public void findModifiedFiles(StrataSyncDevice device, string dirPath, DateTimeOffset lastSuccessfulSync, DateTime startOfSync, bool sendAllFiles)
        {
            string uniqueIdInFile = "";

            try
            {
                System.IO.DirectoryInfo di = new DirectoryInfo(dirPath);
                DirectoryInfo[] subDirArray = di.GetDirectories("*", SearchOption.TopDirectoryOnly);
                FileInfo[] dirFileArray = di.GetFiles("*", SearchOption.TopDirectoryOnly);
                foreach (DirectoryInfo subDir in subDirArray)
                {
                    Console.WriteLine("SendFileList.findModifiedFiles: subdir = {0}", subDir.FullName);
                    if (reportableDirectory(subDir.FullName))
                    {
                        findModifiedFiles(device, subDir.FullName, lastSuccessfulSync, startOfSync, sendAllFiles);
                    }
                }
                foreach (FileInfo fi in dirFileArray)
                {
                    try
                    {
                    Console.WriteLine("SendFileList.findModifiedFiles: file = {0}", fi.FullName);
                    // A file is taken if it was written after the last successful sync, or if
                    // sendAllFiles is set. For example, with the last sync at 10:00 and this sync
                    // starting at 11:00, a file written at 10:30 is taken.
                    if (fi.LastWriteTimeUtc > lastSuccessfulSync || sendAllFiles)
                    {
                        // This check applies even with sendAllFiles, so a file written at 11:05
                        // waits for the next sync. DateTime comparison ignores Kind, so
                        // startOfSync must be in UTC to match LastWriteTimeUtc.
                        if (fi.LastWriteTimeUtc < startOfSync)
                        {
                            EVTARA.FIT.SST.IPropertyMap propMap = getParsedMetadata(fi.FullName);
                            if (propMap.CanGetString("DeviceUniqueID"))
                            {
                                uniqueIdInFile = propMap.GetString("DeviceUniqueID");
                            }
                            else
                            {
                                uniqueIdInFile = "";
                            }

                            // string.CompareTo is a culture-sensitive comparison; only a result of
                            // 0 keeps the file.
                            if (device.UniqueID.CompareTo(uniqueIdInFile) == 0)
                            {
                                FileData data = new FileData(fi.FullName, _baseDirPath, propMap);
                                _fileList.Add(data);
                            }
                        }
                    }
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("SendFileList.findModifiedFiles: skipped file = {0}: {1}", fi.FullName, ex.Message);
                    }
                }
            }
            catch (System.Exception)
            {
            }

        }

        private EVTARA.FIT.SST.IPropertyMap getParsedMetadata(string filePath)
        {
            EVTARA.FIT.SST.IPropertyMap propertyMap = new EVTARA.FIT.SST.PropertyMap();

            // EndsWith here is case-sensitive, so ".PDF" or ".PNG" get no parser and keep the
            // freshly created map.
            if (filePath.EndsWith(".html") || filePath.EndsWith(".pdf"))
            {
                EVTARA.FIT.FiberChek.Archive.InspectionReportParser irp = new EVTARA.FIT.FiberChek.Archive.InspectionReportParser();
                propertyMap = irp.parse(filePath);
            }
            else if(filePath.EndsWith(".opm") || filePath.EndsWith(".csv"))
            {
                EVTARA.FIT.FiberChek.Archive.OPMReportParser rpp = new EVTARA.FIT.FiberChek.Archive.OPMReportParser();
                propertyMap = rpp.parse(filePath);
            }
            else if(filePath.EndsWith(".png"))
            {
                EVTARA.FIT.FiberChek.Archive.PngParser pp = new EVTARA.FIT.FiberChek.Archive.PngParser();
                propertyMap = pp.parse(filePath);
            }

            return propertyMap;
        }

        public FileData getFirstFile()
        {
            FileData returnValue = NullFileData;
            // Reset makes this restart from the first file on every call, unlike getNextFile.
            Reset();
            if (MoveNext())
            {
                returnValue = (FileData)Current;
            }
            return returnValue;
        }

        public FileData getNextFile()
        {
            FileData returnValue = NullFileData;
            // Past the end, each call still advances position and returns the sentinel.
            if (MoveNext())
            {
                returnValue = (FileData)Current;
            }
             
            return returnValue;
        }

        private bool reportableDirectory(string dirPath)
        {
            bool retVal = false;

            // This is a substring test. With base C:\Data, both C:\Data\StrataSync\out and
            // C:\Data\StrataSyncOld are skipped, along with everything beneath them.
            if (dirPath.Contains(_baseDirPath + Path.DirectorySeparatorChar + "StrataSync"))
            {
                return retVal;
            }
            
            retVal = true;
            return retVal;
        }

        
        #region IEnumerator implementation

        public object Current
        {
            get
            {
                try
                {
                    // Before the first MoveNext, or after the end, the index is out of range. That
                    // error is turned into InvalidOperationException, as IEnumerator expects.
                    return _fileArray[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public bool MoveNext()
        {
            position++;
            return (position < _fileArray.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        /// <summary>
        /// Total number of files in the snapshot, whatever the current position.
        /// </summary>
        public int Count()
        {
            return _fileArray.Length;
        }

        /// <summary>
        /// Returns -1 before the first move; after the end it can be Count or larger.
        /// </summary>
        public int Position()
        {
            return position;
        }
        #endregion
    }
}
