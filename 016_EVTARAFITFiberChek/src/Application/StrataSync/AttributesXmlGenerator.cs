/*
 * Writes an XML description of a host device to a file and, through separate methods, Module
 * elements for attached OPM devices and microscopes. generate creates the file and writes a CA
 * root holding a SyncClient version element and a Mainframe element made of name/value Attrib
 * children. It then closes the document. Device values come from the device and info objects
 * passed to the constructor and are read only when generate runs. The module methods write at
 * whatever position the given writer is at, so their caller must have the intended parent element
 * open and close it afterwards.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST;
using Microsoft.Practices.Unity;
using System;
using System.Text;
using System.Xml;
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// Values are read from the device at the moment generate is called, so the output reflects the
    /// device state at write time, not at construction.
    /// </summary>
    public class AttributesXmlGenerator
    {
        /// <summary>
        /// Written unchanged as the ver attribute of the SyncClient element.
        /// </summary>
        private String _clientVersion;
        /// <summary>
        /// Only its TenantCode is read, for the tenantCode attribute.
        /// </summary>
        private IStrataSyncInfo _strataSyncInfo;
        /// <summary>
        /// Source of every Mainframe attribute except the fixed ones and tenantCode; each property
        /// is read once during generate.
        /// </summary>
        private IStrataSyncDevice _device;
        /// <summary>
        /// Used only by addModules, to resolve the OPM device manager and the microscope selector;
        /// generate does not touch it.
        /// </summary>
        private IUnityContainer _container;

        /// <summary>
        /// Stores the references without checks; a null device or info object shows up as an
        /// exception inside generate, which that method catches and prints.
        /// </summary>
        public AttributesXmlGenerator(String clientVersion, IStrataSyncInfo strataSyncInfo, IStrataSyncDevice device, IUnityContainer container)
        {
            _clientVersion = clientVersion;
            _strataSyncInfo = strataSyncInfo;
            _device = device;
            _container = container;
        }

        /// <summary>
        /// Creates or overwrites the file at filePath and writes the whole document in one pass.
        /// Nesting follows purely from the order of start and end calls, so every added Attrib
        /// needs its own matching WriteEndElement, or the closing calls below end the wrong
        /// elements.
        /// </summary>
        public void generate(String filePath)
        {
            try
            {
                // The encoding is built with its byte-order-mark flag set, and WriteStartDocument
                // writes the XML declaration for it.
                XmlTextWriter xmlWriter = new XmlTextWriter(filePath, new UTF8Encoding(true));
                xmlWriter.WriteStartDocument();
                // CA is the root and stays open until the second-to-last WriteEndElement.
                xmlWriter.WriteStartElement("CA");
                xmlWriter.WriteStartElement("SyncClient");
                xmlWriter.WriteAttributeString("ver", _clientVersion);
                xmlWriter.WriteEndElement();

                // Each Attrib carries a name and a value attribute; manufacturer and family are
                // fixed strings, and the rest come from the device and info objects.
                xmlWriter.WriteStartElement("Mainframe");
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "manufacturer");
                xmlWriter.WriteAttributeString("value", "EVTARA");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "family");
                xmlWriter.WriteAttributeString("value", "FiberChek");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "model");
                xmlWriter.WriteAttributeString("value", _device.Model);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "tenantCode");
                xmlWriter.WriteAttributeString("value", _strataSyncInfo.TenantCode);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "macAddress");
                xmlWriter.WriteAttributeString("value", _device.MacAddress);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "serialNo");
                xmlWriter.WriteAttributeString("value", _device.SerialNo);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "uniqueId");
                xmlWriter.WriteAttributeString("value", _device.UniqueID);
                xmlWriter.WriteEndElement();

                // UserInfo may be null; in that case, and when the operator ID is blank, techId is
                // still written with an empty value, so this attribute is always present.
                String operatorId = null;
                if (_device.UserInfo != null)
                {
                    operatorId = _device.UserInfo.OperatorID;
                }
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "techId");
                xmlWriter.WriteAttributeString("value", String.IsNullOrWhiteSpace(operatorId) ? "" : operatorId);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "swVersion");
                // A null firmware version is written as the literal NA rather than omitting the
                // attribute.
                xmlWriter.WriteAttributeString("value", _device.FirmwareVersion != null ? _device.FirmwareVersion.ToString() : "NA");
                xmlWriter.WriteEndElement();
                // Unlike swVersion, the hwVersion, mfgDate and calDate attributes are left out
                // entirely when their value is null, empty or whitespace.
                if (!String.IsNullOrWhiteSpace(_device.HardwareVersion))
                {
                    xmlWriter.WriteStartElement("Attrib");
                    xmlWriter.WriteAttributeString("name", "hwVersion");
                    xmlWriter.WriteAttributeString("value", _device.HardwareVersion);
                    xmlWriter.WriteEndElement();
                }
                if (!String.IsNullOrWhiteSpace(_device.ManufacturingDate))
                {
                    xmlWriter.WriteStartElement("Attrib");
                    xmlWriter.WriteAttributeString("name", "mfgDate");
                    // The stored value is treated as a date, and a fixed time with a Z suffix is
                    // appended, so a value shaped yyyy-MM-dd is written as yyyy-MM-ddT11:59:59Z.
                    xmlWriter.WriteAttributeString("value", _device.ManufacturingDate + "T11:59:59Z");
                    xmlWriter.WriteEndElement();
                }
                if (!String.IsNullOrWhiteSpace(_device.CalibrationDate))
                {
                    xmlWriter.WriteStartElement("Attrib");
                    xmlWriter.WriteAttributeString("name", "calDate");
                    xmlWriter.WriteAttributeString("value", _device.CalibrationDate + "T11:59:59Z");
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "fwDeployTime");
                // Written as the device returns it, without the blank check applied to the
                // optional attributes above.
                xmlWriter.WriteAttributeString("value", _device.LatestFirmwareDeployTime);
                xmlWriter.WriteEndElement();

                // Closes Mainframe; the next end call closes the CA root.
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
                // Flush pushes buffered output to the file before Close releases it.
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            catch (System.Exception e)
            {
                // Any failure, such as an unwritable path or a null source object, is printed to
                // the console with its stack trace and not rethrown, so callers cannot tell
                // success from failure by the return.
                Console.WriteLine("{0}: {1}, {2}", e.GetType().Name, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Writes Module elements at the writer's current position, OPM devices first and
        /// microscopes after, so the caller must already have the intended parent element open. The
        /// OPM manager must resolve from the container, while a null microscope selector only skips
        /// the microscope part.
        /// </summary>
        public void addModules(XmlTextWriter xmlWriter)
        {
            // if available, add OPM devices
            OPMDeviceManager opmDeviceManager = _container.Resolve<OPMDeviceManager>();
            // Each entry goes through addOpmDevice, which writes nothing for entries that are not
            // concrete OPMDevice instances.
            foreach (IOPMDevice opmDevice in opmDeviceManager.AvailableOPMs)
            {
                addOpmDevice(xmlWriter, opmDevice);
            }
            // if available, add MPC microscopes
            IMPCSelector mpcSelector = _container.Resolve<IMPCSelector>();
            if (mpcSelector != null)
            {
                foreach (MicroscopeBase microscope in mpcSelector.AvailableMicroscopes)
                {
                    // Only SCFMicroscope instances are written; other MicroscopeBase types in the
                    // list are skipped.
                    if (microscope is SCFMicroscope)
                    {
                        addMicroscope(xmlWriter, (SCFMicroscope)microscope);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one complete Module element for a microscope. Its id attribute equals the unique
        /// ID, followed by the same kind of Attrib list as the mainframe and zero to three SwOption
        /// elements. The element is closed before returning, so the writer ends at the nesting
        /// depth it started at.
        /// </summary>
        public void addMicroscope(XmlTextWriter xmlWriter, SCFMicroscope scfMicroscope)
        {
            // Underscores in the short name become hyphens for the model attribute, so a short
            // name AB_12 is written as AB-12.
            String model = scfMicroscope.ShortName.Replace('_', '-');
            xmlWriter.WriteStartElement("Module");
            xmlWriter.WriteAttributeString("id", scfMicroscope.UniqueID);

            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "manufacturer");
            xmlWriter.WriteAttributeString("value", "EVTARA");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "family");
            xmlWriter.WriteAttributeString("value", "FiberChek");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "model");
            xmlWriter.WriteAttributeString("value", model);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "serialNo");
            xmlWriter.WriteAttributeString("value", scfMicroscope.SerialNumber);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "uniqueId");
            xmlWriter.WriteAttributeString("value", scfMicroscope.UniqueID);
            xmlWriter.WriteEndElement();
            // The hardware version, software version and deploy time of a microscope module are
            // fixed literals here, not read from the microscope.
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "hwVersion");
            xmlWriter.WriteAttributeString("value", "dolphin");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "swVersion");
            xmlWriter.WriteAttributeString("value", "1.5.163.24");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Attrib");
            xmlWriter.WriteAttributeString("name", "fwDeployTime");
            xmlWriter.WriteAttributeString("value", "0");
            xmlWriter.WriteEndElement();

            // Each enabled feature adds an empty SwOption element whose desc attribute names it;
            // with all three flags false the module has no SwOption children.
            if (scfMicroscope.IsPassFailEnabled)
            {
                xmlWriter.WriteStartElement("SwOption");
                xmlWriter.WriteAttributeString("desc", "Pass/Fail Analysis");
                xmlWriter.WriteEndElement();
            }
            if (scfMicroscope.IsFCMobileEnabled)
            {
                xmlWriter.WriteStartElement("SwOption");
                xmlWriter.WriteAttributeString("desc", "FiberChekMobile");
                xmlWriter.WriteEndElement();
            }
            if (scfMicroscope.IsUSBVideoEnabled)
            {
                xmlWriter.WriteStartElement("SwOption");
                xmlWriter.WriteAttributeString("desc", "DigitalVideo");
                xmlWriter.WriteEndElement();
            }

            // Closes the Module element opened at the start of the method.
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a Module element only when the device is a concrete OPMDevice, because the serial
        /// number string, unique ID and current firmware version are read from that class. Any
        /// other IOPMDevice implementation produces no output.
        /// </summary>
        public void addOpmDevice(XmlTextWriter xmlWriter, IOPMDevice opmDevice)
        {
            if (opmDevice is OPMDevice)
            {
                OPMDevice esn = (OPMDevice)opmDevice;
                // The model attribute takes the display name from the interface.
                String model = opmDevice.DisplayName;
                xmlWriter.WriteStartElement("Module");
                xmlWriter.WriteAttributeString("id", esn.UniqueID);

                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "manufacturer");
                xmlWriter.WriteAttributeString("value", "EVTARA");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "family");
                xmlWriter.WriteAttributeString("value", "FiberChek");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "model");
                xmlWriter.WriteAttributeString("value", model);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "serialNo");
                xmlWriter.WriteAttributeString("value", esn.SerialNumberString);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "uniqueId");
                xmlWriter.WriteAttributeString("value", esn.UniqueID);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "hwVersion");
                // hwVersion is always written, with an empty value, and fwDeployTime below is
                // always the fixed string 0.
                xmlWriter.WriteAttributeString("value", "");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "swVersion");
                // As for the mainframe, a null firmware version is written as NA.
                xmlWriter.WriteAttributeString("value", esn.CurrentFirmwareVersion != null ? esn.CurrentFirmwareVersion.ToString() : "NA");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Attrib");
                xmlWriter.WriteAttributeString("name", "fwDeployTime");
                xmlWriter.WriteAttributeString("value", "0");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }
        }
    }
}
