using System;
using System.Xml;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Represents a service that provides support for language file parsing and translation selection.
    /// </summary>
    public interface ITranslationService
    {
        /// <summary>
        /// Two ways to supply a culture's language source: an already loaded XmlDocument, or a Uri.
        /// </summary>
        void AddLanguageSource(string cultureID, XmlDocument source);

        void AddLanguageSource(string cultureID, Uri source);
    }
}
