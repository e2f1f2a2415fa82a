/*
 * Records automation API calls as "Automation"/"API Call" events on ActivityMonitor, tagged with
 * the API member, its arguments and the family of code that called it. The public Record methods
 * are meant to be called directly from inside an API member. Through GetAPICallInfo and
 * GetCallerInfo they read fixed stack depths: frame 2 of GetAPICallInfo is the API member and
 * frame 4 of GetCallerInfo is that member's caller. Calls from internal or remote callers are
 * skipped, and the rest go to DoRecordAPICall. AddInternalAssembly and AddKnownCallerTypeName fill
 * the sets that mark callers as internal. Recording also depends on IsEnabled and on
 * AutomationSession showing automation or a remote connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Analytics
{
    public static class AutomationUstats
    {
        /// <summary>
        /// Holds "Type.Member" keys already logged by a record-once call. It grows for the life of
        /// the process and is never cleared here.
        /// </summary>
        private static HashSet<string> _RecordOnceNames = new HashSet<string>();

        /// <summary>
        /// Holds full type names that count as Internal callers even when their assembly is not
        /// registered.
        /// </summary>
        private static HashSet<string> _KnownCallerTypeNames = new HashSet<string>();

        /// <summary>
        /// Any type from an assembly in this set counts as an Internal caller.
        /// </summary>
        private static HashSet<Assembly> _InternalAssemblies = new HashSet<Assembly>();
 
        /// <summary>
        /// Master switch. Callers can set it through IsEnabled, and the Record methods turn it off
        /// after repeated exceptions.
        /// </summary>
        private static bool _IsEnabled = true;

        /// <summary>
        /// Counts exceptions caught by the three Record methods together. When it reaches 10,
        /// _IsEnabled is turned off. It is never reset.
        /// </summary>
        private static int _ExceptionCount = 0;

        /// <summary>
        /// Builds the event dictionary. Example: type "ICam", member "Grab", args {5}, default
        /// session state gives mem=ICam.Grab, arg0=5, lat=1 (FCPro), rat=0 (None), with no rem, ro
        /// or hp keys. The args array must be non-null because its Length is read.
        /// </summary>
        public static void DoRecordAPICall(string type, string member, object[] args, bool recordOnce, bool isRemote, string caller0, string caller1)
        {
            if (!_IsEnabled)
                return;

            // This gate is repeated in every public Record method, so the cheap checks run before
            // any stack walk.
            if (!AutomationSession.HasAutomation && AutomationSession.RemoteConnectCount == 0)
                return;

            // Don't log each if this method should only get called once
            if (recordOnce)
            {
                // The check-and-add runs before the dictionary is built, so a repeated record-once
                // call costs only one set lookup.
                var key = $"{type}.{member}";
                if (_RecordOnceNames.Contains(key))
                    return;
                _RecordOnceNames.Add(key);
            }

            // Construct the dictionary used to log the event
            var dict = new Dictionary<string, string>();
            dict.Add("mem", type + "." + member);

            for (var i = 0; i < args.Length; i++)
                dict.Add("arg" + i, args[i].TryToString("null"));

            if (isRemote)
                dict.Add("rem", "1");

            if (recordOnce)
                dict.Add("ro", "1");

            if (caller0 != null)
            {
                dict.Add("clr0", caller0);

                // Only "ExampleCode" passes this check, which is the Member text of
                // CallerInfo.ExampleCode. Any other second-level caller is dropped.
                if (caller1 == "ExampleCode")
                    dict.Add("clr1", "ExampleCode");
            }

            // The enum values are stored as invariant integer text, so renumbering AppType changes
            // what was recorded earlier.
            dict.Add("lat", ((int)AutomationSession.LocalAppType).ToInvariantString());
            dict.Add("rat", ((int)AutomationSession.RemoteAppType).ToInvariantString());

            if (AutomationSession.HasPlugins)
                dict.Add("hp", "1");

            ActivityMonitor.Instance.TrackEvent("Automation", "API Call", dict);
        }

        /// <summary>
        /// Returns the interface whose mapping on the declaring type targets this method, so an
        /// implementing method is reported under the interface name. If no interface maps it, the
        /// declaring class is returned.
        /// </summary>
        private static Type GetInterface(MethodBase method)
        {
            var type = method.DeclaringType;

            foreach (var iface in type.GetInterfaces())
            {
                var map = type.GetInterfaceMap(iface);
                if (map.TargetMethods.Contains(method))
                    return iface;
            }

            return type;
        }

        /// <summary>
        /// Classifies the method at the given stack depth. It tests the internal assembly set, then
        /// the known type names, then three namespace prefixes in order, and otherwise returns
        /// External. Any exception during the lookup gives Unknown.
        /// </summary>
        public static CallerFamily GetCallerFamily(int skipFrames)
        {
            try
            {
                var frame = new StackFrame(skipFrames, false);

                var method = frame.GetMethod();

                Type type = method.DeclaringType;
                if (_InternalAssemblies.Contains(type.Assembly))
                    return CallerFamily.Internal;

                if (_KnownCallerTypeNames.Contains(type.FullName))
                    return CallerFamily.Internal;

                string namespaceStr = type.Namespace;
                if (namespaceStr != null)
                    {
                    if (namespaceStr.StartsWith("AutomationExamples"))
                        return CallerFamily.ExampleCode;

                    if (namespaceStr.StartsWith("FCPro.Automation.Helpers"))
                        return CallerFamily.AutomationHelpers;

                    if (namespaceStr.StartsWith("System.Runtime.Remoting"))
                        return CallerFamily.Remote;
                    }

                return CallerFamily.External;
            }
            catch { }

            return CallerFamily.Unknown;
        }

        /// <summary>
        /// Works like GetAPICallInfo but returns only families. It expects one recorder frame
        /// between itself and the API member, which puts the API member at frame 2 and its caller
        /// at frame 4 of GetCallerFamily.
        /// </summary>
        public static void GetAPICallProps(out string type, out string member, out CallerFamily caller0, out CallerFamily caller1)
        {
            type = member = null;
            // Zero is CallerFamily.Unknown, so every out value is defined before the early return.
            // After that return, type and member stay null.
            caller1 = caller0 = 0;

            caller0 = GetCallerFamily(4);
            if (caller0 == CallerFamily.Internal || caller0 == CallerFamily.Remote)
                return;

            if (caller0 == CallerFamily.AutomationHelpers)
            {
                // The loop walks outward past consecutive helper frames. It ends on the first
                // frame that is not a helper; a frame beyond the stack gives Unknown and also ends
                // it.
                var i = 5;
                do
                {
                    caller1 = GetCallerFamily(i);
                    i++;
                } while (caller1 == CallerFamily.AutomationHelpers);
            }

            var method = new StackFrame(2, false).GetMethod();

            var interfac = GetInterface(method);

            type = interfac.Name;
            member = method.Name;

            // Explicit interface implementations have dotted names, so only the last segment is
            // kept. For example, "Ns.IFoo.Start" becomes "Start".
            if (member.Contains("."))
                member = member.Split('.').Last();
        }

        /// <summary>
        /// Uses the same classification order as GetCallerFamily. Only AutomationHelpers gets a new
        /// instance, with "TypeName.MethodName" as Member. Every other result is a shared static
        /// CallerInfo, so changing its properties would affect all later calls.
        /// </summary>
        public static CallerInfo GetCallerInfo(int skipFrames)
        {
            try
            {
                var frame = new StackFrame(skipFrames, false);

                var method = frame.GetMethod();

                Type type = method.DeclaringType;
                if (_InternalAssemblies.Contains(type.Assembly))
                    return CallerInfo.Internal;

                if (_KnownCallerTypeNames.Contains(type.FullName))
                    return CallerInfo.Internal;

                string namespaceStr = type.Namespace;
                if (namespaceStr != null)
                    {
                    if (namespaceStr.StartsWith("AutomationExamples"))
                        return CallerInfo.ExampleCode;

                    if (namespaceStr.StartsWith("FCPro.Automation.Helpers"))
                        return new CallerInfo(type.Name + "." + method.Name, CallerFamily.AutomationHelpers);

                    if (namespaceStr.StartsWith("System.Runtime.Remoting"))
                        return CallerInfo.Remote;
                    }

                return CallerInfo.External;
            }
            catch{ }

            return CallerInfo.Unknown;
        }

        /// <summary>
        /// Example: user code calls HelperA, which calls HelperB, which calls the API member. Frame
        /// 4 is HelperB and frame 5 is HelperA, so caller becomes HelperA. Frame 6 is External,
        /// which gives Caller0 "HelperA.Method", Caller1 null and Caller1Family External. Calling
        /// this method through an extra wrapper would shift every frame by one.
        /// </summary>
        public static APICallInfo GetAPICallInfo()
        {
            var i = new APICallInfo();

            var caller = GetCallerInfo(4);

            // Type and Member stay null on this path, so callers must check IsInternal or IsRemote
            // before using them.
            if (caller.Family == CallerFamily.Internal || caller.Family == CallerFamily.Remote)
            {
                i.Caller0Family = caller.Family;
                return i;
            }

            if (caller.Family == CallerFamily.AutomationHelpers)
            {
                var j = 5;
                var caller1 = GetCallerInfo(j);

                while (caller1.Family == CallerFamily.AutomationHelpers)
                {
                    caller = caller1;
                    j++;
                    caller1 = GetCallerInfo(j);
                }

                // Caller1 is non-null only when the outer caller is example code, because the
                // other shared instances have a null Member.
                i.Caller1 = caller1.Member;
                i.Caller1Family = caller1.Family;
            }

            i.Caller0 = caller.Member;
            i.Caller0Family = caller.Family;

            var method = new StackFrame(2, false).GetMethod();

            var interfac = GetInterface(method);

            var type = interfac.Name;
            var member = method.Name;

            if (member.Contains("."))
                member = member.Split('.').Last();

            i.Type = type;
            i.Member = member;

            return i;
        }

        /// <summary>
        /// Logs every call. recordOnce and isRemote are both passed as false, so only the
        /// stack-derived type and member identify the call.
        /// </summary>
        public static void RecordAPICall(params object[] args)
        {
            //
            // Wrapped in try/catch because nested classes can be messy and we need to be fast in some cases
            //

            if (!_IsEnabled)
                return;

            if (!AutomationSession.HasAutomation && AutomationSession.RemoteConnectCount == 0)
                return;

            try
            {
                var i = GetAPICallInfo();

                if (i.IsInternal || i.IsRemote)
                    return;

                DoRecordAPICall(i.Type, i.Member, args, false, false, i.Caller0, i.Caller1);
            }
            catch (Exception)
            {
                _ExceptionCount++;

                // Once the count passes 10, every later failure keeps the switch off, even if
                // IsEnabled was set back to true in between.
                if (_ExceptionCount >= 10)
                    _IsEnabled = false;
            }
        }

        /// <summary>
        /// Logs only the first call for each stack-derived "Type.Member" key for the life of the
        /// process.
        /// </summary>
        public static void RecordAPICallOnce(params object[] args)
        {
            if (!_IsEnabled)
                return;

            if (!AutomationSession.HasAutomation && AutomationSession.RemoteConnectCount == 0)
                return;

            try
            {
                var i = GetAPICallInfo();

                if (i.IsInternal || i.IsRemote)
                    return;

                DoRecordAPICall(i.Type, i.Member, args, true, false, i.Caller0, i.Caller1);
            }
            catch (Exception)
            {
                _ExceptionCount++;

                if (_ExceptionCount >= 10)
                    _IsEnabled = false;
            }
        }

        /// <summary>
        /// The caller supplies the type and member names, but the stack walk still runs to filter
        /// out internal and remote callers. recordOnce is true, so each name pair is logged only
        /// once.
        /// </summary>
        public static void RecordAPICallOverride(string type, string member, params object[] args)
        {
            if (!_IsEnabled)
                return;

            if (!AutomationSession.HasAutomation && AutomationSession.RemoteConnectCount == 0)
                return;

            try
            {
                var i = GetAPICallInfo();

                if (i.IsInternal || i.IsRemote)
                    return;

                DoRecordAPICall(type, member, args, true, false, i.Caller0, i.Caller1);
            }
            catch (Exception)
            {
                _ExceptionCount++;

                if (_ExceptionCount >= 10)
                    _IsEnabled = false;
            }
        }

        /// <summary>
        /// Setting this to true does not reset _ExceptionCount. If 10 or more failures have already
        /// happened, the next exception turns recording off again at once.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
            }
        }

        /// <summary>
        /// The value must match Type.FullName exactly. Adding a duplicate has no effect.
        /// </summary>
        public static void AddKnownCallerTypeName(string typeName)
        {
            _KnownCallerTypeNames.Add(typeName);
        }

        public static void AddInternalAssembly(Assembly assy)
        {
            _InternalAssemblies.Add(assy);
        }

        /// <summary>
        /// Scans every frame above this method, nearest first, and the first matching type-name
        /// prefix wins. If none matches, it returns Native when there is no managed entry assembly
        /// and DotNET otherwise. An exception gives Unknown.
        /// </summary>
        public static AppType GetLocalAppType()
        {
            try
            {
                var trace = new StackTrace(1);

                for (var i = 0; i < trace.FrameCount; i++)
                {
                    var frame = trace.GetFrame(i);
                    if (frame == null)
                        continue;

                    var method = frame.GetMethod();
                    if (method == null)
                        continue;

                    // A frame whose method has no declaring type throws here, and the catch then
                    // returns Unknown for the whole scan.
                    string typeName = method.DeclaringType.FullName;

                    if (typeName.StartsWith("AutomationExamples"))
                        return AppType.ExampleCode;

                    if (typeName.StartsWith("Python.Runtime"))
                        return AppType.PythonDotNET;

                    if (typeName.StartsWith("NationalInstruments"))
                        return AppType.LabView;
                }

                if (Assembly.GetEntryAssembly() == null)
                    return AppType.Native;

                return AppType.DotNET;
            }
            catch { }

            return AppType.Unknown;
        }
    }
}
