/*
 * Generic contract for returning a copy of a T and filling itself from another T.
 */
namespace XmlObjectMapping.Old
{
    public interface ICopyable<T>
    {
        T Clone();

        void CopyFrom(T other);
    }
}
