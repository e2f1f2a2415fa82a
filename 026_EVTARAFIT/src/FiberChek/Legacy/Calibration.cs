/*
 * XML-serializable record of one calibration entry. Every value is held as the raw string from the
 * file, so parsing numbers such as diameters or exposures is left to callers. All properties map
 * to XML attributes except Vaue, which carries the element's text content.
 */
using System;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Legacy
{
    /// <summary>
    /// [Serializable] concerns runtime serialization. XmlSerializer works from the public
    /// read/write properties and their Xml attributes.
    /// </summary>
    [Serializable()]
    public class Calibration
    {
        /// <summary>
        /// Each property is a plain pass-through to one of these fields, except that two properties
        /// share m_LowMagExposureStill.
        /// </summary>
        private string m_Name;
        private string m_FiberKind;
        private string m_CladdingDiameterUM;
        private string m_CoreDiameterUM;
        private string m_Index;
        private string m_Available;
        private string m_Manual;
        private string m_HighMagExposureLive;
        private string m_HighMagExposureStill;
        private string m_LowMagExposureLive;
        private string m_LowMagExposureStill;
        /// <summary>
        /// Backs Vaue, the element's inner text, not an attribute.
        /// </summary>
        private string m_Value;
        [XmlAttribute]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        [XmlAttribute]
        public string FiberKind
        {
            get { return m_FiberKind; }
            set { m_FiberKind = value; }
        }
        [XmlAttribute]
        public string CladdingDiameterUM
        {
            get { return m_CladdingDiameterUM; }
            set { m_CladdingDiameterUM = value; }
        }
        [XmlAttribute]
        public string CoreDiameterUM
        {
            get { return m_CoreDiameterUM; }
            set { m_CoreDiameterUM = value; }
        }
        [XmlAttribute]
        public string Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
        [XmlAttribute]
        public string Available
        {
            get { return m_Available; }
            set { m_Available = value; }
        }
        [XmlAttribute]
        public string Manual
        {
            get { return m_Manual; }
            set { m_Manual = value; }
        }
        [XmlAttribute]
        public string HighMagExposureLive
        {
            get { return m_HighMagExposureLive; }
            set { m_HighMagExposureLive = value; }
        }
        [XmlAttribute]
        public string HighMagExposureStill
        {
            get { return m_HighMagExposureStill; }
            set { m_HighMagExposureStill = value; }
        }
        [XmlAttribute]
        public string LowMagExposureLive
        {
            get { return m_LowMagExposureLive; }
            set { m_LowMagExposureLive = value; }
        }
        /// <summary>
        /// Backed by the same field as LowMagExposureStill, so reading either attribute sets the
        /// same value. If both appear in the XML, the one the serializer applies last wins. On
        /// writing, both attributes carry the same value.
        /// </summary>
        [XmlAttribute]
        public string LowMagExposureStill1
        {
            get { return m_LowMagExposureStill; }
            set { m_LowMagExposureStill = value; }
        }
        [XmlAttribute]
        public string LowMagExposureStill
        {
            get { return m_LowMagExposureStill; }
            set { m_LowMagExposureStill = value; }
        }
        /// <summary>
        /// XmlText maps this property to the text between the Calibration element's tags.
        /// </summary>
        [XmlText]
        public string Vaue
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }
}
