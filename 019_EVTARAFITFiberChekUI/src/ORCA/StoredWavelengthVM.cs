/*
 * Wraps one StoredWavelength for editing: each property setter, when the value changes, updates
 * its field, raises PropertyChanged and writes the value straight through to the wrapped object.
 * Turning IsEditing on snapshots the three values so that UndoEdit or UndoEditWavelength can
 * restore them, and those restores also write through.
 */
namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System;
  using System.ComponentModel;

  using EVTARA.FIT.USBPowerMeter;

  public class StoredWavelengthVM : INotifyPropertyChanged
  {
    int _wavelength;
    double _reference;
    double _lowLimit;
    bool _isEditing;

    /// <summary>
    /// The snapshot is set only when IsEditing turns true; before any edit these stay 0, so an undo
    /// would reset the values to 0.
    /// </summary>
    int _prevWave;
    double _prevRef;
    double _prevLowLimit;
    StoredWavelength _source;

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public StoredWavelengthVM()
      : this(new StoredWavelength())
    {
    }

    public StoredWavelengthVM(StoredWavelength source)
    {
      _wavelength = source.Wavelength;
      _reference = source.Reference;
      _lowLimit = source.LowLimit;
      _source = source;
    }

    public StoredWavelength ToSource()
    {
      return _source;
    }

    public void UndoEdit()
    {
      this.Wavelength = _prevWave;
      this.Reference = _prevRef;
      this.LowLimit = _prevLowLimit;
    }

    public void UndoEditWavelength()
    {
      this.Wavelength = _prevWave;
    }

    public int Wavelength
    {
      get { return _wavelength; }
      set
      {
        if (_wavelength != value)
        {
          _wavelength = value;
          NotifyPropertyChanged("Wavelength");
          _source.Wavelength = value;
        }
      }
    }

    public double Reference
    {
      get { return _reference; }
      set
      {
        // NaN never equals itself, so assigning NaN to a NaN reference still raises
        // PropertyChanged and writes through.
        if (_reference != value)
        {
          _reference = value;
          NotifyPropertyChanged("Reference");
          Console.WriteLine("Reference changed {0:f2}", value);
          _source.Reference = value;
        }
      }
    }

    public double LowLimit
    {
      get { return _lowLimit; }
      set
      {
        // Same as Reference: a NaN low limit is reassigned, notified and written through on every
        // set.
        if (_lowLimit != value)
        {
          _lowLimit = value;
          NotifyPropertyChanged("LowLimit");
          _source.LowLimit = value;
        }
      }
    }

    public bool IsEditing
    {
      get { return _isEditing; }
      set
      {
        if (_isEditing != value)
        {
          _isEditing = value;
          NotifyPropertyChanged("IsEditing");
          // The snapshot is taken only on the turn to true; turning editing off keeps the old
          // snapshot.
          if (_isEditing)
          {
            _prevWave = _wavelength;
            _prevRef = _reference;
            _prevLowLimit = _lowLimit;
          }
        }
      }
    }

    public override string ToString()
    {
      // For example 1310, 1.5 and -2.25 format as "1310, 1.50, -2.25" in a culture that uses a
      // dot.
      return string.Format("{0}, {1:f2}, {2:f2}", this.Wavelength, this.Reference, this.LowLimit);
    }
  }
}
