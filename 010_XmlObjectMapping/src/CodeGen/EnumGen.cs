/*
 * Emits a C# enum from a GenNS EnumDef element, reading its plain Name, Modifiers and Values
 * attributes rather than meta-properties.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.CodeGen
{
    class EnumGen : TypeGen
    {
        public EnumGen(XElement xelement)
        {
            this.TypeName = xelement.GetAttributeValue("Name");
            String modifiersString = xelement.GetAttributeValue("Modifiers", "public");
            // Modifiers are comma-separated and trimmed, so "internal " becomes "internal"; the
            // default is "public".
            this.TypeModifiers = modifiersString.Split(',');
            for (int i = 0; i < TypeModifiers.Length; i++)
            {
                TypeModifiers[i] = TypeModifiers[i].Trim();
            }
            this.EnumValues = GeneratorBase.ParseCSV(xelement.GetAttributeValue("Values", ""));
        }

        public override void GenerateCode()
        {
            this.WriteLine("{0} enum {1}", string.Join(" ", TypeModifiers), TypeName);
            OpenBrace();
            // Every value but the last gets a trailing comma; Values "Red, Green" writes "Red,"
            // then "Green".
            for (int i = 0; i < EnumValues.Length - 1; i++)
            {
                WriteLine("{0},", EnumValues[i]);
            }
            // The guard keeps an empty value array from indexing at -1.
            if (EnumValues.Length > 0)
            {
                WriteLine(EnumValues[EnumValues.Length - 1]);
            }
            CloseBrace();
        }

        public String[] EnumValues { get; private set; }
    }
}
