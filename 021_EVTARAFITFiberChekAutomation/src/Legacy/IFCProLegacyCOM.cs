/*
 * Declares the version 1 automation interface as a dual COM interface, so COM clients may call it
 * through IDispatch or through its vtable, whose slots follow the order of the members here;
 * adding, removing or reordering members shifts those slots. Inside this namespace the names
 * TestResult and Magnification resolve to the Legacy enums, while CaptureButtonBehavior is
 * qualified to the Inspection one. Power-meter types come from the OPM namespace.
 */
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Automation.OPM;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
	/// <summary>
	/// The version 1 automation interface of FiberChekPRO, offered to COM clients through
	/// FCProAutomationHelper.CreateLegacyInterface and to .NET clients through
	/// IWindow.GetLegacyInterface. Its events are in IFCProLegacyCOMEvents.
	/// </summary>
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface IFCProLegacyCOM
	{
		void Run();
		IWindow GetStandardInterface();
		void Start(bool useCallingThread);
		bool TestFiberEnabled { get; }
		bool ArchiveEnabled { get; }
		bool FreezeEnabled { get; }
		bool LiveEnabled { get; }
		bool ShowOverlays { get; set; }
		int Hwnd { get; }
		/// <summary>
		/// NumberOfProfiles, ActiveProfile and GetProfileName work by index; the calibration and
		/// microscope members follow the same count, active index and name-by-index pattern.
		/// </summary>
		int NumberOfProfiles { get; }
		int ActiveProfile { get; set; }
		string GetProfileName(int Index);
		/// <summary>
		/// Legacy.TestResult has only Pass and Fail; its documentation gives -1 for no result.
		/// </summary>
		TestResult InspectionResult { get; }
		string Microscope { get; }
		/// <summary>
		/// Bar visibility and location are get/put method pairs taking an index, with their values
		/// passed as int.
		/// </summary>
		int GetBarVisible(int Index);
		void PutBarVisible(int Index, int pVal);
		int GetBarLocation(int index);
		void PutBarLocation(int Index, int pVal);
		Magnification Magnification { get; set; }
		/// <summary>
		/// Takes the Legacy InspectionImage, whose NoImage is -1 when the image is not frozen.
		/// </summary>
		bool GetInspectionImageAvailable(InspectionImage inspectionImage);
		InspectionImage InspectionImage { get; set; }
		double FocusMeterValue { get; }
		int NumberOfCalibrations { get; }
		int ActiveCalibration { get; set; }
		string GetCalibrationName(int Index);
		bool AutoCenter { get; set; }
		bool AutoMagnify { get; set; }
		double FocusMeterHighWaterMark { get; }
		bool TestAfterAutoFocus { get; set; }
		bool AutoFocusOnInsert { get; set; }
		int ConnectedPowerMeterCount { get; }
		bool IsAutomation { get; set; }
		bool AutoFocusEnabled { get; }
		OPMPowerUnits PowerMeterUnits { get; set; }
		/// <summary>
		/// Write-only: the notes have no getter.
		/// </summary>
		string PowerMeterNotes { set; }
		OPMDeviceType PowerMeterDeviceId { get; }
		string FiberChek2Version { get; }
		Inspection.CaptureButtonBehavior CaptureButtonBehavior { get; set; }
		bool StandBy { get; set; }
		string InspectionXML { get; }
		string MicroscopeSerialNo { get; }
		bool IsFiberInserted { get; }
		bool StillImageZoomOnClick { get; set; }
		string GetProfileNameFromFile(string profilePath);
		int GetProfileVersion(string profilePath);
		string GetCalibrationXML(int index);
		bool LowMagInspectionEnabled { get; set; }
		bool HighMagInspectionEnabled { get; set; }
		bool StitchInspectionResults { get; set; }
		bool HighlightFailures { get; set; }
		string FriendlyVersion { get; }
		string UnicodeArchiveName { get; set; }
		string PowerMeterNames { get; }
		OPMPowerUnits PowerMeterFormat { get; set; }
		string Wavelengths { get; }
		int ActiveMicroscope { get; set; }
		int NumberOfMicroscopes { get; }
		bool EnableCentrationTest { get; set; }
		double VerticalCentrationLimit { get; set; }
		double HorizontalCentrationLimit { get; set; }
		string GetMicroscopeName(int index);
		void Freeze();
		void Live();
		void PrintAs();
		void Print();
		void SaveAs();
		void Save(string FileName);
		void TestFiber();
		void ArchiveAs();
		void Archive(string FolderName, string BaseName, string SerialNumber, string LotNumber, string IL, string RL);
		void Calibrate();
		/// <summary>
		/// FocusMotorMove takes a step count; AutoFocus hands a step back through its out
		/// parameter.
		/// </summary>
		void FocusMotorMove(int steps);
		void AutoFocus(out int step);
		void SelectPowerMeter();
		void SelectWavelength();
		void SetDBReference();
		void LogPowerReading();
		void Close();
		void SetQuickSaveNamePath(string newPath, string newFileName);
		void ImportPowerMeterData();
		void ArchiveInspectionFiles(string path, string baseName);
		void ActivateProfile(string path, bool isActive);
		void SetUnicodeCompanyInformation(string companyName, string location, string operatorName, string productType, string userField1, string userField2);
		void SetWavelength(int wavelength, bool autoMode);
		void SetPowerMeter(string deviceName);
		int GetNewFiberViewHwnd();
		/// <summary>
		/// Returns the Legacy OPMReading struct, which carries the reading type, units, wavelength
		/// settings and frequency along with the power figure.
		/// </summary>
		OPMReading CurrentOPMReading { get; }
		void ImportStoredOPMReadings(string filePath);
	}
}
