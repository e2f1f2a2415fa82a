/*
 * Specializes a Bluetooth stream for devices of class POWERCHEK_COD: each write is framed behind a
 * fixed 4-byte header, and each read is cut to the 16 bytes that follow its first 4. Once opened,
 * a 1500 ms timer sends a heartbeat probe, a marker byte plus six random bytes, and waits up to
 * 2000 ms for OnDataRead to signal a reply. After MaxSkippedHeartbeats probes in a row go
 * unanswered, it raises LostHeartbeat and closes the stream. HeartbeatEnabled pauses and resumes
 * the probes, clearing the skip count when they resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Devices;
using InTheHand.Net.Sockets;
using EVTARA.FIT.DotNetCommons;
using System.Timers;


namespace EVTARA.FIT.USBPowerMeter
{
    public class PowerChekBTStream : BluetoothStream, IPowerChekStream
    {
        #region Member Variables

        public const int POWERCHEK_COD = 0x800114;
        /// <summary>
        /// DEFAULT_HEADER is copied in front of every outgoing payload.
        /// </summary>
        private const int MaxSkippedHeartbeats = 2; private static byte[] DEFAULT_HEADER = { 0x00, 0x91, 0x01, 0x00 };
        private object _discoverer;

        /// <summary>
        /// Signaled by OnDataRead and reset just before each probe is written.
        /// </summary>
        private System.Threading.ManualResetEvent _echoWait = new System.Threading.ManualResetEvent(false); private Random _random = new Random();
        private byte[] _echoData = new byte[6];
        /// <summary>
        /// Probe interval in ms; the handler stops the timer, so only one probe is in flight at a
        /// time.
        /// </summary>
        private Timer _pulseTimer;
        private bool _heartbeatEnabled = true; private int _skippedHeartbeatCount;
        #endregion
        
        public PowerChekBTStream(InTheHand.Net.Sockets.BluetoothDeviceInfo deviceInfo, object discoverer)
            : base(deviceInfo, new[] { POWERCHEK_COD }, 20) {
            _discoverer = discoverer;

            // Bluetooth support
            _pulseTimer = new Timer(1500.0);
            _pulseTimer.Elapsed += new ElapsedEventHandler(pulseTimer_Elapsed);
        }

        #region IPowerChekStream Members

        public object Discoverer {
            get {
                return _discoverer;
            }
        }

        public PowerChekStreamMode Mode {
            get {
                return PowerChekStreamMode.BT;
            }
        }

        public event EventHandler<EventArgs<PowerChekStreamMode>> ModeChanged;

        #endregion

        #region Overrides
        
        /// <summary>
        /// Wrap the outgoing data with PowerChek headers.
        /// </summary>
        protected override byte[] PreprocessWriteBuffer(byte[] buffer)
        {
            // 4 header bytes plus at most 8 payload bytes; a 7-byte probe fills bytes 4 to 10 and
            // byte 11 stays zero.
            byte[] processedBuffer = new byte[12];
            DEFAULT_HEADER.CopyTo(processedBuffer, 0);
            buffer.CopyTo(processedBuffer, 4);

            return processedBuffer;
        }
        
        /// <summary>
        /// Remove the PowerChek incoming headers from the incoming data.
        /// </summary>
        protected override byte[] PreprocessReadBuffer(byte[] buffer, int bytesRead)
        {
            // extract the data minus the PowerChek header
            byte[] processedBuffer = new byte[16];
            // Copies bytes 4 to 19 whatever bytesRead says, so the buffer must hold at least 20
            // bytes.
            Array.Copy(buffer, 4, processedBuffer, 0, processedBuffer.Length);
            
            return processedBuffer;
        }
        
        #endregion

        #region Opening Streams

        /// <summary>
        /// Heartbeats start only once the stream is open.
        /// </summary>
        protected override void OnOpened() {
            _pulseTimer.Start();
        }

        #endregion

        #region Heartbeat

        public event EventHandler LostHeartbeat;

        public bool HeartbeatEnabled { get { return _heartbeatEnabled; } set {
            // Re-enabling clears the skip count so earlier misses do not count against the new
            // run.
            if ( _heartbeatEnabled != value ) {
                _heartbeatEnabled = value;
                if (_heartbeatEnabled) {
                    _skippedHeartbeatCount = 0;
                    _pulseTimer.Start();
                } else {
                    _pulseTimer.Stop();
                }
            }                
        } }

        private void pulseTimer_Elapsed(object sender, EventArgs e) {
            _pulseTimer.Stop();

            // write a random data pattern to the target meter
            _random.NextBytes(_echoData);
            byte[] pulseData = new byte[7];
            pulseData[0] = 0xb3;
            Array.Copy(_echoData, 0, pulseData, 1, 6);

            // setup to catch request and wait
            _echoWait.Reset();
            Write(pulseData, 0, 7);
            bool echoSignaled = _echoWait.WaitOne(2000);

            // If heartbeats were disabled during the wait, the result is neither counted nor is
            // the timer restarted.
            if ( !_heartbeatEnabled ) { return; }

            // see if response was received
            if ( echoSignaled ) {

                // reset our history of skipped heartbeats
                _skippedHeartbeatCount = 0;
                _pulseTimer.Start();

            } else {

                // heartbeat skipped, increment counter
                if ((++_skippedHeartbeatCount) < MaxSkippedHeartbeats) {
                    Logger.Debug("Skipped {0} heartbeat{1}", _skippedHeartbeatCount, _skippedHeartbeatCount > 1 ? "s" : "");
                    _pulseTimer.Start();
                } else {

                    // no response lost heartbeat, need to close stream
                    if (LostHeartbeat != null) { LostHeartbeat(this, EventArgs.Empty); }
                    Logger.Debug("Lost heartbeat");
                    Close();
                }
            }
        }

        protected override void OnDataRead(byte[] data) {
            // Any read with a nonzero first byte counts as a reply; its contents are not compared
            // with the probe.
            if ( data != null && data.Length > 0 && data[0] != 0 ) {
                _echoWait.Set();
            }
        }

        private static bool ResponseMatches(byte[] echo, byte[] response) {
            if ( response.Length < echo.Length + 2 ) {
                return false;
            }
            for ( int i = 0, j = 2; i < echo.Length && j < response.Length; i++, j++) {
                if ( echo[i] != response[j] ) {
                    return false;
                } 
            }
            return true;
        }

        #endregion
    }
}
