/*
 * Wraps a string so that equality and hashing ignore case, by comparing a cached ToUpperInvariant
 * copy of it. CommonMessageProcessor uses it to key the linked-app table, so "pon" and "PON" land
 * on one entry.
 */
using System;

namespace EVTARA.FIT.ENI
{
	/// <summary>
	/// A case insensitive string class that works with dictionary keys.
	/// </summary>
	public class CaseInsensitiveString : IEquatable<CaseInsensitiveString>
	{
		private string _value;
		/// <summary>
		/// This is computed once in the constructor, so Equals, == and GetHashCode all agree
		/// without upper-casing again. Converting back to string gives this upper form, not Value.
		/// </summary>
		private string _upperInvariant;

		public string Value {
			get {
				return _value;
			}		
		}

		public CaseInsensitiveString (string value)
		{
			if (value == null) {
				throw new ArgumentNullException ("value");
			}

			_value = value;
			_upperInvariant = value.ToUpperInvariant ();
		}

		public override int GetHashCode ()
		{
			return _upperInvariant.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			if (obj == null) {
				return false;
			}
			var s = obj as string;
			if (s != null) {
				// A raw string is upper-cased on each call, so "Pon" equals a wrapper built from
				// "PON".
				return s.ToUpperInvariant () == _upperInvariant;
			}
			var s2 = obj as CaseInsensitiveString;
			return s2 != null && s2._upperInvariant == _upperInvariant;
		}

		public bool Equals (CaseInsensitiveString s)
		{
			return (object)s != null && s._upperInvariant == _upperInvariant;
		}

		public static bool operator == (CaseInsensitiveString s1, CaseInsensitiveString s2)
		{
			if ((object)s1 == null && (object)s2 == null) {
				return true;
			}
			if ((object)s1 == null || (object)s2 == null) {
				return false;
			}
			return s1._upperInvariant == s2._upperInvariant;
		}

		public static bool operator != (CaseInsensitiveString s1, CaseInsensitiveString s2)
		{
			return !(s1 == s2);
		}

		public static implicit operator string (CaseInsensitiveString csi)
		{
			if (csi == (CaseInsensitiveString)null) {
				return null;
			}

			return csi._upperInvariant;
		}

		public static implicit operator CaseInsensitiveString (string s)
		{
			if (s == null) {
				return null;
			}

			return new CaseInsensitiveString (s);
		}
	}
}
