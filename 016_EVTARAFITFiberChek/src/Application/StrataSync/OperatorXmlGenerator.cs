/*
 * Writes a single Config element carrying the operator name and operator ID as attributes to a
 * stream the caller supplies. generate flushes both the XML writer and the stream but closes
 * neither, so the caller keeps ownership of the stream and must close it afterwards.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST;
using Microsoft.Practices.Unity;
using System.IO;
using System.Text;
using System.Xml;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class OperatorXmlGenerator
    {
        private IUserInfo _userInfo;

        public OperatorXmlGenerator(IUserInfo userInfo)
        {
            _userInfo = userInfo;
        }

        public void generate(FileStream fileStream)
        {
            XmlTextWriter xmlWriter = new XmlTextWriter(fileStream, new UTF8Encoding(true));
            xmlWriter.WriteStartDocument();

            xmlWriter.WriteStartElement("Config");
            xmlWriter.WriteAttributeString("Operator", _userInfo.Operator);
            xmlWriter.WriteAttributeString("OperatorID", _userInfo.OperatorID);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
            fileStream.Flush();
        }
    }
}
