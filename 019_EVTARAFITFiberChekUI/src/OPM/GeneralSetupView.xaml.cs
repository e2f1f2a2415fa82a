/*
 * Edits the list of stored wavelengths of a GeneralSetup model in a WPF list box. The model's
 * integer list is mirrored through a WrapperCollection into WavelengthVM items. The add, edit,
 * delete, double-click and key handlers all move a single EditingItem, and each move ends the
 * previous edit. Ending an edit clamps the value to the model's allowed range and rejects
 * duplicates. A preview mouse handler on the topmost visual ancestor ends editing when the user
 * clicks outside the selected row, and each row's combo box offers only wavelengths not already
 * stored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.Applications;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.Primitives;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Wraps one integer wavelength for binding and keeps a snapshot of the value taken when
    /// editing starts, so an edit can be reverted.
    /// </summary>
    public class WavelengthVM : INotifyPropertyChanged, IWrapper<int>
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Set only when IsEditing turns true; UndoEdit writes it back through Value.
        /// </summary>
        private int _prevValue;
        private int _value;
        private bool _isEditing;

        public WavelengthVM()
        {
            // Required for creation from XAML
        }
        
        public WavelengthVM(int value)
        {
            _value = value;
        }

        public int Value
        {
            get { return _value; }
            set
            {
                // Only a real change raises PropertyChanged and then ItemChanged, so assigning the
                // same value is silent.
                if(_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                    if (ItemChanged != null)
                    {
                        ItemChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if(_isEditing != value)
                {
                    _isEditing = value;
                    NotifyPropertyChanged("IsEditing");
                    // The snapshot is taken on entering edit mode only. For example, 850 becomes
                    // 1310 during the edit and UndoEdit restores 850, even if it is called after
                    // editing ended.
                    if (_isEditing)
                    {
                        _prevValue = _value;
                    }
                }
            }
        }

        public void UndoEdit()
        {
            // Goes through the Value setter so bindings and ItemChanged subscribers see the
            // restored value.
            Value = _prevValue;
        }

        #region IWrapper<int> Implementation

        public event EventHandler ItemChanged;

        public int Item
        {
            get { return Value; }
            set { Value = value; }
        }

        #endregion
    }
    
    public partial class GeneralSetupView : UserControl, IComparer<IWrapper<int>>
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(GeneralSetupView));
        /// <summary>
        /// Holds the combo boxes whose DropDownOpened handler is already attached, so a combo box
        /// that loads again is not subscribed twice.
        /// </summary>
        private WeakReferenceSet<ComboBox> _comboBoxes = new WeakReferenceSet<ComboBox>();
        private GeneralSetup _model;
        /// <summary>
        /// The topmost ancestor, hooked on load and unhooked on unload so the window does not keep
        /// calling this control.
        /// </summary>
        private UIElement _rootUIElement;
        private WrapperCollection<int> _wrapperCollection;
        private WavelengthVM _editingItem;
        
        public GeneralSetupView()
        {
            // Created before InitializeComponent so that bindings to StoredWavelengths made while
            // XAML loads find a Target collection; each source int becomes a WavelengthVM.
            _wrapperCollection = new WrapperCollection<int>(i => new WavelengthVM(i));
            InitializeComponent();
            // Model assigns DataContext back to the same object, and Model's equality check stops
            // that from looping.
            DataContextChanged += (o, e) => { Model = e.NewValue as GeneralSetup; };
        }
        
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // LastOrDefault of the ancestors is the top of the visual tree, so clicks anywhere in
            // it reach the handler.
            _rootUIElement = this.VisualAncestors().OfType<UIElement>().LastOrDefault();
            if (_rootUIElement != null)
            {
                _rootUIElement.PreviewMouseLeftButtonDown += window_PreviewMouseLeftButtonDown;
            }
            
            // Keeps rows in ascending wavelength order; Unloaded clears it so a second Loaded does
            // not add a duplicate description.
            listBox.Items.SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));
        }

        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_rootUIElement != null)
            {
                _rootUIElement.PreviewMouseLeftButtonDown -= window_PreviewMouseLeftButtonDown;
            }
            
            listBox.Items.SortDescriptions.Clear();
        }

        /// <summary>
        /// Ends the current edit when a click lands outside the selected row. Clicks on the Cancel
        /// button (matched by localized caption) and clicks inside a popup, such as an open combo
        /// drop-down, are ignored.
        /// </summary>
        void window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var srcObj = e.OriginalSource as DependencyObject;
            if (srcObj != null && listBox.SelectedIndex >= 0)
            {
                var button = srcObj.VisualAncestors().OfType<Button>().FirstOrDefault();
                if (button != null && button.Content.TryToString() == "Cancel".Localize())
                {
                    return;
                }

                var parent = srcObj.VisualAncestors().LastOrDefault();
                if (parent != null && parent.GetType().Name.Contains("Popup"))
                {
                    return;
                }
                
                var listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.SelectedIndex);
                // The click is consumed only if an edit was open, so that click just commits the
                // edit and does nothing else.
                if (listBoxItem != null && !listBoxItem.IsVisualChild(srcObj))
                {
                    if (EditingItem != null)
                    {
                        e.Handled = true;
                    }
                    EditingItem = null;
                }
            }

            // Runs whether or not a row is selected, so a focused numeric up-down commits its
            // typed text before the click acts.
            var keyboardFocusObj = Keyboard.FocusedElement as DependencyObject;
            if (keyboardFocusObj != null)
            {
                var numKeyIn = keyboardFocusObj.VisualAncestors().OfType<FCProDoubleUpDown>().FirstOrDefault();
                if(numKeyIn != null)
                {
                    numKeyIn.CommitInput();
                }
            }
        }

        #region Properties

        public GeneralSetup Model
        {
            get { return _model; }
            set
            {
                // Moves the ValidationFailed subscription from the old model to the new one, so
                // only the current model's failures show messages.
                if (_model != value)
                {
                    if(_model != null)
                    {
                        _model.ValidationFailed -= model_ValidationFailed;
                    }

                    _model = value;

                    if(_model != null)
                    {
                        _wrapperCollection.Source = _model.StoredWavelengths;
                        _model.ValidationFailed += model_ValidationFailed;
                    }
                    else
                    {
                        // With no model, the wrapper collection is detached and the list goes
                        // empty.
                        _wrapperCollection.Source = null;
                    }
                    DataContext = _model;
                }
            }
        }

        private void model_ValidationFailed(object sender, ValidationFailedEventArgs e)
        {
            // Shows one message box per failed item, in order.
            foreach (var item in e.FailedItems)
            {
                ((IMessageBoxService)System.Windows.Application.Current).Show(item.ErrorMessage, "", MessageBoxResponse.OK, MessageBoxType.Information);
            }
        }

        public ObservableCollection<IWrapper<int>> StoredWavelengths
        {
            get { return _wrapperCollection.Target; }
        }

        #endregion

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {
            // Sorted because Array.BinarySearch below needs sorted input.
            var ints = StoredWavelengths.Select(w => w.Item).OrderBy(i => i).ToArray();
            // Takes the first default wavelength not yet stored; FirstOrDefault gives 0 when every
            // default is used.
            var initWavelength = USBPowerMeter.OPMDeviceHost.DefaultWavelengths.Except(ints).FirstOrDefault();
            if(initWavelength == 0)
            {
                // Fallback search upward from 780; for example, with 780, 781 and 850 stored it
                // settles on 782.
                initWavelength = 780;
                while (Array.BinarySearch(ints, initWavelength) >= 0)
                {
                    initWavelength++;
                }
            }
            var wav = new WavelengthVM(initWavelength);
            StoredWavelengths.Add(wav);
            EditingItem = wav;
            listBox.SelectedItem = wav;

            // Deferred at Background priority so the new row's container and its combo box
            // template exist before they are looked up; it then preselects the first offered value
            // and focuses the text box.
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    var listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(wav) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        var comboBox = listBoxItem.FindVisualChild<ComboBox>();
                        if (comboBox != null)
                        {
                            if(comboBox.Items.Count > 0)
                            {
                                comboBox.SelectedIndex = 0;
                            }
                            var textBox = comboBox.FindVisualChild<TextBox>();
                            if (textBox != null)
                            {
                                textBox.Focus();
                            }
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            var wav = listBox.SelectedItem as WavelengthVM;
            if (wav != null)
            {
                EditingItem = wav;
            }
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copied to an array because removing items changes SelectedItems while it is being
            // iterated.
            var selectedWavelengths = listBox.SelectedItems.OfType<WavelengthVM>().ToArray();
            foreach (var wave in selectedWavelengths)
            {
                StoredWavelengths.Remove(wave);
                if (wave.IsEditing)
                {
                    // Clearing EditingItem runs EndEdit on the removed item, so the next selection
                    // starts clean.
                    EditingItem = null;
                }
            }
        }

        private void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var wav = listBox.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as WavelengthVM;
            if(wav != null)
            {
                EditingItem = wav;
            }
        }

        private void listBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This is used when someone types ENTER on a combo box 
            // normally, the EditingItem would be set to null on a PreviewMouseLeftButtonDown event handler, 
            // but keyboard is very different than mouse
            if (e.Key == Key.Enter && listBox.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) is WavelengthVM)
            {
                EditingItem = null;
            }

            if(e.Key == Key.Escape)
            {
                // Escape restores the pre-edit value first. Clearing EditingItem then runs EndEdit
                // on that restored value.
                var wav = listBox.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as WavelengthVM;
                if (wav != null && wav == EditingItem)
                {
                    wav.UndoEdit();
                    EditingItem = null;
                }
            }
        }

        /// <summary>
        /// Only one item is edited at a time. Changing the item ends the old edit, with its clamp
        /// and duplicate check, before the new one begins.
        /// </summary>
        private WavelengthVM EditingItem
        {
            get { return _editingItem; }
            set
            {
                if(_editingItem != value)
                {
                    EndEdit(_editingItem);
                    _editingItem = value;
                    BeginEdit(_editingItem);
                }
            }
        }

        private void BeginEdit(WavelengthVM wave)
        {
            if(wave != null)
            {
                wave.IsEditing = true;
            }
        }
        
        private void EndEdit(WavelengthVM wave)
        {
            if(wave != null)
            {
                wave.IsEditing = false;
                if (_model != null)
                {
                    // Clamps into [Min, Max]; with a range of 800 to 1700, 1750 becomes 1700 and
                    // 700 becomes 800.
                    wave.Value = Math.Max(_model.MinAllowableWavelength, wave.Value);
                    wave.Value = Math.Min(wave.Value, _model.MaxAllowableWavelength);
                }

                // Check for duplicates
                if (StoredWavelengths.Except(wave).Select(w => w.Item).Contains(wave.Value))
                {
                    // We have aDuplicate!!! UNDO the edit, show an error and put the user back into edit mode
                    var errorMsg = "DuplicateWavelengthError".Localize().FormatAux(wave.Value);
                    ((IMessageBoxService)System.Windows.Application.Current).Show(errorMsg, "", MessageBoxResponse.OK, MessageBoxType.Information);
                    // Reverts to the value from before this edit, which is not a duplicate unless
                    // the list already held one.
                    wave.UndoEdit();
                    // EndEdit runs inside the EditingItem setter before the new value is stored,
                    // so setting EditingItem here directly would be overwritten. The outer post
                    // re-enters edit mode after the setter finishes, and the inner post waits for
                    // the row to render before focusing its text box.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        EditingItem = wave;
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            var listBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(wave) as ListBoxItem;
                            if (listBoxItem != null)
                            {
                                var comboBox = listBoxItem.FindVisualChild<ComboBox>();
                                if (comboBox != null)
                                {
                                    var textBox = comboBox.FindVisualChild<TextBox>();
                                    if (textBox != null)
                                    {
                                        textBox.Focus();
                                    }
                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }

                // Clearing and re-adding the sort description forces the view to re-sort after the
                // value changed.
                listBox.Items.SortDescriptions.Clear();
                listBox.Items.SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));
            }
        }

        #region IComparer<IWrapper<int>> Members

        int IComparer<IWrapper<int>>.Compare(IWrapper<int> x, IWrapper<int> y)
        {
            // Orders wrappers by their wrapped int using the default integer comparer.
            return Comparer<int>.Default.Compare(x.Item, y.Item);
        }

        #endregion

        #region USB Fix

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmbBx = MiscUtils.Cast<ComboBox>(sender);
            // Applied on every load because a combo box may be recreated or reloaded with a fresh
            // view.
            cmbBx.Items.Filter = MyFilter;
            // Add returns false for a combo box already tracked, which keeps to one DropDownOpened
            // subscription each.
            if (_comboBoxes.Add(cmbBx))
            {
                cmbBx.DropDownOpened += cmbBx_DropDownOpened;
            }
            else
            {
                Console.WriteLine("ComboBox Already Added");
            }
        }

        void cmbBx_DropDownOpened(object sender, EventArgs e)
        {
            // Reassigning the filter refreshes the drop-down list against the current stored
            // wavelengths.
            MiscUtils.Cast<ComboBox>(sender).Items.Filter = MyFilter;
        }

        private bool MyFilter(object item)
        {
            // Hides non-int items and any wavelength already in the list.
            return (item is int) && StoredWavelengths.Count(w => w.Item == (int) item) == 0;
        }

        private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any text input that is not a single native digit of the current culture.
            if(!NumberFormatInfo.CurrentInfo.NativeDigits.Contains(e.Text))
            {
                e.Handled = true;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed, so it neither opens the drop-down nor enters text.
            e.Handled = e.Key == Key.Space;
        }

        #endregion
    }
}
