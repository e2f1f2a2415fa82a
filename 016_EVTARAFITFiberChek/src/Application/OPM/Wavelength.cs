using EVTARA.FIT.DotNetCommons;
using System;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// A struct that captures the concept of a wavelength.
    /// </summary>
    public struct Wavelength : IEquatable<Wavelength>, IComparable<Wavelength>
    {
        #region Members

        /// <summary>
        /// The wavelength encapsulated by this struct that is to be used in AUTO mode.
        /// </summary>
        public static readonly Wavelength Auto;

        /// <summary>
        /// The value of this wavelength in nanometers.
        /// </summary>
        private int m_value;

        /// <summary>
        /// Flag to specify whether or not this wavelength represents AUTO mode.
        /// </summary>
        private bool m_isAuto;

        #endregion

        #region Construction

        /// <summary>
        /// Static ctor
        /// </summary>
        static Wavelength() 
        {
            // Auto holds int.MaxValue as its value so it sorts after every real wavelength in
            // CompareTo.
            Wavelength.Auto = new Wavelength(int.MaxValue);
            // m_isAuto can only be set here, so Auto and copies of it are the only instances that
            // report IsAuto.
            Wavelength.Auto.m_isAuto = true;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="value">The value of the wavelength in nanometers.</param>
        public Wavelength(int value)
            : this()
        {
            this.m_value = value;
            this.m_isAuto = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets they value of this wavelength in nanometers.
        /// </summary>
        public int Value { get { return this.m_value; } }

        /// <summary>
        /// Gets an indication of whether or not this represents the AUTO mode.
        /// </summary>
        public bool IsAuto{get{return this.m_isAuto;}}

        #endregion

        #region Conversions       

        /// <summary>
        /// Convert a wavelength to an int.
        /// </summary>
        /// <param name="wavelength">The wavelength instance.</param>
        /// <returns>The resulting int.</returns>
        public static implicit operator int(Wavelength wavelength)
        {
            // Converting Auto gives int.MaxValue, not a real wavelength, so callers should check
            // IsAuto before using the number.
            return wavelength.Value;
        }

        /// <summary>
        /// Convert an int to a wavelength.
        /// </summary>
        /// <param name="i">You got it.</param>
        /// <returns>The resulting wavelength instance.</returns>
        public static implicit operator Wavelength(int i)
        {
            // Integers always convert to a non-auto wavelength, even int.MaxValue.
            return new Wavelength(i);
        }

        /// <summary>
        /// Overload of object.Equals.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>True if the two objects are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if ((obj != null) && (obj is Wavelength))
            {
                // Equality compares Value only, so Auto equals new Wavelength(int.MaxValue) even
                // though only one of them reports IsAuto.
                return ((Wavelength)obj).Value == this.Value;
            }
            return false;
        }

        /// <summary>
        /// Overload of IEquatible.Equals.
        /// </summary>
        /// <param name="other">The other wavelength.</param>
        /// <returns>True if the two wavelengths are equal; otherwise false.</returns>
        public bool Equals(Wavelength other)
        {
            return other.Value == this.Value;
        }

        /// <summary>
        /// Overload of object.GetHashCode.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hashing by Value keeps equal wavelengths in the same bucket, matching Equals.
            return this.Value;
        }

        /// <summary>
        /// Overload of object.ToString.
        /// </summary>
        /// <returns>The string respresentation.</returns>
        public override string ToString()
        {
            if (this.IsAuto) return TranslationTables.Lookup("Auto");
            return this.Value.ToString();
        }
        #endregion

        #region == !=

        /// <summary>
        /// Operator overload.
        /// </summary>
        /// <param name="w1">The left-hand wavelength.</param>
        /// <param name="w2">The right-hand wavelength.</param>
        /// <returns>True if the two wavelengths are equal; otherwise false.</returns>
        public static bool operator ==(Wavelength w1, Wavelength w2)
        {
            // Boxing a struct never gives null, so this reduces to comparing Value, consistent
            // with Equals.
            return ((((object)w1 == null) && ((object)w2 == null))
                || (((object)w1 != null) && ((object)w2 != null) && (w1.Value == w2.Value)));
        }

        /// <summary>
        /// Operator overload.
        /// </summary>
        /// <param name="w1">The left-hand wavelength.</param>
        /// <param name="w2">The right-hand wavelength.</param>
        /// <returns>True if the two wavelengths are not equal; otherwise false.</returns>
        public static bool operator !=(Wavelength w1, Wavelength w2)
        {
            return (!(w1==w2));
        }

        #endregion

        /// <summary>
        /// Implementation of IComparable<Wavelength>
        /// </summary>
        /// <param name="other">The other value to compare.</param>
        /// <returns>1 if this value is greater than the other; 0 if equal; and -1 otherwise.</returns>
        public int CompareTo(Wavelength other)
        {
            int iResult = -1;
                // Orders by Value only; for example 1310 sorts before 1550 and Auto sorts last.
                iResult = this.Value.CompareTo(other.Value);
            return iResult;
        }
    }
}
