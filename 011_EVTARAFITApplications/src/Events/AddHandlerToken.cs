/*
 * Lets a caller remove a subscribed handler later by disposing the Prism SubscriptionToken it
 * wraps. Create also keeps a strong reference to the handler's target when that target's type
 * carries CompilerGeneratedAttribute, as lambda closure classes do, so the target stays reachable
 * for as long as the token does.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications.Events
{
	public class AddHandlerToken : IAddHandlerToken
	{
		private SubscriptionToken _token;
		/// <summary>
		/// Never read; holding the reference is what keeps the object alive.
		/// </summary>
		private object _keepAliveReference;

		public AddHandlerToken(SubscriptionToken token, object keepAliveReference)
		{
			_token = token;
			_keepAliveReference = keepAliveReference;
		}

		public void RemoveHandler()
		{
			_token.Dispose();
		}

		public static AddHandlerToken Create(SubscriptionToken subscriptionToken, Delegate handler)
		{
			object keepAliveReference = null;
			if (handler.Target != null)
			{
				var compilerGenAttributes = from o in handler.Target.GetType().GetCustomAttributes(true)
											where o is CompilerGeneratedAttribute
											select o;

				if (compilerGenAttributes.FirstOrDefault() != null)
				{
					keepAliveReference = handler.Target;
				}
			}
			return new AddHandlerToken(subscriptionToken, keepAliveReference);
		}
	}
}
