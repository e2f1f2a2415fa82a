/*
 * Overloads of Show fill in any omitted arguments and call the service's four-argument Show.
 * Missing values become an empty caption and MessageBoxType.Normal. When no responses are given,
 * MessageBoxResponse.OK is used as the only one.
 */
namespace EVTARA.FIT.Applications
{
	public static class MessageBoxServiceExtensions
	{
		public static MessageBoxResponse Show(this IMessageBoxService service, string message, MessageBoxResponse possibleResponses, MessageBoxType messageBoxType)
		{
			return service.Show(message, "", possibleResponses, messageBoxType);
		}

		public static MessageBoxResponse Show(this IMessageBoxService service, string message, string caption, MessageBoxResponse possibleResponses)
		{
			return service.Show(message, caption, possibleResponses, MessageBoxType.Normal);
		}

		public static MessageBoxResponse Show(this IMessageBoxService service, string message, MessageBoxResponse possibleResponses)
		{
			return service.Show(message, "", possibleResponses, MessageBoxType.Normal);
		}

		public static MessageBoxResponse Show(this IMessageBoxService service, string message)
		{
			return service.Show(message, "", MessageBoxResponse.OK, MessageBoxType.Normal);
		}
	}
}
