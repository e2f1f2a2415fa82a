/*
 * Models editable numeric criteria lines built from localized text templates with a placeholder
 * for the number. Each line holds a value, knows whether that value is still a default sentinel,
 * and renders itself as text, or as an empty string when default. The extended line can switch
 * between an absolute value and a percentage of its parent zone's area, rescaling the value when
 * it does. ScopeAssociation is a plain holder pairing a profile name with a flag array.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;
using System;
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using XmlObjectMapping.TreeSettings;
using EVTARA.FIT.Applications.Setup;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class CriteriaLineItem : INotifyPropertyChanged
    {
        double m_value;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Value itself starts at 0; with DefaultValueType Infinity a line counts as default only
        /// once Value equals the largest double or MaxValue.
        /// </summary>
        public CriteriaLineItem()
        {
            MaxValue = Double.MaxValue;
            NumberType = NumberType.Decimal;
            DefaultValueType = DefaultValueType.Infinity;
            NumSignificantFigures = -1;
        }

        public CriteriaLineItem(string localizedLine, ZoneEditor parent)
            : this()
        {
            // The template is split at a {#} or {0} placeholder: for "Max {#} events" FirstText is
            // "Max" and SecondText is "events"; text after a second placeholder is ignored, and a
            // template without one leaves SecondText null.
            var substrings =  localizedLine.Split(new string[] { "{#}", "{0}" }, StringSplitOptions.None);

            FirstText = substrings[0].Trim();

            if (substrings.Length > 1)
            {
                SecondText = substrings[1].Trim();
            }

            ParentZone = parent;
        }

        public CriteriaLineItem(string localizedLine)
            : this(localizedLine,null)
        {
        }

        public string FirstText { get; set; }
        public string SecondText { get; set; }
        public double Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value)
                {
                    m_value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }
        public double MaxValue { get; set; }
        public NumberType NumberType { get; set; }
        public DefaultValueType DefaultValueType { get; set; }
        public int NumSignificantFigures { get; set; }

        /// <summary>
        /// Zero-default lines are default at 0; other lines are default at MaxValue, or at
        /// Int32.MaxValue for integers and Double.MaxValue for decimals, whatever MaxValue is.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                if (DefaultValueType == Application.Setup.DefaultValueType.Zero)
                {
                    return Value == 0;
                }
                else
                {
                    if (NumberType == Setup.NumberType.Integer)
                    {
                        return (Value == Convert.ToDouble(Int32.MaxValue))
                            || (Value == MaxValue);
                    }
                    else
                    {
                        return (Value == Double.MaxValue)
                                || (Value == MaxValue);
                    }
                }
            }
        }

        public ZoneEditor ParentZone { get; internal set; }

        /// <summary>
        /// Default lines render as an empty string. Integer values are truncated by the cast, so
        /// 4.9 prints as 4, and decimals are rounded to NumSignificantFigures; FirstText "Max",
        /// value 4 and SecondText "events" give "Max 4 events".
        /// </summary>
        public override string ToString()
        {
            if (!IsDefaultValue)
            {
                string strValue;
                if (NumberType == Setup.NumberType.Decimal)
                {
                    strValue = Value.RoundToSigFigsString(NumSignificantFigures, System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    strValue = ((int)Value).ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                return string.Format("{0} {1} {2}", FirstText, strValue, SecondText);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public class CriteriaLineItemEx : CriteriaLineItem
    {
        bool m_isPercentage = false;

        /// <summary>
        /// From the second template, only the text after its first {#} is used as the percentage
        /// suffix; the text before it is dropped, and a template with no {#} leaves SecondTextB
        /// null.
        /// </summary>
        public CriteriaLineItemEx(string localizedLineA, string localizedLineB, ZoneEditor parent)
		: base(localizedLineA,parent)
        {
            var substrings = localizedLineB.Split(new string[] {"{#}"}, StringSplitOptions.None);
            SecondTextA = SecondText;

            if (substrings.Length > 1)
            {
                SecondTextB = substrings[1].Trim();
            }
        }

        public string SecondTextA { get; set; }
        public string SecondTextB { get; set; }

        /// <summary>
        /// Switching modes rescales a non-default value against the parent zone's area: with
        /// ZoneArea 50, a value of 10 becomes 20 percent, and 20 percent turns back into 10.
        /// Without a parent zone only the flag changes.
        /// </summary>
        public bool IsPercentage
        {
            get { return m_isPercentage; }
            set
            {
                if (m_isPercentage != value)
                {
                    m_isPercentage = value;
                    NotifyPropertyChanged("IsPercentage");

                    if (!IsDefaultValue && (ParentZone != null))
                    {
                        if (m_isPercentage)
                        {
                            Value = Value * 100.0 / ParentZone.ZoneArea;
                        }
                        else
                        {
                            Value = Value * ParentZone.ZoneArea / 100.0;
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            if (!IsDefaultValue)
            {
                string strValue;
                if (NumberType == Setup.NumberType.Decimal)
                {
                    strValue = Value.RoundToSigFigsString(NumSignificantFigures, System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    strValue = ((int)Value).ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                string secondStr;
                if (IsPercentage)
                {
                    secondStr = SecondTextB;
                }
                else
                {
                    secondStr = SecondTextA;
                }

                // Removes the space before a percent sign, so "Max 20 %" prints as "Max 20%".
                return string.Format("{0} {1} {2}", FirstText, strValue, secondStr).Replace(" %", "%");
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Plain data holder pairing a profile name with an array of flags; it has no behaviour.
    /// </summary>
    public class ScopeAssociation
    {
        public string ProfileName { get; set; }
        public bool[] Scopes { get; set; }
    }
}
