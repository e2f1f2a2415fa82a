using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Represents a Minnow device stream.
    /// </summary>
    internal class MinnowStream : HIDIOStream, IMinnowStream
    {
        #region Fields

        /// <summary>
        /// Kept only so the discovery that created this stream can be read back through Discoverer;
        /// the stream itself never uses it.
        /// </summary>
        private Object _discoverer;

        #endregion //Fields

        /// <summary>
        /// Initializes a new MinnowIoStream instance.
        /// </summary>
        public MinnowStream(String hidPath, object discoverer)
            : base(hidPath)
        {
            _discoverer = discoverer;
        }

        #region IMinnowStream Members

        /// <summary>
        /// Gets the Minnow device discoverer.
        /// </summary>
        public Object Discoverer
        {
            get { return _discoverer; }
        }

        #endregion //IMinnowStream members
    }
}
