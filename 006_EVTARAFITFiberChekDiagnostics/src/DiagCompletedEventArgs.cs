using System;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
    /// <summary>
    /// Carries the outcome of a finished diagnostic run; Success and Cancelled are independent
    /// flags, so callers should check Cancelled before trusting ErrorMsg.
    /// </summary>
    public class DiagCompletedEventArgs : EventArgs
    {
        public DiagCompletedEventArgs(bool success, bool cancelled, string errorMsg)
        {
            Success = success;
            Cancelled = cancelled;
            ErrorMsg = errorMsg;
        }

        /// <summary>True if it completed successfully.</summary>
        public bool Success { get; private set; }

        /// <summary>True if it was cancelled before successfully completing.</summary>
        public bool Cancelled { get; private set; }

        /// <summary>Error message if there was an error.</summary>
        public string ErrorMsg { get; private set; }
    }
}
