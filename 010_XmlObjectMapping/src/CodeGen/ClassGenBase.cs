/*
 * Base for generators that map an XML element to a class: the constructor reads the ClassName
 * (defaulting to the element's local name), Implements and Modifiers (defaulting to public)
 * meta-properties, then calls the virtual BuildProperties. GenerateCode is a fixed template that
 * calls the abstract Write* steps in order inside one pair of braces, then, if GenerateInterface
 * is true, writes the interface after the class at the same indent level.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace XmlObjectMapping.CodeGen
{
    abstract class ClassGenBase : TypeGen
    {
        protected XElement _xelement;
        protected IList<PropertyGen> _propGens;
        protected abstract void WriteClassDeclarationLine();
        protected abstract void WriteFieldDeclarations();
        protected abstract void WriteConstructors();
        protected abstract void WriteProperties();
        internal abstract Boolean GenerateInterface
        {
            get;
        }
        protected abstract void WriteInterfaceDeclarationLine();
        protected abstract void WriteInterfaceProperties();

        public ClassGenBase(XElement xelement, Boolean implicitPropDef)
        {
            this._xelement = xelement;
            _propGens = new List<PropertyGen>();
            // For <Book> with no ClassName meta-property TypeName is "Book".
            this.TypeName = _xelement.MetaProperty("ClassName", _xelement.Name.LocalName);
            this.Interfaces = GeneratorBase.ParseCSV(_xelement.MetaProperty("Implements"));
            this.TypeModifiers = GeneratorBase.ParseCSV(_xelement.MetaProperty("Modifiers", "public"));

            // This virtual call runs before any derived constructor body, so an override can rely
            // only on the fields set above.
            BuildProperties(implicitPropDef);
        }

        protected virtual void BuildProperties(Boolean implicitPropDef)
        {
        }

        public override void GenerateCode()
        {
            WriteClassDeclarationLine();
            OpenBrace();

            WriteFieldDeclarations();
            NewLine();

            WriteConstructors();
            NewLine();

            WriteProperties();

            WriteAuxiliaryCode();

            CloseBrace();
            NewLine();

            // The interface is written after the class closes, so both sit side by side in the
            // namespace.
            if (GenerateInterface)
            {
                WriteInterfaceDeclarationLine();
                OpenBrace();
                WriteInterfaceProperties();
                CloseBrace();
                NewLine();
            }
        }

        protected virtual void WriteAuxiliaryCode()
        {
        }

        public String[] Interfaces { get; protected set; }
    }
}
