using System.Linq;
using System.Text;
using System.Xml.Serialization;
using EVTARA.FIT.FiberChek.Archive;
using System.IO;
using System;
using System.Xml;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Interactive;


namespace EVTARA.FIT.FiberChek.Archive
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class InspectionSummary
    {

        private string companyNameField;

        private string locationField;

        private string operatorField;

        private string operatorIDField;

        private string productTypeField;

        private string userField1Field;

        private string userField2Field;

        private string serialNumberField;

        private string lotNumberField;

        private string ilField;

        private string rlField;

        private string archivingFormatField;

        private string profileNameField;

        private string inspectionResultField;

        private string timeStampField;

        private string acquisitionDeviceField;

        private string microscopeField;

        private string fiberKindField;

        private string sensorField;

        private string failuresSummaryField;

        private InspectionSummaryDetailedInspectionResult[] detailedInspectionResultField;

        private InspectionSummaryRawInspectionResult[] rawInspectionResultField;

        private string versionField;

        private string fiberChek2VersionField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CompanyName
        {
            get
            {
                return this.companyNameField;
            }
            set
            {
                this.companyNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Operator
        {
            get
            {
                return this.operatorField;
            }
            set
            {
                this.operatorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OperatorID
        {
            get
            {
                return this.operatorIDField;
            }
            set
            {
                this.operatorIDField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProductType
        {
            get
            {
                return this.productTypeField;
            }
            set
            {
                this.productTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserField1
        {
            get
            {
                return this.userField1Field;
            }
            set
            {
                this.userField1Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserField2
        {
            get
            {
                return this.userField2Field;
            }
            set
            {
                this.userField2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LotNumber
        {
            get
            {
                return this.lotNumberField;
            }
            set
            {
                this.lotNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IL
        {
            get
            {
                return this.ilField;
            }
            set
            {
                this.ilField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RL
        {
            get
            {
                return this.rlField;
            }
            set
            {
                this.rlField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ArchivingFormat
        {
            get
            {
                return this.archivingFormatField;
            }
            set
            {
                this.archivingFormatField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProfileName
        {
            get
            {
                return this.profileNameField;
            }
            set
            {
                this.profileNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string InspectionResult
        {
            get
            {
                return this.inspectionResultField;
            }
            set
            {
                this.inspectionResultField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TimeStamp
        {
            get
            {
                return this.timeStampField;
            }
            set
            {
                this.timeStampField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AcquisitionDevice
        {
            get
            {
                return this.acquisitionDeviceField;
            }
            set
            {
                this.acquisitionDeviceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Microscope
        {
            get
            {
                return this.microscopeField;
            }
            set
            {
                this.microscopeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiberKind
        {
            get
            {
                return this.fiberKindField;
            }
            set
            {
                this.fiberKindField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Sensor
        {
            get
            {
                return this.sensorField;
            }
            set
            {
                this.sensorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FailuresSummary
        {
            get
            {
                return this.failuresSummaryField;
            }
            set
            {
                this.failuresSummaryField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DetailedInspectionResult", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InspectionSummaryDetailedInspectionResult[] DetailedInspectionResult
        {
            get
            {
                return this.detailedInspectionResultField;
            }
            set
            {
                this.detailedInspectionResultField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("RawInspectionResult", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InspectionSummaryRawInspectionResult[] RawInspectionResult
        {
            get
            {
                return this.rawInspectionResultField;
            }
            set
            {
                this.rawInspectionResultField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FiberChek2Version
        {
            get
            {
                return this.fiberChek2VersionField;
            }
            set
            {
                this.fiberChek2VersionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class InspectionSummaryDetailedInspectionResult
    {

        private string passesField;

        private InspectionZoneXml[] inspectionZonesField;

        private string versionField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Passes
        {
            get
            {
                return this.passesField;
            }
            set
            {
                this.passesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("InspectionZone", typeof(InspectionZoneXml), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InspectionZoneXml[] InspectionZones
        {
            get
            {
                return this.inspectionZonesField;
            }
            set
            {
                this.inspectionZonesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class InspectionZoneXml
    {

        private string passesField;

        private string passesDirtField;

        private string passesChipsField;

        private string passesScratchesField;

        private string passesDefectsField;

        private double innerDiameterUMField;

        private double outerDiameterUMField;

        private double dirtParticleCountField;

        private double dirtParticleAreaUM2Field;

        private double chipParticleCountField;

        private double chipParticleAreaUM2Field;

        private double scratchCountField;

        private double defectParticleCountField;

        private double defectParticleAreaUM2Field;

        private string zoneNameField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Passes
        {
            get
            {
                return this.passesField;
            }
            set
            {
                this.passesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PassesDirt
        {
            get
            {
                return this.passesDirtField;
            }
            set
            {
                this.passesDirtField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PassesChips
        {
            get
            {
                return this.passesChipsField;
            }
            set
            {
                this.passesChipsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PassesScratches
        {
            get
            {
                return this.passesScratchesField;
            }
            set
            {
                this.passesScratchesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PassesDefects
        {
            get
            {
                return this.passesDefectsField;
            }
            set
            {
                this.passesDefectsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double InnerDiameterUM
        {
            get
            {
                return this.innerDiameterUMField;
            }
            set
            {
                this.innerDiameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double OuterDiameterUM
        {
            get
            {
                return this.outerDiameterUMField;
            }
            set
            {
                this.outerDiameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double DirtParticleCount
        {
            get
            {
                return this.dirtParticleCountField;
            }
            set
            {
                this.dirtParticleCountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double DirtParticleAreaUM2
        {
            get
            {
                return this.dirtParticleAreaUM2Field;
            }
            set
            {
                this.dirtParticleAreaUM2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ChipParticleCount
        {
            get
            {
                return this.chipParticleCountField;
            }
            set
            {
                this.chipParticleCountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ChipParticleAreaUM2
        {
            get
            {
                return this.chipParticleAreaUM2Field;
            }
            set
            {
                this.chipParticleAreaUM2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ScratchCount
        {
            get
            {
                return this.scratchCountField;
            }
            set
            {
                this.scratchCountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double DefectParticleCount
        {
            get
            {
                return this.defectParticleCountField;
            }
            set
            {
                this.defectParticleCountField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double DefectParticleAreaUM2
        {
            get
            {
                return this.defectParticleAreaUM2Field;
            }
            set
            {
                this.defectParticleAreaUM2Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ZoneName
        {
            get
            {
                return this.zoneNameField;
            }
            set
            {
                this.zoneNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class InspectionSummaryRawInspectionResult
    {

        private string xGlassPixField;

        private string yGlassPixField;

        private double xHoleUMField;

        private double yHoleUMField;

        private double holeDiameterUMField;

        private string coreSaturationPercentField;

        private string uMPerPixelField;

        private double coreDiameterUMField;

        private double claddingDiameterUMField;

        private string scratchSensitivityField;

        private string claddingDirtSensitivityField;

        private string claddingChipSensitivityField;

        private string ferruleDirtSensitivityField;

        private string acquisitionDeviceField;

        private string microscopeField;

        private string fiberKindField;

        private string magnificationField;

        private string sensorField;

        private string timeStampField;

        private string findScratchesField;

        private string findDarkScratchesField;

        private double maximumScratchesField;

        private Scratch[] scratchesField;

        private Particle[] particlesField;

        private string versionField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Magnification
        {
            get
            {
                return this.magnificationField;
            }
            set
            {
                this.magnificationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string XGlassPix
        {
            get
            {
                return this.xGlassPixField;
            }
            set
            {
                this.xGlassPixField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string YGlassPix
        {
            get
            {
                return this.yGlassPixField;
            }
            set
            {
                this.yGlassPixField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double XHoleUM
        {
            get
            {
                return this.xHoleUMField;
            }
            set
            {
                this.xHoleUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double YHoleUM
        {
            get
            {
                return this.yHoleUMField;
            }
            set
            {
                this.yHoleUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double HoleDiameterUM
        {
            get
            {
                return this.holeDiameterUMField;
            }
            set
            {
                this.holeDiameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CoreSaturationPercent
        {
            get
            {
                return this.coreSaturationPercentField;
            }
            set
            {
                this.coreSaturationPercentField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UMPerPixel
        {
            get
            {
                return this.uMPerPixelField;
            }
            set
            {
                this.uMPerPixelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double CoreDiameterUM
        {
            get
            {
                return this.coreDiameterUMField;
            }
            set
            {
                this.coreDiameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double CladdingDiameterUM
        {
            get
            {
                return this.claddingDiameterUMField;
            }
            set
            {
                this.claddingDiameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ScratchSensitivity
        {
            get
            {
                return this.scratchSensitivityField;
            }
            set
            {
                this.scratchSensitivityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CladdingDirtSensitivity
        {
            get
            {
                return this.claddingDirtSensitivityField;
            }
            set
            {
                this.claddingDirtSensitivityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CladdingChipSensitivity
        {
            get
            {
                return this.claddingChipSensitivityField;
            }
            set
            {
                this.claddingChipSensitivityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FerruleDirtSensitivity
        {
            get
            {
                return this.ferruleDirtSensitivityField;
            }
            set
            {
                this.ferruleDirtSensitivityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AcquisitionDevice
        {
            get
            {
                return this.acquisitionDeviceField;
            }
            set
            {
                this.acquisitionDeviceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Microscope
        {
            get
            {
                return this.microscopeField;
            }
            set
            {
                this.microscopeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiberKind
        {
            get
            {
                return this.fiberKindField;
            }
            set
            {
                this.fiberKindField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Sensor
        {
            get
            {
                return this.sensorField;
            }
            set
            {
                this.sensorField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TimeStamp
        {
            get
            {
                return this.timeStampField;
            }
            set
            {
                this.timeStampField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FindScratches
        {
            get
            {
                return this.findScratchesField;
            }
            set
            {
                this.findScratchesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FindDarkScratches
        {
            get
            {
                return this.findDarkScratchesField;
            }
            set
            {
                this.findDarkScratchesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MaximumScratches
        {
            get
            {
                return this.maximumScratchesField;
            }
            set
            {
                this.maximumScratchesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Scratch", typeof(Scratch), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public Scratch[] Scratches
        {
            get
            {
                return this.scratchesField;
            }
            set
            {
                this.scratchesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Particle", typeof(Particle), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public Particle[] Particles
        {
            get
            {
                return this.particlesField;
            }
            set
            {
                this.particlesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Scratch
    {

        private double minRadiusUMField;

        private double maxRadiusUMField;

        private double x1UMField;

        private double y1UMField;

        private double x2UMField;

        private double y2UMField;

        private double lengthUMField;

        private double widthUMField;

        private double qualityField;

        private string intersectsCoreField;

        private string passesField;

        private string zonesField;

        private string versionField;

        private string polarityField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MinRadiusUM
        {
            get
            {
                return this.minRadiusUMField;
            }
            set
            {
                this.minRadiusUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MaxRadiusUM
        {
            get
            {
                return this.maxRadiusUMField;
            }
            set
            {
                this.maxRadiusUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double X1UM
        {
            get
            {
                return this.x1UMField;
            }
            set
            {
                this.x1UMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Y1UM
        {
            get
            {
                return this.y1UMField;
            }
            set
            {
                this.y1UMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double X2UM
        {
            get
            {
                return this.x2UMField;
            }
            set
            {
                this.x2UMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Y2UM
        {
            get
            {
                return this.y2UMField;
            }
            set
            {
                this.y2UMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double LengthUM
        {
            get
            {
                return this.lengthUMField;
            }
            set
            {
                this.lengthUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double WidthUM
        {
            get
            {
                return this.widthUMField;
            }
            set
            {
                this.widthUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Quality
        {
            get
            {
                return this.qualityField;
            }
            set
            {
                this.qualityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string IntersectsCore
        {
            get
            {
                return this.intersectsCoreField;
            }
            set
            {
                this.intersectsCoreField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Passes
        {
            get
            {
                return this.passesField;
            }
            set
            {
                this.passesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Zones
        {
            get
            {
                return this.zonesField;
            }
            set
            {
                this.zonesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Polarity
        {
            get
            {
                return this.polarityField;
            }
            set
            {
                this.polarityField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Particle
    {

        private double minRadiusUMField;

        private double maxRadiusUMField;

        private double minRadiusHoleUMField;

        private double maxRadiusHoleUMField;

        private string labelField;

        private double diameterUMField;

        private double areaUM2Field;

        private double xCentroidUMField;

        private double yCentroidUMField;

        private double contrastField;

        private string passesField;

        private string kindField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MinRadiusUM
        {
            get
            {
                return this.minRadiusUMField;
            }
            set
            {
                this.minRadiusUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MaxRadiusUM
        {
            get
            {
                return this.maxRadiusUMField;
            }
            set
            {
                this.maxRadiusUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MinRadiusHoleUM
        {
            get
            {
                return this.minRadiusHoleUMField;
            }
            set
            {
                this.minRadiusHoleUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double MaxRadiusHoleUM
        {
            get
            {
                return this.maxRadiusHoleUMField;
            }
            set
            {
                this.maxRadiusHoleUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double DiameterUM
        {
            get
            {
                return this.diameterUMField;
            }
            set
            {
                this.diameterUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double AreaUM2
        {
            get
            {
                return this.areaUM2Field;
            }
            set
            {
                this.areaUM2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double XCentroidUM
        {
            get
            {
                return this.xCentroidUMField;
            }
            set
            {
                this.xCentroidUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double YCentroidUM
        {
            get
            {
                return this.yCentroidUMField;
            }
            set
            {
                this.yCentroidUMField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double Contrast
        {
            get
            {
                return this.contrastField;
            }
            set
            {
                this.contrastField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Passes
        {
            get
            {
                return this.passesField;
            }
            set
            {
                this.passesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Kind
        {
            get
            {
                return this.kindField;
            }
            set
            {
                this.kindField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class NewDataSet
    {

        private InspectionSummary[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("InspectionSummary")]
        public InspectionSummary[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }
}


namespace EVTARA.FIT.FiberChek.Archive
{
    /// <summary>
    /// This class provides methods to parse the exported reports
    /// </summary>
    public class InspectionReportParser
    {
        public string extractJson(string filePath)
        {
            string JSONString = null;
            try
            {
                string ext = Path.GetExtension(filePath).ToLowerInvariant();

                if (ext == ".html")
                {
                    StreamReader reader = new StreamReader(filePath);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Contains("<script type=\"application/json\" id=\"JSONData\">"))
                        {
                            if (line.IndexOf('{') == -1 || line.LastIndexOf('}') == -1)
                                break;
                            JSONString = line.Trim().Substring(line.IndexOf('{'), line.LastIndexOf('}') - line.IndexOf('{') + 1);
                            break;
                        }
                    }
                    reader.Close();
                }
                else if (ext == ".pdf")
                {
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        PdfLoadedDocument document = new PdfLoadedDocument(fs);
                        PdfAttachment attachment;
                        //Cannot use document.Attachments.Contains("JSONonly.json"), it does not work.
                        if (document.Attachments != null)
                        {
                            attachment = (from att in document.Attachments.Cast<PdfAttachment>()
                                          where att.FileName == "JSONData"
                                          select att).FirstOrDefault();
                            if (attachment != null)
                            {
                                PdfEmbeddedFileSpecification eFileSpeci = (PdfEmbeddedFileSpecification)attachment;
                                JSONString = Encoding.UTF8.GetString(eFileSpeci.Data);
                            }
                        }
                    }
                    
                }
                
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("InspectionReportParser.extractJson", ex);
            }

            return JSONString;
        }

        public IPropertyMap parse(string filePath)
        {
            IPropertyMap pairs = new PropertyMap();

            try
            {
                InspectionReportParser parser = new InspectionReportParser();
                string JSONString = parser.extractJson(filePath);
                if (JSONString != null)
                    SSTUtils.ReadJSONString(JSONString, pairs);
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("InspectionReportParser.parse", ex);
            }
            return pairs;
        }
    }
}
