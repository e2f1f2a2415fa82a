using System;

namespace FCPro.Automation.Helpers
{
    /// <summary>
    /// Base class for wrapper helper objects.
    /// </summary>
    public abstract class HelperBase : IDisposable
    {
        private string _lastResultCode;
        private bool _throwOnNonSuccessResult;

        protected HelperBase()
        {
            // "NONE" is the starting value for the result code, the error string and the
            // missing-value marker.
            LastResultCode = "NONE";
            LastApiErrorString = "NONE";
            NullValue = "NONE";
        }

        /// <summary>
        ///  Indicates if helper methods throw exceptions when a result code when a non-success result is encountered.
        /// </summary>
        public bool ThrowOnNonSuccessResult
        {
            get
            {
                return _throwOnNonSuccessResult;
            }
            set
            {
                SetThrowOnNonSuccessResult(value);
            }
        }

        /// <summary>
        ///  Most recent action result code returned.
        /// </summary>
        public string LastResultCode
        {
            get
            {
                return _lastResultCode;
            }
            protected set 
            {
                SetLastResultCode(value);
            }
        }

        /// <summary>
        ///  Most recent exception thrown while calling the FiberChekPRO API.
        /// </summary>
        public Exception LastApiError { get; protected set; }

        /// <summary>
        ///  Most recent exception thrown while calling the FiberChekPRO API, in string form.
        /// </summary>
        public string LastApiErrorString { get; protected set; }

        /// <summary>
        ///  Indocates the value to return when a property value is not available.  Will be either a string or null.
        /// </summary>
        public string NullValue { get; set; }

        /// <summary>
        ///  Gets whether or not the object is currently connected to the target application.
        /// </summary>
        public abstract bool IsConnected { get; }


        protected string SetLastResultCode(string resultCode)
        {
            return SetLastResultCode(resultCode, null);
        }

        /// <summary>
        /// Any code other than API_ERROR clears the stored exception, so LastApiError always
        /// describes the current code only.
        /// </summary>
        protected string SetLastResultCode(string resultCode, Exception apiException)
        {
            _lastResultCode = resultCode;

            if (_lastResultCode != "API_ERROR")
            {
                LastApiError = null;
                LastApiErrorString = NullValue;
            }
            // Only "SUCCESS" and "NONE" count as non-failure; every other code, including the
            // class-specific ones, throws when throwing is on.
            if (ThrowOnNonSuccessResult && _lastResultCode != "SUCCESS" && _lastResultCode != "NONE")
            {
                // When there is an API exception it is wrapped, so the caller can reach the
                // underlying error.
                if (apiException != null)
                {
                    throw new NonSuccessResultException(apiException);
                }
                throw new NonSuccessResultException(_lastResultCode);
            }
            return resultCode;
        }

        protected string Success()
        {
            return SetLastResultCode("SUCCESS");
        }

        protected string NotConnected()
        {
            return SetLastResultCode("NOT_CONNECTED");
        }

        protected virtual void SetThrowOnNonSuccessResult(bool value)
        {
            _throwOnNonSuccessResult = value;
        }

        /// <summary>
        /// The exception is stored before SetLastResultCode runs, because that call may throw and
        /// would otherwise skip these assignments.
        /// </summary>
        protected virtual string OnApiError(Exception e)
        {
            LastApiError = e;
            LastApiErrorString = e.ToString();
            return SetLastResultCode("API_ERROR", e);
        }

        /// <summary>
        /// Runs a child helper's call and always returns its code, even when the child threw; an
        /// API error from the child is copied up so the parent's LastApiError names it. The caller
        /// then sets its own code, which throws again if throwing is on.
        /// </summary>
        protected string TryChildHelperCall(HelperBase helper, Func<string> helperCall)
        {
            string resultCode;
            try
            {
                resultCode = helperCall.Invoke();
            }
            catch (NonSuccessResultException e)
            { 
                resultCode = e.ResultCode;            
            }
            if (resultCode == "API_ERROR" && helper.LastApiError != null)
            {
                LastApiError = helper.LastApiError;
                LastApiErrorString = helper.LastApiErrorString;
            }
            return resultCode;
        }

        /// <summary>
        ///  Called when the helper object is disposed.
        /// </summary>
        public abstract void Dispose();
    }
}
