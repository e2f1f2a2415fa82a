/*
 * Common base for the code generators: it owns the using-namespace list, the CodeWriter reference
 * and protected write helpers that forward to that writer so indentation stays consistent across
 * generators. CreateCodeGenerator is the entry point, loading an XML template and returning a
 * DocumentGen for its root. ParseCSV and GetUsings turn comma-separated meta-property values into
 * trimmed string arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace XmlObjectMapping.CodeGen
{
    /// <summary>
    /// An abstract class which is the identity of generated code.
    /// </summary>
    public abstract class GeneratorBase
    {
        #region Code Generation API
        /// <summary>
        /// Assigned in DocumentGen's constructor or through the TextWriter property; the write
        /// helpers below need it set.
        /// </summary>
        internal CodeWriter _writer;

        public abstract void GenerateCode();
        #endregion

        public GeneratorBase()
        {
            this.Usings = new List<String>();
        }

        internal List<String> Usings { get; private set; }

        /// <summary>
        /// The returned DocumentGen has already built all its type generators; calling GenerateCode
        /// writes and closes outputWriter.
        /// </summary>
        public static GeneratorBase CreateCodeGenerator(String xmlTemplateFile, TextWriter outputWriter)
        {
            var xdoc = XDocument.Load(xmlTemplateFile);
            return new DocumentGen(xdoc.Root, outputWriter);
        }

        /// <summary>
        /// XML namespace whose attributes and elements carry generator meta-data instead of mapped
        /// data.
        /// </summary>
        protected static readonly XNamespace GenNS = "XmlObjectMapping";

        /// <summary>
        /// A null input gives an empty array; otherwise entries are split on commas and trimmed, so
        /// "a, b" gives ["a","b"] and "" gives one empty entry.
        /// </summary>
        protected static String[] ParseCSV(String input)
        {
            String[] retVal = new String[] { };
            if (input != null)
            {
                retVal = input.Split(',');
            }
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = retVal[i].Trim();
            }
            return retVal;
        }

        protected static String[] GetUsings(XElement e)
        {
            return ParseCSV(e.MetaProperty("Usings"));
        }

        /// <summary>
        /// Gets or sets the shared CodeWriter, not a System.IO.TextWriter.
        /// </summary>
        internal CodeWriter TextWriter
        {
            get
            {
                return _writer;
            }

            set
            {
                _writer = value;
            }
        }

        #region Code generation helper methods, refactored from above. all write methods should use the following methods to ensure correct indent
        protected void WriteLine(String line)
        {
            _writer.WriteLine(line);
        }

        protected void WriteLine(String format, params Object[] args)
        {
            _writer.WriteLine(format, args);
        }

        protected void NewLine()
        {
            _writer.NewLine();
        }

        protected void OpenBrace()
        {
            _writer.OpenBrace();
        }

        protected void CloseBrace()
        {
            _writer.CloseBrace();
        }
        #endregion

    }
}
