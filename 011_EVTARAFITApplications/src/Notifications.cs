/*
 * Concrete notification kinds, plus extension methods on INotificationService that build a
 * notification, post it to the service and return it so the caller can later update or dismiss it.
 * BusyItem's message can be changed after posting and announces each change through
 * PropertyChanged. Error and toast notifications keep the message given at construction.
 */
using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
	public class BusyItem : Notification
	{
		public BusyItem(string typeCode, string message)
		{
			TypeCode = typeCode;
			Message = message;
		}

		/// <summary>
		/// Hides the base read-only Message with a writable one; only assigning a different string
		/// raises the "Message" change.
		/// </summary>
		new public string Message
		{
			get { return _message; }
			set
			{
				if(_message != value)
				{
					_message = value;
					NotifyPropertyChanged("Message");
				}
			}
		}
	}

	public class ErrorNotification : Notification
	{
		public ErrorNotification(string typeCode, string message)
		{
			TypeCode = typeCode;
			_message = message;
		}
	}

	public class ToastNotification : Notification
	{
		public ToastNotification(string typeCode, string message)
		{
			TypeCode = typeCode;
			_message = message;
		}
	}

	public static class NotificationServiceExtensions
	{
		/// <summary>
		/// The localized string's key becomes the type code, and its value becomes the message.
		/// </summary>
		public static BusyItem PostBusyItem(this INotificationService svc, LocalizedString localizedString)
		{
			BusyItem item = new BusyItem(localizedString.Key, localizedString.Value);
			svc.PostBusyItem(item);
			return item;
		}

		public static BusyItem PostBusyItem(this INotificationService svc, string typeCode, string message)
		{
			BusyItem item = new BusyItem(typeCode, message);
			svc.PostBusyItem(item);
			return item;
		}

		public static ErrorNotification PostErrorNotification(this INotificationService svc, LocalizedString localizedString)
		{
			ErrorNotification item = new ErrorNotification(localizedString.Key, localizedString.Value);
			svc.PostErrorNotification(item);
			return item;
		}

		public static ErrorNotification PostErrorNotification(this INotificationService svc, string typeCode, string message)
		{
			ErrorNotification item = new ErrorNotification(typeCode, message);
			svc.PostErrorNotification(item);
			return item;
		}

		/// <summary>
		/// Dismisses the item if there is one and always sets the caller's variable to null, so a
		/// second call finds null and does nothing.
		/// </summary>
		public static void TryDismissItem(this INotificationService svc, ref BusyItem item)
		{
			if(item != null)
				item.Dismiss();
			item = null;
		}

		public static void TryDismissItem(this INotificationService svc, ref ErrorNotification item)
		{
			if(item != null)
				item.Dismiss();
			item = null;
		}
	}
}
