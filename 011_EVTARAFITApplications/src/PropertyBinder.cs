/*
 * Keeps a property on one object in step with a property on another, using pairs of
 * PropertyAccessor objects. For each direction the mode enables, a OneWay getter watches the
 * source side. Its ValueChanged handler converts the value and writes it into a OneWayToSource
 * setter on the other side. The current value is copied once during construction. Optional thread
 * marshallers decide on which thread each setter is written.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Windows.Data;

    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons.Threading;

    public class PropertyBinder : IDisposable
    {
        private PropertyAccessor<object> _leftGetter;
        private PropertyAccessor<object> _leftSetter;
        private PropertyAccessor<object> _rightGetter;
        private PropertyAccessor<object> _rightSetter;
        /// <summary>
        /// Each conversion may be null, which means values pass through unchanged.
        /// </summary>
        private Func<object, object> _leftToRightConversion;
        private Func<object, object> _rightToLeftConversion;

        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode)
            : this(left, leftPath, right, rightPath, mode, null, null)
        {
        }

        /// <summary>
        /// Binds with one conversion, applied in whichever direction the mode copies values.
        /// </summary>
        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> conversion)
            : this(left, leftPath, right, rightPath, mode, conversion, conversion)
        {
        }

        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion)
            : this(left, leftPath, right, rightPath, mode, leftToRightConversion, rightToLeftConversion,
                null, null)
        {
        }
        /// <summary>
        /// In Both mode, left to right is wired first, so the left value wins at start. Example:
        /// left is 5, the left-to-right conversion doubles and the right-to-left conversion halves.
        /// Right is written as 10, the right getter then reads 10, and left is written back as 5.
        /// The accessors require the UI thread when an Application exists.
        /// </summary>
        public PropertyBinder(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion, IThreadMarshaller setLeftThreadMarshaller, IThreadMarshaller setRightThreadMarshaller)
        {
            this.Left = left;
            this.Right = right;
            this.LeftPropertyPath = leftPath;
            this.RightPropertyPath = rightPath;
            this.Mode = mode;
            _leftToRightConversion = leftToRightConversion;
            _rightToLeftConversion = rightToLeftConversion;
            this.SetLeftThreadMarshaller = setLeftThreadMarshaller;
            this.SetRightThreadMarshaller = setRightThreadMarshaller;
            if (mode == PropertyBinderMode.LeftToRight || mode == PropertyBinderMode.Both)
            {
                _leftGetter = new PropertyAccessor<object>(left, leftPath, BindingMode.OneWay);
                object leftValue = _leftGetter.Value;
                if (leftToRightConversion != null)
                {
                    leftValue = leftToRightConversion(leftValue);
                }
                _rightSetter = new PropertyAccessor<object>(right, rightPath, BindingMode.OneWayToSource, leftValue);
                // Subscribed after the setter exists, so the initial copy above does not go
                // through the handler.
                _leftGetter.ValueChanged += OnLeftGetterValueChanged;
            }

            if (mode == PropertyBinderMode.RightToLeft || mode == PropertyBinderMode.Both)
            {
                _rightGetter = new PropertyAccessor<object>(right, rightPath, BindingMode.OneWay);
                object rightValue = _rightGetter.Value;
                if (rightToLeftConversion != null)
                {
                    rightValue = rightToLeftConversion(rightValue);
                }
                _leftSetter = new PropertyAccessor<object>(left, leftPath, BindingMode.OneWayToSource, rightValue);
                _rightGetter.ValueChanged += OnRightGetterValueChanged;
            }
        }

        /// <summary>
        /// The marshaller is read on every change, so setting SetRightThreadMarshaller after
        /// construction takes effect for later updates.
        /// </summary>
        private void OnLeftGetterValueChanged(object value)
        {
            if (_leftToRightConversion != null)
            {
                value = _leftToRightConversion(value);
            }
            if (this.SetRightThreadMarshaller != null && this.SetRightThreadMarshaller.IsInvokeRequired())
            {
                // The lambda captures the already converted value, so the conversion runs on the
                // notifying thread and only the assignment is marshalled.
                this.SetRightThreadMarshaller.Invoke(new Action(() => { _rightSetter.Value = value; }));               
            }
            else
            {
                _rightSetter.Value = value;
            }
        }

        private void OnRightGetterValueChanged(object value)
        {
            if (_rightToLeftConversion != null)
            {
                value = _rightToLeftConversion(value);
            }
            // Without a marshaller, or when the current thread needs no invoke, the left setter is
            // written directly on the notifying thread.
            if (this.SetLeftThreadMarshaller != null && this.SetLeftThreadMarshaller.IsInvokeRequired())
            {
                this.SetLeftThreadMarshaller.Invoke(new Action(() => { _leftSetter.Value = value; }));
            }
            else
            {
                _leftSetter.Value = value;
            }
        }


        public object Left { get; private set; }

        public object Right { get; private set; }

        public string LeftPropertyPath { get; private set; }

        public string RightPropertyPath { get; private set; }

        /// <summary>
        /// Public setters let the marshallers be replaced at any time. Null means setters are
        /// always written inline.
        /// </summary>
        public IThreadMarshaller SetLeftThreadMarshaller { get; set; }

        public IThreadMarshaller SetRightThreadMarshaller { get; set; }

        public PropertyBinderMode Mode { get; private set; }


        /// <summary>
        /// Disposing the getters also drops their ValueChanged subscribers, including this binder's
        /// handlers, so no further copies occur.
        /// </summary>
        public void Dispose()
        {
            if (_leftGetter != null)
            {
                _leftGetter.Dispose();
            }
            if (_leftSetter != null)
            {
                _leftSetter.Dispose();
            }
            if (_rightGetter != null)
            {
                _rightGetter.Dispose();
            }
            if (_rightSetter != null)
            {
                _rightSetter.Dispose();
            }
            // Only the objects are released. The paths and mode stay readable after disposal.
            this.Left = null;
            this.Right = null;
        }


        /// <summary>
        /// A non-null owner is registered together with the binder through KeepAliveRefs.Add. A
        /// null owner skips that call, and only the returned binder is given to the caller.
        /// </summary>
        public static PropertyBinder Bind(object owner, object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion)
        {
            PropertyBinder propertyBinder = new PropertyBinder(left, leftPath, right, rightPath, mode, leftToRightConversion, rightToLeftConversion);
            if (owner != null)
            {
                KeepAliveRefs.Add(owner, propertyBinder);
            }
            return propertyBinder;
        }

        public static PropertyBinder Bind(object owner, object left, string leftPath, object right, string rightPath, PropertyBinderMode mode)
        {
            return Bind(owner, left, leftPath, right, rightPath, mode, null, null);
        }

        public static PropertyBinder Bind(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode, Func<object, object> leftToRightConversion, Func<object, object> rightToLeftConversion)
        {
            return Bind(null, left, leftPath, right, rightPath, mode, leftToRightConversion, rightToLeftConversion);
        }

        public static PropertyBinder Bind(object left, string leftPath, object right, string rightPath, PropertyBinderMode mode)
        {
            return Bind(null, left, leftPath, right, rightPath, mode, null, null);
        }
    }
}
