/*
 * Mirrors the view state of an endface document model for remote automation clients:
 * magnification, overlays, scratch view, which images exist and focus quality. It also turns
 * client set requests into the model's toggle commands. Assigning EndfaceDocumentModel moves the
 * event subscriptions from the old model to the new one, copies the new model's current values and
 * announces the CanSet* properties. After that, docModel_PropertyChanged and
 * docModelCmd_CanExecuteChanged keep the mirror in step. Each mirrored value sits in an
 * ObservableProperty that reports through NotifyPropertyChanged, which raises both the local and
 * the remote change events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Automation.Remoting;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    public class InspectedImageControlsImpl : MarshalByRefObject, IInspectedImageControls, INotifyPropertyChanged, INotifyPropertyChangedRemote
    {
        /// <summary>
        /// This is the model being mirrored. Null means there is no document, in which case the
        /// Set* calls do nothing and the CanSet* properties return false.
        /// </summary>
        private IEndfaceDocumentModel _docModel2;

        private ObservableProperty<Magnification?> _magProp;
        private ObservableProperty<bool> _showOverlaysProp;
        private ObservableProperty<bool> _showScratchViewProp;
        private ObservableProperty<bool> _hasHighMagProp;
        private ObservableProperty<bool> _hasLowMagProp;
        private ObservableProperty<bool> _hasScratchViewProp;
        private ObservableProperty<double> _focusQualityProp;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<RemotePropertyChangedEventArgs> PropertyChangedRemote;
        /// <summary>
        /// Each change is announced twice: once to local PropertyChanged subscribers and once,
        /// through EventHelper.Raise, to remote PropertyChangedRemote subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (PropertyChangedRemote != null)
                EventHelper.Raise(ref PropertyChangedRemote, this, new RemotePropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The names passed here are the property names that listeners receive, so each one matches
        /// the public property it backs.
        /// </summary>
        public InspectedImageControlsImpl()
        {
            _magProp = new ObservableProperty<Magnification?>(this, "Magnification", NotifyPropertyChanged);
            _showOverlaysProp = new ObservableProperty<bool>(this, "ShowOverlays", NotifyPropertyChanged);
            _showScratchViewProp = new ObservableProperty<bool>(this, "ShowScratchView", NotifyPropertyChanged);
            _hasHighMagProp = new ObservableProperty<bool>(this, "HasHighMagImage", NotifyPropertyChanged);
            _hasLowMagProp = new ObservableProperty<bool>(this, "HasLowMagImage", NotifyPropertyChanged);
            _hasScratchViewProp = new ObservableProperty<bool>(this, "HasScratchViewImage", NotifyPropertyChanged);
            _focusQualityProp = new ObservableProperty<double>(this, "ImageFocusQuality", NotifyPropertyChanged);
        }

        public IEndfaceDocumentModel EndfaceDocumentModel
        {
            get { return _docModel2; }
            set 
            {
                // Assigning the same model again does nothing, so handlers are never attached
                // twice to one model.
                if (_docModel2 != value)
                {
                    // The old model is detached first, so its later events cannot overwrite the
                    // values copied from the new one.
                    if (_docModel2 != null)
                    {
                        MiscUtils.Cast<INotifyPropertyChanged>(_docModel2).PropertyChanged -= docModel_PropertyChanged;
                        _docModel2.ToggleMagnification.CanExecuteChanged -= docModelCmd_CanExecuteChanged;
                        _docModel2.ToggleShowOverlays.CanExecuteChanged -= docModelCmd_CanExecuteChanged;
                        _docModel2.ToggleShowScratchView.CanExecuteChanged -= docModelCmd_CanExecuteChanged;
                        
                    }
                    _docModel2 = value;

                    if (_docModel2 != null)
                    {
                        MiscUtils.Cast<INotifyPropertyChanged>(_docModel2).PropertyChanged += docModel_PropertyChanged;
                        _docModel2.ToggleMagnification.CanExecuteChanged += docModelCmd_CanExecuteChanged;
                        _docModel2.ToggleShowOverlays.CanExecuteChanged += docModelCmd_CanExecuteChanged;
                        _docModel2.ToggleShowScratchView.CanExecuteChanged += docModelCmd_CanExecuteChanged;

                        // Comparing with true turns an unknown (null) setting into false.
                        ShowOverlays = _docModel2.ShowOverlays == true;
                        ShowScratchView = _docModel2.ShowScratchView == true;
						// The model's magnification is converted into the automation Magnification
						// type, and an unknown value stays null.
						var mag = _docModel2.Magnification;
                        if (mag != null)
                            this.Magnification = mag.Value.Convert();
                        else
                            this.Magnification = null;

                        HasHighMagImage = _docModel2.HasHighMagImage;
                        HasLowMagImage = _docModel2.HasLowMagImage;
                        HasScratchViewImage = _docModel2.HasScratchViewImage;

                        // Focus quality is copied only when the model also implements
                        // IFocusMetricsSource.
                        var fqs = _docModel2 as IFocusMetricsSource;
                        if (fqs != null)
                            ImageFocusQuality = fqs.CurrentFocusQuality;
                    }
                    else
                    {
                        // Without a model, every mirrored value falls back to its default: false,
                        // null or zero.
                        ShowOverlays = false;
                        ShowScratchView = false;
                        this.Magnification = null;
                        HasHighMagImage = false;
                        HasLowMagImage = false;
                        HasScratchViewImage = false;
                        ImageFocusQuality = 0;
                    }

                    // The CanSet* values come straight from the model's commands, so they are
                    // announced on every model change whatever their values are.
                    NotifyPropertyChanged("CanSetMagnification");
                    NotifyPropertyChanged("CanSetShowOverlays");
                    NotifyPropertyChanged("CanSetShowScratchView");
                }
            }
        }

        /// <summary>
        /// Overlay, scratch view, magnification, Has*Image flag and focus quality changes are
        /// followed.
        /// </summary>
        private void docModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events are ignored while no model is set, and property names not listed below have
            // no effect.
            if (_docModel2 != null)
            {
                switch (e.PropertyName)
                {
                    case "ShowOverlays":
                        ShowOverlays = _docModel2.ShowOverlays == true;
                        break;
                    case "ShowScratchView":
                        ShowScratchView = _docModel2.ShowScratchView == true;
                        break;
                    case "Magnification":
						var mag = _docModel2.Magnification;
                        if (mag != null)
                            this.Magnification = mag.Value.Convert();
                        else
                            this.Magnification = null;
                        break;
                    case "HasHighMagImage":
                        HasHighMagImage = _docModel2.HasHighMagImage;
                        break;
                    case "HasLowMagImage":
                        HasLowMagImage = _docModel2.HasLowMagImage;
                        break;
                    case "HasScratchViewImage":
                        HasScratchViewImage = _docModel2.HasScratchViewImage;
                        break;
                    // The model calls this value CurrentFocusQuality, while this object reports it
                    // as ImageFocusQuality.
                    case "CurrentFocusQuality":
                        var fqs = _docModel2 as IFocusMetricsSource;
                        if (fqs != null)
                            ImageFocusQuality = fqs.CurrentFocusQuality;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Turns a command's CanExecuteChanged into a PropertyChanged for the matching CanSet*
        /// property. Senders that are not ICATCommandBase, or whose names are not listed, are
        /// ignored.
        /// </summary>
        private void docModelCmd_CanExecuteChanged(object sender, EventArgs e)
        {
            var cmd = sender as ICATCommandBase;
            if (cmd != null)
            {
                switch (cmd.Name)
                {
                    // Set* command names are mapped by adding the prefix Can, so SetShowOverlays
                    // gives CanSetShowOverlays. The toggle commands below map to the same CanSet*
                    // names.
                    case "SetMagnification":
                    case "SetShowOverlays":
                    case "SetShowScratchView":
                        NotifyPropertyChanged("Can" + cmd.Name);
                        break;
                    case "ToggleMagnification":
                        NotifyPropertyChanged("CanSetMagnification");
                        break;
                    case "ToggleShowOverlays":
                        NotifyPropertyChanged("CanSetShowOverlays");
                        break;
                    case "ToggleShowScratchView":
                        NotifyPropertyChanged("CanSetShowScratchView");
                        break;
                }
            }
        }

        #region IInspectedImageControls Members
        public Magnification? Magnification
        {
            get { return _magProp.Value; }
            private set { _magProp.Value = value; }
        }
        /// <summary>
        /// Acts only when the model's magnification is known and differs from the request,
        /// comparing the two enum types by their integer values. For example, a model at 1 and a
        /// request of 0 runs ToggleMagnification once, while equal values do nothing. The mirrored
        /// Magnification changes only when the model then raises its own change.
        /// </summary>
        public void SetMagnification(Magnification mag)
        {
            AutomationUstats.RecordAPICall(mag);

            if (_docModel2 != null)
            {
				var docMag = _docModel2.Magnification;
				if (docMag != null && (int)(docMag.Value) != (int)mag)
                    _docModel2.ToggleMagnification.ExecuteNow();
            }
        }
        public bool CanSetMagnification
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                // SetMagnification works only through ToggleMagnification, so that command's
                // CanExecute decides the answer.
                return _docModel2 != null && _docModel2.ToggleMagnification.CanExecute;
            }
        }

        public bool ShowOverlays
        {
            get { return _showOverlaysProp.Value; }
            private set { _showOverlaysProp.Value = value; }
        }
        public void SetShowOverlays(bool show)
        {
            AutomationUstats.RecordAPICall(show);

            if (_docModel2 != null)
            {
                // An unknown (null) overlay setting leaves the model untouched, as does a request
                // that already matches its current value.
                if (_docModel2.ShowOverlays != null && _docModel2.ShowOverlays.Value != show)
                    _docModel2.ToggleShowOverlays.ExecuteNow();
            }
        }
        public bool CanSetShowOverlays
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _docModel2 != null && _docModel2.ToggleShowOverlays.CanExecute;
            }
        }

        public bool ShowScratchView
        {
            get { return _showScratchViewProp.Value; }
            private set { _showScratchViewProp.Value = value; }
        }
        public void SetShowScratchView(bool show)
        {
            AutomationUstats.RecordAPICall(show);

            if (_docModel2 != null)
            {
                // As with overlays, a null or already matching setting triggers no toggle.
                if (_docModel2.ShowScratchView != null && _docModel2.ShowScratchView.Value != show)
                    _docModel2.ToggleShowScratchView.ExecuteNow();
            }
        }
        public bool CanSetShowScratchView
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _docModel2 != null && _docModel2.ToggleShowScratchView.CanExecute;
            }
        }

        /// <summary>
        /// The Has* getters record usage through RecordAPICallOnce, and their values are written
        /// only by the model handlers through the private setters.
        /// </summary>
        public bool HasHighMagImage
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _hasHighMagProp.Value;
            }
            private set { _hasHighMagProp.Value = value; }
        }

        public bool HasLowMagImage
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _hasLowMagProp.Value;
            }
            private set { _hasLowMagProp.Value = value; }
        }

        public bool HasScratchViewImage
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return _hasScratchViewProp.Value;
            }
            private set { _hasScratchViewProp.Value = value; }
        }

        /// <summary>
        /// This is zero when no model is set. Otherwise it is the model's CurrentFocusQuality, when
        /// the model implements IFocusMetricsSource.
        /// </summary>
        public double ImageFocusQuality
        {
            get 
            {
                AutomationUstats.RecordAPICallOnce();

                return this._focusQualityProp.Value;
            }
            private set { this._focusQualityProp.Value = value; }
        }
        #endregion
    }
}
