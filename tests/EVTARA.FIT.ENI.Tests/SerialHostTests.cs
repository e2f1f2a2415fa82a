/*
 * Tests ENIDeviceHost against a scripted instrument. A background thread accepts one TCP client on
 * a loopback port, reads each command line and writes the canned reply chosen by Answer. The host
 * sits on an ENIDeviceInterface over a TCPClientStream to that port, so its queries for model,
 * firmware, app list and stored readings all cross the socket. Each test disposes the host and
 * then stops the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVTARA.FIT.Communication.Streams;
using Xunit;

namespace EVTARA.FIT.ENI.Tests
{
    /// <summary>
    /// ENIDeviceHost over one end of a connected pair of streams; the test plays the instrument on the other.
    /// </summary>
    public class SerialHostTests
    {
        /// <summary>
        /// Returning null means nothing is written back. Unlisted queries ending in ? get "0", and
        /// plain commands get no reply.
        /// </summary>
        private static string Answer(string line, string firmware)
        {
            if (line == ":SYSTEM:DEV:DATA:INST:NAME?") return "ENI-TEST";
            if (line == ":SYSTEM:SW:VER:NUMB?") return firmware;
            // Left unanswered so a test can see how the host copes with a query that never gets a
            // reply.
            if (line == ":TEST:SILENT?") return null;
            if (line == ":APPM:LIST?") return "LOSS, TIER1";
            if (line == ":SYST:ERR?") return "0,\"No error\"";
            // Only this project, fiber and data name get the LOSS record, while every TIER1 read
            // below gets the same record whatever storage name it asks for.
            if (line.StartsWith(":LOSS:STOR:RD? \"P1\",\"Fiber7\",\"DATA_0001\""))
                return "APPNAME,LOSS;/SENS_WLEN,1550;/POW_DB_WLEN,1.75,1;/POW_THRS_EVAL_WLEN,0";
            if (line.StartsWith(":TIER1:STOR:RD?"))
                return "WLENSUFFIX,1;/SENS_WLEN,1310;/FIB_LNGT,152.4;/THRS_EVAL,0";
            return line.EndsWith("?") ? "0" : null;
        }

        /// <summary>Plays the instrument on a loopback port; returns the listener.</summary>
        private static TcpListener StartInstrument(string firmware)
        {
            // Port 0 lets the system pick a free port; Connect reads the chosen one back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread, so one still blocked in Accept or ReadLine does not keep the
            // process alive.
            var instrument = new Thread(() =>
            {
                try
                {
                    // Only one client is accepted, so each listener serves a single connection.
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                    {
                        client.ReceiveTimeout = 60000;
                        string line;
                        // ReadLine returns null once the host closes its side, which ends the loop
                        // and the thread.
                        while ((line = reader.ReadLine()) != null)
                        {
                            var reply = Answer(line.Trim(), firmware);
                            if (reply != null) writer.WriteLine(reply);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            instrument.Start();
            return listener;
        }

        private static ENIDeviceInterface Connect(TcpListener listener)
        {
            // The loopback address the listener is bound to, on its assigned port.
            return new ENIDeviceInterface(new TCPClientStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        }

        [Fact]
        public void Host_QueriesInstrument_AndParsesReadings()
        {
            var listener = StartInstrument("1.30");
            var host = new ENIDeviceHost(Connect(listener));
            try
            {
                Assert.True(host.IsConnected);
                Assert.Equal("ENI-TEST", host.Model);
                Assert.Equal(new[] { "LOSS", "TIER1" }, host.DeviceAppNames);

                var loss = (LossApp)host.GetApp("LOSS");
                // The reply carries no fiber field, yet FiberID is expected to be Fiber7 from the
                // StorageName asked for. A power of 1.75 with threshold evaluation 0 gives a
                // passing reading.
                var reading = loss.GetReading(new StorageName("P1", "Fiber7", "DATA_0001"));
                Assert.Equal(1550, reading.Wavelength);
                Assert.Equal(1.75, reading.PowerdB.Power);
                Assert.True(reading.Passes);
                Assert.Equal("Fiber7", reading.FiberID);

                // DATA_0002 is still answered, since Answer matches TIER1 reads on the command
                // prefix alone.
                var tier1 = ((ITier1App)host.GetApp("TIER1")).GetWavelengthResult(new StorageName("P1", "Fiber7", "DATA_0002"));
                Assert.Equal(152.4, tier1.FiberLength);
                Assert.True(tier1.OverallPassFail);
                Assert.Contains("/FIB_LNGT,152.4", tier1.OriginalString);
            }
            finally
            {
                host.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void Host_BuildsDeviceInfo_WhenFirmwareVersionHasSuffix()
        {
            var listener = StartInstrument("1.30b");
            var host = new ENIDeviceHost(Connect(listener));
            try
            {
                var info = host.GetDeviceInfo();
                Assert.Equal("ENI-TEST", info.Model);
                // With firmware 1.30b the info is still built: Model comes from the name query and
                // FirmwareVersion is left null.
                Assert.Null(info.FirmwareVersion);
            }
            finally
            {
                host.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void Host_GoesOn_AfterAnUnansweredQuery()
        {
            var listener = StartInstrument("1.30");
            var eni = Connect(listener);
            var host = new ENIDeviceHost(eni);
            var errors = new System.Collections.Generic.List<Exception>();
            // Attached after the host is constructed, so only input-processing errors from the two
            // queries below are collected.
            eni.InputProcException += (s, e) => errors.Add(e.Exception);
            try
            {
                // The instrument never answers this query; the send thread waits its 30 s and goes on.
                host.SendQuery(":TEST:SILENT?", 100);
                // 40000 ms is longer than the send thread's 30 s wait, so this query can still get
                // its answer once that wait ends.
                Assert.Equal("ENI-TEST", host.SendQuery(":SYSTEM:DEV:DATA:INST:NAME?", 40000));
                // The unanswered query must not raise an input-processing exception.
                Assert.Empty(errors);
            }
            finally
            {
                host.Dispose();
                listener.Stop();
            }
        }
    }
}
