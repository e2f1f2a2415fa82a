/*
 * Registers language sources per culture ID: XML documents go into this instance's dictionary,
 * while URIs go into TranslationTables.LanguageSources, outside this instance.
 */
using System.Collections.Generic;
using System.Xml;

using EVTARA.FIT.DotNetCommons;
using System;

namespace EVTARA.FIT.Applications
{
    public class TranslationService
    {
        public void AddLanguageSource(string cultureID, XmlDocument source)
        {
            _xdocSources[cultureID] = source;
        }

        public void AddLanguageSource(string cultureID, Uri source)
        {
            TranslationTables.LanguageSources[cultureID] = source;
        }

        private Dictionary<string, XmlDocument> _xdocSources = new Dictionary<string, XmlDocument>();
    }
}
