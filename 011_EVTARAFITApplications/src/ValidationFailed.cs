/*
 * Event arguments that report failed validation as an array of property-name and error-message
 * pairs; the constructor fills the array with exactly one pair.
 */
using System;

namespace EVTARA.FIT.Applications
{
	public class ValidationFailedEventArgs : EventArgs
	{
		public ValidationFailedEventArgs(
			string propertyName,
			string errorMessage)
		{
			FailedItems = new ValidationFailedItem[] { 
				new ValidationFailedItem(propertyName, errorMessage)
			};
		}

		public ValidationFailedItem[] FailedItems { get; private set; }
	}

	public class ValidationFailedItem
	{
		public ValidationFailedItem(string propertyName, string errorMessage)
		{
			PropertyName = propertyName;
			ErrorMessage = errorMessage;
		}

		public string PropertyName { get; private set; }
		public string ErrorMessage { get; private set; }
	}
}
