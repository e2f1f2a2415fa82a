using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines generic ENI host. Applies to the devices regardless of the ENI model or firmware version.
    /// </summary>
    public interface IENIDeviceHost : IDisposable, IDiscoverable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the connection path info (i.e. IP address of the connected remote device).
        /// </summary>
        object ConnectionPathID { get; }

        /// <summary>
        /// Sends the specified command; no 80 - "Service not available now" error support.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <exception cref="ENICommandFailureException">Thrown for any command communication failures.</exception>
        void SendCommand( string cmd );

        /// <summary>
        /// Sends the specified query; no 80 - "Service not available now" error support.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <returns>The response to the query.</returns>
        /// <exception cref="ENICommandFailureException">Thrown for any command communication failures.</exception>
        [SuppressMessage( "Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Query", Justification = "Named by convention to match SSTCommand classes" )]
        string SendQuery( string query, int timeout );

        /// <summary>
        /// Gets the last error from the device.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        ErrorInfo GetLastError( int timeout = 5000 );

        /// <summary>
        /// Gets the last error cached
        /// </summary>
        ErrorInfo LastErrorCached { get; }

        /// <summary>
        /// Model number of this ENI device
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Serial number of this ENI device
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Firmware version
        /// </summary>
        string FirmwareVersion { get; }
        
        /// <summary>
        /// Hardware assembly number
        /// </summary>
        string HardwareAssembly { get; }
        /// <summary>
        /// Hardware assembly version
        /// </summary>
        string HardwareVersion { get; }
        /// <summary>
        /// The unique address (i.e. MAC)
        /// </summary>
        string MacAddress { get; }

        /// <summary>
        /// Date of manufacture.
        /// </summary>
        DateTime ManufactureDate { get; }

        /// <summary>
        /// Date of cal.
        /// </summary>
        DateTime CalibrationDate { get; }

        /// <summary>
        /// Gets the app names on the device.
        /// </summary>
        ReadOnlyCollection<string> DeviceAppNames { get; }

        /// <summary>
        /// Gets the storage apps on the device.
        /// </summary>
        ReadOnlyCollection<IStorageApp> StorageApps { get; }

        /// <summary>
        /// Gets the ENI device info.
        /// </summary>
        /// <returns></returns>
        IENIDeviceInfo GetDeviceInfo();

        /// <summary>
        /// Gets the supported app info.
        /// </summary>
        /// <returns></returns>
        IAppSupport GetAppSupport();

        /// <summary>
        /// Gets the name of the selected app.
        /// </summary>
        /// <returns></returns>
        string GetSelectedAppName();

        /// <summary>
        /// Sets the name of the selected app.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns></returns>
        bool SetSelectedAppName( string appName );

        /// <summary>
        /// Gets the name of the visible app.
        /// </summary>
        /// <returns></returns>
        string GetVisibleAppName();

        /// <summary>
        /// Sets the name of the visible app.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns></returns>
        bool SetVisibleAppName( string appName );

        /// <summary>
        /// Gets the app.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns></returns>
        IDeviceApp GetApp( string appName );

        /// <summary>
        /// Does the screen shot.
        /// </summary>
        /// <returns></returns>
        bool DoScreenShot();

        /// <summary>
        /// Gets the last screen shot.
        /// </summary>
        /// <returns></returns>
        Image GetLastScreenShot();

        /// <summary>
        /// Gets the linked app names that belong to the same instrument instance
        /// </summary>
        /// <returns></returns>
        IDictionary<CaseInsensitiveString, bool> GetLinkedAppTable();
        
        /// <summary>
        /// Setup PCM connection info
        /// </summary>
        /// <returns>true/false</returns>
        bool PCMConnect();
    }
}
