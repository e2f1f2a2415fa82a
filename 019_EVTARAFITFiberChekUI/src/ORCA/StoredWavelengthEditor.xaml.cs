/*
 * Lets the user add, edit and delete stored wavelengths, each shown as a StoredWavelengthVM held
 * in a collection that an ObservableCollectionBinder pairs with the model's StoredWavelengths. At
 * most one row is in edit mode, through EditingItem: changing it ends the old edit, which clamps
 * the wavelength and rejects duplicates, then begins the new one. Return ends an edit, Escape
 * undoes it, and a left click outside the selected row also ends it; that click is caught by a
 * handler on the topmost visual ancestor. The combo boxes in the rows hide wavelengths that are
 * already stored.
 */
namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Threading;

  using EVTARA.FIT.Applications;
  using EVTARA.FIT.DotNetCommons;
  using EVTARA.FIT.DotNetCommons.Collections;
  using EVTARA.FIT.DotNetCommons.WPFUtils;
  using EVTARA.FIT.FiberChek.Application.ORCA;
  using EVTARA.FIT.USBPowerMeter;

  using Xceed.Wpf.Toolkit;
  using EVTARA.FIT.FiberChek.Application.OPM;

  /// <summary>
  /// Interaction logic for StoredWavelengthEditor.xaml
  /// </summary>
  public partial class StoredWavelengthEditor : System.Windows.Controls.UserControl
  {
    ObservableCollectionBinder<StoredWavelength, StoredWavelengthVM> _collectionBinder;
    StoredWavelengthsSetup _model;
    /// <summary>
    /// Records combo boxes that have already been hooked, so DropDownOpened is attached only when
    /// Add reports a new box.
    /// </summary>
    WeakReferenceSet<ComboBox> _comboBoxes = new WeakReferenceSet<ComboBox>();
    /// <summary>
    /// The ancestor found on Loaded is kept so that Unloaded detaches the handler from the same
    /// element.
    /// </summary>
    System.Windows.UIElement _rootUIElement;
    StoredWavelengthVM _editingItem;
    
    public StoredWavelengthEditor()
    {
      // A view model wraps its StoredWavelength and ToSource hands back that same object, so the
      // two converters undo each other.
      Func<StoredWavelength, StoredWavelengthVM> convertToTarget = s => new StoredWavelengthVM(s);
      Func<StoredWavelengthVM, StoredWavelength> convertToSource = vm => vm.ToSource();
      _collectionBinder = new ObservableCollectionBinder<StoredWavelength, StoredWavelengthVM>(convertToTarget, convertToSource);
      InitializeComponent();

      DataContextChanged += (o, e) =>
      {
        // The cast throws for a DataContext that is neither a StoredWavelengthsSetup nor null; the
        // Model setter writes DataContext back, and the repeated call stops because the value is
        // unchanged.
        this.Model = (StoredWavelengthsSetup)e.NewValue;
      };
    }
    
    private void this_Loaded(object sender, RoutedEventArgs e)
    {
      // LastOrDefault picks the outermost ancestor, the root of the visual tree, so clicks
      // anywhere under it reach window_PreviewMouseLeftButtonDown.
      _rootUIElement = this.VisualAncestors().OfType<System.Windows.UIElement>().LastOrDefault();
      if (_rootUIElement != null)
      {
        _rootUIElement.PreviewMouseLeftButtonDown += this.window_PreviewMouseLeftButtonDown;
      }
      // Unloaded clears this, so loading again does not stack a second sort description.
      listView.Items.SortDescriptions.Add(new SortDescription("Wavelength", ListSortDirection.Ascending));
    }

    private void this_Unloaded(object sender, RoutedEventArgs e)
    {
      if (_rootUIElement != null)
      {
        _rootUIElement.PreviewMouseLeftButtonDown -= this.window_PreviewMouseLeftButtonDown;
      }
      listView.Items.SortDescriptions.Clear();
    }

    /// <summary>
    /// Ends the current edit when a click lands outside the selected row.
    /// </summary>
    void window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DependencyObject depObj = e.OriginalSource as DependencyObject;
      if (depObj != null
        && listView.SelectedIndex >= 0 )
      {
        Button btn = depObj.VisualAncestors().OfType<Button>().FirstOrDefault();
        // Clicks on a button whose content matches the localized "Cancel" text are left alone, so
        // that button runs its own handling.
        if (btn != null && MiscUtils.TryToString(btn.Content) == "Cancel".Localize())
        {
          return;
        }
        DependencyObject popupObj = depObj.VisualAncestors().LastOrDefault();
        // A root whose type name contains "Popup" means the click was in a drop-down, such as a
        // combo box list, which sits in its own tree rather than inside the row.
        if (popupObj != null && popupObj.GetType().Name.Contains("Popup"))
        {
          return;
        }
        DependencyObject selectedItemObj = listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex);
        // Only clicks outside the selected row's container end the edit; clicks inside it keep
        // editing.
        if (selectedItemObj != null && !selectedItemObj.IsVisualChild(depObj))
        {
          if (EditingItem != null)
          {
            // Swallowing the click while editing makes the first outside click only close the
            // edit, without also acting on what was clicked.
            e.Handled = true;
          }
          DependencyObject focusedObj = System.Windows.Input.Keyboard.FocusedElement as DependencyObject;
          if (focusedObj != null)
          {
            DoubleUpDown dbl = focusedObj.VisualAncestors().OfType<DoubleUpDown>().FirstOrDefault();
            if (dbl != null)
            {
              // Pending text is committed before EditingItem is cleared, because EndEdit validates
              // the values already in the view model.
              dbl.CommitInput();
            }
          }
          EditingItem = null;
        }
      }
    }

    /// <summary>
    /// Swapping models moves the ValidationFailed subscription, points the binder at the new list
    /// and writes the model back as DataContext; assigning the current model does nothing.
    /// </summary>
    public StoredWavelengthsSetup Model
    {
      get { return _model; }
      set
      {
        if (_model != value)
        {
          if (_model != null)
          {
            _model.ValidationFailed -= model_ValidationFailed;
          }
          _model = value;
          if (_model != null)
          {
            _collectionBinder.Source = _model.StoredWavelengths;
            _model.ValidationFailed += model_ValidationFailed;
          }
          else
          {
            _collectionBinder.Source = null;
          }
          this.DataContext = _model;
        }
      }
    }

    private void model_ValidationFailed(object sender, ValidationFailedEventArgs e)
    {
      // Shows one modal box per failed item, in order.
      foreach (var item in e.FailedItems)
      {
        ((IMessageBoxService)System.Windows.Application.Current).Show(item.ErrorMessage, "", MessageBoxResponse.OK, MessageBoxType.Modal);
      }
    }

    /// <summary>
    /// The binder's target collection, used by the add, delete, filter and duplicate checks.
    /// </summary>
    public ObservableCollection<StoredWavelengthVM> StoredWavelengths
    {
      get { return _collectionBinder.Target; }
    }

    #region Editing
    /// <summary>
    /// A different value, null included, ends the old edit before starting the new one; assigning
    /// the same item does nothing, so a repeated double click does not take a new undo snapshot.
    /// </summary>
    private StoredWavelengthVM EditingItem
    {
      get { return _editingItem; }
      set
      {
        if (_editingItem != value)
        {
          EndEdit(_editingItem);
          _editingItem = value;
          BeginEdit(_editingItem);
        }
      }
    }
    
    private void BeginEdit(StoredWavelengthVM wave)
    {
      if (wave != null)
      {
        // Setting IsEditing to true snapshots the row's values for Escape and duplicate undo.
        wave.IsEditing = true;
      }
    }

    private void EndEdit(StoredWavelengthVM wave)
    {
      if (wave != null)
      {
        wave.IsEditing = false;

        // Validate Range //
        wave.Wavelength = Math.Max(800, wave.Wavelength);
        // Clamps to 800–1650: 700 becomes 800, 1700 becomes 1650, and 1310 is kept.
        wave.Wavelength = Math.Min(wave.Wavelength, 1650);

        // Validate Duplicates //
        StoredWavelengthVM dup = StoredWavelengths.FirstOrDefault(w => w != wave && w.Wavelength == wave.Wavelength);
        // On a duplicate the user is told, the wavelength goes back to its value from when editing
        // began, and the row is put back into edit mode.
        if (dup != null)
        {
          string message = MiscUtils.FormatAux("DuplicateWavelengthError".Localize(), wave.Wavelength);
          ((IMessageBoxService)System.Windows.Application.Current).Show(message, "", MessageBoxResponse.OK, MessageBoxType.Modal);
          wave.UndoEditWavelength();
          // Deferred because EndEdit runs inside the EditingItem setter: a direct assignment here
          // would be a no-op while _editingItem is still this row, and the setter then overwrites
          // the field.
          this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
              this.EditingItem = wave;
              // A second deferral lets the row update after IsEditing changes, before its combo
              // box text box is looked up and focused.
              this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                  var lvi = listView.ItemContainerGenerator.ContainerFromItem(wave) as System.Windows.Controls.ListViewItem;
                  if (lvi != null)
                  {
                    var cmbBx = lvi.FindVisualChild<ComboBox>();
                    if (cmbBx != null)
                    {
                      var tbx = cmbBx.FindVisualChild<TextBox>();
                      if (tbx != null)
                      {
                        tbx.Focus();
                      }
                    }
                  }
                }), DispatcherPriority.Background);
            }), DispatcherPriority.Background);
        }
        
        // Revert to default sort and sorting direction //
        listView.Items.SortDescriptions.Clear();
        // Returns any other sort the user applied to ascending wavelength, so an edited row moves
        // to its place.
        listView.Items.SortDescriptions.Add(new SortDescription("Wavelength", ListSortDirection.Ascending));
      }
    }
    #endregion

    private void addBtn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Picks the first default wavelength not yet stored; if every default is taken, it scans
      // upward from 780 for the first free integer.
      var defaults = OPMDeviceHost.DefaultWavelengths;

      var existing = 
        from w in StoredWavelengths
        let i = w.Wavelength
        orderby i ascending
        select i;
      
      // The query sorts in ascending order so that Array.BinarySearch below works on the array.
      int[] takenWaves = existing.ToArray();
      
      // try first to grab a standard wavelength //
      int newWave = defaults.Except(takenWaves).FirstOrDefault();
      // FirstOrDefault gives 0 when no default is free; with 780 and 781 taken, the loop stops at
      // 782.
      if (newWave == 0)
      {
        newWave = 780;
        while (Array.BinarySearch(takenWaves, newWave) >= 0)
        {
          newWave++;
        }
      }

      // A new row starts with reference 0 and low limit NaN.
      var vm = new StoredWavelengthVM(new StoredWavelength() { Wavelength = newWave, Reference = 0, LowLimit = double.NaN });
      this.StoredWavelengths.Add(vm);
      // Entering edit mode and selecting the row make the outside-click handler treat it as the
      // selected, edited row.
      EditingItem = vm;
      listView.SelectedItem = vm;

      // Deferred until the new row's container exists; then it selects the first combo box entry,
      // which the filter limits to unused wavelengths, and focuses the box's text box.
      this.Dispatcher.BeginInvoke(
        new Action(() =>
        {
          var lvi = listView.ItemContainerGenerator.ContainerFromItem(vm) as System.Windows.Controls.ListViewItem;
          if (lvi != null)
          {
            var cmbBx = lvi.FindVisualChild<ComboBox>();
            if (cmbBx != null)
            {
              if (cmbBx.Items.Count > 0)
              {
                cmbBx.SelectedIndex = 0;
              }
              var tbx = cmbBx.FindVisualChild<TextBox>();
              if (tbx != null)
              {
                tbx.Focus();
              }
            }
          }
        }), DispatcherPriority.Background);
    }

    private void editBtn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      var vm = listView.SelectedItem as StoredWavelengthVM;
      if (vm != null)
      {
        EditingItem = vm;
      }
    }

    private void deleteBtn_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // The selection is copied first because removing items changes SelectedItems during the
      // loop; removing the edited row clears EditingItem, so EndEdit still runs on it.
      foreach (var item in listView.SelectedItems.OfType<StoredWavelengthVM>().ToArray())
      {
        StoredWavelengths.Remove(item);
        if (item.IsEditing)
        {
          EditingItem = null;
        }
      }
    }

    private void listBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      var vm = listView.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as StoredWavelengthVM;
      if (vm != null)
      {
        EditingItem = vm;
      }
    }

    private void listBoxItem_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Ending the edit waits for a background dispatch, so the current handling of the key
      // finishes first.
      if (e.Key == System.Windows.Input.Key.Return)
      {
        if (listView.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) is StoredWavelengthVM)
        {
          this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
              EditingItem = null;
            }), 
            DispatcherPriority.Background);
        }
      }
      if (e.Key == System.Windows.Input.Key.Escape)
      {
        var vm = listView.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as StoredWavelengthVM;
        // Escape restores all three values snapshotted when editing began, then ends the edit, so
        // EndEdit still clamps and checks the restored wavelength.
        if (vm != null && vm == EditingItem)
        {
          vm.UndoEdit();
          EditingItem = null;
        }
      }
    }

    #region ComboBox filtering
    private void ComboBox_Loaded(object sender, RoutedEventArgs e)
    {
      ComboBox cmbBx = sender.Cast<ComboBox>();
      // Each drop-down open reassigns the filter, so it reflects rows added or changed since the
      // box loaded.
      cmbBx.Items.Filter = MyFilter;
      if (_comboBoxes.Add(cmbBx))
      {
        cmbBx.DropDownOpened += cmbBx_DropDownOpened;
      }
      else
      {
        Console.WriteLine("ComboBox Already Added");
      }
    }

    private void cmbBx_DropDownOpened(object sender, EventArgs e)
    {
      var cmbBx = sender.Cast<ComboBox>();
      cmbBx.Items.Filter = MyFilter;
    }

    private bool MyFilter(object item)
    {
      // Keeps only int entries that match no stored row's wavelength, the edited row's own value
      // included.
      return item is int && StoredWavelengths.Where(w => w.Wavelength == (int)item).Count() == 0;
    }

    private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Only a single native digit passes; any other text, including input of more than one
      // character, is rejected.
      if (!NumberFormatInfo.CurrentInfo.NativeDigits.Contains(e.Text))
      {
        e.Handled = true;
      }
    }

    private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {

      // The space key is swallowed and never reaches the combo box.
      e.Handled = e.Key == Key.Space;
    }
#endregion
  }
}
