// Stand-in for Blend's System.Windows.Interactivity: behaviors attached to an element through
// Interaction.Behaviors, with only the members the callers use.
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>A piece of logic attached to one element.</summary>
    public abstract class Behavior : Animatable
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase
        {
            get { return _associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior cannot be attached to a " + dependencyObject.GetType().Name + ".");
            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected T AssociatedObject
        {
            get { return (T)AssociatedObjectBase; }
        }
    }

    /// <summary>The behaviors of one element; adding attaches, removing detaches.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adding a behavior that is already in this collection stores it a second time without an
        /// error, because Attach returns at once for the same owner; the Blend collection throws
        /// InvalidOperationException on such a duplicate.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors",
            typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>The behaviors of <paramref name="obj"/>, made on first use (XAML: i:Interaction.Behaviors).</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
