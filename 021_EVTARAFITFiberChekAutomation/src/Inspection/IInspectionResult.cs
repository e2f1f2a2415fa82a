using System.IO;
using EVTARA.FIT.FiberChek.Automation.Remoting;

using System.Drawing.Imaging;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IInspectionResult
	{
		/// <summary>
		/// The overall result of the inspection.
		/// </summary>
		TestResult TestResult { get; }

		/// <summary>
		/// Returns all data about the inspection in an XML file format.
		/// </summary>
		/// <returns></returns>
		string GetDetailsXml();

		/// <summary>
		/// Returns all data about the inspection in an XML file format,
		/// using temporary UserInfo during generation.  The permanent UserInfo will remain
		/// as it was in FiberChekPRO's GUI.
		/// </summary>
		/// <returns></returns>
		string GetDetailsXml( IUserInfo userInfo );

		/// <summary>
		/// Saves one magnification of the image, optionally as scratch view and with overlays, at
		/// the given pixel size.
		/// </summary>
		void SaveImage( string filePath, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height );
		void SaveImage( Stream stream, ImageFormat format, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height );
	}
}
