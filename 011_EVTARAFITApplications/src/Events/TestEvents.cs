/*
 * Exercises CATEvent precedence. The constructor takes the CATEvent<CATEventArgs> from the
 * Unity-resolved event aggregator and subscribes two High and two Normal console handlers, and
 * RunTest publishes one fresh payload.
 */
using System;
using EVTARA.FIT.DotNetCommons;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Events;

namespace EVTARA.FIT.Applications.Events
{
    public class TestEvents
    {
		private IUnityContainer _container;
		private IEventAggregator _eventMgr;
		private CATEvent<CATEventArgs> _myEvent;

		public TestEvents(IUnityContainer container)
		{
			_container = container;
			_eventMgr = _container.Resolve<IEventAggregator>();
			_myEvent = _eventMgr.GetEvent<CATEvent<CATEventArgs>>();

			
			// With High tried before Normal and later subscribers first within a group, the
			// expected output is High Second, High First, Second, First, as no handler sets
			// Handled.
			_myEvent.Subscribe(HighFirstHandler, SubscriptionPrecedence.High);
			_myEvent.Subscribe(HighSecondHandler, SubscriptionPrecedence.High);
			_myEvent.Subscribe(FirstHandler, SubscriptionPrecedence.Normal);
			_myEvent.Subscribe(SecondHandler, SubscriptionPrecedence.Normal);
		}

		
		public void RunTest()
		{
			CATEventArgs args = new CATEventArgs();
			_myEvent.Publish(args);

		}


		private void FirstHandler(CATEventArgs s)
		{
			Console.WriteLine("***** First Handler");
		}
		
		private void SecondHandler(CATEventArgs s)
		{
			Console.WriteLine("***** Second Handler");
		}

		private void HighFirstHandler(CATEventArgs s)
		{
			Console.WriteLine("***** High First Handler");
		}
		
		private void HighSecondHandler(CATEventArgs s)
		{
			Console.WriteLine("***** High Second Handler");
		}

    }
}
