// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit.Primitives): plain WPF base classes of the
// up/down editors and the check list box, with only the members the callers use.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A control that edits its value as text.</summary>
    public abstract class InputBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(InputBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((InputBase)d).OnTextChanged((string)e.OldValue, (string)e.NewValue)));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(InputBase), new PropertyMetadata(false));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
        }
    }

    /// <summary>A text box with an up and a down button around a nullable value.</summary>
    public abstract class UpDownBase<T> : InputBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue),
                (d, v) => ((UpDownBase<T>)d).OnCoerceValue(v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool _syncing;

        protected UpDownBase()
        {
            // This stub builds the spinner and text box in code and shows the spinner as its only
            // visual child, whereas the toolkit's UpDownBase takes its text box and spinner from
            // named parts of its control template.
            Spinner = new ButtonSpinner();
            TextBox = new WatermarkTextBox();
            Spinner.Content = TextBox;
            Spinner.Spin += (s, e) => { if (e.Direction == SpinDirection.Increase) OnIncrement(); else OnDecrement(); };
            TextBox.LostFocus += (s, e) => Text = TextBox.Text;
            TextBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) Text = TextBox.Text; };
            AddVisualChild(Spinner);
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>The text box inside the control.</summary>
        protected WatermarkTextBox TextBox { get; private set; }

        /// <summary>The up/down buttons.</summary>
        protected Spinner Spinner { get; private set; }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return Spinner; }

        protected override Size MeasureOverride(Size constraint)
        {
            Spinner.Measure(constraint);
            return Spinner.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Spinner.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>Takes the text typed so far into Value, as leaving the text box does.</summary>
        public void CommitInput()
        {
            Text = TextBox.Text;
        }

        protected abstract T ConvertTextToValue(string text);

        protected abstract string ConvertValueToText();

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        protected virtual object OnCoerceValue(object newValue)
        {
            return newValue;
        }

        protected virtual void SetValidSpinDirection()
        {
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            SyncTextAndValue(false);
            SetValidSpinDirection();
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            SyncTextAndValue(true);
        }

        private void SyncTextAndValue(bool fromText)
        {
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                if (fromText)
                {
                    try
                    {
                        Value = ConvertTextToValue(Text);
                    }
                    catch (FormatException)
                    {
                    }
                }
                string text = ConvertValueToText();
                Text = text;
                TextBox.Text = text;
            }
            finally
            {
                _syncing = false;
            }
        }
    }

    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    /// <summary>Holds the content beside the up and down buttons.</summary>
    public abstract class Spinner : ContentControl
    {
        public static readonly DependencyProperty ValidSpinDirectionProperty = DependencyProperty.Register("ValidSpinDirection", typeof(ValidSpinDirections),
            typeof(Spinner), new PropertyMetadata(ValidSpinDirections.Increase | ValidSpinDirections.Decrease, (d, e) => ((Spinner)d).OnValidSpinDirectionChanged()));

        public ValidSpinDirections ValidSpinDirection
        {
            get { return (ValidSpinDirections)GetValue(ValidSpinDirectionProperty); }
            set { SetValue(ValidSpinDirectionProperty, value); }
        }

        public event EventHandler<SpinEventArgs> Spin;

        protected void OnSpin(SpinDirection direction)
        {
            var handler = Spin;
            if (handler != null)
                handler(this, new SpinEventArgs(direction));
        }

        protected virtual void OnValidSpinDirectionChanged()
        {
        }
    }

    /// <summary>Item container of a <see cref="Selector"/>, with a check box.</summary>
    public class SelectorItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SelectorItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SelectorItem)d).OnIsSelectedChanged((bool)e.NewValue)));

        private readonly CheckBox _checkBox = new CheckBox();

        public SelectorItem()
        {
            _checkBox.SetBinding(ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsSelected") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal Selector ParentSelector { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // This stub makes a check box bound to IsSelected the item container's Content and
            // moves the item into it, whereas in the toolkit the check box is part of the
            // container's template and Content stays the item.
            if (!(newContent is CheckBox) && !ReferenceEquals(_checkBox.Content, newContent))
            {
                _checkBox.Content = newContent;
                Content = _checkBox;
            }
        }

        private void OnIsSelectedChanged(bool isSelected)
        {
            if (ParentSelector != null)
                ParentSelector.OnItemSelectionChanged(this, isSelected);
        }
    }

    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);

    public class ItemSelectionChangedEventArgs : RoutedEventArgs
    {
        public ItemSelectionChangedEventArgs(RoutedEvent routedEvent, object source, object item, bool isSelected)
            : base(routedEvent, source)
        {
            Item = item;
            IsSelected = isSelected;
        }

        public object Item { get; private set; }

        public bool IsSelected { get; private set; }
    }

    /// <summary>An items control whose items are ticked on and off.</summary>
    public class Selector : ItemsControl
    {
        public static readonly RoutedEvent ItemSelectionChangedEvent = EventManager.RegisterRoutedEvent("ItemSelectionChanged", RoutingStrategy.Bubble,
            typeof(ItemSelectionChangedEventHandler), typeof(Selector));

        private readonly ArrayList _selectedItems = new ArrayList();

        public IList SelectedItems
        {
            get { return _selectedItems; }
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged
        {
            add { AddHandler(ItemSelectionChangedEvent, value); }
            remove { RemoveHandler(ItemSelectionChangedEvent, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SelectorItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectorItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = (SelectorItem)element;
            container.ParentSelector = this;
            container.IsSelected = _selectedItems.Contains(item);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            for (int i = _selectedItems.Count - 1; i >= 0; i--)
            {
                if (!Items.Contains(_selectedItems[i]))
                    _selectedItems.RemoveAt(i);
            }
        }

        internal void OnItemSelectionChanged(SelectorItem container, bool isSelected)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
                item = container;
            if (isSelected && !_selectedItems.Contains(item))
                _selectedItems.Add(item);
            else if (!isSelected)
                _selectedItems.Remove(item);
            RaiseEvent(new ItemSelectionChangedEventArgs(ItemSelectionChangedEvent, this, item, isSelected));
        }
    }
}
