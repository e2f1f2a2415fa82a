// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit): a text box with a
// drop-down list of the ItemsSource entries that pass TextFilter for the typed text.
using System.Collections;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>Decides whether an item is offered for the typed text.</summary>
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteBox)d).OnTextChanged()));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
            new PropertyMetadata(null));

        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>), typeof(AutoCompleteBox));

        private readonly TextBox _textBox = new TextBox();
        private readonly ListBox _list = new ListBox();
        private readonly Popup _popup = new Popup();
        private readonly Grid _root = new Grid();
        private bool _syncing;

        public AutoCompleteBox()
        {
            TextFilter = (search, item) => item != null && item.StartsWith(search ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
            _popup.Child = _list;
            _popup.PlacementTarget = _textBox;
            _popup.Closed += (s, e) => RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(true, false, DropDownClosedEvent));
            _root.Children.Add(_textBox);
            _root.Children.Add(_popup);
            _textBox.TextChanged += (s, e) => { if (!_syncing) Text = _textBox.Text; };
            _list.MouseUp += (s, e) => Choose();
            _list.KeyDown += (s, e) => { if (e.Key == Key.Return) Choose(); else if (e.Key == Key.Escape) _popup.IsOpen = false; };
            _textBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Down && _popup.IsOpen && _list.Items.Count > 0)
                {
                    _list.SelectedIndex = 0;
                    ((UIElement)_list.ItemContainerGenerator.ContainerFromIndex(0) ?? _list).Focus();
                    e.Handled = true;
                }
            };
            // The text box and popup are built in code and returned as the only visual child, so a
            // ControlTemplate set on this control is not shown, unlike the toolkit, which takes
            // them from its template parts.
            AddVisualChild(_root);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>Filter of the offered items; by default those starting with the text.</summary>
        public AutoCompleteFilterPredicate<string> TextFilter { get; set; }

        public event RoutedPropertyChangedEventHandler<bool> DropDownClosed
        {
            add { AddHandler(DropDownClosedEvent, value); }
            remove { RemoveHandler(DropDownClosedEvent, value); }
        }

        private void OnTextChanged()
        {
            _syncing = true;
            if (_textBox.Text != Text)
            {
                _textBox.Text = Text;
                _textBox.CaretIndex = (Text ?? string.Empty).Length;
            }
            _syncing = false;
            // Empty text passes the default filter for every non-null item, so clearing the text
            // drops down the whole list while the box has focus; the toolkit, whose
            // MinimumPrefixLength defaults to 1, keeps its drop-down closed for empty text.
            var matches = ItemsSource == null || TextFilter == null
                ? new string[0]
                : ItemsSource.Cast<object>().Select(o => o == null ? null : o.ToString()).Where(s => TextFilter(Text, s)).ToArray();
            _list.ItemsSource = matches;
            _popup.IsOpen = matches.Length > 0 && _textBox.IsKeyboardFocusWithin;
        }

        private void Choose()
        {
            if (_list.SelectedItem != null)
                Text = _list.SelectedItem.ToString();
            _popup.IsOpen = false;
            _textBox.Focus();
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return _root; }

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
