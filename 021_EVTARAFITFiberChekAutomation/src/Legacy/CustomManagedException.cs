using System;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
    /// <summary>
    /// Represents an error that is not a CLS-compliant error, and is instead thrown as a COM exception.
    /// </summary>
    public class CustomManagedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CustomManagedException class
        /// with a specified error message and a specified HRESULT.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="hresult">The HRESULT value.</param>
        public CustomManagedException(string message, int hresult)
            : base(message)
        {
            // The HRESULT is carried on the exception so COM callers receive it.
            HResult = hresult;
        }
    }
}
