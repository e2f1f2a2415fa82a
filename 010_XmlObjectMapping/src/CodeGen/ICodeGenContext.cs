/*
 * Gives code generation one shared list of type generators.
 */
using System.Collections.Generic;

namespace XmlObjectMapping.CodeGen
{
    internal interface ICodeGenContext
    {
        IList<TypeGen> TypeGens { get; }
    }
}
