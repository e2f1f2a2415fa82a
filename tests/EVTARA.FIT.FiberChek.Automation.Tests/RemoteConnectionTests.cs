using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Xunit;

namespace EVTARA.FIT.FiberChek.Automation.Tests
{
    /// <summary>
    /// 021's remote client (FiberChekPRO) against an IPC server channel in this process that
    /// publishes FCProAutomationHelper as the program does (019 FCProUIBootstrapper). Under Mono the
    /// client objects that implement IApplication cannot load (its members use WPF types, and Mono
    /// has no PresentationFramework), so the value read back is the helper's answer to
    /// IsRunningRemotely, and the failure goes through ConnectRemoteInternal, the call inside
    /// ConnectRemote.
    /// </summary>
    public class RemoteConnectionTests
    {
        static readonly int Port = 41000 + Process.GetCurrentProcess().Id % 10000;

        [Fact]
        public void IsRunningRemotely_ReadsTheServedHelperBack()
        {
            Hashtable properties = new Hashtable();
            properties["name"] = "FCPro";
            properties["portName"] = "localhost:" + Port;
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, provider), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(FCProAutomationHelper), "FCProAutomationHelper", WellKnownObjectMode.SingleCall);

            // No FiberChekPRO assembly with a running application is loaded here yet.
            Assert.False(FiberChekPRO.IsRunningRemotely(Port));

            // The helper looks for the program's ApplicationImpl.Instance; a stand-in holding an
            // instance is emitted under the program's assembly and type names.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("FiberChekPRO"), AssemblyBuilderAccess.Run);
            var type = assembly.DefineDynamicModule("FiberChekPRO").DefineType("EVTARA.FIT.FiberChek.Automation.ApplicationImpl", TypeAttributes.Public);
            var getter = type.DefineMethod("get_Instance", MethodAttributes.Private | MethodAttributes.Static | MethodAttributes.SpecialName, typeof(object), Type.EmptyTypes);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Newobj, typeof(object).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Ret);
            type.DefineProperty("Instance", PropertyAttributes.None, typeof(object), Type.EmptyTypes).SetGetMethod(getter);
            type.CreateType();

            Assert.True(FiberChekPRO.IsRunningRemotely(Port));
            Assert.False(FiberChekPRO.IsRunningRemotely(Port + 1));
        }

        [Fact]
        public void ConnectRemote_ToAPortNobodyServes_ThrowsRemotingException()
        {
            Assert.ThrowsAny<RemotingException>(() => FiberChekPRO.ConnectRemoteInternal(Port + 2));
            Assert.Null(FiberChekPRO.Application);
        }
    }
}
