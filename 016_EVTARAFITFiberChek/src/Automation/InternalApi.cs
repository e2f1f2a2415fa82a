/*
 * Serves as the remoting entry point into the running application. Static helpers start or connect
 * to the process over IPC and return a proxy. A helper can first drop a device-filter file or
 * extra UserConfig.ini entries next to the executable for that launch. Instances live in the
 * application and resolve services from the root Unity container. Most services are resolved
 * lazily on first use. Instances show message boxes, expose the master device filter, read and
 * write application settings by dotted path, and send raw commands to the first available
 * microscope. Device calls are marshalled onto the marshaller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Zalronex;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;


namespace EVTARA.FIT.FiberChek.Automation
{
    public class InternalApi : MarshalByRefObject, IInternalApi
    {
        private DeviceFilter _masterDeviceFilter;
        private readonly IUnityContainer _rootContainer;
        private readonly IApplication _app;
        private IFCProAppSettings _appSettings;
        private IThreadMarshaller _threadMarshaller;

        public static IInternalApi GetRemoteInstance(int port)
        {
            if (FiberChekPRO.Application == null)
                FiberChekPRO.ConnectRemote(port);
            return (IInternalApi)Activator.GetObject(typeof(InternalApi), "ipc://localhost:" + port + "/InternalApi");
        }

        public static IInternalApi StartRemoteWithDeviceFilter(int port, bool filterAll)
        {
            DeviceFilterConfig defaultFilterConfig = new DeviceFilterConfig();
            // FilterAll is the only setting changed from a default DeviceFilterConfig.
            defaultFilterConfig.UsbCOMPorts.FilterAll = filterAll;

            string filePath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(FiberChekPRO.LocateExePath()), "InitialDeviceFilter.json");

            // The file is written beside the executable before StartRemote. It is deleted right
            // after, so it exists only while that launch starts.
            System.IO.File.WriteAllText(filePath, JsonConvert.SerializeObject(defaultFilterConfig,
                Newtonsoft.Json.Formatting.Indented,
                JsonSettings.Default));

            FiberChekPRO.StartRemote(port);
            System.IO.File.Delete(filePath);
            return GetRemoteInstance(port);
        }

        /// <summary>
        /// Temporarily appends "key = value" lines to UserConfig.ini, starts the application, then
        /// restores the file's earlier content.
        /// </summary>
        public static IInternalApi StartRemoteWithEnvironmentProps(int port, IDictionary<string, string> envProps)
        {
            string filePath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(FiberChekPRO.LocateExePath()), "UserConfig.ini");

            // Creates an empty file so the backup and append have a source. Restoring then brings
            // back the empty file.
            if (!System.IO.File.Exists(filePath))
                System.IO.File.WriteAllText(filePath, "");

            StringBuilder sb = new StringBuilder();
            foreach (var kv in envProps)
            {
                // Each pair is prefixed with CRLF, so the first one starts on a new line even if
                // the file lacks a trailing newline. For example, {"A":"1"} appends "\r\nA = 1".
                sb.AppendFormat("\r\n{0} = {1}", kv.Key, kv.Value);
            }

            // The overwrite flag replaces any existing .bak left from an earlier run.
            System.IO.File.Copy(filePath, filePath + ".bak", true);

            System.IO.File.AppendAllText(filePath, sb.ToString());

            FiberChekPRO.StartRemote(port);

            System.IO.File.Delete(filePath);
            // Deleting and then moving the backup puts back the content from before the append.
            System.IO.File.Move(filePath + ".bak", filePath);
            return GetRemoteInstance(port);
        }

        /// <summary>
        /// Builds a default config whose UsbCOMPorts.Families holds exactly the given families,
        /// then applies it as JSON.
        /// </summary>
        public static void ApplyFilter(IDeviceFilter filter, params EVTARA.FIT.Devices.DeviceFamily[] deviceFamilies)
        {
            var defaultFilterConfig = new DeviceFilterConfig();
            defaultFilterConfig.UsbCOMPorts.Families.AddRange(deviceFamilies);

            ApplyFilter(filter, defaultFilterConfig);
        }

        public static void ApplyFilter(IDeviceFilter filter, DeviceFilterConfig config)
        {
            // Uses the same serializer settings as the startup filter file. The filter receives
            // the config only as a JSON string.
            string json = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented, JsonSettings.Default);
            filter.ApplyFilter(json);
        }

        public InternalApi()
        {
            FCProCore.Logger.Debug("InternalApi Created");

            _rootContainer = EVTARA.FIT.Applications.CATUnityExtensions.RootContainer;
            _app = new FCProAutomationHelper().GetLocalRunningInstance();
        }

        public string SayHello()
        {
            return "Hello World!";
        }

        public bool IsConnected
        {
            get
            {
                // True only when the constructor found both the root container and a local running
                // instance.
                return _rootContainer != null && _app != null;
            }
        }
        #region IInternalApi Members

        public MessageBoxResponse ShowMessageBox(string msg)
        {
            return ShowMessageBox(msg, MessageBoxResponse.Okay, MessageBoxType.Informational);
        }

        public MessageBoxResponse ShowMessageBox(string msg, MessageBoxResponse possibleResponses, MessageBoxType msgBoxType)
        {
            // Both enum casts convert by numeric value, so the automation and application enums
            // must share values. The title is passed as an empty string.
            return (MessageBoxResponse)_rootContainer.Resolve<IMessageBoxService>().Show(msg, "", (Applications.MessageBoxResponse)possibleResponses, (Applications.MessageBoxType)msgBoxType);
        }

        public IDeviceFilter MasterDeviceFilter
        {
            get
            {
                // Resolved by the named registration "MasterDeviceFilter" and cached for later
                // calls.
                if (_masterDeviceFilter == null)
                    _masterDeviceFilter = _rootContainer.Resolve<DeviceFilter>("MasterDeviceFilter");

                return _masterDeviceFilter;
            }
        }

        /// <summary>
        /// Returns true with the value only when the path resolves to a leaf of exactly type T.
        /// Otherwise it returns false with default(T).
        /// </summary>
        public bool GetAppSetting<T>(string path, out T value)
        {
            var leaf = GetLeaf<T>(path);
            if (leaf != null)
            {
                value = leaf.Value;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Returns false without writing when the path does not reach a leaf of type T.
        /// </summary>
        public bool SetAppSetting<T>(string path, T value)
        {
            var leaf = GetLeaf<T>(path);
            if (leaf != null)
            {
                leaf.Value = value;
                return true;
            }

            return false;
        }

        public SCFCmdResponse DeviceSendAndReceive(string cmd, int timeout = -1)
        {
            // Called off the marshaller's thread, the same overload is re-invoked there with the
            // same arguments.
            if (ThreadMarshaller.IsInvokeRequired())
                return (SCFCmdResponse)ThreadMarshaller.Invoke((Func<string, int, SCFCmdResponse>)DeviceSendAndReceive, cmd, timeout);

            // Only the first available microscope is used. With none, an empty SCFCmdResponse is
            // returned.
            var microscope = _rootContainer.Resolve<IMicroscopeSelector>().AvailableMicroscopes.FirstOrDefault();
            if (microscope != null)
                return microscope.SendAndReceive(cmd, timeout);

            return new SCFCmdResponse();
        }

        public SCFCmdResponse DeviceSendAndReceive(string cmd, string arg, int timeout = -1)
        {
            if (ThreadMarshaller.IsInvokeRequired())
                return (SCFCmdResponse)ThreadMarshaller.Invoke((Func<string, string, int, SCFCmdResponse>)DeviceSendAndReceive, cmd, arg, timeout);

            var microscope = _rootContainer.Resolve<IMicroscopeSelector>().AvailableMicroscopes.FirstOrDefault();
            if (microscope != null)
                return microscope.SendAndReceive(cmd, arg, timeout);

            return new SCFCmdResponse();
        }
        #endregion

        /// <summary>
        /// Splits the path on dots and walks Children from the settings root, stopping at the first
        /// missing name. For example, "Display.Language" visits Display, then Language. The final
        /// cast yields null when the node is missing or is a leaf of a different type.
        /// </summary>
        private XmlObjectMapping.TreeSettings.TreeSettingsLeaf<T> GetLeaf<T>(string path)
        {
            var parts = path.Split('.');
            var node = AppSettings as XmlObjectMapping.TreeSettings.ITreeSettingsNode;
            for (int i = 0; i < parts.Length; i++)
            {
                node = node.Children.Get(parts[i]);
                if (node == null)
                    break;
            }

            return node as XmlObjectMapping.TreeSettings.TreeSettingsLeaf<T>;
        }

        private IFCProAppSettings AppSettings
        {
            get
            {
                if (_appSettings == null)
                    _appSettings = _rootContainer.Resolve<IFCProAppSettings>();
                return _appSettings;
            }
        }

        public override object InitializeLifetimeService()
        {
            // This prevents the remoting object from timing out after 5 minutes.
            // !!!IMPORTANT!!! - You must make sure that the long operations over the
            // remoting boundary will terminate. Also, remember to dispose events
            // that are hooked up during remoting.
            return null;
        }

        /// <summary>
        /// Resolved on first use from the root container, not in the constructor.
        /// </summary>
        IThreadMarshaller ThreadMarshaller
        {
            get
            {
                if (_threadMarshaller == null)
                    _threadMarshaller = _rootContainer.Resolve<IThreadMarshaller>();

                return _threadMarshaller;
            }
        }
    }
}
