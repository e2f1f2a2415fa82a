/*
 * Obsolete dual COM interface that creates an application or a legacy COM interface from an
 * executable path. CreateApplication is hidden from COM, so COM clients see only
 * CreateLegacyInterface.
 */
using EVTARA.FIT.FiberChek.Automation.Legacy;
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation
{
	[ComVisible( true )]
	[Guid( "0235008E-F441-4C52-96EE-99F8406CB31F" )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	[Obsolete]
	public interface IFCProAutomationHelper
	{
		[ComVisible( false )]
		IApplication CreateApplication( string exePath );

		IFCProLegacyCOM CreateLegacyInterface( string exePath );
	}
}
