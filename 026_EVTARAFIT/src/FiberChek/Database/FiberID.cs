/*
 * Builds a fiber ID from a name and a numeric index, both held as strings in InfoField objects,
 * and steps the index by a stored increment. Reads and writes go straight to the fields, so
 * FiberID keeps no copy of its own, and field change events are raised again under FiberID's
 * property names. The extension class turns a FieldSeparator value into the text placed between
 * the name and the index.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;

using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Automation;
using System.Security.AccessControl;
using System.Globalization;
using EVTARA.FIT.Analytics;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
    public class FiberID : MarshalByRefObject, INotifyPropertyChanged, IFiberID, EVTARA.FIT.FiberChek.Automation.IFiberID
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The Name property of the ID
        /// </summary>
        InfoField _nameField;

        /// <summary>
        /// The index of the ID, this is ultimately what gets incremented / decremented
        /// </summary>
        InfoField _indexField;

        /// <summary>
        /// How much this ID should increment when increment is pressed, can be set to 0 for no incrementing, or a negative number for decrementing
        /// </summary>
        InfoField _incrementField;

        /// <summary>
        /// Supplies the separator for the parameterless ToString; changes to it raise no
        /// PropertyChanged event.
        /// </summary>
        InfoField _fieldSeparatorField;

        public FiberID(InfoField nameField, InfoField indexField, InfoField incrementField, InfoField fieldSeparatorField)
        {
            _nameField = nameField;
            _indexField = indexField;
            _incrementField = incrementField;
            _fieldSeparatorField = fieldSeparatorField;

            // Any property change on a field, not only Value, is reported as a change of the
            // matching FiberID property.
            _nameField.PropertyChanged += (o, e) => { NotifyPropertyChanged("Name"); };
            _indexField.PropertyChanged += (o, e) => { NotifyPropertyChanged("Index"); };
            _incrementField.PropertyChanged += (o, e) => { NotifyPropertyChanged("Increment"); };
        }

        public string Name
        {
            get { return _nameField.Value; }
            set 
            {
                AutomationUstats.RecordAPICall(value);

                _nameField.Value = value; 
            }
        }

        public int Index
        {
            get 
            {
                var result = 0;
                // Text that is not an integer, such as an empty value, reads as 0, because
                // TryParse sets result to 0 when it fails.
                Int32.TryParse(_indexField.Value, out result);
                return result;
            }
            set 
            {
                AutomationUstats.RecordAPICall(value);

                // Written with the invariant culture, so the stored text does not depend on the
                // current locale.
                _indexField.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture); 
            }
        }

        public int Increment 
        {
            get
            {
                var result = 0;
                Int32.TryParse(_incrementField.Value, out result);
                return result;
            }
            set 
            {
                AutomationUstats.RecordAPICall(value);

                _incrementField.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture); 
            }
        }

        public void DoIncrement()
        {
            // Goes through both getters and the Index setter, so the step is recorded as an API
            // call and stored as text. Example: index "7" and increment "-2" give 5; an increment
            // of 0 leaves the index unchanged.
            Index += Increment;
        }

        public override string ToString()
        {
            return ToString(_fieldSeparatorField.Value);
        }
        
        public string ToString(string separator)
        {
            // Example: name "Cable", separator "-" and index 12 give "Cable-12"; an empty or null
            // name gives just "12".
            if (!string.IsNullOrEmpty(Name))
                return Name + separator + Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
            else
                return Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class FieldSeparatorExtensions
    {
        public static string StringValue( this FieldSeparator e )
        {
            string result = "";
            // Any enum value not listed falls through and yields an empty string, the same as
            // None.
            switch (e)
            {
                case FieldSeparator.Dot:
                    result = ".";
                    break;
                case FieldSeparator.Dash:
                    result = "-";
                    break;
                case FieldSeparator.Underscore:
                    result = "_";
                    break;
                case FieldSeparator.Space:
                    result = " ";
                    break;
                case FieldSeparator.None:
                    result = "";
                    break;
            }
            return result;
        }
    }
}
