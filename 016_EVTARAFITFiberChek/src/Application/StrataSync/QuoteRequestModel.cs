/*
 * Holds the quote request form fields, raises PropertyChanged when they change, and reports
 * per-field errors through the string indexer and Error. Every setter goes through Set, which
 * notifies only when the value really differs. ContactByPhone and ShouldValidate also re-announce
 * the fields whose errors depend on them, so a bound view reads the indexer again. Until
 * ShouldValidate is true every error is null, so a blank form shows no messages when it first
 * appears.
 */
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using Newtonsoft.Json;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// The StrataSync quote request form. Errors are reported only once ShouldValidate is set (the
    /// dialog sets it on OK): name, email and company are required, the email needs an '@', and a
    /// phone number is required when contact by phone is chosen.
    /// </summary>
    public class QuoteRequestModel : IQuoteRequestModel, INotifyPropertyChanged
    {
        private string _name, _email, _phone, _company, _salesRep;
        private bool _allowContact, _contactByEmail, _contactByPhone, _shouldValidate;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with object.Equals, so assigning an equal string or the same bool raises
        /// nothing; null compared with null also counts as unchanged.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get { return _name; } set { Set(ref _name, value, "Name"); } }
        public string Email { get { return _email; } set { Set(ref _email, value, "Email"); } }
        public string Phone { get { return _phone; } set { Set(ref _phone, value, "Phone"); } }
        public string Company { get { return _company; } set { Set(ref _company, value, "Company"); } }
        public string SalesRep { get { return _salesRep; } set { Set(ref _salesRep, value, "SalesRep"); } }
        public bool AllowContact { get { return _allowContact; } set { Set(ref _allowContact, value, "AllowContact"); } }
        public bool ContactByEmail { get { return _contactByEmail; } set { Set(ref _contactByEmail, value, "ContactByEmail"); } }

        public bool ContactByPhone
        {
            get { return _contactByPhone; }
            set
            {
                // Phone's error depends on _contactByPhone, so Phone is re-announced, even when
                // the flag did not change, to make a bound view query its error again.
                Set(ref _contactByPhone, value, "ContactByPhone");
                NotifyPropertyChanged("Phone");
            }
        }

        /// <summary>
        /// Setting it makes the bound fields query their errors again.
        /// </summary>
        public bool ShouldValidate
        {
            get { return _shouldValidate; }
            set
            {
                Set(ref _shouldValidate, value, "ShouldValidate");
                // SalesRep is re-announced too, but the indexer never reports an error for it.
                foreach (string name in new[] { "Name", "Email", "Phone", "Company", "SalesRep" })
                    NotifyPropertyChanged(name);
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Kept out of the JSON so that the serialized request carries only the form fields.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            // Returns the first field error in the order Name, Email, Phone, Company. For example,
            // with a name given and the email "abc", it returns the email message; it is null when
            // all fields pass or ShouldValidate is false.
            get { return this["Name"] ?? this["Email"] ?? this["Phone"] ?? this["Company"]; }
        }

        public string this[string columnName]
        {
            get
            {
                if (!_shouldValidate)
                    return null;
                switch (columnName)
                {
                    case "Name":
                        return MiscUtils.IsNullOrWhiteSpace(_name) ? "Please enter your name.".Localize() : null;
                    case "Email":
                        // Only the presence of '@' is checked, so "a@" passes, while an empty or
                        // whitespace-only value fails.
                        return MiscUtils.IsNullOrWhiteSpace(_email) || !_email.Contains("@") ? "Please enter a valid email address.".Localize() : null;
                    case "Company":
                        return MiscUtils.IsNullOrWhiteSpace(_company) ? "Please enter your company.".Localize() : null;
                    case "Phone":
                        // AllowContact and ContactByEmail are never checked; only the phone choice
                        // makes a field required.
                        return _contactByPhone && MiscUtils.IsNullOrWhiteSpace(_phone) ? "Please enter a phone number.".Localize() : null;
                    // SalesRep and any unknown column name always report no error.
                    default:
                        return null;
                }
            }
        }

        #endregion
    }
}
