using log4net.Appender;
using log4net.Core;
using InterProcCom;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// log4net appender that sends each logging event to the log viewer's DotNetIPC source, the
    /// <see cref="ComNode"/> named <see cref="ComNodeName"/> ("FCProLogging" unless the
    /// configuration sets it). Events are dropped while no viewer is connected.
    /// </summary>
    public class IPCAppender : AppenderSkeleton
    {
        private ComNode _comNode;

        public IPCAppender()
        {
            ComNodeName = "FCProLogging";
        }

        /// <summary>
        /// The name of the node the events are sent to (the viewer's connection string).
        /// </summary>
        public string ComNodeName { get; set; }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (_comNode == null)
            {
                _comNode = new ComNode(ComNodeName);
            }
            // The event is serialized in another process's view: everything it refers to is fixed now.
            loggingEvent.Fix = FixFlags.All;
            _comNode.Send(loggingEvent);
        }

        protected override void OnClose()
        {
            base.OnClose();
            if (_comNode != null)
            {
                _comNode.Dispose();
                _comNode = null;
            }
        }
    }
}
