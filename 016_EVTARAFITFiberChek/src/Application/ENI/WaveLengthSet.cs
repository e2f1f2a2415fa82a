using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Represents a set of wavelengths.
    /// </summary>
    public class WavelengthSet
    {
        /// <summary>
        /// The 1310/1490 nm pair.
        /// </summary>
        public static readonly WavelengthSet TwoLambda = new WavelengthSet(new[] { 1310, 1490 });
        /// <summary>
        /// The 1310/1490/1550 nm set.
        /// </summary>
        public static readonly WavelengthSet ThreeLambda = new WavelengthSet(new[] { 1310, 1490, 1550 });
        /// <summary>
        /// The 1270/1310/1490/1550/1578 nm set.
        /// </summary>
        public static readonly WavelengthSet FiveLambda = new WavelengthSet(new[] { 1270, 1310, 1490, 1550, 1578 });

        /// <summary>
        /// Creates a new instance of the <see cref="WavelengthSet"/> class.
        /// </summary>
        /// <param name="wavelengths">The wavelengths.</param>
        public WavelengthSet(IEnumerable<int> wavelengths)
        {
            // Copies and sorts ascending, so later changes to the source do not affect the set and
            // input order does not matter. Duplicates are kept, so {1310, 1310} stays two entries.
            Wavelengths = new ReadOnlyCollection<int>(new List<int>(from i in wavelengths orderby i ascending select i));
        }

        /// <summary>
        /// Gets the wavelengths.
        /// </summary>
        public ReadOnlyCollection<int> Wavelengths { get; private set; }

        private string _toString;

        /// <summary>
        /// Returns the formatted contents of the wavelength set.
        /// </summary>
        public override string ToString()
        {
            // Cached on first use. The wavelengths cannot change after construction, so the text
            // stays current. TwoLambda gives "{1310, 1490}". The doubled braces are literal
            // braces.
            if (_toString == null)
            {
                _toString = string.Format(CultureInfo.InvariantCulture, "{{{0}}}", string.Join(", ", Wavelengths));
            }
            return _toString;
        }

        /// <summary>
        /// Returns a quasi-unique hash code for the wavelength set.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashing the formatted text means sets with the same sorted values hash alike
            // whatever order they were built from.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if the specified object is equal to this instance, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares hash codes of the formatted text. {1490, 1310} equals {1310,
            // 1490}.
            return obj is WavelengthSet && ((WavelengthSet)obj).GetHashCode() == GetHashCode();
        }

        /// <summary>
        /// The == operator.
        /// </summary>
        /// <param name="set1">The first set.</param>
        /// <param name="set2">The second set.</param>
        /// <returns>True if set1 is equal to set2, false otherwise.</returns>
        public static bool operator ==(WavelengthSet set1, WavelengthSet set2)
        {
            // The casts to object keep these null checks from calling this operator recursively.
            if ((object)set1 == null && (object)set2 == null)
            {
                return true;
            }
            if ((object)set1 == null || (object)set2 == null)
            {
                return false;
            }
            return set1.GetHashCode() == set2.GetHashCode();
        }

        /// <summary>
        /// The != operator.
        /// </summary>
        /// <param name="set1">The set1.</param>
        /// <param name="set2">The set2.</param>
        /// <returns>True if set1 is not equal to set2, false otherwise.</returns>
        public static bool operator !=(WavelengthSet set1, WavelengthSet set2)
        {
            return !(set1 == set2);
        }
    }
}
