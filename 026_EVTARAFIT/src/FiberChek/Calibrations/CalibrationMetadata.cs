using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Calibrations
{
    [Serializable]
    public class CalibrationMetadata : IFCProDBPersistable, ICopyable<CalibrationMetadata>
    {
        private Calibration m_parent;

        /// <summary>
        /// The parent is kept so that ResetModificationStatus can take OriginalName from the
        /// calibration's current name.
        /// </summary>
        internal CalibrationMetadata(Calibration parent)
        {
            m_parent = parent;
        }

        public string MicroscopeName { get; set; }
        public bool IsActive { get; set; }
        public int SortIndex { get; set; }
        public FiberType FiberType { get; set; }

        /// <summary>
        /// Gets set to true when this is a new calibration that was created and hasn't
        /// been saved to the database yet.
        /// </summary>
        public bool IsNewCalibration { get; internal set; }

        /// <summary>
        /// Gets set to true when this is a new calibration that was created by copying
        /// another calibration.
        /// </summary>
        public bool IsCopy { get; set; }
        public string OriginalName { get; set; }
        /// <summary>
        /// Indicates if Calibration came from P5000i, so upon importing old measurements before
        /// normalization, it can be accounted for.
        /// </summary>
        internal bool IsFromP5000i { get; set; }

        /// <summary>
        /// Call after a successful save, so the calibration no longer counts as new or copied and
        /// its current name becomes the baseline.
        /// </summary>
        internal void ResetModificationStatus()
        {
            IsNewCalibration = false;
            IsCopy = false;
            OriginalName = m_parent.Name;
        }

        #region IFCProDBPersistable Members

        /// <summary>
        /// Returns this calibration's metadata as an XElement so that it can be stored
        /// as a column in the database.
        /// </summary>
        public XElement ToXElement()
        {
            XElement e = new XElement("Metadata",
                new XAttribute("MicroscopeName", MicroscopeName),
                new XAttribute("IsActive", IsActive.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("SortIndex", SortIndex.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("FiberType", FiberTypeUtils.GetName(FiberType)));
            XSource = e;
            return e;
        }

        /// <summary>
        /// Updates this calibration's metadata from an XElement retrieved from the database.
        /// </summary>
        public void FromXElement(XElement e)
        {
            MicroscopeName = e.Attribute("MicroscopeName").Value;
            IsActive = bool.Parse(e.Attribute("IsActive").Value);
            SortIndex = int.Parse(e.Attribute("SortIndex").Value, CultureInfo.InvariantCulture);
            FiberType = FiberTypeUtils.FromString(e.Attribute("FiberType").Value);
            XSource = e;
        }

        /// <summary>
        /// Gets or sets the internal XML element that represents this calibration.
        /// We have this so that when we need to store calibration metadata in the
        /// database, it's not necessary to serialize.
        /// </summary>
        public XElement XSource { get; set; }

        /// <summary>
        /// Updates the XML element that represents this calibration to reflect this
        /// calibration's current metadata.
        /// </summary>
        public void UpdateXSource()
        {
            XSource.Attribute("MicroscopeName").Value = MicroscopeName;
            XSource.Attribute("IsActive").Value = IsActive.ToString(CultureInfo.InvariantCulture);
            XSource.Attribute("SortIndex").Value = SortIndex.ToString(CultureInfo.InvariantCulture);
            XSource.Attribute("FiberType").Value = FiberTypeUtils.GetName(FiberType);
        }

        #endregion // IFCProDBPersistable Members

        #region ICopyable<CalibrationMetadata> Members
        public CalibrationMetadata Clone()
        {
         	throw new NotSupportedException();
        }

        /// <summary>
        /// Copies only the user settings. Modification flags, OriginalName and XSource stay as they
        /// are on this instance.
        /// </summary>
        public void CopyFrom(CalibrationMetadata other)
        {
            MicroscopeName = other.MicroscopeName;
            IsActive = other.IsActive;
            SortIndex = other.SortIndex;
            FiberType = other.FiberType;
            IsFromP5000i = other.IsFromP5000i;
        }
        #endregion // ICopyable<CalibrationMetadata> Members
    }
}
