/*
 * Top-level generator for one XML template: the constructor walks the element tree depth-first,
 * creating a ClassGen, EnumGen or SettingsNodeGen per qualifying element, and merges all required
 * using namespaces. Every child generator is handed the same CodeWriter, so all output shares one
 * indent level. GenerateCode writes the usings, opens the namespace, lets each type generator
 * write its code in tree order, then flushes and closes the writer. The class also serves as the
 * ICodeGenContext through which ClassGen looks up other generators by type name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace XmlObjectMapping.CodeGen
{
    class DocumentGen : GeneratorBase, ICodeGenContext
    {
        IList<TypeGen> _typeGens;
        bool _includesTreeSettings = false;

        public DocumentGen(XElement root, TextWriter writer)
        {
            // One CodeWriter is created here and later assigned to every type generator.
            this._writer = new CodeWriter(writer);
            _typeGens = new List<TypeGen>();

            Namespace = root.MetaProperty("Namespace");

            Boolean implicitPropDef = false;
            // Boolean.TryParse leaves false on an unparsable value, so only a literal true/True
            // enables implicit property definition.
            Boolean.TryParse(root.MetaProperty("ImplicitPropDef", "false"), out implicitPropDef);
            // Tree-settings mode and interface generation start off and can be switched on by an
            // element for its whole subtree.
            CreateTypeGens(root, _typeGens, implicitPropDef, false, false);

            foreach (TypeGen typeGen in _typeGens)
            {
                // Type generators write through this writer, so it must be assigned before
                // GenerateCode runs.
                typeGen.TextWriter = this._writer;
                Usings.AddRange(typeGen.Usings);
            }

            // Generated classes derive from GeneratedXOMObjectBase, so its namespace is always
            // imported.
            Usings.Add(typeof(GeneratedXOMObjectBase).Namespace);
            // Duplicates with usings gathered during the walk are removed by Distinct in
            // GenerateCode.
            Usings.AddRange(GetUsings(root));
        }

        /// <summary>
        /// Recursive pre-order walk; generators for nested elements are appended to the same flat
        /// list, so nested XML types become sibling types in the namespace.
        /// </summary>
        void CreateTypeGens(XElement curElement, IList<TypeGen> list, Boolean implicitPropDef, Boolean treeSettings, Boolean generateInterfaces)
        {
            Boolean ignore = false;
            Boolean.TryParse(curElement.MetaProperty("Ignore", "false"), out ignore);
            // Returning before the recursion skips the element's whole subtree.
            if (ignore)
            {
                return;
            }

            Usings.AddRange(GetUsings(curElement));

            if (!treeSettings)
            {
                // Once an element sets IsTreeSettingsRoot, the flag is passed down and stays on
                // for all descendants.
                Boolean.TryParse(curElement.MetaProperty("IsTreeSettingsRoot", "false"), out treeSettings);
                this._includesTreeSettings = treeSettings;
            }
            if (!generateInterfaces)
            {
                // Like treeSettings, this flag is inherited by every descendant once set.
                Boolean.TryParse(curElement.MetaProperty("GenerateIntefaces", "false"), out generateInterfaces);
            }

            String className = curElement.MetaProperty("ClassName");
            if (treeSettings)
            {
                // Inside tree settings only GenNS EnumDef elements and non-GenNS elements with at
                // least one non-ignored, non-GenNS child produce generators; leaf elements produce
                // none.
                if (curElement.Name.Namespace == GenNS)
                {
                    if (curElement.Name.LocalName == "EnumDef")
                    {
                        list.Add(new EnumGen(curElement));
                    }
                }
                else
                {
                    Int32 numChild = curElement.Elements().Where(e => e.Name.Namespace != GenNS && !e.Ignore()).Count();
                    if (numChild > 0)
                    {
                        list.Add(new XmlObjectMapping.TreeSettings.CodeGen.SettingsNodeGen(curElement, this));
                    }
                }
            }
            else if (className != null)
            {
                // An element's own ImplicitPropDef overrides the inherited value, and the new
                // value is passed on to its descendants.
                String implicitPropStr = curElement.MetaProperty("ImplicitPropDef");
                if (implicitPropStr != null)
                {
                    Boolean.TryParse(implicitPropStr, out implicitPropDef);
                }
                list.Add(new ClassGen(curElement, implicitPropDef, generateInterfaces, this));
            }
            else if (curElement.Name == GenNS + "EnumDef")
            {
                list.Add(new EnumGen(curElement));
            }

            // All children are visited, including GenNS elements, so EnumDef elements nested
            // anywhere are found.
            foreach (XElement child in curElement.Elements())
            {
                CreateTypeGens(child, list, implicitPropDef, treeSettings, generateInterfaces);
            }
        }

        public override void GenerateCode()
        {
            this.WriteLine("using System;");
            this.WriteLine("using System.Linq;");
            this.WriteLine("using System.Xml.Linq;");
            this.WriteLine("using System.Collections.Generic;");
            // The four fixed usings come first, then every other namespace once in ordinal-free
            // alphabetical order.
            foreach (String u in this.Usings.Distinct().OrderBy(s => s))
            {
                this.WriteLine("using {0};", u);
            }

            this.NewLine();
            this.WriteLine("namespace {0}", this.Namespace);
            this.OpenBrace();
            foreach (TypeGen typeGen in _typeGens)
            {
                typeGen.GenerateCode();
            }
            this.CloseBrace();

            // Closing here also closes the TextWriter passed to the constructor.
            _writer.TextWriter.Flush();
            _writer.TextWriter.Close();
        }

        public String Namespace { get; private set; }

        /// <summary>
        /// Exposes the live generator list, so ClassGen sees every type created by the walk.
        /// </summary>
        IList<TypeGen> ICodeGenContext.TypeGens
        {
            get
            {
                return _typeGens;
            }
        }
    }
}
