/*
 * Fans each message out to a list of child processors and relays every DeviceMessageReady and
 * InterfaceMessageReady a child raises as if this processor raised it. The list is locked only
 * while it is changed or copied, and handlers are attached and detached outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Devices;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Hands each message to all of its child message processors, and raises the device and
	/// interface messages that any child produces.
	/// </summary>
	public class CompositeMessageProcessor : IMessageProcessor
	{
		private readonly List<IMessageProcessor> _children = new List<IMessageProcessor>();

		public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;
		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

		/// <summary>
		/// A snapshot of the child processors.
		/// </summary>
		public IEnumerable<IMessageProcessor> Children
		{
			// Iterating a copy lets children be added or removed, even from within ProcessMessage,
			// without breaking a pass in progress.
			get { lock (_children) return _children.ToArray(); }
		}

		public void AddChild(IMessageProcessor child)
		{
			lock (_children)
			{
				// A child added twice is ignored, so its events are not relayed twice.
				if (_children.Contains(child))
					return;
				_children.Add(child);
			}
			child.DeviceMessageReady += child_DeviceMessageReady;
			child.InterfaceMessageReady += child_InterfaceMessageReady;
		}

		public void RemoveChild(IMessageProcessor child)
		{
			lock (_children)
			{
				if (!_children.Remove(child))
					return;
			}
			child.DeviceMessageReady -= child_DeviceMessageReady;
			child.InterfaceMessageReady -= child_InterfaceMessageReady;
		}

		private void child_DeviceMessageReady(object sender, DeviceMessageEventArgs e)
		{
			// The child's event args are passed on unchanged, with this processor as sender.
			var handler = DeviceMessageReady;
			if (handler != null)
				handler(this, e);
		}

		private void child_InterfaceMessageReady(object sender, InterfaceMessageEventArgs e)
		{
			var handler = InterfaceMessageReady;
			if (handler != null)
				handler(this, e);
		}

		public void ProcessMessage(InterfaceMessage interfaceMsg)
		{
			foreach (var child in Children)
				child.ProcessMessage(interfaceMsg);
		}

		public void ProcessMessage(DeviceMessage deviceMsg)
		{
			foreach (var child in Children)
				child.ProcessMessage(deviceMsg);
		}
	}
}
