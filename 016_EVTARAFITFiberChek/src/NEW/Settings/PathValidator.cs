/*
 * Resets invalid folder paths and file base names on reporting and OPM settings nodes to defaults
 * under an Archives folder in My Documents. Each Validate overwrites only the fields that fail
 * their check.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class PathValidator : ISettingsValidator<IReporting>, ISettingsValidator<IOPM>
    {
        string _defaultArchivesDir;

        public PathValidator()
        {
            // The default path is computed once per validator, when it is constructed.
            _defaultArchivesDir = Path.Combine(Folders.MyDocuments, "Zalronex", "FiberChekPRO", "Archives");
        }

        #region ISettingsValidator<IReporting> Members

        void ISettingsValidator<IReporting>.Validate(IReporting node)
        {
            if (!IsValidFolderPath(node.Folder))
            {
                node.Folder = _defaultArchivesDir;
            }
        }

        #endregion

        #region ISettingsValidator<IOPM> Members

        void ISettingsValidator<IOPM>.Validate(IOPM node)
        {
			if (!IsValidFolderPath(node.LogFileDir))
			{
				// The log and import folders both fall back to the same "OPM Logs" subfolder.
				node.LogFileDir = MiscUtils.PathCombine(_defaultArchivesDir, "OPM Logs");
			}

			// The null test comes first, so IsValidFileName is never called with null.
			if (node.LogFileBaseName == null ||
				!MiscUtils.IsValidFileName(node.LogFileBaseName))
			{
				node.LogFileBaseName = "OPMLog";
			}

			if (!IsValidFolderPath(node.ImportFileDir))
			{
				node.ImportFileDir = MiscUtils.PathCombine(_defaultArchivesDir, "OPM Logs");
			}

			if (node.ImportFileBaseName == null ||
				!MiscUtils.IsValidFileName(node.ImportFileBaseName))
			{
				node.ImportFileBaseName = "OPMImport";
			}
		}

        #endregion

        private bool IsValidFolderPath(string path)
        {
            // A null or empty path, or one longer than 260 characters, fails here, and the loop's
            // valid guard then keeps path from being indexed.
            var valid = !string.IsNullOrEmpty(path) && path.Length <= 260;
            var invalidPathChars = Path.GetInvalidPathChars();
            for (int i = 0; valid && i < path.Length; ++i)
            {
                // The check stops at the first invalid character, since valid then ends the loop.
                valid = !invalidPathChars.Contains(path[i]);
            }

            return valid;
        }
    }
}
