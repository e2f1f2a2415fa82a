/*
 * Adapts a combined inspection result to the fiber image interface, taking the evaluation and
 * images it carries; a second constructor wraps a lone image with no result. Pass/fail is set only
 * when an evaluation exists and the inspection code is None, so errored or unevaluated inspections
 * report null.
 */
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class FiberInspection : IFiberInspection
  {
    public FiberInspection(CombinedInspectionResult source)
    {
      Inspection = source;
      EvaluationResult eval = null;  // combined evaluation is only non-null in advanced interface
      // The evaluation is taken from the first non-null of the combined, high-mag and low-mag
      // results, in that order.
      if (source.CombinedEvaluation != null)
        eval = source.CombinedEvaluation;
      else if (source.HighMagResult != null)  // when two step advanced and standard process used only HighMagResult will have evaluation
        eval = source.HighMagResult.Evaluation;
      else if (source.LowMagResult != null)
        eval = source.LowMagResult.Evaluation;
      
      // When the inspection code is not None, the result stays null even if an evaluation exists.
      if (eval != null && Inspection.InspectionCode == ErrorCode.None)
        PassFailResult = eval.PassesAll;

      if(Inspection.LowMagResult != null)
      {
        LowMagImage = Inspection.LowMagResult.Image;
        // The flags combine, so a result holding both magnifications reports Low | High.
        MagType |= FiberImageMag.Low;
      }
      if(Inspection.HighMagResult != null)
      {
        HighMagImage = Inspection.HighMagResult.Image;
        MagType |= FiberImageMag.High;
      }
      HighMagScratchImage = Inspection.HighMagScratchView;
    }

    public FiberInspection(FCProImage unknownImage)
    {
      // There is no inspection here, so PassFailResult stays null, and FiberID returns null and
      // ignores assignments.
      UnknownImage = unknownImage;
      MagType = FiberImageMag.Unknown;
    }

    #region IMeasurement Members

    public string Label { get { return FiberID; } set { FiberID = value; } }
    #endregion

    #region IEndfaceMeasurement Members
    public string FiberID { get { return Inspection != null ? Inspection.FiberName : null; } set { if (Inspection != null) Inspection.FiberName = value; } }

    #endregion

    #region IFiberMeasurement Members

    public bool? PassFailResult { get; private set; }

    public FCProImage UnknownImage { get; private set; }

    public FCProImage LowMagImage { get; private set; }

    public FCProImage HighMagImage { get; private set; }

    public FCProImage HighMagScratchImage { get; private set; }

    public FiberImageMag MagType { get; private set; }

    public CombinedInspectionResult Inspection { get; private set; }
    #endregion
  }
}
