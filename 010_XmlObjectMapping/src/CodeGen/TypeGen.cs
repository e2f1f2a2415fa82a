/*
 * Abstract base for generators of a single type, holding a name and modifiers that only subclasses
 * set.
 */
using System.Xml.Schema;

namespace XmlObjectMapping.CodeGen
{
    internal abstract class TypeGen: GeneratorBase 
    {
        public string TypeName { get; protected set; }

        public string[] TypeModifiers { get; protected set; }

        protected TypeGen()
        {
        }
    };
}
