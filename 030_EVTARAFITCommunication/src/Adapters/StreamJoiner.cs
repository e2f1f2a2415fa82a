using System;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// While enabled, sends the messages received on each of two streams on the other one.
	/// </summary>
	public class StreamJoiner<T> : IDetachable
	{
		private IMessageStream<T> _a;
		private IMessageStream<T> _b;

		public StreamJoiner(IMessageStream<T> a, IMessageStream<T> b, bool isEnabled)
		{
			_a = a;
			_b = b;
			IsEnabled = isEnabled;
			_a.MessageReceived += a_MessageReceived;
			_b.MessageReceived += b_MessageReceived;
		}

		public bool IsEnabled { get; set; }

		private void a_MessageReceived(object sender, T msg)
		{
			var b = _b;
			if (IsEnabled && b != null)
				b.Send(msg);
		}

		private void b_MessageReceived(object sender, T msg)
		{
			var a = _a;
			if (IsEnabled && a != null)
				a.Send(msg);
		}

		/// <summary>
		/// Unhooks from both streams, which stay open.
		/// </summary>
		public void Detach(bool recursive = true)
		{
			if (_a != null)
				_a.MessageReceived -= a_MessageReceived;
			if (_b != null)
				_b.MessageReceived -= b_MessageReceived;
			_a = null;
			_b = null;
		}
	}
}
