/*
 * Holds one grid column's settings (render pattern, visibility, display order and width) and
 * raises PropertyChanged when a setter changes a value. It can be built from or written to an
 * IObjectMap and synced from or to an IPropertyMap, always under the same four keys. New instances
 * are visible with a width of NaN.
 */
using System.Text;
using System.ComponentModel;

using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.Logging.Viewer
{
    public class ColumnProperties : INotifyPropertyChanged, IObjectMappable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _renderPattern;
        public string RenderPattern
        {
            get { return _renderPattern; }

            set
            {
                if (_renderPattern != value)
                {
                    _renderPattern = value;
                    NotifyPropertyChanged("RenderPattern");
                }
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        private int _displayIndex;
        public int DisplayIndex
        {
            get { return _displayIndex; }

            set
            {
                if (_displayIndex != value)
                {
                    _displayIndex = value;
                    NotifyPropertyChanged("DisplayIndex");
                }
            }
        }

        /// <summary>
        /// NaN marks a width that was never set; because NaN never equals itself, assigning NaN
        /// again still raises PropertyChanged.
        /// </summary>
        private double _width = double.NaN;
        public double Width
        {
            get { return _width; }

            set
            {
                if (_width != value)
                {
                    _width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        public ColumnProperties()
        {
        }

        /// <summary>
        /// Writes the backing fields directly, so building from a map raises no PropertyChanged.
        /// </summary>
        public ColumnProperties(SST.MCOSST.IObjectMap map)
        {
            this._renderPattern = map.GetString("RenderPattern");
            this._isVisible = map.GetBool("IsVisible");
            this._displayIndex = map.GetInt("DisplayIndex");
            this._width = map.GetDouble("Width");
        }

        public void MapTo(SST.MCOSST.IObjectMap map)
        {
            map.SetString("RenderPattern", this._renderPattern);
            map.SetBool("IsVisible", this._isVisible);
            map.SetInt("DisplayIndex", this._displayIndex);
            map.SetDouble("Width", this._width);
        }

        #region IPropertyMappable Members

        /// <summary>
        /// Goes through the setters, so each value that differs from the current one raises
        /// PropertyChanged.
        /// </summary>
        public void SyncFromPropertyMap(SST.IPropertyMap map)
        {
            this.RenderPattern = map.GetString("RenderPattern");
            this.IsVisible = map.GetBool("IsVisible");
            this.DisplayIndex = map.GetInt("DisplayIndex");
            this.Width = map.GetDouble("Width");
        }

        /// <summary>
        /// Writes the same keys as MapTo; these names must match the readers above for a round trip
        /// to restore the column.
        /// </summary>
        public void SyncToPropertyMap(SST.IPropertyMap map)
        {
            map.SetString("RenderPattern", this._renderPattern);
            map.SetBool("IsVisible", this._isVisible);
            map.SetInt("DisplayIndex", this._displayIndex);
            map.SetDouble("Width", this._width);
        }

        #endregion
    }
}
