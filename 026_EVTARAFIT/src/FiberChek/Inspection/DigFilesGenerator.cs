/*
 * Writes a numbered set of diagnostic files for one inspection: the raw low and high magnification
 * frames, a feature map for each, and the combined result as XML. Intialize reads the settings,
 * and only on an internal machine; otherwise Generate does nothing. Callers fill the static input
 * properties before calling Generate. Generate stamps the measured fiber center into each frame's
 * bytes and writes the files into a new subfolder. It then bumps a counter file so the next call
 * uses the next folder number.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.IO;
using System.Text;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class DigFilesGenerator
  {
    static ILogger Logger = LoggingService.GetLogger("DigFilesGenerator");

    private static bool _IsEnabled;
    private static string _OutputFolder;
    private static bool _FixTimestamps;

    public static void Intialize()  // this method must be called at first opportunity before any data gen
    {
      if (FCProAppInfo.IsInternalMachine)
      {
        _IsEnabled = FCProEnvironment.GetBool("DigFilesGenerator.Enabled");
        _OutputFolder = FCProEnvironment.GetString("DigFilesGenerator.OutputFolder");
        _FixTimestamps = FCProEnvironment.GetBool("DigFilesGenerator.FixTimestamps");
        // A blank folder setting falls back to the desktop; otherwise surrounding double quotes
        // are stripped from the configured path.
        if (string.IsNullOrWhiteSpace(_OutputFolder))
          _OutputFolder = Folders.Desktop;
        else
          _OutputFolder = _OutputFolder.Trim('\"');

        // Passes the same on/off setting to the message processor.
        SCFMessageProcessor.IsDFGEnabled = _IsEnabled;
      }
    }

    public static bool IsEnabled
    {
      get { return _IsEnabled; }
    }

    public static MicroscopeFrameData LowImageInput { get; set; }
    public static MicroscopeFrameData HighImageInput { get; set; }
    public static ANALYSIS_RESULTS LowAnalysisResults { get; set; }
    public static ANALYSIS_RESULTS HighAnalysisResults { get; set; }
    public static int[] LowFeatureMap { get; set; }
    public static int[] HighFeatureMap { get; set; }
    
    public static CombinedInspectionResult Cir { get; set; }

    public static void Generate()
    {
      // Stays disabled unless Intialize ran on an internal machine with the setting switched on.
      if (!_IsEnabled)
        return;

      try
      {
        string indexFile = Path.Combine(_OutputFolder, "DFGIndex.txt");
        int curInspIndex = 0; // unknown, assume 0 (reset each FCPro session)
        if (File.Exists(indexFile))
          curInspIndex = MiscUtils.TryParseInt(File.ReadAllText(indexFile), 0);
        string outputFolder = Path.Combine(_OutputFolder, (curInspIndex + 1).ToString());
        Directory.CreateDirectory(outputFolder);

        string name = "001"; // for now just generate 1 fiber

        // The frame bytes are changed in place before they are saved, so the .lo and .hi files
        // carry the center from the analysis.
        WriteFiberCenter(LowImageInput.OriginalBytes, LowAnalysisResults);
        WriteFiberCenter(HighImageInput.OriginalBytes, HighAnalysisResults);

        File.WriteAllBytes(Path.Combine(outputFolder, name + ".lo"), LowImageInput.OriginalBytes);
        File.WriteAllBytes(Path.Combine(outputFolder, name + ".hi"), HighImageInput.OriginalBytes);

        byte[] lowFeatures = CreateFeatureMap(LowFeatureMap, LowImageInput, LowAnalysisResults);
        File.WriteAllBytes(Path.Combine(outputFolder, name + ".flo"), lowFeatures);

        byte[] highFeatures = CreateFeatureMap(HighFeatureMap, HighImageInput, HighAnalysisResults);
        File.WriteAllBytes(Path.Combine(outputFolder, name + ".fhi"), highFeatures);


        DateTime savedInspectionTimestamp = Cir.InspectionTimeStamp;
        // The timestamp is swapped only for serialization and then restored, so Cir keeps its real
        // time; with the option on, repeated runs produce the same timestamp in the XML.
        if (_FixTimestamps)
          Cir.InspectionTimeStamp = new DateTime(2020, 1, 1);
        File.WriteAllText(Path.Combine(outputFolder, name + ".xml"), Cir.SerializeAsFC2XML(new UserInfo()));
        Cir.InspectionTimeStamp = savedInspectionTimestamp;

        // increment inspection counter in DFGIndex.txt
        File.WriteAllText(indexFile, (curInspIndex + 1).ToString());
        
      }
      catch (Exception ex)
      {
        // Errors are logged, not rethrown; if a write fails, the counter file is not advanced.
        Logger.Error("Exception generating Dig Files", ex);
      }

      // Cleared whether or not generation succeeded.
      LowImageInput = null;
    }

    private static void WriteFiberCenter(byte[] videoImageBytes, ANALYSIS_RESULTS analysisResults)
    {
      // The center is stored as tenths of a pixel in a 16-bit value at byte offsets 10 and 12,
      // e.g. 320.46 px becomes 3205.
      short x = (short)Math.Round(analysisResults.XCenterPix * 10);  // match 0.1 pixel precision in Analyze Image Center
      short y = (short)Math.Round(analysisResults.YCenterPix * 10);

      Array.Copy(BitConverter.GetBytes(x), 0, videoImageBytes, 10, 2);
      Array.Copy(BitConverter.GetBytes(y), 0, videoImageBytes, 12, 2);
    }

    private static byte[] CreateFeatureMap(int[] featuresArray, MicroscopeFrameData fiberImage, ANALYSIS_RESULTS analysisResults)
    {
      // A 14-byte header is followed by two bytes per feature value, e.g. 1000 values give 2014
      // bytes; header bytes not set below stay zero.
      byte[] dfg = new byte[14 + featuresArray.Length * 2];
      dfg[1] = 2;

      byte[] width = BitConverter.GetBytes((short)fiberImage.Width);
      Array.Copy(width, 0, dfg, 2, width.Length);
      byte[] height = BitConverter.GetBytes((short)fiberImage.Height);
      Array.Copy(height, 0, dfg, 4, height.Length);
      // Microns per pixel is kept in thousandths, e.g. 0.25 becomes 250.
      byte[] micPerPixel = BitConverter.GetBytes((short)Math.Round(fiberImage.Metadata.MicronsPerPixel * 1000));
      Array.Copy(micPerPixel, 0, dfg, 8, micPerPixel.Length);

      short x = (short)Math.Round(analysisResults.XCenterPix * 10);  // match 0.1 pixel precision in Analyze Image Center
      short y = (short)Math.Round(analysisResults.YCenterPix * 10);

      Array.Copy(BitConverter.GetBytes(x), 0, dfg, 10, 2);
      Array.Copy(BitConverter.GetBytes(y), 0, dfg, 12, 2);

      // Each feature value is truncated to 16 bits and written in BitConverter's byte order.
      for (int i = 0; i < featuresArray.Length; i++)
      {
        byte[] pixel = BitConverter.GetBytes((short)featuresArray[i]);
        Array.Copy(pixel, 0, dfg, 14 + i * 2, 2);
      }
               
      return dfg;
    }
  }
}
