/*
 * Pairs a bitmap with a read-only list of fiber centers. It is built either from a ready image and
 * center list, or by converting a device connector image (raw pixels plus a center table) into
 * that form. SaveImage runs the conversion path on a binary file and writes the result as a PNG.
 */
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.SmartClassFiber;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class ConnectorImage : IConnectorImage
  {
    
    public ConnectorImage(Image image, IEnumerable<FiberCircle> fiberCenters)
    {
      Image = image;
      // The centers are copied into a new list, so later changes to the caller's sequence do not
      // reach FiberCenters.
      FiberCenters = new ReadOnlyCollection<FiberCircle>(fiberCenters.ToList());
    }

    public ConnectorImage(SCFConnectorImage scfImage)
    {
      Image image = FCProImage.CreateBitmap(scfImage.Image, scfImage.Width, scfImage.Height);
      List<FiberCircle> centers = new List<FiberCircle>();
      for (int i = 0; i < scfImage.CenterCount; i++)
      {
        // Each row of Centers holds x in column 0 and y in column 1; the radius is set to 0.0
        // because the source supplies only centers.
        centers.Add(new FiberCircle(scfImage.Centers[i, 0], scfImage.Centers[i, 1], 0.0));
      }
      Image = image;
      FiberCenters = new ReadOnlyCollection<FiberCircle>(centers); 
    }

    #region IConnectorImage Members

    public Image Image { get; private set; }

    public ReadOnlyCollection<FiberCircle> FiberCenters { get; private set; }

    #endregion

    // use for diag/test
    public static void SaveImage(string inFile)
    {
      byte[] bytes = File.ReadAllBytes(inFile);
      ConnectorImage ci = new ConnectorImage(SCFConnectorImage.FromBinary(bytes));
      // The PNG goes next to the input with only the extension changed, e.g. "scan.bin" is saved
      // as "scan.png".
      GraphicsEngine.Current.Save(ci.Image, Path.ChangeExtension(inFile, "png"), ImageFormat.Png);
    }
  }
}
