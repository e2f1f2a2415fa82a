/*
 * Holds the overall and per-zone pass/fail outcome of an evaluation and converts it between
 * several forms. It can be built from native zone results, parsed from an inspection XML document,
 * written back as that XML with a failure summary, or stored through standard .NET serialization
 * or the FAST binary writer. Both the native constructor and the XML writer pair lists by index,
 * so the paired lists must line up. Each binary layout must be read in exactly the order it is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport;
using System.Runtime.Serialization;
using System.Globalization;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Evaluation
{
  #region EvaluationResult class 

  [Serializable]
  public class EvaluationResult : ISerializable, IFASTSerializable
  {
    /// <summary>
    /// The instance's version is written by GetObjectData, and the serialization constructor
    /// rejects any stream whose version is newer than this.
    /// </summary>
    public static readonly Version CurVersion = new Version("1.0");
    private Version version = CurVersion;

    // Evaluation Result 
    public EvaluationResult ()
    {
      // Every flag starts as true, so a source that omits a flag reads as passing, and a result
      // with no zones passes.
      PassesAll = true;
      PassesCoreSaturation = true;
      PassesEpoxyRingGap = true;
      this.Zones = new List<ZoneEvaluationResult>();
    }

    // Evaluation Result 
    public bool PassesAll { get; set; }

    public bool PassesCoreSaturation { get; set; }

    public bool PassesEpoxyRingGap { get; set; }

    public IList<ZoneEvaluationResult> Zones { get; private set; }

    // Constructor for P/Invoke results
    internal EvaluationResult(Zone[] zones, ZoneResult[] zoneResults) : this()
    {
      // Each Zone is matched to the ZoneResult at the same index, so lists of different lengths
      // could not be paired.
      if (zones.Length != zoneResults.Length)
      {
        throw new Exception("Zone Count and ZoneResult Counts differ");
      }
      PassesAll = true;
      for (int i = 0; i < zones.Length; i++)
      {
        Zones.Add(new ZoneEvaluationResult(zones[i], zoneResults[i]));
        // PassesAll can only change from true to false here. For example, zones that pass, fail
        // and pass leave it false. The core-saturation and epoxy flags keep their defaults of
        // true.
        if(!Zones[i].PassesAll)
         PassesAll = Zones[i].PassesAll;
      }
    }

    // Parse the FC2 Inspection XML Document
    public EvaluationResult(XmlDocument document) : this()
    {
      // "Passes", the epoxy-ring and core-saturation flags and "InspectionZones" are read back.
      // A flag missing from the document keeps its constructor default of true.
      foreach (XmlNode node in document.SelectSingleNode("/InspectionSummary/DetailedInspectionResult").ChildNodes)
      {
        switch (node.Name)
        {
          case "Passes":
            // bool.Parse accepts the "True"/"False" text that SerializeAsFC2XML writes, ignoring
            // case. Any other text throws a FormatException.
            PassesAll = bool.Parse(node.InnerText);
            break;

          case "PassesEpoxyRingGap":
            PassesEpoxyRingGap = bool.Parse(node.InnerText);
            break;

          case "PassesCoreSaturation":
            PassesCoreSaturation = bool.Parse(node.InnerText);
            break;

          case "InspectionZones":
            // Each child element becomes one zone, added in document order.
            foreach (XmlNode child in node.ChildNodes)
            {
              Zones.Add(new ZoneEvaluationResult(child));
            }
            break;
        }
      }
    }

    #region Summary Stuff

    private string GetFailureSummary(InspectionProfile profile)
    {
      StringBuilder sb = new StringBuilder();
      if (!PassesCoreSaturation)
      {
        sb.Append("Core Saturation, ");
      }
      if (!PassesEpoxyRingGap)
      {
        sb.Append("Epoxy Ring, ");
      }

      for (int i = 0; i < Zones.Count; i++)
      {
        ZoneEvaluationResult result = Zones[i];
        if (!result.PassesDirt)
        {
          sb.AppendFormat("{0}: Dirt, ", result.Name);
        }
        if (!result.PassesChips)
        {
          sb.AppendFormat("{0}: Chips, ", result.Name);
        }
        if (!result.PassesScratches)
        {
          sb.AppendFormat("{0}: Scratches, ", result.Name);
        }
        if (!result.PassesDefects)
        {
          sb.AppendFormat("{0}: Defects, ", result.Name);
        }
      }
      // Drops the trailing ", " left by the last entry. For example, "Epoxy Ring, " becomes "Epoxy
      // Ring", while an empty builder stays empty.
      if (sb.Length > 2)
      {
        sb.Length -= 2;
      }

      return sb.ToString();
    }

    #endregion
    #region FC2XOMLL functions

    public void SerializeAsFC2XML(XmlTextWriter xmlWriter, InspectionProfile profile)
    {
      xmlWriter.WriteElementString("FailuresSummary", GetFailureSummary(profile));

      xmlWriter.WriteStartElement("DetailedInspectionResult");
      // This attribute value is fixed and is separate from CurVersion, which only tags the
      // ISerializable form.
      xmlWriter.WriteAttributeString("Version", "2.0");

      xmlWriter.WriteElementString("Passes", (PassesAll).ToString());
      xmlWriter.WriteElementString("PassesEpoxyRingGap", (PassesEpoxyRingGap).ToString());
      xmlWriter.WriteElementString("PassesCoreSaturation", (PassesCoreSaturation).ToString());

      xmlWriter.WriteStartElement("InspectionZones");

      for (int i = 0; i < Zones.Count; i++)
      {
        ZoneEvaluationResult result = Zones[i];
        // Criteria zones are taken by position, so the profile needs at least as many zones as
        // this result, or the index is out of range.
        InspectionZone profileZone = profile.Criteria.Zones[i];
        result.SerializeAsFC2XML(xmlWriter, profileZone);
      }
      xmlWriter.WriteEndElement(); // InspectionZones
      xmlWriter.WriteEndElement(); // DetailedInspectionResult
    }

    #endregion
    #region ISerializable Members


    // Serialization Constructor for EvaluationResult
    protected EvaluationResult(SerializationInfo info, StreamingContext context)
      : this()
    {
      version = info.GetValue("Version", typeof(Version)) as Version;
      // Streams with the same or an older version are accepted; only a newer version throws.
      if (version > CurVersion)
      {
        throw new IncompatibleFormatVersionException(typeof(EvaluationResult), CurVersion, version);
      }

      // Evaluation Result Zones
      PassesAll = info.GetBoolean("PassesAll");
      PassesCoreSaturation = info.GetBoolean("PassesCoreSaturation");
      PassesEpoxyRingGap = info.GetBoolean("PassesEpoxyRingGap");

      int zoneCount = info.GetInt32("ZoneCount");
      for (int i = 0; i < zoneCount; i++)
      {
        // Each zone is keyed by its index ("0", "1", and so on), formatted in the invariant
        // culture so the keys match those written by GetObjectData.
        Zones.Add(info.GetValue(i.ToString(CultureInfo.InvariantCulture), typeof(ZoneEvaluationResult)) as ZoneEvaluationResult);
      }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Version", version);

      // Evaluation Result Zones
      info.AddValue("PassesAll", PassesAll);
      info.AddValue("PassesCoreSaturation", PassesCoreSaturation);
      info.AddValue("PassesEpoxyRingGap", PassesEpoxyRingGap);

      info.AddValue("ZoneCount", Zones.Count);
      for (int i = 0; i < Zones.Count; i++)
      {
        info.AddValue(i.ToString(CultureInfo.InvariantCulture), Zones[i]);
      }
    }

    #endregion

    #region IFASTSerializable Members

    // FAST Serialization Constructor for Evaluation Result
    public EvaluationResult(BinaryReaderEx reader) : this()
    {
      // This format carries no version, so the reads must follow FASTSerialize exactly: three
      // flags, a zone count, then the zones.
      PassesAll = reader.ReadBoolean();
      PassesCoreSaturation = reader.ReadBoolean();
      PassesEpoxyRingGap = reader.ReadBoolean();

      int zoneCount = reader.ReadInt32();
      for (int i = 0; i < zoneCount; i++)
      {
        Zones.Add(reader.ReadSerializable<ZoneEvaluationResult>());
      }
    }

    public void FASTSerialize(BinaryWriterEx writer)
    {
      // Evaluation Result Zones
      writer.Write(PassesAll);
      writer.Write(PassesCoreSaturation);
      writer.Write(PassesEpoxyRingGap);

      writer.Write(Zones.Count);
      for (int i = 0; i < Zones.Count; i++)
      {
        // The cast selects the IFASTSerializable overload of Write, which pairs with
        // ReadSerializable in the reading constructor.
        writer.Write((IFASTSerializable)Zones[i]);
      }
    }

    #endregion
  }
  #endregion
}
