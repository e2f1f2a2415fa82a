/*
 * Declares the COM IObjectSafety interface, imported by its GUID as an IUnknown-based interface,
 * so managed code can get and set an object's safety options.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;                   // InterfaceType

namespace EVTARA.FIT.FiberChek.UI {
    #region IObjectSafety COM Interface

    // http://msdn.microsoft.com/en-us/library/aa770041%28VS.85%29.aspx

    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComImport]
    interface IObjectSafety {
        /// <summary>
        /// PreserveSig makes both methods return the raw HRESULT as an int instead of throwing on
        /// failure.
        /// </summary>
        [PreserveSig]
        int GetInterfaceSafetyOptions(
            ref Guid riid,
            out Int32 pdwSupportedOptions,
            out Int32 pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(
            ref Guid riid,
            Int32 dwOptionSetMask,
            Int32 dwEnabledOptions);

    }
    #endregion
}
