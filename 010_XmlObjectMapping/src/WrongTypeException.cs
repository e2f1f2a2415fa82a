/*
 * Argument error for a node of the wrong type. It keeps both types so callers can inspect them.
 */
namespace XmlObjectMapping
{
    using System;

    public class WrongTypeException : ArgumentException
    {
        public WrongTypeException(Type expectedType, Type givenType)
            : base(FormatMessage(expectedType, givenType))
        {
            this.ExpectedType = expectedType;
            this.GivenType = givenType;
        }

        public Type ExpectedType { get; private set; }
        public Type GivenType { get; private set; }

        private static string FormatMessage(Type expected, Type given)
        {
            // Uses the short Type.Name, so generic types show their arity, e.g. "Wrong type:
            // Expected TreeSettingsLeaf`1 but given TreeSettingsListLeaf`1".
            return string.Format("Wrong type: Expected {0} but given {1}", expected.Name, given.Name);
        }
    }
}
