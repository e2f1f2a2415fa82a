using System;
using System.Collections.Generic;

using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.Communication.ObjectProxies
{
	/// <summary>
	/// A device presented as a stream of interface messages.
	/// </summary>
	public interface IObjectInterface : IMessageStream<InterfaceMessage>
	{
		/// <summary>
		/// Extra named values about the device.
		/// </summary>
		IDictionary<string, object> AuxInfo { get; }
	}

	/// <summary>
	/// Pairs interface messages sent to a device with its replies of the same message type.
	/// </summary>
	public class InterfaceMessageSynchronizer : MessageSynchronizerBase<InterfaceMessage, string>
	{
		public InterfaceMessageSynchronizer(ISendMessage<InterfaceMessage> sender, IReceiveMessage<InterfaceMessage> receiver)
			: base(sender, receiver, m => m.Header, StringComparer.OrdinalIgnoreCase)
		{
		}

		public InterfaceMessageSynchronizer(IObjectInterface objectInterface)
			: this(objectInterface, objectInterface)
		{
		}
	}
}
