/*
 * Formats a log4net event into one string by running it through this appender's PatternLayout into
 * an in-memory StringBuilder.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;

namespace EVTARA.FIT.Logging.Viewer
{
	public class LoggingEventRenderer : TextWriterAppender
	{
		private StringWriter _stringWriter;
		private StringBuilder _stringBuilder;
		private string _layoutPattern;
		private bool _needsActivateOptions = true;

		public LoggingEventRenderer() : base()
		{
			_stringBuilder = new StringBuilder();
			_stringWriter = new StringWriter(_stringBuilder);
			this.Layout = new PatternLayout();
		}

		public string LayoutPattern
		{
			get { return _layoutPattern; }
			set
			{
				if (_layoutPattern != value)
				{
					_layoutPattern = value;
					this.Layout = new PatternLayout(_layoutPattern);
					this.ActivateOptions();
					_needsActivateOptions = false;
				}
			}
		}

		public string Render(LoggingEvent loggingEvent)
		{
			// The default layout from the constructor is activated lazily on the first render,
			// while setting LayoutPattern activates it at once.
			if (_needsActivateOptions)
			{
				ActivateOptions();
				_needsActivateOptions = false;
			}
			_stringBuilder.Clear();
			RenderLoggingEvent(_stringWriter, loggingEvent);
			// Leading and trailing line breaks from the layout are trimmed; for example, "msg\r\n"
			// returns "msg".
			return _stringBuilder.ToString().Trim(new char[] {'\n', '\r'});
		}
	}
}
