/*
 * Looks up camera sensitivity settings in the Sensitivity.xml table in the install directory,
 * which is loaded once and cached in a static field. Each lookup runs several XPath queries over
 * TableEntry elements, from broad to narrow criteria. It applies the child values of every match
 * in turn to one SensitivityInfo, so a value from a narrower match overwrites one from a broader
 * match. GetSensitivity reads all settings; GetSensitivityForAutoFocus reads only live exposure
 * and gain under fixed USB2 and AutoFocus criteria. Both log the result through OutputParams.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using log4net;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public static class SensitivityUtils
    {
        /// <summary>
        /// Parameters are inserted into the XPath text as they are, so each must equal the
        /// attribute value exactly. A null microscope name skips the family query and becomes an
        /// empty string in the others.
        /// </summary>
        public static SensitivityInfo GetSensitivity(string aquisitionDevice, string sensor, string microscopeTypeName,
            string fiberType, string magnification)
        {
            sensitivityDoc = GetSensitivityDoc();

            // Sets the defaults for fields that no matching entry supplies: all zero except
            // NumberToAdd, which is 1.
            SensitivityInfo sensitivity = new SensitivityInfo(0.00, 0.00, 0.00, 0.00, 0.00, 1);

            // Note that the order in which we make those selections is important ... 
            // Beware !

            IList<XmlNodeList> nodes = new List<XmlNodeList>();
            // The family query comes first, so any entry for the exact microscope, applied after
            // it, overrides it. StartsWith is case-sensitive, so a name like fvi skips this query.
            // The Microscope value FV.* is compared as plain text, since XPath equality does no
            // pattern matching.
            if (microscopeTypeName != null && microscopeTypeName.StartsWith("FV"))
            {
                nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                    @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='FV.*'" +
                    @"and @FiberKind='{1}']",
                    aquisitionDevice, fiberType)));
            }
            // Matches the exact microscope and fiber kind, including entries with or without
            // Magnification and Sensor attributes.
            nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}']",
                aquisitionDevice, microscopeTypeName, fiberType)));

            // Adds magnification here, and the next query adds sensor; each narrower list is
            // applied later and so wins. Example: if the broad entry gives Gain 1.0 and the entry
            // with Magnification and Sensor gives Gain 2.5, the result has Gain 2.5.
            nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='{3}']",
                aquisitionDevice, microscopeTypeName, fiberType, magnification)));
            nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='{3}' and @Sensor='{4}']",
                aquisitionDevice, microscopeTypeName, fiberType, magnification, sensor)));

            foreach (XmlNodeList node in nodes)
            {
                if (node.Count > 0)
                {
                    foreach (XmlNode node2 in node)
                    {
                        // Only known child element names are read; others are ignored. FirstChild
                        // is the element's text node, so an empty element leaves it null and the
                        // read throws NullReferenceException, while non-numeric text throws
                        // FormatException.
                        foreach (XmlNode node3 in node2.ChildNodes)
                        {
                            switch (node3.Name)
                            {
                                case "Brightness":
                                    // The invariant culture means a dot decimal, so 1.5 reads as
                                    // 1.5 whatever the machine's locale.
                                    sensitivity.Brightness = Convert.ToDouble(node3.FirstChild.Value,
                                        CultureInfo.InvariantCulture);
                                    break;
                                case "Contrast":
                                    sensitivity.Contrast = Convert.ToDouble(node3.FirstChild.Value,
                                        CultureInfo.InvariantCulture);
                                    break;
                                case "Exposure":
                                    // An Exposure element without a Display attribute, or with a
                                    // value other than Still or Live, changes nothing.
                                    if (node3.Attributes["Display"] != null)
                                    {
                                        if (node3.Attributes["Display"].Value == "Still")
                                        {
                                            sensitivity.StillExposure = Convert.ToDouble(node3.FirstChild.Value,
                                                CultureInfo.InvariantCulture);
                                        }
                                        if (node3.Attributes["Display"].Value == "Live")
                                        {
                                            sensitivity.LiveExposure = Convert.ToDouble(node3.FirstChild.Value,
                                                CultureInfo.InvariantCulture);
                                        }
                                    }
                                    break;
                                case "NumberToAdd":
                                    sensitivity.NumberToAdd = Convert.ToInt32(node3.FirstChild.Value,
                                        CultureInfo.InvariantCulture);
                                    break;
                                case "Gain":
                                    sensitivity.Gain = Convert.ToDouble(node3.FirstChild.Value,
                                        CultureInfo.InvariantCulture);
                                    break;
                            }
                        }
                    }
                }
            }

            // Logs even when nothing matched, in which case it shows the defaults.
            OutputParams(sensitivity, aquisitionDevice, sensor, microscopeTypeName, fiberType, magnification);

            return sensitivity;
        }

        /// <summary>
        /// AutoFocus is under the same category as (USB2, microscopeType, fiberType, sensor).
        /// No need for (AcqDevice, microscopeType, fiberType, sensor, magnification).
        /// </summary>
        /// <param name="microscopeTypeName"></param>
        /// <param name="fiberTypeName"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        public static SensitivityInfo GetSensitivityForAutoFocus(string microscopeTypeName, string fiberTypeName,
            string sensor)
        {
            sensitivityDoc = GetSensitivityDoc();

            SensitivityInfo sensitivity = new SensitivityInfo(0.00, 0.00, 0.00, 0.00, 0.00, 1);
            IList<XmlNodeList> nodes = new List<XmlNodeList>();
            int counter = 0;

            // The first two characters of the name form the family query, for example FV400XLi
            // gives FV and FBPi gives FB. A name shorter than two characters throws
            // ArgumentOutOfRangeException, and a null name throws NullReferenceException.
            XmlNodeList nodeList =
                sensitivityDoc.SelectNodes(string.Format(
                    @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']",
                    "USB2", microscopeTypeName.Substring(0, 2), fiberTypeName, sensor));
            // The counter sums the matches from both queries and decides whether the Simplex
            // fallback runs.
            counter += nodeList.Count;
            nodes.Add(nodeList);

            nodeList =
                sensitivityDoc.SelectNodes(string.Format(
                    @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']",
                    "USB2", microscopeTypeName, fiberTypeName, sensor));
            counter += nodeList.Count;
            nodes.Add(nodeList);


            // When neither query matched the given fiber kind, the same two queries are repeated
            // with the Simplex fiber kind name. The family query still comes first and the exact
            // name second, so an exact match still wins.
            if (counter == 0)
            {
                nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                    @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']",
                    "USB2", microscopeTypeName.Substring(0, 2),
                    FiberType.Simplex.GetName(), sensor)));

                nodes.Add(sensitivityDoc.SelectNodes(string.Format(
                    @"/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']",
                    "USB2", microscopeTypeName,
                    FiberType.Simplex.GetName(), sensor)));
            }

            foreach (XmlNodeList node in nodes)
            {
                foreach (XmlNode node2 in node)
                {
                    foreach (XmlNode node3 in node2.ChildNodes)
                    {
                        switch (node3.Name)
                        {
                            // Only live exposure and gain are read; still exposure, brightness,
                            // contrast and NumberToAdd keep their defaults.
                            case "Exposure":
                                if ((node3.Attributes["Display"] != null) && (node3.Attributes["Display"].Value == "Live"))
                                {
                                    sensitivity.LiveExposure = Convert.ToDouble(node3.FirstChild.Value,
                                        CultureInfo.InvariantCulture);
                                }
                                break;
                            case "Gain":
                                sensitivity.Gain = Convert.ToDouble(node3.FirstChild.Value,
                                    CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                }
            }

            // Magnification is logged as empty, since these queries fix it to AutoFocus.
            OutputParams(sensitivity, "USB2", sensor, microscopeTypeName, fiberTypeName, string.Empty);

            return sensitivity;
        }

        /// <summary>
        /// Loads the file on first use only; later calls return the cached document, so edits to
        /// the file are not seen while the process runs. If Load throws, the field stays null and
        /// the next call tries again.
        /// </summary>
        private static XmlDocument GetSensitivityDoc()
        {
            // Create an XML document object
            if (sensitivityDoc == null)
            {
                XmlDocument doc = new XmlDocument();
                // Load the Sensitivity.xml file into the XML document object
                doc.Load(Path.Combine(FCProCore.App.InstallDirectory, "Sensitivity.xml"));
                sensitivityDoc = doc;
            }
            return sensitivityDoc;
        }


        public static void OutputParams(SensitivityInfo sensitivity, string aquisitionDevice, string sensor,
            string microscopeTypeName, string fiberType, string magnification)
        {
            // A null SensitivityInfo logs nothing.
            if (sensitivity != null)
            {
                Logger.Debug("=============Camera Sensitivity Parameters===========");
                Logger.Debug(string.Format("Criteria - AcquisitionDevice:[{0}] Sensor:[{1}] Microscope:[{2}] Fiber Type:[{3}] Magnification:[{4}]",
                    aquisitionDevice, sensor, microscopeTypeName, fiberType, magnification));
                Logger.Debug(string.Format("Brightness = {0}", sensitivity.Brightness));
                Logger.Debug(string.Format("Contrast = {0}", sensitivity.Contrast));
                Logger.Debug(string.Format("Gain = {0}", sensitivity.Gain));
                Logger.Debug(string.Format("LiveExposure = {0}", sensitivity.LiveExposure));
                Logger.Debug(string.Format("NumberToAdd = {0}", sensitivity.NumberToAdd));
                Logger.Debug(string.Format("StillExposure = {0}", sensitivity.StillExposure));
                Logger.Debug("=====================================================");
            }
        }

        /// <summary>
        /// Holds the document shared by every lookup, set by GetSensitivityDoc.
        /// </summary>
        private static XmlDocument sensitivityDoc;

        private static ILog Logger = LogManager.GetLogger("SensitivityUtils");
    }
}
