/*
 * Builds the set of microscope device interfaces during construction by probing three camera
 * libraries in turn: the UCam2 creator, the DirectFiber2 creator, and a single analog camera. Each
 * camera found is wrapped and added to the DiscoveryBase items. Each probe has its own try block,
 * so a library that fails does not stop the later probes. Dispose drops both creator references,
 * disposes every wrapped interface that implements IDisposable, and empties the set.
 */
using System;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Microscopes
{
	public class ComMicInterfaceDiscovery : DiscoveryBase<IMicroscopeDevInterface, object>, IDisposable
	{
		readonly static ILogger Logger = LoggingService.GetLogger(typeof(ComMicInterfaceDiscovery));

		UCam2Lib.ICameraCreator m_UCam2Creator; //Creator for UCam2 cameras
		DirectFiber2Lib.ICameraCreator m_DirectFiber2Creator; //Creator for DirectFiber2 cameras

		#region Initialization

		/// <summary>
		/// The base keys each item by its ConnectionPathID, as given by this selector.
		/// </summary>
		public ComMicInterfaceDiscovery()
			: base(cmdi => cmdi.ConnectionPathID)
		{
			//Find UCam2 cameras
			Logger.Debug("Searching for UCam2 cameras...");
			try
			{
				m_UCam2Creator = new UCam2Lib.UCam2CameraCreatorClass();
				if (m_UCam2Creator != null)
				{
					int numCameras = m_UCam2Creator.NumberOfCameras;
					for (int i = 0; i < numCameras; i++)
					{
						// Only cameras exposing DirectFiber2Lib.IOV9120Camera are wrapped. For any
						// other camera, as yields null and the camera is skipped without a log
						// entry.
						var ucam2Camera = m_UCam2Creator.get_Camera(i) as DirectFiber2Lib.IOV9120Camera;
						if (ucam2Camera != null)
						{
							Logger.Debug("UCam2 camera found: {0}", ucam2Camera.Name);
							AddItem(new ComMicroscopeDevInterface(ucam2Camera, this));
						}
					}

					if (numCameras == 0)
					{
						Logger.Debug("No UCam2 cameras found");
					}
				}
			}
			catch { }

			//Find DirectFiber2 cameras
			try
			{
				Logger.Debug("Searching for DirectFiber2 cameras...");
				m_DirectFiber2Creator = new DirectFiber2Lib.DirectFiber2CameraCreatorClass();
				if (m_DirectFiber2Creator != null)
				{
					int numCameras = m_DirectFiber2Creator.NumberOfCameras;
					for (int i = 0; i < numCameras; i++)
					{
						var ucam2Camera = m_DirectFiber2Creator.get_Camera(i) as DirectFiber2Lib.IOV9120Camera;
						if (ucam2Camera != null)
						{
							Logger.Debug("DirectFiber2 camera found: {0}", ucam2Camera.Name);
							AddItem(new ComMicroscopeDevInterface(ucam2Camera, this));
						}
					}

					if (numCameras == 0)
					{
						Logger.Debug("No DirectFiber2 cameras found");
					}
				}
			}
			catch { }

			//Find analog cameras
			try
			{
				Logger.Debug("Searching for analog cameras...");
				// Constructing the analog camera object is the only test. If construction
				// succeeds, the camera is added. If it throws, the catch only writes a log entry.
				var analogCamera = new DirectFiberLib.DirectFiberCameraClass();
				AddItem(new AnalogMicroscopeDevInterface(analogCamera, this));
				Logger.Debug("Analog camera found.");
			}
			catch
			{
				Logger.Debug("No analog camera found.");
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			m_DirectFiber2Creator = null;
			m_UCam2Creator = null;

			//Dispose all microscopes
			foreach (IDisposable disposableDevInt in Items.Values.OfType<IDisposable>())
			{
				disposableDevInt.Dispose();
			}

			Items.Clear();
		}

		#endregion
	}
}
