/*
 * Edits the list of tips stored on a PowerChek device, each a name and an offset. The tips live as
 * the right-hand list of a LeftRightChooser whose left list is always empty. If the device has not
 * loaded its tips yet, construction starts that load, and device_PropertyChanged fills the list,
 * the selection and the original snapshot once TipsInitialized turns true. CommitChanges sends the
 * whole list only when the list structure or any tip changed, then the selected index, and
 * TrackChanges logs analytics. DoFinalClose removes the device subscription. PowerChekTip keeps
 * edited values next to the values it was created with, which drives both change detection and
 * analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class PowerChekTipSetup : SetupGroup, IValidateInputs
    {
        IPowerChekDevice _device;
        IMessageBoxService _msgBoxSvc;
        INotificationService _noteSvc;
        LeftRightChooser<PowerChekTip> _chooser;
        CATActionCommand _addTipCmd;
        CATActionCommand<PowerChekTip> _deleteTipCmd;
        /// <summary>
        /// Snapshot of the tips as loaded, built with the name/offset constructor; it stays null
        /// until tips are initialized, and TrackChanges then logs nothing.
        /// </summary>
        List<PowerChekTip> _originalTips;

        public PowerChekTipSetup(
            IPowerChekDevice device, 
            IEventScope eventScope,
            IMessageBoxService msgBoxSvc,
            ILoggerFactory loggerFactory,
            INotificationService noteSvc)
            : base((LocalizedString)"Tips", eventScope, loggerFactory, EventIDs.Window.DeviceSetupPreviewClosed.FullName(), EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _noteSvc = noteSvc;
            _device = device;
            // Subscribed here and removed in DoFinalClose; the handler finishes setup when the
            // device reports its tips later.
            _device.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(device_PropertyChanged);
            // Each stored tip is wrapped in a new PowerChekTip, so edits stay local until commit.
            _chooser = new LeftRightChooser<PowerChekTip>(Enumerable.Empty<PowerChekTip>(),
                _device.StoredTips.Select(t => new PowerChekTip(t)));
            // Renames the chooser's notifications to this class's property names, so bindings to
            // SelectedTip and Tips refresh.
            _chooser.PropertyChanged += delegate(object o, System.ComponentModel.PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "RightSelectedItem":
                        NotifyPropertyChanged("SelectedTip");
                        break;
                    case "RightItems":
                        NotifyPropertyChanged("Tips");
                        break;
                }
            };
            // Until initialization completes, the list is empty, nothing is selected and
            // _originalTips is null.
            if (!_device.TipsInitialized)
            {
                _device.BeginInitializeTips();
            }
            else
            {
                int tipIdx = _device.SelectedTipIndex;
                // A device index that is negative or past the end leaves nothing selected.
                if (tipIdx >= 0 && tipIdx < Tips.Count)
                {
                    SelectedTip = Tips[tipIdx];
                }
                _originalTips = Tips.Select(t => new PowerChekTip(t.Name, t.Offset)).ToList();
            }
            _msgBoxSvc = msgBoxSvc;
            _addTipCmd = new CATActionCommand(this, "AddTip", AddTipImpl);
            _deleteTipCmd = new CATActionCommand<PowerChekTip>(this, "DeleteTip", DeleteTipImpl);
            // Public so other code can add messages; ValidateInputs reports only the first entry.
            this.ValidationErrors = new List<string>();
        }

        public ReadOnlyObservableCollection<PowerChekTip> Tips
        {
            get { return _chooser.RightItems; }
        }
        public PowerChekTip SelectedTip
        {
            get { return _chooser.RightSelectedItem; }
            set { _chooser.RightSelectedItem = value; }
        }
        public ICATCommand MoveUp { get { return _chooser.MoveUp; } }
        public ICATCommand MoveDown { get { return _chooser.MoveDown; } }

        public ICATCommand AddTip
        {
            get { return _addTipCmd; }
        }
        void AddTipImpl()
        {
            // A new tip has a null name and null originals; ValidateInputs rejects it until it is
            // named, and TrackChanges counts it as added.
            _chooser.AddRightItem(new PowerChekTip());
        }
        public ICATCommand<PowerChekTip> DeleteTip
        {
            get { return _deleteTipCmd; }
        }
        void DeleteTipImpl(PowerChekTip tip)
        {
            _chooser.RemoveRightItem(tip);
        }

        public IList<string> ValidationErrors { get; private set; }
        void pckTips_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            
        }
        
        void device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Rebuilds the chooser from the device's tips and then repeats the construction-time
            // selection and snapshot steps.
            if (e.PropertyName == "TipsInitialized" && _device.TipsInitialized)
            {
                _chooser.ResetCollections(Enumerable.Empty<PowerChekTip>(),
                    _device.StoredTips.Select(t => new PowerChekTip(t)));
                int tipIdx = _device.SelectedTipIndex;
                if (tipIdx >= 0 && tipIdx < Tips.Count)
                {
                    SelectedTip = Tips[tipIdx];
                }
                _originalTips = Tips.Select(t => new PowerChekTip(t.Name, t.Offset)).ToList();
            }
        }

        #region IValidateInputs Members

        /// <summary>
        /// Rules are checked in order (over capacity, empty, any blank name, pending
        /// ValidationErrors), and only the first failure is reported.
        /// </summary>
        public bool ValidateInputs()
        {
            bool rt = true;
            if (_chooser.RightItems.Count > _device.StoredTipCapacity)
            {
                rt = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Chooser.RightItems.Count",
                        "MaxStoredTipError".Localize().FormatAux(_device.StoredTipCapacity)));
                }
            }
            else if (_chooser.RightItems.Count == 0)
            {
                rt = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Chooser.RightItems.Count",
                        "MinStoredTipError".Localize()));
                }
                
            }
            else if (_chooser.RightItems.FirstOrDefault(t => t.Name.IsNullOrWhiteSpace()) != null)
            {
                rt = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Name",
                        "BlankTipNameError".Localize()));
                }
            }
            else if (this.ValidationErrors.Count > 0)
            {
                rt = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("", this.ValidationErrors[0].ToString()));
                }
            }
            return rt;
        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        #endregion

        public override void CommitChanges()
        {
            // CollectionsChanged covers added, removed or reordered tips, while TipsHaveChanges
            // covers edits to tips in place.
            if (_chooser.CollectionsChanged || TipsHaveChanges())
            {
                var busyItem = _noteSvc.PostBusyItem("PowerChekTipSetup.CommitChanges");
                try
                {
                    // The full list is written before the index, because the index refers to the
                    // new list: with tips A, B, C and B selected, index 1 is sent.
                    _device.SetStoredTips.ExecuteNow(_chooser.RightItems.Select(t => t.ToStoredTip()));
                    int tipIdx = Tips.IndexOf(SelectedTip);
                    if (tipIdx >= 0)
                    {
                        _device.SetSelectedTipIndex.ExecuteNow(tipIdx);
                    }
                    TrackChanges();
                }
                finally
                {
                    // Dismissed in finally, so the busy indicator clears even when writing to the
                    // device throws.
                    busyItem.Dismiss();
                }
            }
            else
            {
                // Without tip changes, only the selection is written; an unselected state (index
                // -1) writes nothing.
                int tipIdx = Tips.IndexOf(SelectedTip);
                if (tipIdx >= 0)
                {
                    _device.SetSelectedTipIndex.ExecuteNow(tipIdx);
                }
            }
        }
        /// <summary>
        /// Tips are matched to the snapshot by original name: with originals [A, B, C] and current
        /// tips [B, A renamed X, new], this gives added 1 (the new tip's null name), removed 1 (C),
        /// changedName 1 and changedSort true, because A moved from index 0 to 1.
        /// </summary>
        void TrackChanges()
        {
            try
            {
                if (_originalTips != null)
                {
                    var oldNames = _originalTips.Select(t => t.Name).ToList();
                    var newNames = Tips.Select(t => t.OriginalName).ToList();
                    var commonOriginals = oldNames.Intersect(newNames).ToList();
                    int countAdded = newNames.Except(oldNames).Count();
                    int countRemoved = oldNames.Except(newNames).Count();
                    // ToDictionary throws if two tips share an original name; the surrounding
                    // catch swallows that so analytics cannot fail the commit.
                    var commonMap = Tips.
                        Where(t => t.OriginalName != null).
                        ToDictionary(t => t.OriginalName);
                    int changedName = 0;
                    int changedOffset = 0;
                    foreach (var originalName in commonOriginals)
                    {
                        var tip = commonMap[originalName];
                        if (tip.OriginalName != tip.Name)
                        {
                            ++changedName;
                        }
                        if (tip.OriginalOffset != tip.Offset)
                        {
                            ++changedOffset;
                        }
                    }
                    var oldNameMap = new Dictionary<string, int>();
                    for (int i = 0; i < oldNames.Count; ++i)
                    {
                        oldNameMap[oldNames[i]] = i;
                    }
                    var newNameMap = new Dictionary<string, int>();
                    for (int i = 0; i < newNames.Count; ++i)
                    {
                        if (newNames[i] != null) // if null, then it's a new item (not original)
                        {
                            newNameMap[newNames[i]] = i;
                        }
                    }
                    bool changedSort = false;
                    foreach (var originalName in commonOriginals)
                    {
                        // Any matched tip whose position differs counts as a reorder, and the loop
                        // stops at the first one.
                        if (oldNameMap[originalName] != newNameMap[originalName])
                        {
                            changedSort = true;
                            break;
                        }
                    }
                    var data = new Dictionary<string, string>
                    {
                        { "added", countAdded.ToInvariantString() },
                        { "removed", countRemoved.ToInvariantString() },
                        { "changedName", changedName.ToInvariantString() },
                        { "changedOffset", changedOffset.ToInvariantString() },
                        { "changedSort", changedSort ? "true" : "false" }
                    };
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Tip Management", data, false);
                }
            }
            catch
            {
                // ignore any analytics error
            }
        }
        public override void DoFinalClose(bool changesCommitted)
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the subscription made in the constructor.
            _device.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(device_PropertyChanged);
        }

        /// <summary>
        /// True as soon as any tip's name or offset differs from the values it was created with.
        /// </summary>
        bool TipsHaveChanges() {
            foreach (PowerChekTip tip in _chooser.RightItems) {
                if (tip.HasChanges) {
                    return true;
                }
            }
            return false;
        }
    }


    public class PowerChekTip : System.ComponentModel.INotifyPropertyChanged
    {
        string _name;
        float _offset;
        string _originalName; // Never changes
        float _originalOffset; // Never changes
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Name and original name are both null and both offsets 0, so HasChanges stays false until
        /// the tip is edited.
        /// </summary>
        public PowerChekTip()
        {
        }

        public PowerChekTip(string name, float offset)
        {
            _name = _originalName = name;
            _offset = _originalOffset = offset;
        }

        public PowerChekTip(StoredTip storedTip)
        {
            _name = _originalName = storedTip.Name;
            _offset = _originalOffset = storedTip.Offest;
        }

        public StoredTip ToStoredTip()
        {
            return new StoredTip(_name, _offset);
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Notifies only on a real change, so setting the same value raises nothing.
                if (_name != value)
                {
                    _name = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        public float Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    this.NotifyPropertyChanged("Offset");
                }
            }
        }
        public bool HasChanges
        {
            get
            {
                // Names are compared by string value and offsets by exact float equality, so
                // setting a value back to its original clears the change.
                return this.Name != _originalName ||
                    this.Offset != _originalOffset;
            }
        }
        internal string OriginalName { get { return _originalName; } }
        internal float OriginalOffset { get { return _originalOffset; } }
    }
}
