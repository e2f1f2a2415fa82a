/*
 * Persists connector definitions as one XML file per definition, with extension .fccon, in a
 * folder under the application data directory. When that folder does not exist yet, it is seeded
 * from the install directory's copy. Three dictionaries index the same ConnDefFileInfo records by
 * full file path, by definition name and by metadata UID, and each add or remove touches all
 * three. GetConnectorDefinitions rescans the folder, loads only unmapped files and keeps each
 * successfully loaded file's stream open. CommitChanges applies deletions, then saves, then raises
 * ChangesCommitted, and Dispose closes the streams still held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Connectors;

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    /// <summary>
    /// Connector definition store that keeps each connector definition in its own
    /// file in the application data folder.
    /// </summary>
    public class PCConnectorDefinitionStore : IConnectorDefinitionStore, IDisposable
    {
        /// <summary>
        /// Created lazily by SourceFolder and replaced after the install-directory copy so that its
        /// existence state is read again.
        /// </summary>
        private DirectoryInfo _srcFolder;
        /// <summary>
        /// Keyed by full file path; ScanFolder compares the folder listing against these keys to
        /// find new files.
        /// </summary>
        private Dictionary<string, ConnDefFileInfo> _fileMap = new Dictionary<string, ConnDefFileInfo>();
        /// <summary>
        /// Keyed by definition name with the default case-sensitive string comparison; checked for
        /// name clashes before adding or saving.
        /// </summary>
        private Dictionary<string, ConnDefFileInfo> _nameMap = new Dictionary<string, ConnDefFileInfo>();
        /// <summary>
        /// Keyed by metadata UID; a UID found here means the definition is already stored under the
        /// file recorded in its entry.
        /// </summary>
        private Dictionary<Guid, ConnDefFileInfo> _uidMap = new Dictionary<Guid, ConnDefFileInfo>();
        

        /// <summary>
        /// The folder is AppData/Database/ConnectorDefinitions and may not exist yet, so callers
        /// check Exists before using it.
        /// </summary>
        public DirectoryInfo SourceFolder
        {
            get 
            {
                if (_srcFolder == null)
                {
                    _srcFolder = new DirectoryInfo(Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "ConnectorDefinitions"));
                }
                return _srcFolder; 
            }
        }

        #region IConnectorDefinitionStore Implementation

        public event EventHandler ChangesCommitted;

        /// <summary>
        /// Scans first so files added since the last call are picked up. It then returns a
        /// name-sorted snapshot list; files already mapped are not reloaded, so their in-memory
        /// definitions are returned.
        /// </summary>
        public IEnumerable<IConnectorDefinition> GetConnectorDefinitions()
        {
            ScanFolder();
            return (from info in _fileMap.Values select info.ConnDef)
                .Where(c => c != null)
                .OrderBy(c => c.Name)
                .Cast<IConnectorDefinition>()
                .ToList();
        }

        /// <summary>
        /// Deletions run before saves, so a saved definition that reuses the name or UID of one
        /// deleted in the same commit does not clash with it. The event fires once after both
        /// loops, even when both sequences are empty.
        /// </summary>
        public void CommitChanges(IEnumerable<IConnectorDefinition> saved, IEnumerable<IConnectorDefinition> deleted)
        {
            foreach (var connDef in deleted)
            {
                OnDeletedConnDef(connDef);
            }
            foreach (var connDef in saved)
            {
                OnSavedConnDef(connDef);
            }
            if (ChangesCommitted != null)
            {
                ChangesCommitted(this, EventArgs.Empty);
            }
        }

        #endregion IConnectorDefinitionStore Implementation

        /// <summary>
        /// Adds files that are in the folder but not yet in _fileMap. A file that fails to parse is
        /// closed and left unmapped, so it is tried again on the next scan.
        /// </summary>
        private void ScanFolder()
        {
            if (!SourceFolder.Exists)
            {
                // The install-directory location is copied only when the app-data folder is
                // missing.
                string oldSourceDir = Path.Combine(FCProEnvironment.InstallDirectory, "Database", "ConnectorDefinitions");
                if (Directory.Exists(oldSourceDir))
                {
                    // copy connector folder from the software install directory to the Application Data directory
                    MiscUtils.CopyDirectory(oldSourceDir, SourceFolder.FullName, true);
                    // DirectoryInfo caches its Exists state, so a fresh instance is needed for the
                    // next check to see the copied folder.
                    _srcFolder = new DirectoryInfo(_srcFolder.FullName);
                }
            }

            List<string> fileList = null;
            // The folder is still missing when neither location existed; an empty list leaves the
            // maps untouched.
            if (!SourceFolder.Exists)
            {
                fileList = new List<string>();
            }
            else
            {
                fileList = (from f in SourceFolder.GetFiles("*.fccon") select f.FullName).ToList();
            }
            List<string> knownFiles = _fileMap.Keys.ToList();
            // Except yields only paths not already mapped, so a scan never reloads or duplicates a
            // known file.
            foreach (string file in fileList.Except(knownFiles))
            {
                ConnDefFileInfo info = new ConnDefFileInfo();
                // The file is opened read/write; on success the stream stays in info so DoSave can
                // later rewrite the file in place.
                TryLoadFromFile(file, out info.ConnDef, out info.Stream);
                
                if (info.ConnDef != null)
                {
                    info.File = file;

                    // add map entries for the new connector definition
                    OnNewConnDefFile(info);
                }
                else if (info.Stream != null)
                {
                    // A stream opened for a file that could not be parsed is not kept.
                    info.Stream.Close();
                }
            }
        }

        /// <summary>
        /// Parses a definition from an already open stream, logging and returning null on any
        /// failure.
        /// </summary>
        private ConnectorDefinition TryLoadFromFile(FileStream file)
        {
            try
            {
                ConnectorDefinition connDef = ConnectorDefinition.LoadFromXElement(XDocument.Load(new StreamReader(file)).Root);
                if (connDef == null)
                {
                    Logger.Warn("Could not load ConnectorDefinition from file \"{0}\"", file);
                }
                return connDef;
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error loading ConnectorDefinition from file \"{0}\"", file), ex);
            }
            return null;
        }


        /// <summary>
        /// Opens the file, allowing others only to read it, then parses it. Open failures and parse
        /// failures are logged separately and leave connDef null. A stream opened before a parse
        /// failure is still returned, so the caller must close it.
        /// </summary>
        private static void TryLoadFromFile(string filePath, out IConnectorDefinition connDef, out FileStream fileStream, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            connDef = null;
            fileStream = null;

            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, fileAccess, FileShare.Read);

                // try to load file for modification with read/write access
                try
                {
                    XDocument xmlDoc = XDocument.Load(new StreamReader(fileStream));
                    connDef = ConnectorDefinition.LoadFromXElement(xmlDoc.Root);
                    if (connDef == null)
                    {
                        Logger.Warn("Failed to load connector definition from xml in file \"{0}\"", filePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Error to reading xml in connector definition file \"{0}\".", filePath), ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Failed to open connector definition file \"{0}\" for reading and writing.", filePath), ex);
            }
        }

        /// <summary>
        /// Opens with read access only, returns the definition or null, and closes the stream
        /// instead of mapping the file.
        /// </summary>
        public IConnectorDefinition TryLoadFromFile(string filePath)
        {
            FileStream fs;
            IConnectorDefinition connDef;
            // The stream opened here is closed once the definition has been read.
            TryLoadFromFile(filePath, out connDef, out fs, FileAccess.Read);
            if (fs != null)
            {
                fs.Close();
            }
            return connDef;
        }

        /// <summary>
        /// Registers a definition found by a scan. If its UID is already mapped, the previous file
        /// is closed, deleted from disk and unmapped so the new file takes its place. If its name
        /// clashes, the new definition is renamed and its file rewritten through DoSave before it
        /// joins all three maps.
        /// </summary>
        private void OnNewConnDefFile(ConnDefFileInfo info)
        {
            Guid uid = info.ConnDef.Metadata.UID;
            string name = info.ConnDef.Name;

            // trouble indidcated by duplicate UID
            if (_uidMap.ContainsKey(uid))
            {
                ConnDefFileInfo existingInfo = _uidMap[uid];
                Logger.Warn("New file added {0} has the same UID as the existing file {1}. The existing file will be overwritten.", Path.GetFileName(info.File), Path.GetFileName(existingInfo.File));
                if (File.Exists(existingInfo.File))
                {
                    if (existingInfo.Stream != null)
                    {
                        existingInfo.Stream.Close();
                    }
                    File.Delete(existingInfo.File);
                }
                _uidMap.Remove(uid);
                _fileMap.Remove(existingInfo.File);
                _nameMap.Remove(existingInfo.ConnDef.Name);
            }

            // trouble indicated by name 
            if (_nameMap.ContainsKey(name))
            {
                // Passes the names in use so a replacement can be chosen; ChangeName's result then
                // replaces the stored definition.
                string newName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                Logger.Warn("New connector definition added {0} has the same name as an existing one. The new one will be renamed to {1}.", name, newName);
                info.ConnDef = ConnectorDefinition.ChangeName(info.ConnDef, newName);
                name = newName;

                DoSave(info);
            }

            // The path key is new because of the scan's Except, and any clashing UID entry was
            // removed above, so these Adds find no existing UID or path.
            _uidMap.Add(uid, info);
            _fileMap.Add(info.File, info);
            _nameMap.Add(name, info);
        }

        /// <summary>
        /// Writes info.ConnDef to info.File. It reuses the stream held from loading if there is
        /// one, and otherwise opens or creates the file read/write. SetLength(0) truncates first so
        /// a shorter document leaves no trailing bytes from the old one. The stream is left open
        /// and owned by info.
        /// </summary>
        private void DoSave(ConnDefFileInfo info)
        {
            if (info.Stream == null)
            {
                info.Stream = new FileStream(info.File, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }
            if (info.Stream != null)
            {
                // clear current file contents
                info.Stream.SetLength(0);

                // write new contents
                ConnectorDefinition.SaveToXml(info.ConnDef, info.Stream);
            }
        }

        /// <summary>
        /// Removes a definition by UID: its file is copied to a .bak beside it, then deleted, and
        /// the path entry is dropped. The UID and name entries are removed even when the UID was
        /// not mapped.
        /// </summary>
        private void OnDeletedConnDef(IConnectorDefinition connDef)
        {
            Guid uid = connDef.Metadata.UID;
            string name = connDef.Name;

            if (_uidMap.ContainsKey(uid))
            {
                ConnDefFileInfo info = _uidMap[uid];
                if (File.Exists(info.File))
                {
                    // The held stream was opened without delete sharing, so it must be closed
                    // before File.Copy and File.Delete can open the file.
                    if (info.Stream != null)
                    {
                        info.Stream.Close();
                    }

                    // save a backup of the file
                    string backupFile = info.File + ".bak";
                    File.Copy(info.File, backupFile, true);
                    File.Delete(info.File);
                }
                _fileMap.Remove(info.File);
            }
            _uidMap.Remove(uid);
            _nameMap.Remove(name);
        }

        /// <summary>
        /// Saves one definition. An unknown UID gets a new file named from its possibly
        /// de-duplicated name. A known UID with a changed name moves to a file named from the new
        /// name. A known UID with the same name has its file backed up to .bak and rewritten. The
        /// folder is created first because this may be its first file.
        /// </summary>
        private void OnSavedConnDef(IConnectorDefinition connDef)
        {
            if (!SourceFolder.Exists)
            {
                SourceFolder.Create();
            }

            Guid uid = connDef.Metadata.UID;
            string name = connDef.Name;
            ConnDefFileInfo info;
            string newName;

            // create new file info if necessary
            if (!_uidMap.ContainsKey(uid))
            {
                // renaming algorithm
                if (_nameMap.ContainsKey(name))
                {
                    newName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                    Logger.Warn("Saved connector definition {0} has the same name as an existing one. It will be renamed to {1}.", name, newName);
                    connDef = ConnectorDefinition.ChangeName(connDef, newName);
                    name = newName;
                }

                info = new ConnDefFileInfo();
                // The path is derived from the final name, after any renaming above.
                info.File = BuildSafeConnectorFilePath(name);
                info.ConnDef = connDef;
                _uidMap.Add(uid, info);
                _fileMap.Add(info.File, info);
                _nameMap.Add(name, info);

                Logger.Debug("Saving new connector definition named {0} to \"{1}\"", name, SourceFolder.FullName);
                DoSave(info);
            }
            else
            {
                // info.ConnDef still holds the previously stored version, so its name is compared
                // with the incoming one.
                info = _uidMap[uid];

                // did name change?
                if (info.ConnDef.Name != name)
                {
                    // renaming algorithm
                    if (_nameMap.ContainsKey(name))
                    {
                        newName = DuplicateNameFixer.FixSingleName(name, 1, _nameMap.Keys);
                        Logger.Warn("Saved connector definition {0} has the same name as an existing one. It will be renamed to {1}.", name, newName);
                        connDef = ConnectorDefinition.ChangeName(connDef, newName);
                        name = newName;
                    }

                    // delete file associated with old name
                    string oldFileName = info.File;
                    // Example: renaming A to B with file A.fccon copies it to B.fccon.bak, deletes
                    // A.fccon, and deletes any A.fccon.bak from an earlier save.
                    string safeFileName = oldFileName + ".bak";
                    string newFileName = BuildSafeConnectorFilePath(name);
                    if (File.Exists(oldFileName))
                    {
                        // Closed and cleared so DoSave opens a new stream on the new path instead
                        // of reusing the old file's handle.
                        if (info.Stream != null)
                        {
                            info.Stream.Close();
                            info.Stream = null;
                        }
                        File.Copy(oldFileName, newFileName + ".bak", true);
                        File.Delete(oldFileName);
                    }
                    if (File.Exists(safeFileName))
                    {
                        File.Delete(safeFileName);
                    }
                    info.File = newFileName;

                    // The old path and, just below, the old name are unmapped while info.ConnDef
                    // still holds the previous definition; replacing it first would remove the
                    // wrong name key.
                    _fileMap.Remove(oldFileName);
                    _fileMap.Add(newFileName, info);

                    // remove old name from _nameMap
                    _nameMap.Remove(info.ConnDef.Name);
                }
                else
                {
                    // make a backup copy of the file on disk
                    string backupFile = info.File + ".bak";
                    // The held read/write handle is closed before the copy so File.Copy can open
                    // the file, and cleared so DoSave reopens it.
                    if (info.Stream != null)
                    {
                        info.Stream.Close();
                        info.Stream = null;
                    }
                    File.Copy(info.File, backupFile, true);
                }

                // save change and update maps
                info.ConnDef = connDef;
                // Indexer assignment fits both the renamed and the unchanged case without throwing
                // on an existing key.
                _fileMap[info.File] = info;
                _nameMap[info.ConnDef.Name] = info;

                Logger.Debug("Saving existing connector definition named {0} to \"{1}\"", name, SourceFolder.FullName);
                DoSave(info);
            }

        }

        /// <summary>
        /// Builds folder/validname.fccon. When the full path exceeds 240 characters, the name is
        /// shortened by the excess. If that shortened name equals a mapped file's name, hexadecimal
        /// counters are appended until it no longer does.
        /// </summary>
        private string BuildSafeConnectorFilePath(string connDefName)
        {
            Logger.Debug("Building a safe path for a new connector definition named " + connDefName);
            string fileName = MiscUtils.MakeValidFileName(connDefName);
            string filePath = Path.Combine(SourceFolder.FullName, fileName + ".fccon");

            int maxFilePathSize = 255 - 15; // 240
            // Example: a 260-character path has an excess of 20, so a 50-character file name is
            // cut to 30 characters.
            if (filePath.Length > maxFilePathSize)
            {
                Logger.Debug("Path to long. Truncating connector definition name to avoid the problem.");
                // max allowed length of a path is 260 chars
                int maxConnDefTrunc = filePath.Length - maxFilePathSize;

                // truncate connector definition name
                fileName = fileName.Substring(0, fileName.Length - maxConnDefTrunc);

                // Digits accumulate rather than replace: Name, then Name0, then Name01, and so on.
                int uIdx = 0;
                List<string> fileNames = _fileMap.Keys.Select(s => Path.GetFileNameWithoutExtension(s)).ToList();
                // make sure we're not trying to use an already used file name
                while (fileNames.Contains(fileName))
                {
                    // we are, tag it with a unique character at the end
                    fileName = fileName + (uIdx++).ToString("X");
                }
                filePath = Path.Combine(SourceFolder.FullName, fileName + ".fccon");
            }
            return filePath;
        }

        #region IDisposable Implementation

        /// <summary>
        /// Closes each stream still held by a UID-mapped entry; the maps themselves are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            foreach (ConnDefFileInfo di in _uidMap.Values)
            {
                if(di.Stream != null)
                {
                    di.Stream.Close();
                }
            }
        }

        #endregion IDisposable Implementation

        #region Private Data Members
        /// <summary>
        /// One stored definition: its file path, the stream held open on it or null, and the
        /// definition last loaded or saved.
        /// </summary>
        private class ConnDefFileInfo
        {
            public string File;
            public FileStream Stream;
            public IConnectorDefinition ConnDef;
        }

        private static EVTARA.FIT.Logging.ILogger Logger = EVTARA.FIT.Logging.LoggingService.GetLogger(typeof(PCConnectorDefinitionStore));
        #endregion Private Data Members
    }
}
