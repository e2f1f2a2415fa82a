/*
 * Wraps a result code in an exception. Its message comes from ResultCodes.GetMessage, or is a
 * fixed API_ERROR text that keeps the failing call's exception as its inner exception.
 */
using System;

namespace FCPro.Automation.Helpers
{
    public class NonSuccessResultException : Exception
    {
        public string ResultCode { get; private set; }

        public NonSuccessResultException(string resultCode) 
            : base(ResultCodes.GetMessage(resultCode))
        {
            ResultCode = resultCode;
        }

        public NonSuccessResultException(Exception innerException) 
            : base("API_ERROR: An exception was thrown by the underlying API call.", innerException)
        {
            ResultCode = "API_ERROR";
        }
    }
}
