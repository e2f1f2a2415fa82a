/*
 * Unit tests of the application framework: CATActionCommand gated by pushed can-execute values,
 * events of an event scope reaching handlers by precedence until handled, a SetupGroup tree
 * refusing a password-locked child and closing and committing behind a veto, CATContainerExtension
 * reporting builds and registrations in a container and its child, and the per-property
 * PropertyChanged helpers. The constructor puts a NoDispatchCommandDispatcher into the static
 * CommandDispatcher.Current before each test, and NewEventScope gives each event test its own
 * container and scope, so the tests share no event state.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using Microsoft.Practices.Unity;
using Xunit;

// Commands dispatch through the static CommandDispatcher.Current and the container extension keeps static
// state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVTARA.FIT.Applications.Tests
{
    public interface IService { }

    public class Service : IService { }

    public class ApplicationsTests
    {
        public ApplicationsTests()
        {
            // xUnit builds a new instance for each test, so this static dispatcher is set again
            // before every test.
            CommandDispatcher.Current = new NoDispatchCommandDispatcher();
        }

        static IEventScope NewEventScope()
        {
            var container = new UnityContainer();
            container.RegisterInstance<ILoggerFactory>(new NullLoggerFactory());
            // With a container-controlled lifetime the scope is a single instance within this
            // container; every call of NewEventScope makes a new container and so a new scope.
            container.RegisterType<IEventScope, UnityEventScope>(new ContainerControlledLifetimeManager());
            return container.Resolve<IEventScope>();
        }

        [Fact]
        public void CommandRunsOnlyWhilePushedValuesAllowIt()
        {
            int total = 0;
            var command = new CATActionCommand<int>(this, "Add", n => total += n);
            var requester = new object();

            command.Execute(1);
            command.PushCanExecuteValue(requester, false, ChainingFunctions.AND);
            Assert.False(command.CanExecute);
            command.Execute(10);
            command.ExecuteNow(100);
            command.PopCanExecuteValues(requester);
            Assert.True(command.CanExecute);
            command.ExecuteNow(2);

            // Trace: Execute(1) runs while nothing is pushed, giving 1; after false is pushed both
            // Execute(10) and ExecuteNow(100) are skipped; after the requester's values are popped
            // ExecuteNow(2) runs, giving 1 + 2 = 3.
            Assert.Equal(3, total);
        }

        [Fact]
        public void EventReachesHandlersByPrecedenceUntilHandled()
        {
            var scope = NewEventScope();
            var raisable = scope.Register<string>(GetType(), "Changed");
            var evt = scope.GetEvent<string>("Changed");
            var order = new List<string>();
            var tokens = new List<IAddHandlerToken>
            {
                evt.AddHandler(a => order.Add("normal")),
                evt.AddHandler(a => { order.Add("low"); a.Handled = true; }, SubscriptionPrecedence.Low),
                evt.AddHandler(a => order.Add("last"), SubscriptionPrecedence.Last),
                evt.AddHandler(a => order.Add("high"), SubscriptionPrecedence.High),
            };

            raisable.RaiseEvent(new CATEventArgs<string>(this, "x"));
            // Handlers run high, normal, low, last; the low handler sets Handled, so the last one
            // is never reached.
            Assert.Equal(new[] { "high", "normal", "low" }, order);

            order.Clear();
            // tokens[3] is the High handler, so the second raise starts at normal.
            tokens[3].RemoveHandler();
            raisable.RaiseEvent(new CATEventArgs<string>(this, "y"));
            Assert.Equal(new[] { "normal", "low" }, order);

            // Only the owner type may raise it, and an owned event is not handed out as raisable.
            Assert.Throws<System.InvalidOperationException>(() => new Outsider().Raise(raisable));
            // Register handed the raisable event to the owner type, and the scope does not give it
            // out again by name.
            Assert.Null(scope.GetRaisableEvent<string>("Changed"));
        }

        class Outsider
        {
            public void Raise(IRaisableEvent<string> evt)
            {
                evt.RaiseEvent(new CATEventArgs<string>(this, "z"));
            }
        }

        /// <summary>
        /// A setup page whose password check passes only when it is not protected, and which
        /// records that CommitChanges was called.
        /// </summary>
        class Page : SetupGroup
        {
            readonly bool _passwordAccepted;

            public Page(IEventScope scope, string name, bool passwordProtected)
                : base(new LocalizedString(name), scope, new NullLoggerFactory(), name + ".Preview", name + ".Final")
            {
                // The inherited protected flag is set directly, as the base constructor takes no
                // such argument.
                _isPasswordProtected.Value = passwordProtected;
                _passwordAccepted = !passwordProtected;
            }

            public bool Committed { get; private set; }

            public override void CommitChanges()
            {
                Committed = true;
            }

            public override bool DoPasswordVerify()
            {
                return _passwordAccepted;
            }
        }

        [Fact]
        public void SetupGroupSelectsClosesAndCommitsBehindPasswordAndVeto()
        {
            var scope = NewEventScope();
            var root = new Page(scope, "Root", false);
            var open = new Page(scope, "Open", false);
            var locked = new Page(scope, "Locked", true);
            root.AddChild(open);
            root.AddChild(locked);

            root.SetSelectedChild.ExecuteNow(locked);
            // The locked page's DoPasswordVerify returns false, so the selection is refused and
            // nothing is selected.
            Assert.Null(root.SelectedChild);
            root.SetSelectedChild.ExecuteNow(open);
            Assert.Same(open, root.SelectedChild);

            // A PreviewClosed handler that marks the event handled vetoes the close: the root
            // stays open and no page commits.
            var veto = root.PreviewClosed.AddHandler(a => a.Handled = true);
            root.Close.ExecuteNow(true);
            Assert.False(root.IsClosed);
            Assert.False(open.Committed);

            veto.RemoveHandler();
            int finalClosed = 0;
            var final = root.FinalClosed.AddHandler(a => finalClosed++);
            root.Close.ExecuteNow(true);
            Assert.True(root.IsClosed && open.IsClosed);
            // Once the veto is removed the close goes through and commits every child, including
            // the locked page that was never selected, and FinalClosed is raised once.
            Assert.True(root.Committed && open.Committed && locked.Committed);
            Assert.Equal(1, finalClosed);
        }

        [Fact]
        public void ContainerExtensionReportsBuildsAndRegistrationsAcrossChildContainers()
        {
            var root = new UnityContainer();
            root.AddExtension(new CATContainerExtension());
            root.RegisterType<IService, Service>(new ContainerControlledLifetimeManager());

            IService built = null;
            // The callback is set before the first resolve and receives the instance the container
            // builds then, which the later asserts show is the same singleton.
            root.ResolveExistingOrCallBack<IService>(s => built = s);
            var resolved = root.Resolve<IService>();
            Assert.NotNull(resolved);
            Assert.Same(resolved, built);
            Assert.Same(resolved, root.ResolveExisting<IService>());

            // The child gets the extension when it is created, so its registrations are reported too.
            var child = root.CreateChildContainer();
            string registered = null;
            // The callback waits for a registration under the name Name in the child, which the
            // next line makes.
            child.ResolveExistingOrCallBack<string>("Name", s => registered = s);
            child.RegisterInstance("Name", "value");
            Assert.Equal("value", registered);

            // AddInstance keeps a hierarchical list: a child container gets one of its own.
            var a = new Service();
            var b = new Service();
            root.AddInstance<IService>(a);
            child.AddInstance<IService>(b);
            Assert.Equal(new IService[] { a }, root.Instances<IService>().ToArray());
            Assert.Equal(new IService[] { b }, child.Instances<IService>().ToArray());
            // The child still resolves the root's singleton, though its instance list is its own.
            Assert.Same(resolved, child.Resolve<IService>());
        }

        /// <summary>
        /// A model whose handler methods are subscribed to its own PropertyChanged.
        /// </summary>
        class Model : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public int Seen;
            public void OnName(object sender, System.ComponentModel.PropertyChangedEventArgs e) { Seen++; }
            public void Raise() { PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Name")); }
        }

        [Fact]
        public void SelfSubscribedHandlersOfTwoObjectsStayApart()
        {
            var a = new Model();
            var b = new Model();
            a.AddPropertyChangedHandler(a.OnName, "Name");
            b.AddPropertyChangedHandler(b.OnName, "Name");
            a.RemovePropertyChangedHandler(a.OnName, "Name");

            a.Raise();
            b.Raise();
            // Removing a's handler leaves b's in place, so only b counts its raise: a.Seen is 0
            // and b.Seen is 1.
            Assert.Equal(0, a.Seen);
            Assert.Equal(1, b.Seen);
        }
    }
}
