/*
 * Builds fiber test labels in the pattern given by the class summary, and keeps their settings in
 * step with a user info store and a JSON file. Each label request first pulls the fiber name and
 * separator from user info, then formats the label. Every setter that changes a value raises
 * PropertyChanged and rewrites the file once a path is set. LoadFromFile restores the fields
 * without either of these side effects.
 */
namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Text;
    using EVTARA.FIT.FiberChek.Database;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.SST;

    /// <summary>
    /// JobName{Separator}{FiberNameBase}{Separator}{Index+IndexOffset+1}
    /// </summary>
    public class DefaultTestLabelProvider : IPersistableTestLabelProvider
    {
        private IUserInfoStore _userInfoStore = null;
        private int _minFiberNumDigits = 0;
        private string _jobName;
        private string _fiberNameBase;
        private string _separator;
        /// <summary>
        /// These hold the last fiber name and separator read from user info. UpdateFromUserInfo
        /// overrides FiberNameBase and Separator only when these differ from the store, so values
        /// set directly through the properties last until the user info itself changes.
        /// </summary>
        private string _userInfoFiberName = null;
        private string _userInfoSepartor = null;
        private int _indexOffset = 0;
        private string _persistenceFile = null;

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a value of a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Helper methods

        /// <summary>
        /// Notify observers that this object's property value changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #endregion

        public DefaultTestLabelProvider(IUserInfoStore userInfoStore)
        {
            _userInfoStore = userInfoStore;
            // This runs before any persistence path can be set, so the setters it triggers only
            // raise PropertyChanged and write nothing.
            UpdateFromUserInfo();
            _minFiberNumDigits = 1;
        }

        public int MinFiberNumberDigits
        {
            get { return _minFiberNumDigits; }
            set
            {
                if (_minFiberNumDigits != value)
                {
                    _minFiberNumDigits = value;
                    NotifyPropertyChanged("MinFiberNumberDigits");
                    PersistToFile();
                }
            }
        }

        public string JobName
        {
            get { return _jobName; }
            set
            {
                if (_jobName != value)
                {
                    _jobName = value;
                    NotifyPropertyChanged("JobName");
                    PersistToFile();
                }
            }
        }

        public string FiberNameBase
        {
            get { return _fiberNameBase; }
            set
            {
                if (_fiberNameBase != value)
                {
                    _fiberNameBase = value;
                    NotifyPropertyChanged("FiberNameBase");
                    PersistToFile();
                }
            }
        }

        public string Separator
        {
            get { return _separator; }
            set
            {
                if (_separator != value)
                {
                    _separator = value;
                    NotifyPropertyChanged("Separator");
                    PersistToFile();
                }
            }
        }

        public int IndexOffset
        {
            get { return _indexOffset; }
            set
            {
                if (_indexOffset != value)
                {
                    _indexOffset = value;
                    NotifyPropertyChanged("IndexOffset");
                    PersistToFile();
                }
            }
        }

        public string PersistenceFile
        {
            get { return _persistenceFile; }
            set
            {
                // Assigning a new path writes the current settings to it at once; unlike the other
                // setters, this one raises no PropertyChanged.
                if (_persistenceFile != value)
                {
                    _persistenceFile = value;
                    PersistToFile();
                }
            }
        }

        public bool IsFixedCount
        {
            get { return false; }
        }

        public int Count
        {
            get { return 0; }
        }

        /// <summary>
        /// Example: JobName "J1", separator "-", base "Fiber", MinFiberNumberDigits 3, IndexOffset
        /// 4 and fiberIndex 0 give "J1-Fiber-005", since the number is fiberIndex + IndexOffset +
        /// 1, zero-padded to the digit count.
        /// </summary>
        public string GetTestLabel(int fiberIndex)
        {
            // This refresh runs on every call, so building a label can raise PropertyChanged and
            // rewrite the persistence file.
            UpdateFromUserInfo();

            string fiberNameBase = _fiberNameBase;
            if (fiberNameBase.IsNullOrWhiteSpace())
            {
                // In case a FiberNameBase hasn't been set yet.
                fiberNameBase = "Fiber".Localize();
            }

            // The pad width is clamped to 1..6, so zero or a negative value still gives one digit.
            // The width only pads, so a number with more digits than the width is printed in full.
            int digits = Math.Max(1, MinFiberNumberDigits);
            digits = Math.Min(digits, 6);   // For Fiber numbers with more than 6 digits, we will not left pad.

            StringBuilder sb = new StringBuilder();
            // When the job name is null or whitespace, it and its separator are left out, and the
            // label starts with the fiber base.
            if (!String.IsNullOrWhiteSpace(JobName))
            {
                sb.Append(JobName + _separator);
            }
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}{2:d" + digits.ToInvariantString() + "}", fiberNameBase, _separator, fiberIndex + _indexOffset + 1);
            return sb.ToString();
        }

        private void UpdateFromUserInfo()
        {
            // Without a store this does nothing. New values go through the public setters, so a
            // change notifies observers and is persisted.
            if (_userInfoStore == null)
            {
                return;
            }
            UserInfo userInfo = _userInfoStore.GetUserInfo();
            string fiberName = userInfo.FiberID.Name;
            if (_userInfoFiberName != fiberName)
            {
                _userInfoFiberName = fiberName;
                FiberNameBase = _userInfoFiberName;
            }
            string separator = userInfo.FieldSeparatorField.Value;
            if (_userInfoSepartor != separator)
            {
                _userInfoSepartor = separator;
                Separator = _userInfoSepartor;
            }
        }

        private void PersistToFile()
        {
            // With no path set, this is a no-op; otherwise all five settings are written as one
            // map, replacing the file's contents on each change.
            if (_persistenceFile == null)
            {
                return;
            }
            PropertyMap pmap = new PropertyMap();
            pmap.SetString("JobName", JobName);
            pmap.SetString("FiberNameBase", FiberNameBase);
            pmap.SetString("Separator", Separator);
            pmap.SetInt("IndexOffset", IndexOffset);
            pmap.SetInt("MinFiberNumberDigits", MinFiberNumberDigits);
            SSTUtils.WriteJSON(pmap, _persistenceFile);
        }

        public void LoadFromFile(string persistenceFile)
        {
            PropertyMap pmap = new PropertyMap();
            SSTUtils.ReadJSON(persistenceFile, pmap);
            // The fields are assigned directly rather than through the setters, so loading raises
            // no PropertyChanged and writes nothing back. PersistenceFile is left unchanged by
            // this load.
            _jobName = pmap.GetString("JobName");
            _fiberNameBase = pmap.GetString("FiberNameBase");
            _separator = pmap.GetString("Separator");
            _indexOffset = pmap.GetInt("IndexOffset");
            _minFiberNumDigits = pmap.GetInt("MinFiberNumberDigits");
        }
    }
}
