/*
 * Base for code generators that are also XOMNode tree nodes. It holds the text writer, the indent
 * state and the line-writing helpers, and declares the three emit steps each generator supplies.
 * Call SetTextWriter on the root before writing, because it pushes the writer down to every
 * GeneratorBase child; indent level is per instance and is not passed down.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Linq;
using System.Xml.Linq;

using XmlObjectMapping.Old;

namespace XmlObjectMapping.Old.CodeGen
{
	internal abstract class GeneratorBase : XOMNode
	{
		#region Construction
		/// <summary>
		/// Attributes in this namespace carry generator metadata such as Type or PropertyName, kept
		/// apart from mapped data.
		/// </summary>
		protected XNamespace GenNS = "XmlObjectMapper.CodeGeneration";
		public GeneratorBase(XElement xelement, XOMNode parent)
			: base(xelement, parent)
		{ }

		/// <summary>
		/// Read type name, etc. from meta-properties
		/// 
		/// Derived classes should call this at their end of their own Prepare routines.
		/// </summary>
		public virtual void PrepareForGen()
		{
		}
		#endregion

		public Boolean IsLeafNode { get; protected set; }

		protected TextWriter _writer;
		public TextWriter TextWriter
		{
			get { return _writer; }
		}
		public void SetTextWriter(TextWriter writer)
		{
			_writer = writer;
			foreach (var child in _children.OfType<GeneratorBase>())
				child.SetTextWriter(writer);
		}

		protected String _indentString = "\t";
		public String IndentString
		{
			get { return _indentString; }
			set { _indentString = value; }
		}

		protected int _indentLevel;
		public int IndentLevel
		{
			get { return _indentLevel; }
			set { _indentLevel = value; }
		}

		protected bool _autoIndent = true;
		public bool AutoIndent
		{
			get { return _autoIndent; }
			set { _autoIndent = value; }
		}

		public void WriteLine(string line)
		{
			WriteIndents();
			_writer.WriteLine(line);
		}

		public void WriteLine(string format, params object[] args)
		{
			WriteIndents();
			_writer.WriteLine(format, args);
		}

		public void NewLine()
		{
			_writer.WriteLine(); // For debug, we don't want to write out all those whitespaces
		}

		public void OpenBrace()
		{
			WriteIndents();
			_writer.WriteLine("{");
			IndentLevel++;
		}

		/// <summary>
		/// The brace is written before the decrement, so an OpenBrace at level 0 followed directly
		/// by CloseBrace prints the closing brace at level 1; callers lower IndentLevel first to
		/// align it.
		/// </summary>
		public void CloseBrace()
		{
			WriteIndents();
			_writer.WriteLine("}");
			IndentLevel--;
		}

		/// <summary>
		/// Writes _indentString once per level, e.g. level 2 with a tab gives two tabs; writes
		/// nothing when AutoIndent is off.
		/// </summary>
		protected void WriteIndents()
		{
			if (_autoIndent)
			{
				for (int i = 0; i < _indentLevel; ++i)
					_writer.Write(_indentString);
			}
		}

		public abstract void WriteBuildTreeEntry();

		public abstract void WriteProperty();

		public abstract void WriteType();
	}
}
