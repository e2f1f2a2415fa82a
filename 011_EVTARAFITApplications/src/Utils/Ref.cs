/*
 * Mutable box around a value of T, with implicit conversions to and from T; converting a null
 * Ref<T> to T throws NullReferenceException.
 */
namespace EVTARA.FIT.Applications.Utils
{
    public class Ref<T>
    {
        public Ref()
        {
            this.Value = default(T);
        }

        public Ref(T value)
        {
            this.Value = value;
        }

        public T Value { get; set; }

        public static implicit operator T(Ref<T> r)
        {
            return r.Value;
        }

        public static implicit operator Ref<T>(T t)
        {
            return new Ref<T>(t);
        }
    }
}
