using System;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    /// <summary>
    /// EventArgs for Firmware download progress
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        #region Constructors

        public DownloadProgressEventArgs()
        { }

        /// <summary>
        /// FractionComplete should be null unless state is downloading, e.g. 0.25 when a quarter is
        /// done; result applies only once complete.
        /// </summary>
        public DownloadProgressEventArgs(DownloadState state, double? fractionComplete, DownloadResult result)
        {
            State = state;
            FractionComplete = fractionComplete;
            Result = result;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The state of the download
        /// </summary>
        public DownloadState State { get; private set; }

        /// <summary>
        /// Fraction complete if State is DownloadState.DOWNLOADING, null otherwise
        /// </summary>
        public double? FractionComplete { get; private set; }

        /// <summary>
        /// Result value when State is DownloadState.COMPLETE or null otherwise
        /// </summary>
        public DownloadResult Result { get; private set; }

        #endregion Properties
    }
}
