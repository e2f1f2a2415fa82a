/*
 * Converts between a DataTable and line-based CSV text that may begin with a block of #-prefixed
 * lines holding an XML header. Reading parses that header into the table's ExtendedProperties and
 * takes the field separator from it. It then uses the next line as column names and each later
 * line as a row, splitting rows with quote handling. Writing emits the stored header back as #
 * lines, then the column names and the quoted rows. CreateDefaultHeaderXml builds a header whose
 * FieldSeparator follows the same culture rule the writer falls back on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Reports {
    /// <summary>
    /// Helper class that can save and retrieve FCPro exports as CSV files.
    /// 
    /// It adds the following capabilities to standard CSV:
    /// Any line starting with # will be treated as a header line.  (This has to do with
    /// the fact that the FIP file format required such).  Inside these header lines is XML.
    /// 
    /// Lines starting with # are considered to be header lines, not data lines.
    /// 
    /// Header lines are consider to be of the same XML document.  The contents of
    /// header lines in order must be a valid XML document (that is, the # are to be removed
    /// on a line that starts with #.
    /// 
    /// The root element of the XML document is "FCProRecords"
    /// 
    /// Under the root element should be ID-like elements such as:
    ///     SoftwareVersion
    ///     RecordDataType  -- (such as FipRecords)
    ///     
    /// </summary>
    public class FCProRecords {
        public const string HeaderXmlRootName = "FCProRecords";
        /// <summary>
        /// Order matters: index 2 is FieldSeparator, which both conversion methods look up by
        /// position.
        /// </summary>
        public static readonly string[] HeaderXmlElementNames = {
                                                                    "SoftwareVersion",
                                                                    "RecordDataType",
                                                                    "FieldSeparator",
                                                                    "JsonData",
                                                                    "Culture"
                                                                };

        public static DataTable CSVToDataTable(String[] csvFileLines) {
            int lineIndex = 0;
            List<string> lines = new List<string>();

            
            // The header block ends at the first line that, ignoring leading whitespace, does not
            // start with #; lineIndex then points at the column-name line.
            while (lineIndex < csvFileLines.Length)
            {
                String line = csvFileLines[lineIndex].TrimStart();

                if (!line.StartsWith("#"))
                {
                    break;
                }

                // TrimStart removes every leading # but keeps what follows, so "# <Culture>"
                // becomes " <Culture>".
                lines.Add(line.TrimStart('#'));
                lineIndex++;
            }

            String joinedLines = String.Join("\n", lines.ToArray());
            XDocument headerXml = null;
            // A malformed header is printed to the console and otherwise ignored, leaving the
            // table without header properties.
            try {
                if (joinedLines.Length > 0) {
                    headerXml = XDocument.Parse(joinedLines,System.Xml.Linq.LoadOptions.None);
                }
            } catch (Exception ex) {
                Console.WriteLine(ex); // we intentionally eat the exception
            }
            var theTable = new DataTable();
            if (headerXml != null) {
                // Each child of the root becomes a property keyed by its local name, with its text
                // as value, and the whole document is kept under HeaderXml for writing back;
                // adding a duplicate key to ExtendedProperties throws.
                foreach (XElement element in headerXml.Root.Elements()) {
                    theTable.ExtendedProperties.Add(element.Name.LocalName, element.Value);
                }
                theTable.ExtendedProperties.Add("HeaderXml", headerXml);
            }
            // A comma is used unless the header gives a non-blank FieldSeparator; each character
            // of that string then separates fields on its own.
            string fieldSeparatorString = ",";
            if (theTable.ExtendedProperties.ContainsKey(HeaderXmlElementNames[2])) // fieldSeparator
            {
                string t = theTable.ExtendedProperties[HeaderXmlElementNames[2]] as string;
                if (t != null && t.Trim().Length > 0) {
                    fieldSeparatorString = t;
                }
            }
            char[] fieldSeparator = fieldSeparatorString.ToCharArray();

            if (lineIndex < csvFileLines.Length) {
                // Column names are split without quote handling and trimmed, unlike the data rows.
                String[] columns = csvFileLines[lineIndex++].Split(fieldSeparator);

                foreach (String col in columns) {
                    theTable.Columns.Add(col.Trim());
                }

                while (lineIndex < csvFileLines.Length) {
                    // A row with more fields than there are columns makes Rows.Add throw; fewer
                    // fields leave the remaining columns at their defaults.
                    theTable.Rows.Add(SplitFields(csvFileLines[lineIndex++], fieldSeparator));
                }
            }
            return theTable;
        }

        public static IEnumerable<String> DataTableToCSVFile(DataTable table, bool excludeHeaders) {
            var returnValue = new List<String>();
            if (!excludeHeaders) {

                // Header information.
                string headerXmlDoc = null;
                // HeaderXml may hold either header text or the XDocument that CSVToDataTable
                // stored; a document is turned into text with ToString, which leaves out the XML
                // declaration.
                if (table.ExtendedProperties.ContainsKey("HeaderXml")) {
                    headerXmlDoc = table.ExtendedProperties["HeaderXml"] as string;
                    if (headerXmlDoc == null) {
                        var headerDoc = table.ExtendedProperties["HeaderXml"] as XDocument;
                        if (headerDoc != null) {
                            var xmlSettings = new XmlWriterSettings();
                            xmlSettings.Indent = true;
                            xmlSettings.CloseOutput = true;
                            xmlSettings.IndentChars = "    ";
                            xmlSettings.Encoding = Encoding.Unicode;
                            XmlWriter writer = XmlWriter.Create(new StringBuilder(), xmlSettings);
                            headerDoc.Save(writer);
                            writer.Close();
                            headerXmlDoc = headerDoc.ToString();
                        }
                    }
                }
                if (headerXmlDoc != null && headerXmlDoc.Trim().Length > 0) {
                    // Splitting on any line-break form and dropping empty pieces gives one # line
                    // per XML line, which CSVToDataTable reads back as the header block.
                    foreach (var hline in headerXmlDoc.Split(new[] { "\n\r", "\n", "\r" },
                                                             StringSplitOptions.RemoveEmptyEntries)) {
                        returnValue.Add("# " + hline);
                    }
                }
            }

            // Data field separator.
            string fieldSeparator = null;
            if (table.ExtendedProperties.ContainsKey(HeaderXmlElementNames[2])) {
                string t = table.ExtendedProperties[HeaderXmlElementNames[2]] as string;
                if (t != null && t.Trim().Length > 0) {
                    fieldSeparator = t;
                }
            }
            // Without a header separator the culture decides: a . decimal separator gives a comma
            // and any other gives ;, so a value like 3,5 in a comma-decimal culture is not split.
            if (fieldSeparator == null) {
                if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ".") {
                    fieldSeparator = ",";
                }
                else {
                    fieldSeparator = ";";
                }
            }

            // Column header names for data area.
            if (!excludeHeaders) {
                // Column names are joined as they are, without QuoteField.
                string colHeader = string.Join(fieldSeparator,
                                               (from c in table.Columns.Cast<DataColumn>() select c.ColumnName).ToArray());
                returnValue.Add(colHeader);
            }

            // Data area.
            foreach (DataRow t in table.Rows) {
                // DBNull values become empty strings through ToString before quoting.
                returnValue.Add(string.Join(fieldSeparator, t.ItemArray.Select(o => QuoteField(o.ToString(), fieldSeparator)).ToArray()));
            }
            return returnValue;
        }


        public static XDocument CreateDefaultHeaderXml(String jsonData) {
            return CreateDefaultHeaderXml(jsonData, FCProEnvironment.AppVersion);
        }

        /// <summary>
        /// Builds the root with one child per HeaderXmlElementNames entry, in order; RecordDataType
        /// has no case, so it is written empty.
        /// </summary>
        public static XDocument CreateDefaultHeaderXml(String jsonData, Version softwareVersion) {
            var returnValue = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            var root = new XElement(HeaderXmlRootName);

            foreach (String elementName in HeaderXmlElementNames) {
                var element = new XElement(elementName);
                switch (elementName) {
                    case "SoftwareVersion":
                        element.Value = softwareVersion.ToString();
                        break;
                    case "FieldSeparator":
                        element.Value = GetCurrentFieldSepartor();
                        break;
                    case "JsonData":
                        element.Value = jsonData;
                        break;
                    case "Culture":
                        element.Value = CultureInfo.CurrentCulture.Name;
                        break;
                }
                root.Add(element);
            }
            returnValue.Add(root);
            return returnValue;
        }

        public static string GetCurrentFieldSepartor() {
            if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ".") {
                return ",";
            }
            else {
                return ";";
            }
        }

        /// <summary>
        /// A value is wrapped in quotes, with inner quotes doubled, only if it contains a separator
        /// character or already starts with a quote; a,b"c becomes "a,b""c".
        /// </summary>
        private static string QuoteField(string value, string separator) {
            if (value.IndexOfAny(separator.ToCharArray()) < 0 && !value.StartsWith("\"")) {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Reverses QuoteField: a quote that opens an empty field starts quoted text, where a
        /// doubled quote stands for one quote and a single quote ends it, and separators outside
        /// quotes end a field. For x,"y,""z""",w the fields are x, y,"z" and w.
        /// </summary>
        private static string[] SplitFields(string line, char[] separators) {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++) {
                char c = line[i];
                if (inQuotes) {
                    if (c == '"') {
                        if (i + 1 < line.Length && line[i + 1] == '"') {
                            field.Append('"');
                            i++;
                        }
                        else {
                            inQuotes = false;
                        }
                    }
                    else {
                        field.Append(c);
                    }
                }
                else if (c == '"' && field.Length == 0 && !quoted) {
                    inQuotes = true;
                    quoted = true;
                }
                else if (Array.IndexOf(separators, c) >= 0) {
                    fields.Add(field.ToString());
                    field.Length = 0;
                    quoted = false;
                }
                else {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
