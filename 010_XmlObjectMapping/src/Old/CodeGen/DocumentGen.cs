/*
 * Writes a whole generated file from the root of an XDocument using the generator types in the Old
 * namespace. The Namespace meta-property is read from the root; WriteType writes fixed usings plus
 * the XOMNode namespace, opens the namespace, has each ElementGen child write its type, and then
 * flushes and closes the writer. All other generation members of the base throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.Old.CodeGen
{
    class DocumentGen : GeneratorBase
    {
        public DocumentGen(XDocument xdoc) : base(xdoc.Root, null)
        {
            this.Namespace = _xelement.GetAttributeValue(GenNS + "Namespace");
        }

        protected override XOMNode CreateChild(XElement xchild)
        {
            throw new NotSupportedException();
        }

        public override void PrepareForGen()
        {
            // Attribute returns null when the root has no Namespace meta-property, so this line
            // requires that attribute.
            this.Namespace = _xelement.Attribute(GenNS + "Namespace").Value;
        }

        public override void WriteType()
        {
            WriteLine("using System;");
            WriteLine("using System.Linq;");
            WriteLine("using System.Xml.Linq;");
            WriteLine("using System.Collections.Generic;");

            WriteLine("using {0};", typeof(XOMNode).Namespace);
            NewLine();
            WriteLine("namespace {0}", this.Namespace);

            OpenBrace();
            // Only values of _children that are ElementGen generators write types here.
            foreach (ElementGen curChildElemGen in _children.Values.OfType<ElementGen>())
            {
                curChildElemGen.WriteType();
            }
            CloseBrace();
            // The writer is closed, so no further output can follow WriteType.
            _writer.Flush();
            _writer.Close();
        }

        public string Namespace { get; private set; }
        #region unsupported code generation methods as a result of overriding above code generation methods
        #region not uphold text generation invariants
        /// <summary>
        /// A document has no property of its own to write.
        /// </summary>
        public override void WriteProperty()
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// The document root has no tree-building entry to write.
        /// </summary>
        public override void WriteBuildTreeEntry()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
