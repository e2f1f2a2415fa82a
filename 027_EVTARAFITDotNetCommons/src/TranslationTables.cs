using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Decides whether a string element of a language document is loaded; the callback may also change the text.
    /// Returns false to skip the element.
    /// </summary>
    public delegate bool ProcessStringCallback(XmlElement element, ref string text);

    /// <summary>
    /// The process-wide translation table: key -> translated text, loaded from a language document.
    /// A language document holds elements with a Key attribute (usually String elements, grouped in Context
    /// elements) whose inner text is the translation: &lt;Context Name="..."&gt;&lt;String Key="Cancel"&gt;Abbrechen&lt;/String&gt;&lt;/Context&gt;.
    /// Lookup of a key without translation returns the key itself. Placeholders {#}, {#1}..{#n} and {N} are filled from
    /// the arguments (1-based; {#} and {N} take the first), then {0}.. in .NET style.
    /// </summary>
    public static class TranslationTables
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _entries = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _runtimeEntries = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, string>> _runtimeAttributes = new Dictionary<string, Dictionary<string, string>>();
        private static readonly Dictionary<string, string> _keyMappings = new Dictionary<string, string>();
        private static readonly Dictionary<string, Uri> _languageSources = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Called for every string element while a language document loads.</summary>
        public static ProcessStringCallback OnProcessStringCallback { get; set; }

        /// <summary>Culture name -> location of its language document, for <see cref="LoadLanguage(string)"/>.</summary>
        public static Dictionary<string, Uri> LanguageSources
        {
            get { return _languageSources; }
        }

        /// <summary>Names of the cultures that have a language source.</summary>
        public static IEnumerable<string> SupportedLanguages
        {
            get { return new List<string>(_languageSources.Keys); }
        }

        /// <summary>Culture name of the language loaded last.</summary>
        public static string ActualLanguage { get; private set; }

        /// <summary>Loads the language document registered for the culture (or its parent culture, else the first source).</summary>
        public static void LoadLanguage(string cultureName)
        {
            Uri source = null;
            string name = cultureName;
            if (name != null && !_languageSources.TryGetValue(name, out source))
            {
                int dash = name.IndexOf('-');
                string neutral = dash > 0 ? name.Substring(0, dash) : name;
                foreach (var pair in _languageSources)
                {
                    if (pair.Key.StartsWith(neutral, StringComparison.OrdinalIgnoreCase)) { source = pair.Value; name = pair.Key; break; }
                }
            }
            if (source == null)
            {
                foreach (var pair in _languageSources) { source = pair.Value; name = pair.Key; break; }
            }
            if (source == null) throw new ArgumentException("No language source for \"" + cultureName + "\".", "cultureName");

            var doc = new XmlDocument();
            doc.Load(OpenSource(source));
            LoadLanguage(doc, name);
        }

        private static Stream OpenSource(Uri source)
        {
            if (source.IsAbsoluteUri && source.IsFile) return File.OpenRead(source.LocalPath);
            if (!source.IsAbsoluteUri)
            {
                // A relative uri: a WPF resource (pack uri) when running in a WPF application, else a file path.
                Type app = Type.GetType("System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false);
                if (app != null)
                {
                    object info = app.GetMethod("GetResourceStream", new[] { typeof(Uri) }).Invoke(null, new object[] { source });
                    if (info != null) return (Stream)info.GetType().GetProperty("Stream").GetValue(info, null);
                }
                return File.OpenRead(source.OriginalString);
            }
            return WebRequest.Create(source).GetResponse().GetResponseStream();
        }

        /// <summary>Replaces the table with the entries of the document.</summary>
        public static void LoadLanguage(XmlDocument doc, string cultureName)
        {
            var entries = new Dictionary<string, string>();
            foreach (XmlNode node in doc.SelectNodes("//*[@Key]"))
            {
                var element = (XmlElement)node;
                string text = element.InnerText;
                ProcessStringCallback callback = OnProcessStringCallback;
                if (callback != null && !callback(element, ref text)) continue;
                entries[element.GetAttribute("Key")] = text;
            }
            lock (_lock)
            {
                _entries = entries;
                ActualLanguage = cultureName;
            }
        }

        /// <summary>Sets a translation that stays in force over every loaded language, with optional attributes.</summary>
        public static void SetRuntimeEntry(string key, string text, params KeyValuePair<string, string>[] attributes)
        {
            lock (_lock)
            {
                _runtimeEntries[key] = text;
                if (attributes != null && attributes.Length > 0)
                {
                    var map = new Dictionary<string, string>();
                    foreach (var a in attributes) map[a.Key] = a.Value;
                    _runtimeAttributes[key] = map;
                }
            }
        }

        /// <summary>Makes key look up the entry of targetKey.</summary>
        public static void SetKeyMapping(string key, string targetKey)
        {
            lock (_lock) _keyMappings[key] = targetKey;
        }

        /// <summary>Value of a runtime entry attribute, or null.</summary>
        public static string GetAttribute(string key, string attribute)
        {
            lock (_lock)
            {
                Dictionary<string, string> map;
                string value;
                return _runtimeAttributes.TryGetValue(key, out map) && map.TryGetValue(attribute, out value) ? value : null;
            }
        }

        public static bool ContainsKey(string key)
        {
            string text;
            return TryGetEntry(key, out text);
        }

        public static string Lookup(string key)
        {
            return Lookup(key, null);
        }

        public static string Lookup(string key, params object[] args)
        {
            if (key == null) return null;
            string text;
            if (!TryGetEntry(key, out text)) text = key;
            return Format(text, args);
        }

        private static bool TryGetEntry(string key, out string text)
        {
            text = null;
            if (key == null) return false;
            lock (_lock)
            {
                string mapped;
                if (_keyMappings.TryGetValue(key, out mapped)) key = mapped;
                return _runtimeEntries.TryGetValue(key, out text) || _entries.TryGetValue(key, out text);
            }
        }

        private static readonly Regex _placeholder = new Regex(@"\{#(\d*)\}|\{N\}");

        /// <summary>Fills {#}, {#n}, {N} and then .NET {0} placeholders from args.</summary>
        public static string Format(string text, object[] args)
        {
            if (text == null || args == null || args.Length == 0) return text;
            string result = _placeholder.Replace(text, m =>
            {
                int index = m.Groups[1].Success && m.Groups[1].Value.Length > 0 ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : 0;
                return index >= 0 && index < args.Length ? Convert.ToString(args[index], CultureInfo.CurrentCulture) : m.Value;
            });
            if (result.IndexOf('{') >= 0 && Regex.IsMatch(result, @"\{\d+(,[^}]*)?(:[^}]*)?\}"))
            {
                try { result = string.Format(CultureInfo.CurrentCulture, result, args); }
                catch (FormatException) { }
            }
            return result;
        }
    }

    /// <summary>
    /// Translation helpers; text is looked up in <see cref="TranslationTables"/>.
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string Localize(this string key)
        {
            return TranslationTables.Lookup(key);
        }

        public static string Localize(this string key, params object[] args)
        {
            return TranslationTables.Lookup(key, args);
        }

        public static string Lookup(this string key, params object[] args)
        {
            return TranslationTables.Lookup(key, args);
        }

        /// <summary>Translation of an enum value: its full name is looked up first, then its plain name.</summary>
        public static string Localize(this Enum value, params object[] args)
        {
            if (value == null) return null;
            string fullName = value.FullName();
            return TranslationTables.ContainsKey(fullName) ? TranslationTables.Lookup(fullName, args) : TranslationTables.Lookup(value.ToString(), args);
        }
    }

    /// <summary>
    /// A text given by its translation key (and arguments) that translates when converted to a string.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        private readonly object[] _args;

        public LocalizedString(string key)
        {
            Key = key;
        }

        public LocalizedString(string key, params object[] args)
        {
            Key = key;
            _args = args;
        }

        public string Key { get; private set; }

        public object[] Args
        {
            get { return _args; }
        }

        /// <summary>The translated text.</summary>
        public string Value
        {
            get { return TranslationTables.Lookup(Key, _args); }
        }

        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            var other = obj as LocalizedString;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public static implicit operator LocalizedString(string key)
        {
            return key == null ? null : new LocalizedString(key);
        }

        /// <summary>The text of an enum value, keyed as <see cref="LocalizationExtensions.Localize(Enum, object[])"/> looks it up.</summary>
        public static implicit operator LocalizedString(Enum value)
        {
            if (value == null) return null;
            string fullName = value.FullName();
            return new LocalizedString(TranslationTables.ContainsKey(fullName) ? fullName : value.ToString());
        }

        public static implicit operator string(LocalizedString text)
        {
            return text == null ? null : text.Value;
        }
    }
}
