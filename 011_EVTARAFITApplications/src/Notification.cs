/*
 * Base notification with a type code, a message and a one-way dismissed state: Dismiss sets
 * IsDismissed and raises Dismissed only on its first call, and later calls do nothing.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.Applications
{
	public class Notification : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Lets subclasses assign TypeCode and _message themselves.
		/// </summary>
		protected Notification()
		{
		}

		public Notification(string typeCode, string message)
		{
			TypeCode = typeCode;
			_message = message;
		}

		public string TypeCode { get; protected set; }

		protected string _message;
		public string Message
		{
			get { return _message; }
		}

		public bool IsDismissed { get; private set; }

		public event EventHandler Dismissed;

		public void Dismiss()
		{
			if(!IsDismissed)
			{
				IsDismissed = true;
				if(Dismissed != null)
					Dismissed(this, EventArgs.Empty);
			}
		}

	}
}
