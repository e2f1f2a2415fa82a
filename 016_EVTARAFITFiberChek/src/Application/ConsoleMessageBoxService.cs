/*
 * Message box service that forwards both Show overloads to an implementation plugged in through
 * SetImplementation, and otherwise prints the message to the console. The console fallback ignores
 * the caption and allowed responses and returns OK, so it never waits for input.
 */
using System;
using System.Device.Location;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Application.OPM;
using MessageBoxResponse = EVTARA.FIT.Applications.MessageBoxResponse;
using MessageBoxType = EVTARA.FIT.Applications.MessageBoxType;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Class implements a basic messagebox service by being derived from the IInterfaceSwitch interface and then
    /// passing all methods to a OtherImplementation if it has been provided, otherwise console output.
    /// </summary>
	internal class ConsoleMessageBoxService : IInterfaceSwitch<IMessageBoxServiceEx>, IMessageBoxServiceEx
    {
        /// <summary>
        /// Null until SetImplementation is called. Each call replaces it, including with null, and
        /// the next Show uses the new value.
        /// </summary>
        private IMessageBoxServiceEx _otherImplementation;

		public MessageBoxResponse Show(string message, string caption, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
		{
			if (_otherImplementation != null)
				return _otherImplementation.Show(message, caption, possibleResponses, messageBoxType);

			Console.WriteLine(message);
			return MessageBoxResponse.OK;
		}

		/// <summary>
		/// On the console path, doNotShowAgain is left unchanged.
		/// </summary>
		public MessageBoxResponse Show(string message, string caption, string doNotShowAgainText, ref bool doNotShowAgain, MessageBoxResponse possibleResponses)
		{
			if (_otherImplementation != null)
				return _otherImplementation.Show(message, caption,doNotShowAgainText, ref doNotShowAgain, possibleResponses);

			Console.WriteLine(message);
			return MessageBoxResponse.OK;
		}
        #region IInterfaceSwitch Members

        public void SetImplementation(IMessageBoxServiceEx implementation)
        {
            _otherImplementation = implementation;
        }

        #endregion
	}
}
