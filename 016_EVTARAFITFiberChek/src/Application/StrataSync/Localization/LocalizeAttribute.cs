using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync.Localization
{
    /// <summary>
    /// Ties an enum value to the translation key of its display text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LocalizeAttribute : Attribute
    {
        public LocalizeAttribute(string key)
        {
            Key = key;
        }

        /// <summary>
        /// The translation key, see <see cref="Strings"/>.
        /// </summary>
        public string Key { get; private set; }
    }
}
