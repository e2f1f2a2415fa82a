/*
 * Parsed result of one stored broadband power reading. For every field, the OpticalMeasurement
 * parsing runs first, then this class picks out the threshold, the auto-lambda flags and the tone.
 * Tone is an immutable pair of frequency and status.
 */
using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
  public class BBPowReading : OpticalMeasurement
  {
    /// <summary>
    /// Threshold in dBm for a pass or fail determination
    /// </summary>
    public double PassFailThreshold { get; protected internal set; }

    public bool AutoLambda { get; internal set; }
    public bool AutoLambdaDetected { get; internal set; }

    /// <summary>
    /// Tone
    /// </summary>
    public Tone Tone { get; protected internal set; }

    protected override void PopulateFrom(string fieldKey, string fieldValue, string[] valueParts)
    {
      base.PopulateFrom(fieldKey, fieldValue, valueParts);

      switch (fieldKey)
      {
        case "/SENS_THRS_PASS_WLEN":
          // Text that does not parse falls back to the 0.0 passed here.
          PassFailThreshold = MiscUtils.TryParseDouble(fieldValue, 0.0);
          break;

        case "/AUTO_LMBD":
          // Only the exact text "1" counts as true, so "0", "true" or an empty value all give
          // false.
          AutoLambda = (fieldValue == "1");
          break;

        case "/AUTO_LMBD_DTCT":
          AutoLambdaDetected = (fieldValue == "1");
          break;

        case "/TONE":
          // valueParts[0] holds the frequency and valueParts[1] the status name. Enum.Parse throws
          // if that name is not a ReadingStatus member, and fewer than two parts throws
          // IndexOutOfRangeException.
          int frequency = MiscUtils.TryParseInt(valueParts[0], 0);
          ReadingStatus toneStatus = (ReadingStatus)Enum.Parse(typeof(ReadingStatus), valueParts[1]);
          Tone = new Tone(frequency, toneStatus);
          break;
      }
    }
  }

  public class Tone
  {
    public readonly int Frequency;
    public readonly ReadingStatus Status;

    public Tone(int frequency, ReadingStatus status)
    {
      this.Frequency = frequency;
      this.Status = status;
    }
  }
}
