using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Lifetime;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
	/// <summary>
	/// Helper class to manage the lifetime of .NET remoting connections.
	/// Ensures that the associated remoted type doesn't get destroyed during a communication session, and also ensures that
	/// the resources get released when they're no longer needed.
	/// </summary>
	internal abstract class Wrapper<T> : MarshalByRefObject, IWrapper<T>, ISponsor, IDisposable
	{
		/// <summary>
		/// The wrapped object and its lease. The two sponsors keep the remote object and this
		/// wrapper alive only while this wrapper is still reachable.
		/// </summary>
		protected T _remote;
		protected ILease _remoteLease;
		protected WeakSponsor _serverSponsor;
		protected WeakSponsor _clientSponsor;

		protected Wrapper( T remote )
		{
			SetRemote( remote );
		}

		protected void SetRemote( T remote )
		{
			_remote = remote;
			// GetLifetimeService gives no lease for an object that is not remoted (for example a
			// local instance). In that case no server sponsor is created and nothing renews it.
			_remoteLease = System.Runtime.Remoting.RemotingServices.GetLifetimeService( remote as MarshalByRefObject ) as ILease;
			if(_remoteLease != null)
			{
				// The lease holds the WeakSponsor, not this wrapper, so the lease alone cannot
				// keep the wrapper from being collected.
				_serverSponsor = new WeakSponsor( GenericFriendlyName(typeof(T)) + " server", _remoteLease, this ); //weak sponsor on server side;
			}
		}

		/// <summary>
		/// Builds a readable type name for sponsor labels. For example, List`1 with a String
		/// argument becomes "List&lt;String&gt;", and nested generic arguments are handled by
		/// recursion.
		/// </summary>
		private static string GenericFriendlyName( Type t )
		{
			string result = t.Name;

			int index = result.LastIndexOf( '`' );
			// Non-generic names have no backtick and stay unchanged.
			if( index > 0 )
			{
				result = result.Substring( 0, index ); //assume one or more generic args; slice off `#
			}

			Type[] genericTypes = t.GetGenericArguments();
			List<string> names = new List<string>();
			foreach( Type g in genericTypes )
			{
				names.Add( GenericFriendlyName(g) );
			}

			if( names.Count > 0 )
			{
				result += "<" + string.Join( ", ", names.ToArray() ) + ">";
			}

			return result;
		}

		/// <summary>
		/// Runs when this wrapper is itself marshalled. The client-side lease gets a weak sponsor
		/// that defers to this wrapper in the same way.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			ILease lease = base.InitializeLifetimeService() as ILease;
			if(lease != null)
			{
				_clientSponsor = new WeakSponsor( GenericFriendlyName(typeof(T)) + " client", lease, this ); //weak sponsor on client side
			}

			return lease;
		}
		
		#region IWrapper Members

		public virtual T RemoteInstance
		{
			get { return _remote; }
		}

		#endregion

		#region ISponsor Members

		/// <summary>
		/// Renews by the lease's full initial time each round, so both leases live as long as this
		/// wrapper stays reachable.
		/// </summary>
		public virtual TimeSpan Renewal( ILease lease )
		{
			return lease.InitialLeaseTime;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Each sponsor is released in its own try block, so a failure on one side (such as a
		/// dropped connection) still lets the other side unregister.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				if( _serverSponsor != null )
				{
					_serverSponsor.Dispose();
				}
			}
			catch {}
			
			try
			{
				if( _clientSponsor != null )
				{
					_clientSponsor.Dispose();
				}
			}
			catch {}
		}

		#endregion
	}
}
