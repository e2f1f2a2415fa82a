using System;
using System.Linq;
using System.Text;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Passes a byte stream through unchanged and writes each received and sent array to the
	/// trace log, as text or as hex.
	/// </summary>
	public class ByteStreamLoggingAdapter : StreamAdapter<byte[], byte[]>
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(ByteStreamLoggingAdapter));
		private readonly string _name;

		public ByteStreamLoggingAdapter(IMessageStream<byte[]> innerStream, string name)
		{
			_name = name;
			IsEnabled = true;
			AdaptProtected(innerStream);
		}

		public bool IsEnabled { get; set; }
		/// <summary>
		/// Characters trimmed from both ends of text before it is logged.
		/// </summary>
		public char[] TrimChars { get; set; }
		/// <summary>
		/// Logs arrays as hex instead of text.
		/// </summary>
		public bool FormatAsHex { get; set; }
		/// <summary>
		/// With <see cref="FormatAsHex"/>, logs as text the arrays that hold only printable ASCII.
		/// </summary>
		public bool FilterNonASCIIArrays { get; set; }
		/// <summary>
		/// Logs at most this many bytes of an array (0 = all).
		/// </summary>
		public int MaxArrayLength { get; set; }

		protected override void OnInnerMessageReceived(byte[] msg)
		{
			Log("Read", msg);
			RaiseOuterMessageReceived(msg);
		}

		public override void Send(byte[] msg)
		{
			Log("Write", msg);
			var inner = InnerStream;
			if (inner == null)
				throw new InvalidOperationException("Cannot send message because InnerStream is null");
			inner.Send(msg);
		}

		private void Log(string direction, byte[] msg)
		{
			if (!IsEnabled || msg == null || !Logger.IsTraceEnabled)
				return;
			Logger.Trace("{0} {1}: {2}", _name, direction, Format(msg));
		}

		/// <summary>
		/// Renders an array the way the adapter logs it.
		/// </summary>
		public string Format(byte[] msg)
		{
			var bytes = MaxArrayLength > 0 && msg.Length > MaxArrayLength ? msg.Take(MaxArrayLength).ToArray() : msg;
			var isText = bytes.All(b => b == '\r' || b == '\n' || b == '\t' || (b >= 0x20 && b < 0x7F));
			string text;
			if (FormatAsHex && !(FilterNonASCIIArrays && isText))
				text = BitConverter.ToString(bytes).Replace("-", " ");
			else
			{
				text = Encoding.ASCII.GetString(bytes);
				if (TrimChars != null)
					text = text.Trim(TrimChars);
			}
			return bytes.Length < msg.Length ? text + "..." : text;
		}
	}
}
