/*
 * Holds one numeric report criterion together with the text before and after it, and renders them
 * as one line. The text comes from a localized line split at its placeholder. A value that counts
 * as a default (zero, or the type's maximum) renders as an empty string, so the caller can leave
 * out criteria that were not set.
 */
using System.Globalization;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Inspection.Reports
{
    /// <summary>
    /// Defaults are decimal type, infinity sentinel at double.MaxValue and -1 significant figures,
    /// until a richer constructor changes them.
    /// </summary>
    public class ReportCriteriaItem
        {
        double m_value;

        public string FirstText { get; set; }
        public string SecondText { get; set; }
        public double Value
        {
            get { return m_value; }
            set { if (m_value != value) m_value = value; }
        }
        public double MaxValue { get; set; }
        public NumericType NumberType { get; set; }
        public enum NumericType { Integer, Decimal };
        public DefaultType DefaultValueType { get; set; }
        public enum DefaultType { Zero, Infinity };
        public int NumSignificantFigures { get; set; }

        /// <summary>
        /// Zero default: only 0 counts. Infinity default: int.MaxValue or MaxValue for integers,
        /// double.MaxValue or MaxValue for decimals.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                return (DefaultValueType == DefaultType.Zero) ?
                    Value == 0 :
                    (NumberType == NumericType.Integer) ?
                        (Value == int.MaxValue || Value == MaxValue) :
                        (Value == double.MaxValue || Value == MaxValue);
            }
        }

        /// <summary>
        /// Only sets the defaults; Value is assigned by the constructors that take a localized
        /// line.
        /// </summary>
        public ReportCriteriaItem(double value)
        {
            MaxValue = double.MaxValue;
            NumberType = NumericType.Decimal;
            DefaultValueType = DefaultType.Infinity;
            NumSignificantFigures = -1;
        }
        public ReportCriteriaItem(double value, string localizedLine)
            : this(value)
        {
            // Example: "Max {0} um" gives FirstText "Max" and SecondText "um". With no placeholder
            // SecondText stays null, and any parts after the second are dropped.
            string[] split = localizedLine.Split(new string[] { "{#}", "{0}" }, System.StringSplitOptions.None);
            FirstText = split[0].Trim();
            if (split.Length > 1) // a trailing number can be ignored
            {
                SecondText = split[1].Trim();
            }
            Value = value;
        }
        public ReportCriteriaItem(double value, string localizedLine, NumericType numType, DefaultType defaultValueType, int significantDigits)
            : this(value, localizedLine)
            {
            NumberType = numType;
            DefaultValueType = defaultValueType;
            // Matching MaxValue to int.MaxValue makes the integer sentinel test consistent. This
            // runs after Value is set, which is harmless because IsDefaultValue is computed on
            // each read.
            if (NumberType == NumericType.Integer)
            { MaxValue = (double)int.MaxValue; }
            NumSignificantFigures = significantDigits;

        }

        public ReportCriteriaItem(double value, string localizedLine, NumericType numType, DefaultType defaultValueType)
            : this(value, localizedLine, numType, defaultValueType, -1)
        {

        }
        public ReportCriteriaItem(double value, string localizedLine, NumericType numType)
            : this(value, localizedLine, numType, DefaultType.Infinity)
        {
        }
        public ReportCriteriaItem(double value, string localizedLine, DefaultType defaultValueType)
            : this(value, localizedLine, NumericType.Decimal, defaultValueType)
        {
        }
        public override string ToString()
        {
            if (!IsDefaultValue)
            {
                string theValue;
                if (NumberType == NumericType.Decimal)
                {
                    theValue = MiscUtils.RoundToSigFigsString(Value, NumSignificantFigures, CultureInfo.CurrentCulture);
                }
                else
                {
                    // The cast truncates: 3.7 prints as "3".
                    theValue = ((int)Value).ToString(CultureInfo.CurrentCulture);
                }
                // Example: "Max", 5 and "%" give "Max 5 %", which becomes "Max 5%". A null
                // SecondText leaves a trailing space.
                return string.Format("{0} {1} {2}", FirstText, theValue, SecondText).Replace(" %", "%");
            }
            return string.Empty;
        }
    }
}
