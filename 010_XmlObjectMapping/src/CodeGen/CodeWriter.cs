/*
 * Writes generated source to a TextWriter while tracking an indent level. Every line-writing
 * method first writes the indent string once per level when AutoIndent is on; OpenBrace writes "{"
 * and then raises the level, while CloseBrace lowers it first so "}" lines up with its opening
 * brace. NewLine writes an empty line with no indentation.
 */
using System;
using System.IO;

namespace XmlObjectMapping.CodeGen
{
    class CodeWriter
    {
        TextWriter _writer;

        /// <summary>
        /// Number of indent strings written before each line; OpenBrace and CloseBrace keep it
        /// balanced.
        /// </summary>
        int _indentLevel;
        String _indentString = "\t";
        Boolean _autoIndent = true;

        public CodeWriter(TextWriter writer)
        {
            this._writer = writer;
        }

        public TextWriter TextWriter
        {
            get
            {
                return _writer;
            }
        }

        #region Indent support
        public String IndentString
        {
            get
            {
                return _indentString;
            }
            set
            {
                _indentString = value;
            }
        }

        public Int32 IndentLevel
        {
            get
            {
                return _indentLevel;
            }
            set
            {
                _indentLevel = value;
            }
        }

        public Boolean AutoIndent
        {
            get
            {
                return _autoIndent;
            }
            set
            {
                _autoIndent = value;
            }
        }
        #endregion

        #region All write methods should use the following methods to ensure correct indent
        public void WriteLine(String line)
        {
            WriteIndents();
            _writer.WriteLine(line);
        }

        /// <summary>
        /// The format and arguments are passed through to the TextWriter's composite formatting.
        /// </summary>
        public void WriteLine(String format, params Object[] args)
        {
            WriteIndents();
            _writer.WriteLine(format, args);
        }

        /// <summary>
        /// Writes no indent, so blank lines carry no trailing tabs.
        /// </summary>
        public void NewLine()
        {
            _writer.WriteLine();
        }

        public void OpenBrace()
        {
            WriteIndents();
            _writer.WriteLine("{");
            this.IndentLevel++;
        }

        public void CloseBrace()
        {
            // Decrementing before writing puts the closing brace at the same depth as its opening
            // brace.
            this.IndentLevel--;
            WriteIndents();
            _writer.WriteLine("}");
        }
        #endregion

        /// <summary>
        /// With level 2 and the default "\t" this writes two tabs; with AutoIndent off nothing is
        /// written.
        /// </summary>
        void WriteIndents()
        {
            if (_autoIndent)
            {
                for (Int32 i = 0; i < _indentLevel; i++)
                {
                    _writer.Write(_indentString);
                }
            }
        }
    }
}
