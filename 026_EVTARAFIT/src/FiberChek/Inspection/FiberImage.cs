/*
 * Wraps a single captured image as a fiber image that carries no inspection result. The image's
 * metadata decides which slot it fills. Low magnification goes to LowMagImage, any other
 * magnification to HighMagImage, and missing metadata to UnknownImage with MagType Unknown.
 */
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class FiberImage : IFiberImage
  {
    public FiberImage(FCProImage singleImage)
    {
      if (singleImage.Metadata != null)
      {
        // Any magnification other than Low is treated as high.
        if (singleImage.Metadata.Magnification == MagnificationType.Low)
        {
          LowMagImage = singleImage;
          MagType = FiberImageMag.Low;
        }
        else
        {
          HighMagImage = singleImage;
          MagType = FiberImageMag.High;
        }
      }
      else
      {
        UnknownImage = singleImage;
        MagType = FiberImageMag.Unknown;
      }
    }

    #region IMeasurement Members

    public string Label { get { return FiberID; } set { FiberID = value; } }

    #endregion

    #region IEndfaceMeasurement Members
    public string FiberID { get; set; }

    public FCProImage UnknownImage { get; private set; }

    public FCProImage LowMagImage { get; private set; }

    public FCProImage HighMagImage { get; private set; }

    #endregion

    #region IFiberMeasurement Members

    /// <summary>
    /// A null result means that, when a connector is built from such fibers, they are not counted
    /// as failing.
    /// </summary>
    public bool? PassFailResult { get { return null; } }  // apparently not known, don't guess

    public FiberImageMag MagType { get; private set; }

    #endregion
  }
}
