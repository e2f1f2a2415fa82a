/*
 * Abstract translator between interface messages and device text lines. Outgoing,
 * ProcessMessage(InterfaceMessage) lets the subclass build a command string, prefixes ":" plus
 * AppName, encodes it as ASCII with a newline, and raises DeviceMessageReady with an
 * ENIDeviceMessage flagged as a query or not. Incoming, ProcessMessage(DeviceMessage) decodes
 * ASCII, trims CR/LF and one pair of enclosing quotes, lets the subclass parse it, and raises
 * InterfaceMessageReady for a non-null payload. Exceptions thrown by subclasses are logged as
 * warnings and not passed on.
 */
using System;
using System.Text;
using EVTARA.FIT.Devices;
using Log = EVTARA.FIT.Logging.LoggingService;
using log4net;

namespace EVTARA.FIT.ENI
{
    public abstract class MessageProcessorBase : IMessageProcessor
    {
        public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
        public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

        protected abstract void ProcessOutputMessage(string msgType, object payload, out string deviceMsgString, out bool isQuery);
        protected abstract void ProcessInputMessage(string msgType, string deviceMsgString, out object payload);

        #region Members

        /// <summary>
        /// GetLoggerName is virtual and is called here, so an override runs before the derived
        /// constructor's body.
        /// </summary>
        public MessageProcessorBase(string appName)
        {
            AppName = appName;
            AutoPrependAppPrefix = true;
            _loggerLog4net = LogManager.GetLogger(GetLoggerName());
        }

        #region Public Members

        public string AppName
        {
            get;
            protected set;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Subclasses may clear this to send their strings without the ":" plus AppName prefix.
        /// </summary>
        protected bool AutoPrependAppPrefix
        {
            get;
            set;
        }

        /// <summary>
        /// AppName "LOSS" gives "LOSSMessageProcessor"; a null or empty AppName falls back to the
        /// runtime type's name.
        /// </summary>
        protected virtual string GetLoggerName()
        {
            if(string.IsNullOrEmpty(AppName))
            {
                return GetType().Name;
            }
            else
            {
                return AppName + "MessageProcessor";
            }
        }

        #endregion

        protected ILog _loggerLog4net;

        /// <summary>
        /// The logger of this processor, named by <see cref="GetLoggerName"/>.
        /// </summary>
        protected ILog Logger
        {
            get { return _loggerLog4net; }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// With no subscriber, no device message is built.
        /// </summary>
        protected void SendDeviceMessage(string msgType, string deviceMsgString, bool isQuery)
        {
            if(DeviceMessageReady != null)
            {
                ENIDeviceMessage devMsg = new ENIDeviceMessage(msgType, Encoding.ASCII.GetBytes( deviceMsgString + Environment.NewLine));
                devMsg.IsQuery = isQuery;
                DeviceMessageReady(this, new DeviceMessageEventArgs(devMsg));
            }
        }

        protected void SendInterfaceMessage(InterfaceMessage msg)
        {
            if(InterfaceMessageReady != null)
            {
                InterfaceMessageReady(this, new InterfaceMessageEventArgs(msg));
            }
        }

        #endregion

        #region IInterfaceMessageProcessor Members

        #region Public Members

        public void ProcessMessage(InterfaceMessage interfaceMsg)
        {
            string deviceMsgString = null;
            bool isQuery = false;
            object payload = interfaceMsg.Data;

            // Only string message types are translated; other types are ignored.
            string msgType = interfaceMsg.MessageType as string;
            if (msgType != null)
            {
                try
                {
                    ProcessOutputMessage(msgType, payload, out deviceMsgString, out isQuery);

                    // ":STOR:RD?" with AppName "LOSS" becomes ":LOSS:STOR:RD?".
                    if ((deviceMsgString != null) && (AppName != null) && AutoPrependAppPrefix)
                    {
                        deviceMsgString = ":" + AppName + deviceMsgString;
                    }
                }
                catch (Exception e)
                {
                    _loggerLog4net.Warn(string.Format("Caught exception processing output InterfaceMsg \"{0}\"",
                                             interfaceMsg.MessageType), e);
                }

                if (deviceMsgString != null)
                {
                    SendDeviceMessage(msgType, deviceMsgString, isQuery);
                }
            }
        }

        #endregion
        
        #endregion

        #region IDeviceMessageProcessor Members

        #region Public Members

        public void ProcessMessage(EVTARA.FIT.Devices.DeviceMessage deviceMsg)
        {
            string msgType = deviceMsg.TypeCode as string;
            if(msgType != null)
            {
                // The text is trimmed of CR/LF and, through TrimQuotes, of one pair of enclosing
                // quotes before the subclass sees it.
                string msgString = Encoding.ASCII.GetString(deviceMsg.Data).Trim(new char[] { '\r', '\n' });

                object payload = null;
                try
                {
                    ProcessInputMessage(msgType, TrimQuotes(msgString), out payload);
                }
                catch(Exception e)
                {
                	// Long replies are cut to 300 characters plus "..." for the log entry.
                	if(msgString != null && msgString.Length > 300)
                    {
                        msgString = msgString.Substring(0, 300) + "...";
                    }
                    _loggerLog4net.Warn(string.Format("Caught exception processing input device message \"{0}\"", msgString), e);
                }
                

                // A null payload, from an unknown type or a failed parse, produces no interface
                // message.
                if(payload != null)
                {
                    SendInterfaceMessage(new InterfaceMessage(msgType, payload));
                }
            }
        }

        #endregion
        
        #endregion
        
        #region Helper Methods

        /// <summary>
        /// Needs at least two characters, so a lone quote character does not count as quoted.
        /// </summary>
        protected internal static bool IsDoubleQuoted(string s)
        {
            if(s != null && s.Length > 1 && s[0] == '\"' && s[s.Length - 1] == '\"')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the outer pair, so "\"\"a\"\"" becomes "\"a\"".
        /// </summary>
        protected internal static string TrimQuotes(string s)
        {
            if(IsDoubleQuoted(s))
            {
                return s.Substring(1, s.Length - 2);
            }
            return s;
        }
        
        /// <summary>
        /// Only strings that contain a space and are not already quoted get quotes: my file becomes
        /// "my file", while "a" and null are returned as given.
        /// </summary>
        protected internal static string QuoteIfNeeded(string s)
        {
            if(s != null && s.IndexOf(' ') >= 0 && !IsDoubleQuoted(s))
            {
                s = "\"" + s + "\"";
            }
            return s;
        }
        #endregion
    }
}
