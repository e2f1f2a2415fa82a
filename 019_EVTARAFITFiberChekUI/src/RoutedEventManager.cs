using System;
using System.Windows.Markup;
using System.Windows;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Markup extension naming a static handler method, its declaring type and the routed event to
    /// attach it to.
    /// </summary>
    public class RoutedEventHandlerInfo : MarkupExtension
    {
        // Method name to hook up.
        private string _methodName;
        // Event to hook.
        private RoutedEvent _routedEvent;
        // Object type that contains hooked method (method we hook from).
        private Type _targetType;

        public RoutedEventHandlerInfo()
        {
            // Default constructor.
            // Does nothing. Properties need to be set output.
        }

        // Defined properties on the class.
        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public RoutedEvent RoutedEvent
        {
            get { return _routedEvent; }
            set { _routedEvent = value; }
        }

        public Type TargetType
        {
            get { return _targetType; }
            set { _targetType = value; }
        }

        // Provide the value that will be set on the DependencyProperty.
        // In this case the value is an instance of this class but 
        // could also be a simple object.
        public override object ProvideValue(IServiceProvider sp)
        {
            // Returns itself so the instance can be stored in the HandlerInfo attached property;
            // the delegate is only built when that property changes.
            return this;
        }

        public Delegate CreateHandler()
        {
            // The method is not specified.
            if (string.IsNullOrEmpty(MethodName))
                throw new Exception("MethodName is missing");

            // The Routed event is not specified
            if (RoutedEvent == null)
                throw new Exception("RoutedEvent is null");

            // Object type that containing hooked method is missing.
            if (TargetType == null)
                throw new Exception("TargetType is null");

            // We want to find only static public and static non public methods in the target type.
            BindingFlags bFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // Only static methods are searched, so instance methods of the same name are never
            // found. Several static overloads with this name make GetMethod throw
            // AmbiguousMatchException.
            MethodInfo mi = TargetType.GetMethod(MethodName, bFlags);

            // Verify the method and throw an exception if something is wrong.
            VerifyHandler(mi);

            // If everything is ok, create a new instance of delegate that will handle the event.
            return Delegate.CreateDelegate(RoutedEvent.HandlerType, mi);
        }

        // Verify the method is valid for given event.
        private void VerifyHandler(MethodInfo handlerInfo)
        {
            // The handler must take (object, T) with T being RoutedEventArgs or a subclass. The
            // return type is not checked, so CreateDelegate can still throw if it does not fit
            // RoutedEvent.HandlerType.
            bool isOk = handlerInfo != null;

            // If method handler specified.
            if (isOk)
            {
                // Collect parameters.
                ParameterInfo[] parameters = handlerInfo.GetParameters();

                // Check validity.
                isOk = parameters.Length == 2
                    && parameters[0].ParameterType == typeof(object)
                    && typeof(RoutedEventArgs).IsAssignableFrom(parameters[1].ParameterType);
            }

            // Throw an exception, if some errors found.
            if (!isOk)
                throw new InvalidOperationException("Event handling method is missing or has incorrect signature. MethodName: " + MethodName);
        }
    }

    public static class RoutedEventManager
    {
        public static readonly DependencyProperty HandlerInfoProperty =
            DependencyProperty.RegisterAttached(
                "HandlerInfo",
                typeof(RoutedEventHandlerInfo),
                typeof(RoutedEventManager),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnHandlerInfoChanged)));

        public static RoutedEventHandlerInfo GetHandlerInfo(DependencyObject obj)
        {
            return (RoutedEventHandlerInfo)obj.GetValue(HandlerInfoProperty);
        }

        public static void SetHandlerInfo(DependencyObject obj, RoutedEventHandlerInfo value)
        {
            obj.SetValue(HandlerInfoProperty, value);
        }

        // Called when DependencyProperty HandlerInfoProperty is changed.
        private static void OnHandlerInfoChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Attaching HandlerInfo to something other than a UIElement, such as a ContentElement,
            // throws.
            UIElement uiElement = depObj as UIElement;

            // Throw an exception, when wrong object looks up for the event handlers.
            if (uiElement == null)
                throw new InvalidOperationException("RoutedEventManager only works with UIElements.");

            // Remove old event handler.
            RoutedEventHandlerInfo oldHInfo = e.OldValue as RoutedEventHandlerInfo;
            // The old handler is removed before the new one is added, so replacing the value never
            // leaves both attached.
            ProcessHandlerInfoChanged(uiElement, oldHInfo, false);

            // Hook up a new event handler.
            RoutedEventHandlerInfo newHInfo = e.NewValue as RoutedEventHandlerInfo;
            ProcessHandlerInfoChanged(uiElement, newHInfo, true);
        }

        private static void ProcessHandlerInfoChanged(UIElement uiElement, RoutedEventHandlerInfo handlerInfo, bool addHandler)
        {
            // A null value, as when the property is first set or cleared, has nothing to add or
            // remove.
            if (handlerInfo == null)
                return;

            RoutedEvent re = handlerInfo.RoutedEvent;
            // A fresh delegate is built on each call. Removal still works because delegates to the
            // same static method compare equal.
            Delegate h = handlerInfo.CreateHandler();

            if (addHandler)
                uiElement.AddHandler(re, h);
            else
                uiElement.RemoveHandler(re, h);
        }
    }
}
