using System;
using System.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A manual-reset wait handle built on a monitor, without an operating system handle.
	/// </summary>
	public class PseudoWaitHandle
	{
		private readonly object _lock = new object();
		private bool _isSet;

		public void Set()
		{
			lock (_lock)
			{
				_isSet = true;
				Monitor.PulseAll(_lock);
			}
		}

		public void Reset()
		{
			lock (_lock)
				_isSet = false;
		}

		public bool WaitOne()
		{
			return WaitOne(Timeout.Infinite);
		}

		/// <summary>
		/// Waits until <see cref="Set"/> is called or the timeout (ms, -1 = forever) passes.
		/// </summary>
		public bool WaitOne(int millisecondsTimeout)
		{
			lock (_lock)
			{
				if (_isSet)
					return true;
				var end = Environment.TickCount + millisecondsTimeout;
				while (!_isSet)
				{
					var remaining = millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite : end - Environment.TickCount;
					if (millisecondsTimeout != Timeout.Infinite && remaining <= 0)
						return false;
					Monitor.Wait(_lock, remaining);
				}
				return true;
			}
		}
	}
}
