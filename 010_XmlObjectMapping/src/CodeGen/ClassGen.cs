/*
 * Turns one XML element marked with a ClassName meta-property into a C# class that derives from
 * GeneratedXOMObjectBase, and optionally into a matching interface. The base constructor calls
 * BuildProperties before this constructor body runs, so _implPropertyChange is already set when
 * the body checks it, while _generateInterfaces and _context are set later and are not used during
 * property building. Each attribute and child element that is not in GenNS and not ignored becomes
 * a PropertyGen, and the Write* overrides emit fields, constructors, properties and the
 * change-notification helper from that list. Property types that name another class generating an
 * interface are written as that interface, found through the shared ICodeGenContext.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace XmlObjectMapping.CodeGen
{
    class ClassGen : ClassGenBase
    {
        protected Boolean _implPropertyChange;
        protected Boolean _generateInterfaces;
        protected ICodeGenContext _context;

        public ClassGen(XElement xelement, Boolean implicitPropDef, Boolean generateInterfaces, ICodeGenContext context)
            : base(xelement, implicitPropDef)
        {
            // _implPropertyChange was set by BuildProperties during the base constructor, so
            // PropertyChangedEventHandler and PropertyChangedEventArgs in the generated code need
            // this namespace.
            if (_implPropertyChange)
            {
                this.Usings.Add("System.ComponentModel");
            }

            _generateInterfaces = generateInterfaces;
            if (_generateInterfaces)
            {
                // The class is made to implement its own generated interface, for example Foo
                // gains IFoo; WriteInterfaceDeclarationLine removes this entry again so the
                // interface does not list itself as a base.
                var newInterfaces = new List<String>(this.Interfaces);
                newInterfaces.Add("I" + this.TypeName);
                this.Interfaces = newInterfaces.ToArray();
            }

            _context = context;
        }

        protected override void BuildProperties(Boolean implicitPropDef)
        {
            // Interfaces is filled by the base constructor before BuildProperties runs, so this
            // check sees the Implements meta-property.
            _implPropertyChange = Interfaces != null && Interfaces.Contains("INotifyPropertyChanged");
            // Only nodes outside the generator namespace become properties; GenNS attributes hold
            // meta-properties.
            IEnumerable<XAttribute> natAttrs = _xelement.Attributes().Where(a => a.Name.Namespace != GenNS && !a.Ignore());
            if (!implicitPropDef)
            {
                // Without implicit definition only nodes carrying a PropName meta-property are
                // mapped; for an attribute Title this is the parent's GenNS attribute
                // "Title.PropName".
                natAttrs = natAttrs.Where(a => a.MetaProperty("PropName") != null);
            }
            foreach (XAttribute natAttr in natAttrs)
            {
                // IsObservable is compared case-insensitively, and it has effect only when the
                // class also implements INotifyPropertyChanged.
                Boolean isObservable = natAttr.MetaProperty("IsObservable", "").ToLower() == "true";
                // Attributes are added before child elements, so generated members list
                // attribute-backed properties first.
                _propGens.Add(new PropertyGen(natAttr, isObservable && _implPropertyChange));
            }

            IEnumerable<XElement> subElems = _xelement.Elements().Where(e => e.Name.Namespace != GenNS && !e.Ignore());
            if (!implicitPropDef)
            {
                subElems = subElems.Where(e => e.MetaProperty("PropName") != null);
            }
            foreach (XElement subElem in subElems)
            {
                Boolean isObservable = subElem.MetaProperty("IsObservable", "").ToLower() == "true";
                _propGens.Add(new PropertyGen(subElem, isObservable && _implPropertyChange));
            }
        }

        protected override void WriteClassDeclarationLine()
        {
            // For modifiers "public, partial" and Interfaces [IFoo] this writes "public partial
            // class Foo : GeneratedXOMObjectBase, IFoo".
            this.WriteLine("{0} class {1} : GeneratedXOMObjectBase{2}", 
                String.Join(" ", TypeModifiers), TypeName, 
                Interfaces.Length == 0? "" : (", " + String.Join(", ", Interfaces)));
        }

        protected override void WriteFieldDeclarations()
        {
            if (this._implPropertyChange)
            {
                // The event backs the NotifyPropertyChanged helper written in WriteAuxiliaryCode.
                this.WriteLine("public event PropertyChangedEventHandler PropertyChanged;");
            }

            foreach (var g in _propGens)
            {
                WriteLine(g.GetMemberFieldDeclaration());
            }
        }

        protected override void WriteConstructors()
        {
            // The parameterless constructor runs every property's initialisation statements and
            // then records the XML element's local name in XSourceName.
            WriteLine("public {0}()", TypeName);
            OpenBrace();
            foreach (PropertyGen p in _propGens)
            {
                foreach (String s in p.GetConstructorStatements())
                {
                    WriteLine(s);
                }
            }
            WriteLine("XSourceName = \"{0}\";", _xelement.Name.LocalName);
            CloseBrace();
            NewLine();

            WriteLine("public {0}(XElement xelement)", TypeName);
            // The chained ": this()" is indented one level deeper by prefixing the writer's indent
            // string by hand.
            WriteLine("{0}: this()", _writer.IndentString);
            OpenBrace();
            WriteLine("FromXElement(xelement);");
            CloseBrace();
        }

        protected override void WriteProperties()
        {
            foreach (PropertyGen g in _propGens)
            {
                String gPropType = g.PropertyType;
                // The lookup runs over all generators in the context, which is complete only once
                // DocumentGen has built every generator; the match is on the whole type string.
                if (_context.TypeGens.OfType<ClassGenBase>().Where(c => c.TypeName == gPropType && c.GenerateInterface).FirstOrDefault() != null)
                {
                    gPropType = "I" + gPropType;
                }
                WriteLine("{0} {1} {2}", g.Modifier, gPropType, g.PropertyName);
                OpenBrace();
                if (g.HasGet)
                {
                    foreach (String s in g.GetGetStatements())
                    {
                        WriteLine(s);
                    }
                }
                if (g.HasSet)
                {
                    foreach (String s in g.GetSetStatements())
                    {
                        WriteLine(s);
                    }
                }
                // code gen end
                CloseBrace();

                // A blank line separates each generated property.
                NewLine();
            }
        }

        protected override void WriteAuxiliaryCode()
        {
            if (_implPropertyChange)
            {
                // The helper checks for subscribers before raising the event.
                WriteLine("private void NotifyPropertyChanged(String propName)");
                OpenBrace();
                WriteLine("if (PropertyChanged != null)");
                WriteLine("{0}PropertyChanged(this, new PropertyChangedEventArgs(propName));", _writer.IndentString);
                CloseBrace();
            }
        }

        #region generate interfaces

        internal override Boolean GenerateInterface
        {
            get
            {
                // Comes from the constructor argument, which DocumentGen passes down from a
                // GenerateIntefaces meta-property on this element or an ancestor.
                return _generateInterfaces;
            }
        }

        protected override void WriteInterfaceDeclarationLine()
        {
            List<String> extendedInterfaces = new List<String>(Interfaces);
            // With Interfaces [INotifyPropertyChanged, IFoo] the interface line becomes "public
            // interface IFoo : INotifyPropertyChanged".
            extendedInterfaces.Remove("I" + TypeName);
            String[] realInterfaces = extendedInterfaces.ToArray();

            WriteLine("public interface I{0}{1}", TypeName, realInterfaces.Length == 0? "" : " : " + String.Join(", ", realInterfaces));
        }

        protected override void WriteInterfaceProperties()
        {
            foreach (PropertyGen g in _propGens)
            {
                // Properties with no public accessor are left out of the interface; collection
                // properties have HasPublicSet cleared, so they appear with get only.
                if (g.HasPublicGet || g.HasPublicSet)
                {
                    String gPropType = g.PropertyType;
                    if (_context.TypeGens.OfType<ClassGenBase>().Where(c => c.TypeName == gPropType && c.GenerateInterface).FirstOrDefault() != null)
                    {
                        gPropType = "I" + gPropType;
                    }
                    WriteLine("{0} {1}", gPropType, g.PropertyName);
                    OpenBrace();
                    if (g.HasPublicGet)
                    {
                        WriteLine("get;");
                    }
                    if (g.HasPublicSet)
                    {
                        WriteLine("set;");
                    }
                    CloseBrace();
                    NewLine();
                }
            }
        }
        #endregion

    }
}
