/*
 * Writes a public interface named "I" plus a class generator's type name, extending the same
 * interfaces as that class. GenerateCode emits only the declaration line and an empty body;
 * WriteProperty writes one property signature with get; and set; according to HasGet and HasSet.
 */
using System;
using System.Linq;

namespace XmlObjectMapping.CodeGen
{
    class InterfaceGen : TypeGen
    {
        protected ClassGenBase _classGen;

        public InterfaceGen(ClassGenBase classGen)
        {
            this._classGen = classGen;
            // Name, modifiers and interfaces are copied from the class generator at construction,
            // so later changes to its TypeName are not reflected.
            TypeName = "I" + this._classGen.TypeName;
            TypeModifiers = _classGen.TypeModifiers;

            Interfaces = _classGen.Interfaces;
        }

        public String[] Interfaces { get; protected set; }

        protected void WriteProperty(PropertyGen p)
        {
            WriteLine("{0} {1}", p.PropertyType, p.PropertyName);
            OpenBrace();
            if (p.HasGet)
            {
                this.WriteLine("get;");
            }
            if (p.HasSet)
            {
                this.WriteLine("set;");
            }
            CloseBrace();
        }

        public override void GenerateCode()
        {
            // Interfaces [IA, IB] give " : IA, IB"; an empty array gives no base list.
            String extension = Interfaces.Length == 0 ? "" : (" : " + String.Join(", ", Interfaces));
            this.WriteLine("public interface {0}{1}", TypeName, extension);
            this.OpenBrace();
            this.CloseBrace();
        }
    }
}
