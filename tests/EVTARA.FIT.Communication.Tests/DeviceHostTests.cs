/*
 * Exercises a device host base against an in-memory fake device. Host property and command objects
 * send interface messages through the fake interface, and a composite processor turns them into
 * ASCII text such as "GAIN?" or "GAIN 7". A thread-pool callback plays the device and replies, and
 * the processor turns the reply back into an interface message, which is raised as
 * InterfaceMessageReceived. Because replies come from pool threads, the tests wait with timeouts.
 */
using System;
using System.Text;
using System.Threading;
using EVTARA.FIT.Devices;
using Xunit;

namespace EVTARA.FIT.Communication.Tests
{
	public class DeviceHostTests
	{
		// Translates "Gain" interface messages to "GAIN?" / "GAIN n" text and replies back.
		class GainProcessor : IMessageProcessor
		{
			public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
			public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;
			public void ProcessMessage(InterfaceMessage m)
			{
				// Null Data means a query, so type Gain becomes "GAIN?". Data 7 means a set, so it
				// becomes "GAIN 7".
				var text = m.Data == null ? m.MessageType.ToString().ToUpperInvariant() + "?" : m.MessageType.ToString().ToUpperInvariant() + " " + m.Data;
				DeviceMessageReady(this, new DeviceMessageEventArgs(new DeviceMessage(m.MessageType, Encoding.ASCII.GetBytes(text))));
			}
			public void ProcessMessage(DeviceMessage d)
			{
				var text = Encoding.ASCII.GetString(d.Data);
				// The text "ERR" becomes an interface message with null data and the error flag
				// set. Any other reply must be an integer, or int.Parse throws on the pool thread.
				InterfaceMessageReady(this, new InterfaceMessageEventArgs(text == "ERR" ? new InterfaceMessage(d.TypeCode, null, true) : new InterfaceMessage(d.TypeCode, int.Parse(text))));
			}
		}

		// A device interface joined to a fake device holding one gain register; it ignores "Mute".
		class Interface : IDeviceInterface
		{
			readonly CompositeMessageProcessor _proc = new CompositeMessageProcessor();
			/// <summary>
			/// The register starts at 3, which is the value the first query in the round-trip test
			/// expects.
			/// </summary>
			int _gain = 3;
			/// <summary>
			/// Counts every text the fake device receives, including the ignored MUTE. It is a
			/// public field so that Interlocked can update it from pool threads.
			/// </summary>
			public int Commands;
			public Interface()
			{
				_proc.AddChild(new GainProcessor());
				_proc.InterfaceMessageReady += (s, e) => InterfaceMessageReceived(this, e);
				// Queuing the device work on the thread pool makes the reply arrive
				// asynchronously, not on the caller's stack inside SendInterfaceMessage.
				_proc.DeviceMessageReady += (s, e) => ThreadPool.QueueUserWorkItem(o => Device(e.Message));
			}
			void Device(DeviceMessage m)
			{
				var text = Encoding.ASCII.GetString(m.Data);
				Interlocked.Increment(ref Commands);
				// MUTE gets no reply at all. A wait on anything sent as a Mute message can
				// therefore only time out or be released.
				if (text.StartsWith("MUTE"))
					return;
				if (text.StartsWith("GAIN "))
				{
					var v = int.Parse(text.Substring(5));
					// Values above 10 get "ERR" and leave the register unchanged; for example,
					// "GAIN 11" after "GAIN 7" keeps 7.
					if (v > 10) { _proc.ProcessMessage(new DeviceMessage(m.TypeCode, Encoding.ASCII.GetBytes("ERR"))); return; }
					_gain = v;
				}
				// A query and an accepted set both answer with the current register value.
				_proc.ProcessMessage(new DeviceMessage(m.TypeCode, Encoding.ASCII.GetBytes(_gain.ToString())));
			}
			public bool SendInterfaceMessage(InterfaceMessage msg) { _proc.ProcessMessage(msg); return true; }
			public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;
			public object ConnectionPathID { get { return "fake"; } }
			public void Connect() { }
			public void Disconnect() { }
			public bool IsConnected { get { return true; } }
			public bool IsDisposed { get { return false; } }
			public string ModelInfo { get { return null; } }
			public object Discoverer { get { return null; } }
			public event EventHandler Disconnected;
			public void Dispose() { }
		}

		class Host : DeviceHostBase
		{
			public readonly DeviceProperty<int> Gain;
			public readonly DeviceCommand Mute;
			public readonly ReadOnlyDeviceProperty<int> Silent;
			public Host(Interface i) : base(i)
			{
				Gain = new DeviceProperty<int>("Gain", "Gain", _deviceInterface, _abortAllWaitingHandle);
				Mute = new DeviceCommand("Mute", _deviceInterface);
				// Silent goes out as Mute messages, which the fake device never answers; the
				// timeout test relies on this.
				Silent = new ReadOnlyDeviceProperty<int>("Silent", "Mute", _deviceInterface, _abortAllWaitingHandle);
				RegisterAllMembers(typeof(Host));
			}
			public void Detach() { DetatchDeviceInterface(); }
		}

		[Fact]
		public void PropertyAndCommand_RoundTrip()
		{
			var iface = new Interface();
			var host = new Host(iface);
			int changed = 0;
			host.Gain.PropertyChanged += (s, e) => { if (e.NewValue == 7) changed++; };

			int v;
			Assert.True(host.Gain.GetValue(2000, out v));
			Assert.Equal(3, v);
			Assert.True(host.Gain.SetValue(2000, 7));
			Assert.Equal(7, host.Gain.Value);
			Assert.True(SpinWait.SpinUntil(() => changed == 1, 2000));   // the change may be reported from the receiving thread
			Assert.False(host.Gain.SetValue(2000, 11));   // the device answers with an error
			Assert.True(host.Gain.ReturnedError);
			// The rejected set leaves the host's value at 7.
			Assert.Equal(7, host.Gain.Value);

			host.Mute.Execute();
			// Four commands reach the device: the query, set 7, the rejected set 11 and MUTE.
			Assert.True(SpinWait.SpinUntil(() => iface.Commands == 4, 2000));
		}

		[Fact]
		public void UnansweredQuery_TimesOut_AndDetachReleasesWaiters()
		{
			var host = new Host(new Interface());
			ExecutedEventArgs executed = null;
			host.Silent.Executed += (s, e) => executed = e;

			int v;
			// With no reply, the 150 ms wait returns false, and Executed reports the timeout
			// together with the wait used.
			Assert.False(host.Silent.GetValue(150, out v));
			Assert.True(executed.TimedOut);
			Assert.Equal(150, executed.WaitTimeOut.Milliseconds);

			// Detaching from another thread after 100 ms must end the Forever wait with false,
			// well under the 5 s bound.
			ThreadPool.QueueUserWorkItem(o => { Thread.Sleep(100); host.Detach(); });
			var t = Environment.TickCount;
			Assert.False(host.Silent.GetValue(WaitTimeOut.Forever, out v));
			Assert.True(Environment.TickCount - t < 5000);
		}
	}
}
