using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Represents a PowerChek device stream.
    /// </summary>
    internal class PowerChekHIDStream : HIDIOStream, IPowerChekStream
    {
        #region Fields

        /// <summary>
        /// Kept only so the discovery that created this stream can be read back through Discoverer;
        /// the stream never uses it.
        /// </summary>
        private Object _discoverer;

        #endregion //Fields

        /// <summary>
        /// Initializes a new PowerChekHIDStream instance.
        /// </summary>
        public PowerChekHIDStream(String hidPath, object discoverer)
            : base(hidPath)
        {
            _discoverer = discoverer;
        }

        #region IPowerChekStream Members

        /// <summary>
        /// Gets the PowerChek device discoverer.
        /// </summary>
        public Object Discoverer
        {
            get { return _discoverer; }
        }

        /// <summary>
        /// Gets the current stream mode (always returns USB).
        /// </summary>
        public PowerChekStreamMode Mode
        {
            // A HID stream is always the USB tether, so the mode is fixed and this class never
            // raises ModeChanged.
            get { return PowerChekStreamMode.USB; }
        }

        /// <summary>
        /// Occurs when the stream mode changes (never fires).
        /// </summary>
        public event EventHandler<EventArgs<PowerChekStreamMode>> ModeChanged;

        #endregion //IPowerChekStream members
    }
}
