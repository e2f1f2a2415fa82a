/*
 * Static helpers, most of them extension methods. They either return a caller-chosen default
 * instead of throwing (parsing, formatting, XML lookups) or wrap file-system, registry, ACL and
 * GZip work. Parsing and ToInvariantString both use CultureInfo.InvariantCulture, so numbers
 * written on one machine read back the same on another. Overloads form chains: the short forms
 * pass a fixed default (0, null, Guid.Empty, DateTime.MinValue, "_") to the full form, which does
 * the work. The only shared state is the read-only EpochTime, which anchors every Unix-time
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Win32;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Miscellaneous helpers: tolerant parsing (a default instead of an exception), invariant formatting,
    /// file and path helpers, XML helpers and small conversions. Most are also extension methods.
    /// </summary>
    public static class MiscUtils
    {
        #region Strings

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        public static bool EqualsIgnoreCase(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsIgnoreCase(XName name, string b)
        {
            // A null XName passes on as null and matches only a null b. Otherwise the expanded
            // name, including any {namespace} prefix, is what gets compared.
            return EqualsIgnoreCase(name == null ? null : name.ToString(), b);
        }

        /// <summary>string.Format with the current culture that returns the format itself when it does not fit the arguments.</summary>
        public static string FormatAux(this string format, params object[] args)
        {
            // A null format returns null instead of reaching string.Format, which would throw
            // ArgumentNullException.
            if (format == null) return null;
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, args);
            }
            catch (FormatException)
            {
                // Placeholders that do not fit the arguments fall back to the raw text: "{0} of
                // {1}" with one argument returns "{0} of {1}" unchanged.
                return format;
            }
        }

        public static string FormatX(this string format, params object[] args)
        {
            return FormatAux(format, args);
        }

        /// <summary>Substring clipped to the string: never throws for out-of-range start or length.</summary>
        public static string SubstringAux(string s, int startIndex, int length)
        {
            if (s == null) return null;
            // A negative start is clamped to 0, so ("abc", -3, 2) gives "ab". A start past the end
            // or a non-positive length gives an empty string.
            if (startIndex < 0) startIndex = 0;
            if (startIndex >= s.Length || length <= 0) return string.Empty;
            // The length is clipped to what remains after the start: ("abc", 1, 10) gives "bc".
            return s.Substring(startIndex, Math.Min(length, s.Length - startIndex));
        }

        /// <summary>Cuts the string so that its encoded form has at most maxBytes bytes.</summary>
        public static string LimitByteCount(this string s, int maxBytes, Encoding encoding)
        {
            // Text that already fits is returned as it is, so the trimming loop runs only for
            // strings that must be cut.
            if (s == null || encoding.GetByteCount(s) <= maxBytes) return s;
            // The loop drops one char at a time from the end until the encoded prefix fits. With
            // UTF-8, "aé" is 3 bytes; with maxBytes 2 the loop ends at length 1, giving "a".
            int length = s.Length;
            while (length > 0 && encoding.GetByteCount(s.Substring(0, length)) > maxBytes) length--;
            // A cut between the halves of a surrogate pair would leave a lone high surrogate as
            // the last char, so that half is dropped too.
            if (length > 0 && char.IsHighSurrogate(s[length - 1])) length--;
            return s.Substring(0, length);
        }

        /// <summary>Hash code of the object, 0 for null.</summary>
        public static int TryGetHashCode(this object o)
        {
            return o == null ? 0 : o.GetHashCode();
        }

        /// <summary>ToString of the object, or the default text for null.</summary>
        public static string TryToString(this object o, string defaultValue)
        {
            return o == null ? defaultValue : o.ToString();
        }

        public static string TryToString(this object o)
        {
            return TryToString(o, null);
        }

        /// <summary>Removes the characters that XML 1.0 does not allow.</summary>
        public static string RemoveInvalidXmlChars(string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                // Keeps tab, LF, CR and the ranges the XML 1.0 Char production allows. Other
                // control chars below 0x20 and U+FFFE/U+FFFF are dropped. Every surrogate code
                // unit is kept, so characters above U+FFFF pass through.
                if (c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || char.IsSurrogate(c) || (c >= 0xE000 && c <= 0xFFFD)) sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region Parsing

        public static int TryParseInt(this string s, int defaultValue)
        {
            int value;
            // Surrounding whitespace is trimmed. NumberStyles.Integer allows a sign but no group
            // separators, so "1,000" falls back to defaultValue.
            return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static int TryParseInt(this string s)
        {
            return TryParseInt(s, 0);
        }

        public static bool TryParseInt(this string s, out int value)
        {
            // value is set to 0 first so it is defined on a null input, where int.TryParse is
            // never reached.
            value = 0;
            return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Parses hex digits, with or without a leading 0x.</summary>
        public static int TryParseHexInt(this string s, int defaultValue)
        {
            if (s == null) return defaultValue;
            s = s.Trim();
            // AllowHexSpecifier accepts bare hex digits only, so a 0x or 0X prefix is stripped
            // here. A sign is rejected. Eight digits fill the int's bits, so "FFFFFFFF" gives -1.
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            int value;
            return int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static double TryParseDouble(this string s, double defaultValue)
        {
            double value;
            // Float with AllowThousands in the invariant culture makes '.' the decimal point and
            // ',' a group separator: "1,234.5" gives 1234.5 and "1e3" gives 1000.
            return s != null && double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static double TryParseDouble(this string s)
        {
            return TryParseDouble(s, 0.0);
        }

        public static bool TryParseDouble(this string s, out double value)
        {
            value = 0;
            return s != null && double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        public static bool TryParseBool(this string s, bool defaultValue)
        {
            bool value;
            return TryParseBool(s, out value) ? value : defaultValue;
        }

        public static bool TryParseBool(this string s, out bool value)
        {
            value = false;
            if (s == null) return false;
            s = s.Trim();
            // bool.TryParse matches "true" and "false" case-insensitively. The next two checks add
            // "1" and "0". Anything else, such as "yes", reports failure with value false.
            if (bool.TryParse(s, out value)) return true;
            if (s == "1") { value = true; return true; }
            if (s == "0") { value = false; return true; }
            return false;
        }

        public static Version TryParseVersion(this string s, Version defaultValue)
        {
            Version value;
            // Version.TryParse needs two to four dot-separated parts, so "5" returns the default.
            return s != null && Version.TryParse(s.Trim(), out value) ? value : defaultValue;
        }

        public static Version TryParseVersion(this string s)
        {
            return TryParseVersion(s, null);
        }

        public static Guid TryParseGuid(this string s, Guid defaultValue)
        {
            Guid value;
            return s != null && Guid.TryParse(s.Trim(), out value) ? value : defaultValue;
        }

        public static Guid TryParseGuid(this string s)
        {
            return TryParseGuid(s, Guid.Empty);
        }

        public static DateTime TryParseDateTime(this string s, DateTime defaultValue)
        {
            DateTime value;
            // Parsed with the invariant culture and DateTimeStyles.None. The short overload's
            // failure value is DateTime.MinValue.
            return s != null && DateTime.TryParse(s.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : defaultValue;
        }

        public static DateTime TryParseDateTime(this string s)
        {
            return TryParseDateTime(s, DateTime.MinValue);
        }

        public static T TryParseEnum<T>(this string s, T defaultValue, bool ignoreCase) where T : struct
        {
            T value;
            // Enum.TryParse also accepts numeric text such as "42". Enum.IsDefined then rejects
            // values no member declares, including flag combinations like "A, B" unless a member
            // has exactly that value, and those return defaultValue.
            return s != null && Enum.TryParse(s.Trim(), ignoreCase, out value) && Enum.IsDefined(typeof(T), value) ? value : defaultValue;
        }

        public static T TryParseEnum<T>(this string s, bool ignoreCase) where T : struct
        {
            return TryParseEnum(s, default(T), ignoreCase);
        }

        public static bool TryParseEnum<T>(this string s, out T value) where T : struct
        {
            value = default(T);
            // This overload always ignores case and skips the Enum.IsDefined check, so "42"
            // succeeds with the value 42 even when no member has it.
            return s != null && Enum.TryParse(s.Trim(), true, out value);
        }

        #endregion

        #region Formatting and conversions

        public static string ToInvariantString(this int value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this int value, string format) { return value.ToString(format, CultureInfo.InvariantCulture); }
        /// <summary>
        /// A null value becomes an empty string rather than null.
        /// </summary>
        public static string ToInvariantString(this int? value) { return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
        public static string ToInvariantString(this long value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this uint value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this double value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this double value, string format) { return value.ToString(format, CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this double? value) { return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
        public static string ToInvariantString(this float value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this decimal value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this bool value) { return value.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Enum member names do not depend on culture, so plain ToString is enough.
        /// </summary>
        public static string ToInvariantString(this Enum value) { return value.ToString(); }
        public static string ToInvariantString(this DateTime value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToInvariantString(this DateTime value, string format) { return value.ToString(format, CultureInfo.InvariantCulture); }

        /// <summary>Rounds to the given number of significant figures and formats without exponent.</summary>
        public static string RoundToSigFigsString(this double value, int sigFigs, IFormatProvider provider)
        {
            // Zero, NaN, infinities and a non-positive sigFigs skip rounding and are formatted as
            // they are, since Log10 of zero is negative infinity.
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value) || sigFigs <= 0) return value.ToString(provider);
            // magnitude is the count of digits before the decimal point when |value| >= 1, and
            // zero or negative below 1: 1234.5 gives 4, 0.012345 gives -1.
            int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
            int decimals = Math.Max(0, sigFigs - magnitude);
            double scale = Math.Pow(10, magnitude - sigFigs);
            // When decimals remain, Math.Round keeps that many, capped at 15 because Math.Round
            // rejects more: 0.012345 with 3 figures has decimals 4 and gives "0.0123". Otherwise
            // the value is rounded in units of scale: 1234.5 with 2 figures has scale 100, 12.345
            // rounds to 12, and the result is "1200".
            double rounded = decimals > 0 ? Math.Round(value, Math.Min(decimals, 15)) : Math.Round(value / scale) * scale;
            return rounded.ToString("F" + decimals, provider);
        }

        public static string RoundToSigFigsString(this double value, int sigFigs)
        {
            return RoundToSigFigsString(value, sigFigs, CultureInfo.CurrentCulture);
        }

        /// <summary>Formats a power in watts with an SI prefix, e.g. "1.23 mW".</summary>
        public static string FormatWatts(double watts, IFormatProvider provider)
        {
            string[] prefixes = { "p", "n", "\u00b5", "m", "", "k" };
            // Index 4 is the unprefixed entry, so scaling starts from plain watts.
            int index = 4;
            double value = watts;
            // Values below 1 are multiplied by 1000 per step while the prefix moves down: 0.00123
            // becomes 1.23 at index 3, "1.23 mW". Zero skips the loop. Below 1 pW the loop stops
            // at "p", so 1e-15 prints "0.00 pW".
            while (value != 0 && Math.Abs(value) < 1 && index > 0) { value *= 1000; index--; }
            // Values of 1000 or more are divided down until below 1000 or until "k" is reached, so
            // 2500000 prints "2500.00 kW".
            while (Math.Abs(value) >= 1000 && index < prefixes.Length - 1) { value /= 1000; index++; }
            return value.ToString("0.00", provider) + " " + prefixes[index] + "W";
        }

        public static bool IsFinite(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static T Max<T>(T a, T b) where T : IComparable<T>
        {
            // When a and b compare equal, a is returned.
            return a.CompareTo(b) >= 0 ? a : b;
        }

        /// <summary>Casts the object to T (throws InvalidCastException when it is not one).</summary>
        public static T Cast<T>(this object o)
        {
            // A null object gives null for a reference type T and throws NullReferenceException
            // when unboxed to a value type.
            return (T)o;
        }

        /// <summary>Enum value with its type's full name, e.g. "Ns.EventIDs+Window.DeviceSetupClosed".</summary>
        public static string FullName(this Enum value)
        {
            // Type.FullName joins a nested type to its containing type with '+', as in the
            // summary's example.
            return value.GetType().FullName + "." + value.ToString();
        }

        /// <summary>Type name as written in C#, generic arguments included, e.g. "List&lt;String&gt;".</summary>
        public static string GenericFriendlyName(this Type type)
        {
            if (!type.IsGenericType) return type.Name;
            string name = type.Name;
            // Generic type names end in a backtick and argument count, as in Dictionary`2. That
            // suffix is cut off, then the arguments are appended recursively, giving
            // "Dictionary<String,Int32>" with no space after the comma.
            int tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            return name + "<" + string.Join(",", type.GetGenericArguments().Select(GenericFriendlyName)) + ">";
        }

        /// <summary>The 64 low bits of the Guid.</summary>
        public static ulong ToULong(this Guid guid)
        {
            // Reads the first eight bytes of ToByteArray in the machine's byte order.
            return BitConverter.ToUInt64(guid.ToByteArray(), 0);
        }

        public static int GetHResult(Exception e)
        {
            // Marshal.GetHRForException gives the HRESULT that COM interop would report for this
            // exception.
            return Marshal.GetHRForException(e);
        }

        #endregion

        #region Dates

        public static readonly DateTimeOffset EpochTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public static DateTimeOffset ToDateTimeOffset(this DateTime time)
        {
            // An Unspecified kind is treated as local time, so the offset comes from the local
            // zone. Utc and Local values keep their own kind.
            return time.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Local)) : new DateTimeOffset(time);
        }

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long ToUnixTime(this DateTimeOffset time)
        {
            // Math.Floor rounds toward negative infinity, so a time half a second before 1970
            // gives -1, not 0.
            return (long)Math.Floor((time - EpochTime).TotalSeconds);
        }

        public static string ToISO8601String(this DateTimeOffset time)
        {
            // The format writes three fraction digits and an offset as +hh:mm. The invariant
            // culture keeps ':' as the time separator whatever the current culture.
            return time.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        public static string ToISO8601String(this DateTime time)
        {
            return ToISO8601String(ToDateTimeOffset(time));
        }

        /// <summary>True for a string of digits only (seconds since 1970).</summary>
        public static bool IsUnixTimeString(string s)
        {
            long value;
            // Only digits pass, so a sign, spaces or a decimal point make it false. long.TryParse
            // adds the rule that the number must fit in a long.
            return !string.IsNullOrEmpty(s) && s.All(char.IsDigit) && long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        public static DateTimeOffset FromUnixTimeString(string s)
        {
            // Throws for text that IsUnixTimeString rejects. The moment is returned with the local
            // offset.
            return EpochTime.AddSeconds(long.Parse(s, NumberStyles.None, CultureInfo.InvariantCulture)).ToLocalTime();
        }

        #endregion

        #region Files and paths

        public static string PathCombine(params string[] parts)
        {
            string result = string.Empty;
            // Each part is combined onto the running result. Path.Combine drops everything before
            // a rooted part, and an empty array gives an empty string.
            foreach (string part in parts) result = Path.Combine(result, part);
            return result;
        }

        public static bool PathsEqual(string a, string b)
        {
            // Two nulls are equal; a single null never matches.
            if (a == null || b == null) return a == b;
            // Both paths are resolved against the current directory and stripped of trailing
            // separators, then compared ordinally ignoring case, so "C:\Data\" equals "c:\data".
            // GetFullPath can throw for malformed input.
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Replaces every character not allowed in a file name with '_'.</summary>
        public static string EscapeFileName(this string fileName)
        {
            return MakeValidFileName(fileName, "_");
        }

        public static string MakeValidFileName(this string fileName)
        {
            return MakeValidFileName(fileName, "_");
        }

        public static string MakeValidFileName(this string fileName, string replacement)
        {
            if (fileName == null) return null;
            char[] invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                // The explicit list makes the characters Windows forbids get replaced even where
                // the platform's own invalid set is smaller. Each bad char becomes the whole
                // replacement string.
                if (Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|') sb.Append(replacement);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Makes the file name valid and, when the full path would be longer than Windows allows (259), shortens the name
        /// (keeping its extension).
        /// </summary>
        public static string MakeValidFileNameWithPath(this string directory, string fileName, string replacement)
        {
            string name = MakeValidFileName(fileName, replacement);
            const int maxPath = 259;
            // This is the room left for the name after the directory and one separator.
            int room = maxPath - (directory ?? string.Empty).Length - 1;
            if (name.Length > room && room > 0)
            {
                string ext = Path.GetExtension(name);
                string stem = Path.GetFileNameWithoutExtension(name);
                // The stem keeps at least one char. With a 250-char directory, room is 8 and
                // "report.pdf" becomes "repo.pdf". A non-positive room leaves the name unchanged,
                // and a long extension can still exceed the room.
                int keep = Math.Max(1, room - ext.Length);
                if (stem.Length > keep) name = stem.Substring(0, keep) + ext;
            }
            return name;
        }

        public static string MakeValidFileNameWithPath(this string directory, string fileName)
        {
            return MakeValidFileNameWithPath(directory, fileName, "_");
        }

        public static bool IsValidFileName(string fileName)
        {
            // A name is valid only when escaping leaves it unchanged and it has no leading or
            // trailing whitespace.
            return !string.IsNullOrWhiteSpace(fileName) && fileName == MakeValidFileName(fileName, "_") && fileName.Trim() == fileName;
        }

        /// <summary>True for a rooted path without invalid characters.</summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false;
            try
            {
                // GetFullPath throws for some rooted but malformed paths; the catch below turns
                // that into false.
                return Path.IsPathRooted(path) && Path.GetFullPath(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the file exists and cannot be opened for exclusive read/write.</summary>
        public static bool IsFileLocked(FileInfo file)
        {
            if (!file.Exists) return false;
            try
            {
                // FileShare.None fails while any other handle is open. The test handle is closed
                // at once.
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // A read-only file or missing permission is also reported as locked, since opening
                // it for ReadWrite is denied.
                return true;
            }
        }

        /// <summary>Reads the whole file while other processes may still have it open for writing.</summary>
        public static byte[] FileReadAllBytes(this string path)
        {
            // Sharing ReadWrite and Delete lets the open succeed while another process writes to
            // or deletes the file.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>The file path itself when free, else the first free "name (n).ext" beside it (see <see cref="DuplicateNameFixer"/>).</summary>
        public static string FixFile(this string filePath)
        {
            return DuplicateNameFixer.FixFile(filePath, 2);
        }

        public static void CopyDirectory(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                // Without overwrite, existing targets are skipped rather than passed to File.Copy,
                // which would throw for them.
                if (overwrite || !File.Exists(target)) File.Copy(file, target, overwrite);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                // Recurses into each sub-directory, creating its counterpart under destination.
                CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite);
            }
        }

        /// <summary>Deletes the directory with all its contents, read-only files included; a missing directory is ignored.</summary>
        public static void DeleteDirectory(this string path)
        {
            if (!Directory.Exists(path)) return;
            // Contents go first because Directory.Delete with recursive false throws on a
            // non-empty directory.
            ClearDirectoryContents(path);
            Directory.Delete(path, false);
        }

        /// <summary>Deletes every file and sub-directory of the directory, keeping the directory itself.</summary>
        public static void ClearDirectoryContents(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (string file in Directory.GetFiles(path))
            {
                // File.Delete fails on read-only files, so the attributes are reset to Normal
                // first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            // Sub-directories go through DeleteDirectory, which clears them in turn, so the two
            // methods recurse into each other to any depth.
            foreach (string dir in Directory.GetDirectories(path)) DeleteDirectory(dir);
        }

        /// <summary>Gives the Users group full control of the file (Windows ACLs).</summary>
        public static void SetFileAccessFullControl(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // no Windows ACLs here
            FileSecurity security = File.GetAccessControl(path);
            // The rule is added to the ACL already on the file, so existing entries stay. The
            // built-in Users SID needs no domain, hence null.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }

        /// <summary>Gives the Users group full control of the directory and what it will contain (Windows ACLs).</summary>
        public static void SetDirectoryAccessFullControl(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // no Windows ACLs here
            DirectorySecurity security = Directory.GetAccessControl(path);
            // ContainerInherit and ObjectInherit with PropagationFlags.None make sub-directories
            // and files created later inherit the rule.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        /// <summary>
        /// Reads "key = value" lines; blank lines and lines starting with ';' or '#' are skipped, later keys win.
        /// </summary>
        public static Dictionary<string, string> ReadKVPFile(string path)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                int eq = line.IndexOf('=');
                // eq <= 0 skips lines with no '=' and lines starting with it (an empty key). The
                // split is at the first '=', so "a = b=c" gives key "a" and value "b=c".
                if (eq <= 0) continue;
                // The dictionary ignores case, so "Key" and "key" are one entry and the later line
                // wins.
                result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// Reads an ini file into section name -> (key -> value). Keys before the first [section] go under "".
        /// Names are case-insensitive; ';' and '#' start comment lines.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ReadIniFile(string path)
        {
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Keys before any header land in this root section under the empty name.
            result[string.Empty] = section;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header reuses the existing dictionary, so its keys merge, and
                    // "[]" reopens the root section. On a miss TryGetValue sets section to null,
                    // which the next lines replace.
                    if (!result.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        result[name] = section;
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                // The key goes into whichever section was opened last.
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return result;
        }

        /// <summary>Registers the running program (or the given command) as the opener of the file extension.</summary>
        public static void AssociateAppWithExtension(string extension, string progId, string description, string executable)
        {
            // Writing under HKEY_CURRENT_USER\Software\Classes registers the association for the
            // current user only.
            using (RegistryKey classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
            {
                // The extension key's default value names progId, whose key holds the description,
                // icon and open command.
                using (RegistryKey ext = classes.CreateSubKey(extension)) ext.SetValue("", progId);
                using (RegistryKey prog = classes.CreateSubKey(progId))
                {
                    prog.SetValue("", description);
                    using (RegistryKey icon = prog.CreateSubKey("DefaultIcon")) icon.SetValue("", "\"" + executable + "\",0");
                    // The executable path and %1 are quoted so paths with spaces arrive as single
                    // arguments; the shell puts the opened file's path in place of %1.
                    using (RegistryKey command = prog.CreateSubKey(@"shell\open\command")) command.SetValue("", "\"" + executable + "\" \"%1\"");
                }
            }
        }

        public static bool TryAssociateAppWithExtension(string extension, string progId, string description)
        {
            try
            {
                // GetEntryAssembly can return null in some hosts. That, like any registry failure,
                // ends in the catch and returns false.
                AssociateAppWithExtension(extension, progId, description, Assembly.GetEntryAssembly().Location);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Streams

        /// <summary>GZip-compresses the input stream (all of it when it can seek) into the output stream.</summary>
        public static void Compress(Stream input, Stream output)
        {
            // A seekable input is rewound so the whole stream is compressed; a non-seekable one is
            // read from its current position.
            if (input.CanSeek) input.Position = 0;
            // leaveOpen true keeps output usable after the GZipStream is disposed. The dispose
            // writes the GZip footer, so output is complete only after this line.
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true)) input.CopyTo(gzip);
        }

        public static MemoryStream Decompress(Stream input)
        {
            var result = new MemoryStream();
            // leaveOpen true leaves input open after the GZip data has been read to its end.
            using (var gzip = new GZipStream(input, CompressionMode.Decompress, true)) gzip.CopyTo(result);
            // Rewound so the caller reads the decompressed bytes from the start.
            result.Position = 0;
            return result;
        }

        public static string StreamToBase64(this MemoryStream stream)
        {
            // ToArray copies the whole buffer regardless of the stream's position.
            return Convert.ToBase64String(stream.ToArray());
        }

        public static MemoryStream Base64ToStream(string base64)
        {
            // Malformed Base64 throws FormatException here.
            return new MemoryStream(Convert.FromBase64String(base64));
        }

        #endregion

        #region XML

        /// <summary>Value of the attribute, or null when it is missing.</summary>
        public static string GetAttributeValue(this XElement e, string name)
        {
            return GetAttributeValue(e, name, false);
        }

        /// <summary>Value of the attribute, or the default when it is missing.</summary>
        public static string GetAttributeValue(this XElement e, string name, string defaultValue)
        {
            return GetAttributeValue(e, name, false) ?? defaultValue;
        }

        /// <summary>Value of the attribute, or null when it is missing; ignoreCase matches the name case-insensitively.</summary>
        public static string GetAttributeValue(this XElement e, string name, bool ignoreCase)
        {
            if (e == null) return null;
            // The case-insensitive lookup compares local names only, ignoring namespaces. The
            // exact lookup converts name to an XName with no namespace. The first match wins.
            XAttribute a = ignoreCase
                ? e.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))
                : e.Attribute(name);
            return a == null ? null : a.Value;
        }

        public static XElement Element(this XElement e, string name, bool ignoreCase)
        {
            if (e == null) return null;
            return ignoreCase ? e.Elements().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)) : e.Element(name);
        }

        public static IEnumerable<XElement> Elements(this XElement e, string name, bool ignoreCase)
        {
            // A null element gives an empty sequence, so callers can enumerate without a null
            // check.
            if (e == null) return Enumerable.Empty<XElement>();
            // The case-insensitive filter is lazy and runs again each time the result is
            // enumerated.
            return ignoreCase ? e.Elements().Where(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)) : e.Elements(name);
        }

        /// <summary>Value of the child element, or the default when it is missing.</summary>
        public static string GetElementValue(this XElement e, string name, string defaultValue, bool ignoreCase)
        {
            XElement child = Element(e, name, ignoreCase);
            // child.Value joins the text of all its descendants.
            return child == null ? defaultValue : child.Value;
        }

        public static string GetElementValue(this XElement e, string name, string defaultValue)
        {
            return GetElementValue(e, name, defaultValue, false);
        }

        public static string GetElementValue(this XElement e, string name)
        {
            return GetElementValue(e, name, null, false);
        }

        /// <summary>Parses XAML into an object through WPF's XamlReader (the caller is a WPF program).</summary>
        public static T XamlToObject<T>(string xaml)
        {
            // Resolving the type by its assembly-qualified name at run time avoids a compile-time
            // reference to PresentationFramework. throwOnError true turns a missing assembly into
            // an exception.
            Type reader = Type.GetType("System.Windows.Markup.XamlReader, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
            // Exceptions from Parse arrive wrapped in TargetInvocationException, and a result that
            // is not a T throws InvalidCastException.
            return (T)reader.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { xaml });
        }

        #endregion
    }
}
