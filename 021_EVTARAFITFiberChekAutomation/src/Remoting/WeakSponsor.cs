using System;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.ExceptionServices;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// Implementation of a "weak sponsor" which defers to an abstract object for renewal.  This prevents leaks.
	/// See http://www.codeproject.com/KB/dotnet/RemotingSponsors.aspx
	/// </summary>
	internal class WeakSponsor : MarshalByRefObject, ISponsor
	{
		/// <summary>
		/// Weak, so registering with a lease never roots the real sponsor.
		/// </summary>
		private WeakReference _sponsorRef;
		private ILease _lease;
		private string _name;

		/// <summary>
		/// Registers with the lease immediately. From then on, the lease calls Renewal until
		/// Dispose unregisters it.
		/// </summary>
		public WeakSponsor( string name, ILease lease, ISponsor sponsor )
		{
			_name = name;

			_lease = lease;
			_lease.Register(this);
			_sponsorRef = new WeakReference(sponsor);
		}

		#region ISponsor Members

		/// <summary>
		/// Forwards to the real sponsor while it is alive. Otherwise it detaches and returns zero,
		/// which lets the lease expire.
		/// </summary>
		public TimeSpan Renewal(ILease lease)
		{
			if( _sponsorRef.IsAlive )
			{
				ISponsor sponsor = _sponsorRef.Target as ISponsor;
				if( sponsor != null )
				{
					return sponsor.Renewal(lease);
				}
			}
			
			//We can only get here if the sponsor is no longer alive or reerencable.
			//In this case, we definitely need to detach this handler from the lease,
			//so that it and the lease can be safely garbage collected.
			Dispose();
			// Zero means no renewal.
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Can be called more than once. The lease is only unregistered while it is still set, and
		/// errors from a lease that is already gone are ignored.
		/// </summary>
		public void Dispose()
		{
			if(_lease != null)
			{
				try
				{
					_lease.Unregister(this);
					_lease = null;
				}
				catch {}
			}
			_sponsorRef.Target = null;
		}

		#endregion
	}
}
