/*
 * Internal enumeration of application kinds, with None as the zero default and Unknown as the last
 * value, 7.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	internal enum AppType
	{
		None = 0,
		FCPro = 1,
		DotNET = 2,
		ExampleCode = 3,
		PythonDotNET = 4,
		LabView = 5,
		Native = 6,
		Unknown = 7
	}
}
