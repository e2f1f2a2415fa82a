/*
 * Classifies who called an instrumented automation method by walking the call stack, and forwards
 * a string description of each call to a host server. An instrumented method calls APICall or
 * APICallOnce, which calls GetAPICallInfo. That method reads fixed stack frames through
 * GetCallerInfo and resolves the called method to its interface through GetInterface. The result
 * is flattened into a string array for AppServer.APICall. Classification depends on shared static
 * state: the registered internal assemblies and caller type names. An enable flag and a failure
 * counter can switch reporting off. AppServer must be assigned, and registrations made, before
 * calls are reported or filtered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using EVTARA.FIT.FiberChek.Automation.Legacy;


namespace EVTARA.FIT.FiberChek.Automation
{
    /// <summary>
    /// Internal class that identifies FCPro caller characteristics, monitors FCPro
    /// API calls, and notifies FCPro about them (when FCPro is running).
    /// </summary>
    internal static class AutomationUtils
    {
        /// <summary>
        /// Full type names whose calls count as internal even when their assembly isn't registered;
        /// matched exactly against Type.FullName, and adding a duplicate has no effect.
        /// </summary>
        private static HashSet<string> _KnownCallerTypeNames = new HashSet<string>();
        /// <summary>
        /// Assemblies whose every type counts as an internal caller; this set is checked before the
        /// type-name set.
        /// </summary>
        private static HashSet<Assembly> _InternalAssemblies = new HashSet<Assembly>();
        private static bool _IsEnabled = true;
        /// <summary>
        /// Reporting failures shared by APICall and APICallOnce and never reset here; the tenth one
        /// turns reporting off.
        /// </summary>
        private static int _ExceptionCount = 0;

        /// <summary>
        /// Indicates whether instrumented APICall methods should communicate
        /// with the FCPro Studio host. Does not affect other public methods
        /// of this class.
        /// </summary>
        public static bool IsEnabled { get { return _IsEnabled; } set { _IsEnabled = value; } }

        public static void AddKnownCallerTypeName(string typeName)
        {
            _KnownCallerTypeNames.Add(typeName);
        }
        public static void AddInternalAssembly(Assembly assy)
        {
            _InternalAssemblies.Add(assy);
        }

        /// <summary>
        /// Returns the interface whose mapping targets the given implementing method, so the host
        /// sees the interface name rather than the concrete class; if no interface maps it, the
        /// declaring type itself is returned.
        /// </summary>
        private static Type GetInterface(MethodBase method)
        {
            Type type = method.DeclaringType;
            Type[] iTypes = type.GetInterfaces();
            // GetInterfaces should return interfaces in the order in which
            // they are declared in the original class declaration. some
            // classes will include framework interfaces at the end of their
            // interface lists, so we iterate when checking each one rather
            // than using the first match.
            foreach (Type iType in iTypes)
            {
                if (type.GetInterfaceMap(iType).TargetMethods.Contains(method))
                {
                    return iType;
                }
            }
            return type;
        }

        #region Obsolete

        /// <summary>
        /// Classifier used by GetAPICallProps, with the same checks in the same order as
        /// GetCallerInfo, but it returns only the family. skipFrames counts from this method's own
        /// frame, so 0 is GetCallerFamily itself.
        /// </summary>
        public static CallerFamily GetCallerFamily(int skipFrames)
        {
            try
            {
                // An index past the top of the stack, or any other failure here, lands in the
                // catch and yields Unknown.
                Type callerType = new StackFrame(skipFrames, false).GetMethod().DeclaringType;
                if (_InternalAssemblies.Contains(callerType.Assembly))
                {
                    return CallerFamily.Internal;
                }
                if (_KnownCallerTypeNames.Contains(callerType.FullName))
                {
                    return CallerFamily.Internal;
                }
                // Namespace is null for types in the global namespace, hence the check before the
                // prefix tests; the first matching prefix wins and any unmatched caller is
                // External.
                string np = callerType.Namespace;
                if (np != null)
                {
                    if (np.StartsWith("AutomationExamples"))
                    {
                        return CallerFamily.ExampleCode;
                    }
                    else if (np.StartsWith("FCPro.Automation.Helpers"))
                    {
                        return CallerFamily.AutomationHelpers;
                    }
                    else if (np.StartsWith("System.Runtime.Remoting"))
                    {
                        // currently running the .NET remoting client
                        return CallerFamily.Remote;
                    }
                }
                return CallerFamily.External;
            }
            catch { }
            return CallerFamily.Unknown;
        }

        /// <summary>
        /// Identifies high-level information about the most recent
        /// method called on an FCPro automation object. Includes the
        /// objected type, method name, and caller categories.
        /// </summary>
        public static void GetAPICallProps(out string type, out string member, out CallerFamily caller0, out CallerFamily caller1)
        {
            // Every out parameter must be assigned before the early return, so everything starts
            // null or Unknown; caller1 stays Unknown unless helper frames are skipped.
            type = member = null;
            CallerFamily caller0Local, caller1Local;
            caller0Local = caller1Local = CallerFamily.Unknown;
            caller1 = caller1Local;
            caller0 = caller0Local;
            // Frame 4 from GetCallerFamily is the caller of the instrumented method only when
            // GetAPICallProps is called one level below that method, which matches the frame 2
            // lookup further down.
            caller0 = GetCallerFamily(4);
            if (caller0 == CallerFamily.Internal || caller0 == CallerFamily.Remote)
            {
                return;
            }
            // Walks outward one frame at a time until a non-helper caller appears; the loop ends
            // because an out-of-range frame gives Unknown.
            if (caller0 == CallerFamily.AutomationHelpers)
            {
                // skip over call to AutomationHelpers
                for (int skip = 5; ; skip++)
                {
                    caller1 = GetCallerFamily(skip);
                    if (caller1 != CallerFamily.AutomationHelpers)
                    {
                        break;
                    }
                }
            }
            MethodBase method = new StackFrame(2, false).GetMethod();
            type = GetInterface(method).Name;
            member = method.Name;
            // Explicit interface implementations carry names like Ns.IFoo.Bar; keeping the last
            // segment gives Bar.
            if (member.Contains("."))
            {
                member = member.Split('.').Last();
            }
        }
        #endregion

        /// <summary>
        /// Identifies high-level information about the most recent
        /// method called on an FCPro automation object. Includes the
        /// objected type, method name, and caller categories.
        /// </summary>
        public static CallerInfo GetCallerInfo(int skipFrames)
        {
            try
            {
                // Counting from this frame: 0 is GetCallerInfo, 1 is GetAPICallInfo, 2 is APICall
                // or APICallOnce and 3 is the instrumented method, so 4 is whoever called it.
                MethodBase method = new StackFrame(skipFrames, false).GetMethod();
                Type callerType = method.DeclaringType;
                if (_InternalAssemblies.Contains(callerType.Assembly))
                {
                    return CallerInfo.Internal;
                }
                if (_KnownCallerTypeNames.Contains(callerType.FullName))
                {
                    return CallerInfo.Internal;
                }
                string np = callerType.Namespace;
                if (np != null)
                {
                    if (np.StartsWith("AutomationExamples"))
                    {
                        return CallerInfo.ExampleCode;
                    }
                    else if (np.StartsWith("FCPro.Automation.Helpers"))
                    {
                        // Only helper callers get a new instance, labelled Class.Method; every
                        // other result is a shared static instance.
                        return new CallerInfo(callerType.Name + "." + method.Name, CallerFamily.AutomationHelpers);
                    }
                    else if (np.StartsWith("System.Runtime.Remoting"))
                    {
                        // currently running the .NET remoting client
                        return CallerInfo.Remote;
                    }
                }
                return CallerInfo.External;
            }
            catch { }
            return CallerInfo.Unknown;
        }
        /// <summary>
        /// Identifies high-level information about the most recent
        /// method called on an FCPro automation object. Includes the
        /// objected type, method name, and caller categories.
        /// </summary>
        public static APICallInfo GetAPICallInfo()
        {
            APICallInfo info = new APICallInfo();
            // For an internal or remote caller only Caller0Family is filled and Type and Member
            // stay null, which is all IsInternal and IsRemote need to stop the report.
            CallerInfo caller0Info = GetCallerInfo(4);
            if (caller0Info.Family == CallerFamily.Internal || caller0Info.Family == CallerFamily.Remote)
            {
                info.Caller0Family = caller0Info.Family;
                return info;
            }
            if (caller0Info.Family == CallerFamily.AutomationHelpers)
            {
                // skip over call to AutomationHelpers
                int skip = 5;
                CallerInfo caller1Info = GetCallerInfo(skip);
                // Chained helpers shift caller0 outward, so it ends as the outermost helper and
                // caller1 as the first frame beyond it. Example: frames 4 and 5 in the helper
                // namespace and frame 6 in user code give caller0 as the frame-5 helper's
                // Class.Method, and caller1 as External with a null member.
                while (caller1Info.Family == CallerFamily.AutomationHelpers)
                {
                    caller0Info = caller1Info;
                    skip++;
                    caller1Info = GetCallerInfo(skip);
                }
                info.Caller1 = caller1Info.Member;
                info.Caller1Family = caller1Info.Family;
            }
            info.Caller0 = caller0Info.Member;
            info.Caller0Family = caller0Info.Family;
            // Frame 2 from here is the instrumented method, so its interface name and short member
            // name become the reported Type and Member.
            MethodBase method = new StackFrame(2, false).GetMethod();
            string type = GetInterface(method).Name;
            string member = method.Name;
            if (member.Contains("."))
            {
                member = member.Split('.').Last();
            }
            info.Type = type;
            info.Member = member;
            return info;
        }

        /// <summary>
        /// Scans outward from the caller's frame and returns the host kind for the first frame
        /// whose declaring type's full name has one of the listed prefixes; with no match it falls
        /// back on whether a managed entry assembly exists.
        /// </summary>
        public static AppType GetLocalAppType()
        {
            try
            {
                StackTrace trace = new StackTrace(1);
                for (int i = 0; i < trace.FrameCount; i++)
                {
                    StackFrame frame = trace.GetFrame(i);
                    if (frame != null)
                    {
                        MethodBase method = frame.GetMethod();
                        if (method != null)
                        {
                            var typeName = method.DeclaringType.FullName;
                            if (typeName.StartsWith("AutomationExamples"))
                            {
                                return AppType.ExampleCode;
                            }
                            else if (typeName.StartsWith("Python.Runtime"))
                            {
                                return AppType.PythonDotNET;
                            }
                            else if (typeName.StartsWith("NationalInstruments"))
                            {
                                return AppType.LabView;
                            }
                        }
                    }
                }
                // if there's no entry assembly, then the application is utilizing the COM interfaces
                if (Assembly.GetEntryAssembly() == null)
                {
                    return AppType.Native;
                }
                return AppType.DotNET;
            }
            catch { }
            return AppType.Unknown;
        }

        public static IApplicationServer AppServer { get; set; }

        /// <summary>
        /// Reports one call of the instrumented method to the host with the once flag False; args
        /// are the values passed to that call.
        /// </summary>
        public static void APICall(params object[] args)
        {
            // Nothing is gathered when reporting is off or no host is attached, so no stack walk
            // happens then.
            if (!IsEnabled || AppServer == null)
            {
                return;
            }
            try
            {
                APICallInfo info = GetAPICallInfo();
                if (info.IsInternal || info.IsRemote)
                {
                    return;
                }

                // build an argument array and pass it to the host
                List<string> arguments = new List<string>(6/* min capacity */);
                // Fixed layout: marker, interface name, member, once flag, caller0, caller1, then
                // one string per argument. Example: APICall(3, null) sends eight entries ending in
                // 3 and null; the caller entries themselves may be null.
                arguments.Add("_APICALL_");
                arguments.Add(info.Type); // type
                arguments.Add(info.Member); // member
                arguments.Add("False"); // once
                arguments.Add(info.Caller0); // caller0
                arguments.Add(info.Caller1); // caller1
                if (args != null && args.Length > 0)
                {
                    foreach (object obj in args)
                    {
                        arguments.Add(TryToString(obj, "null"));
                    }
                }
                AppServer.APICall(arguments.ToArray());
            }
            catch (Exception)
            {
                // Any failure, including one thrown by the host, is swallowed so the instrumented
                // API keeps working. From the tenth failure across both report methods on, each
                // failure sets IsEnabled to false. Because the counter stays at ten or more,
                // setting IsEnabled to true again lasts only until the next failure.
                _ExceptionCount++;
                if (_ExceptionCount >= 10)
                {
                    _IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Same as APICall except that the once flag is True.
        /// </summary>
        public static void APICallOnce(params object[] args)
        {
            if (!IsEnabled || AppServer == null)
            {
                return;
            }
            try
            {
                APICallInfo info = GetAPICallInfo();
                if (info.IsInternal || info.IsRemote)
                {
                    return;
                }

                // build an argument array and pass it to the host
                List<string> arguments = new List<string>(6/* min capacity */);
                arguments.Add("_APICALL_");
                arguments.Add(info.Type); // type
                arguments.Add(info.Member); // member
                arguments.Add("True"); // once
                arguments.Add(info.Caller0); // caller0
                arguments.Add(info.Caller1); // caller1
                if (args != null && args.Length > 0)
                {
                    foreach (object obj in args)
                    {
                        arguments.Add(TryToString(obj, "null"));
                    }
                }

                AppServer.APICall(arguments.ToArray());
            }
            catch (Exception)
            {
                _ExceptionCount++;
                if (_ExceptionCount >= 10)
                {
                    _IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// A null argument becomes the given placeholder text instead of a null entry.
        /// </summary>
        private static string TryToString(object obj, string nullValue)
        {
            return (obj == null) ? nullValue : obj.ToString();
        }
    }

    /// <summary>
    /// Result of classifying one stack frame: the family plus, for helpers and example code, a
    /// member label.
    /// </summary>
    internal class CallerInfo
    {
        /// <summary>
        /// Shared instances that GetCallerInfo returns for every family except helpers.
        /// </summary>
        public static readonly CallerInfo Unknown = new CallerInfo(null, CallerFamily.Unknown);
        public static readonly CallerInfo Internal = new CallerInfo(null, CallerFamily.Internal);
        public static readonly CallerInfo External = new CallerInfo(null, CallerFamily.External);
        public static readonly CallerInfo ExampleCode = new CallerInfo("ExampleCode", CallerFamily.ExampleCode);
        public static readonly CallerInfo Remote = new CallerInfo(null, CallerFamily.Remote);

        public CallerInfo()
        {
        }
        public CallerInfo(string member, CallerFamily family)
        {
            this.Member = member;
            this.Family = family;
        }
        public string Member { get; set; }
        public CallerFamily Family { get; set; }
    }

    /// <summary>
    /// Flattened view of one reported call, filled by GetAPICallInfo; IsInternal and IsRemote look
    /// only at Caller0Family.
    /// </summary>
    internal class APICallInfo
    {
        public APICallInfo()
        {
        }
        public string Type { get; set; }
        public string Member { get; set; }
        public string Caller0 { get; set; }
        public string Caller1 { get; set; }
        public CallerFamily Caller0Family { get; set; }
        public CallerFamily Caller1Family { get; set; }
        public bool IsInternal
        {
            get { return this.Caller0Family == CallerFamily.Internal; }
        }
        public bool IsRemote
        {
            get { return this.Caller0Family == CallerFamily.Remote; }
        }
    }
}
