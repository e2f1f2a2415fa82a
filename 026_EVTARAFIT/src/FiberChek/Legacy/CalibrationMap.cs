/*
 * Root of a legacy XML calibration map. The microscope and the active calibration name are
 * attributes, Version is written as a child element because it has no XmlAttribute, and each
 * Calibration entry is a repeated element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Legacy
{
    [Serializable()]
    public class CalibrationMap
    {
        private string m_Version;
        private string m_Microscope;
        private string m_ActiveCalibration;

        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        [XmlAttribute]
        public string Microscope
        {
            get { return m_Microscope; }
            set { m_Microscope = value; }
        }

        [XmlAttribute]
        public string ActiveCalibration
        {
            get { return m_ActiveCalibration; }
            set { m_ActiveCalibration = value; }
        }

        /// <summary>
        /// The getter returns a fresh array, so edits to it do not reach the list. The setter
        /// appends instead of replacing, so setting the property twice accumulates entries.
        /// </summary>
        [XmlElement("Calibration")]
        public Calibration[] Calibrations
        {
            get { return m_Calibrations.ToArray(); }
            set { m_Calibrations.AddRange(value); }
        }

        [XmlAttribute]
        private List<Calibration> m_Calibrations = new List<Calibration>();
    }
}
