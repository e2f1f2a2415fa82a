using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Makes names unique by appending " (n)", n counting up from a start index: "Name", "Name (2)", "Name (3)", ...
    /// </summary>
    public class DuplicateNameFixer
    {
        private readonly int _startIndex;
        private readonly HashSet<string> _used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public DuplicateNameFixer()
            : this(2)
        {
        }

        public DuplicateNameFixer(int startIndex)
        {
            _startIndex = startIndex;
        }

        /// <summary>Returns the name, or a numbered form of it when this fixer already returned that name.</summary>
        public string Fix(string name)
        {
            string result = FixSingleName(name, _startIndex, _used);
            _used.Add(result);
            return result;
        }

        /// <summary>"name (startIndex)".</summary>
        public static string FixSingleName(string name, int startIndex)
        {
            return MakeName(name, startIndex);
        }

        /// <summary>The name itself when no existing name equals it, else the first numbered form not taken.</summary>
        public static string FixSingleName(string name, int startIndex, IEnumerable<string> existingNames)
        {
            var existing = existingNames as ISet<string> ?? new HashSet<string>(existingNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            if (!existing.Contains(name)) return name;
            for (int i = startIndex; ; i++)
            {
                string candidate = MakeName(name, i);
                if (!existing.Contains(candidate)) return candidate;
            }
        }

        /// <summary>The file path itself when no such file exists, else the first "name (n).ext" beside it that is free.</summary>
        public static string FixFile(string filePath, int startIndex)
        {
            if (!File.Exists(filePath) && !Directory.Exists(filePath)) return filePath;
            string dir = Path.GetDirectoryName(filePath);
            string stem = Path.GetFileNameWithoutExtension(filePath);
            string ext = Path.GetExtension(filePath);
            for (int i = startIndex; ; i++)
            {
                string candidate = Path.Combine(dir, MakeName(stem, i) + ext);
                if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;
            }
        }

        /// <summary>The directory path itself when it does not exist, else the first "name (n)" beside it that is free.</summary>
        public static string FixDirectory(string directoryPath, int startIndex)
        {
            string trimmed = directoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!Directory.Exists(trimmed) && !File.Exists(trimmed)) return directoryPath;
            for (int i = startIndex; ; i++)
            {
                string candidate = MakeName(trimmed, i);
                if (!Directory.Exists(candidate) && !File.Exists(candidate)) return candidate;
            }
        }

        private static string MakeName(string name, int index)
        {
            return name + " (" + index + ")";
        }
    }
}
