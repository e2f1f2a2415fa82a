/*
 * Tests a TCP server stream that a device dials into. A loopback client connects and writes two
 * CR-framed commands in two pieces. The test checks that the bytes arrive in order, that a reply
 * the server sends reaches the client, and that the client hanging up disposes the server. Events
 * fire on other threads, so received bytes are gathered under a lock and every wait has a timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EVTARA.FIT.Communication.Streams;
using Xunit;

namespace EVTARA.FIT.Communication.Tests
{
	public class TCPServerStreamTests
	{
		static int FreePort()
		{
			// Port 0 lets the OS choose a free port. The listener is stopped at once so the server
			// under test can bind that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void DeviceDialsIn_FramedCommandsArrive_ReplyGoesBack_CloseDisposes()
		{
			var port = FreePort();
			var server = new TCPServerStream("127.0.0.1", port);
			int connected = 0;
			var disposed = new ManualResetEvent(false);
			var received = new List<byte>();
			var gotFrames = new ManualResetEvent(false);
			server.Connected += (s, e) => Interlocked.Increment(ref connected);
			server.Disposed += (s, e) => disposed.Set();
			server.MessageReceived += (s, bytes) =>
			{
				lock (received)
				{
					received.AddRange(bytes);
					// two CR-framed commands: "\rMOD\r" and "\rSNO\r"
					if (received.FindAll(b => b == '\r').Count == 4)
						gotFrames.Set();
				}
			};
			server.Start();

			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				var ns = client.GetStream();
				ns.ReadTimeout = 5000;
				var cmd = Encoding.ASCII.GetBytes("\rMOD\r\rSNO\r");
				// sent in two pieces, split inside a frame
				ns.Write(cmd, 0, 3);
				ns.Flush();
				// The pause makes it likely that the two writes arrive as separate reads, so the
				// stream must join a frame split across them.
				Thread.Sleep(50);
				ns.Write(cmd, 3, cmd.Length - 3);
				Assert.True(gotFrames.WaitOne(5000));
				Assert.Equal("\rMOD\r\rSNO\r", Encoding.ASCII.GetString(received.ToArray()));
				Assert.True(server.IsOpen);
				// Exactly one Connected event is raised for the one client.
				Assert.Equal(1, connected);

				server.Send(Encoding.ASCII.GetBytes("MOD=HD4i\r"));
				var buf = new byte[64];
				var sb = new StringBuilder();
				// TCP may split the reply, so reading continues until the trailing CR arrives.
				while (!sb.ToString().EndsWith("\r"))
					sb.Append(Encoding.ASCII.GetString(buf, 0, ns.Read(buf, 0, buf.Length)));
				Assert.Equal("MOD=HD4i\r", sb.ToString());
			}
			// the device hanging up disposes the stream, which lets discovery restart the server
			Assert.True(disposed.WaitOne(5000));
			Assert.True(server.IsDisposed);
			Assert.False(server.IsOpen);
		}
	}
}
