/*
 * Code-behind for a WPF page that lists PON threshold sets grouped by the sorted wavelengths of
 * their thresholds and sorted by Name. Each time the list box's ItemsSource changes, the default
 * collection view gets the shared group description and sort. When sets are later added, the
 * Expander of each new set's group is opened, found by recomputing the group name with that same
 * description.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVTARA.FIT.ENI;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    public partial class PONThresholdSetsPCSetupPage
    {
        internal class CustomGroupDescription : GroupDescription
        {
            public CustomGroupDescription()
            {
                // Preset names create these groups up front, in this order, even before any item
                // falls into them.
                GroupNames.Add("λ = " + FiberChek.Application.ENI.WavelengthSet.TwoLambda);
                GroupNames.Add("λ = " + FiberChek.Application.ENI.WavelengthSet.ThreeLambda);
                GroupNames.Add("λ = " + FiberChek.Application.ENI.WavelengthSet.FiveLambda);
            }

            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                var set = item as PONThresholdSet;
                if (set != null)
                {
                    var wavelengths = set.Thresholds.Select(t => t.Wavelength).OrderBy(i => i);
                    // Doubled braces are literal, so thresholds at wavelengths 1490 and 1310 give
                    // "λ = {1310, 1490}"; items that are not threshold sets get null.
                    return string.Format("λ = {{{0}}}", string.Join(", ", wavelengths));
                }
                else
                    return null;
            }
        }

        PropertyChangeNotifier _itemsSourceNotifier;
        CustomGroupDescription _customGroupDescription;

        public PONThresholdSetsPCSetupPage()
        {
            InitializeComponent();
            _customGroupDescription = new CustomGroupDescription();

            // The watch is needed because grouping and sorting live on the source's default view,
            // so each new source must be set up again.
            _itemsSourceNotifier = new PropertyChangeNotifier(_listBox, "ItemsSource");
            _itemsSourceNotifier.PropertyChanged += (s, o) =>
                {
                    var cv = CollectionViewSource.GetDefaultView(_listBox.ItemsSource);
                    if (cv != null)
                    {
                        cv.GroupDescriptions.Add(_customGroupDescription);
                        cv.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                        ((INotifyCollectionChanged)_listBox.Items).CollectionChanged += listBoxItems_CollectionChanged;
                    }
                };
        }

        void listBoxItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions matter here; removals and resets carry no new items and are skipped.
            if (e.NewItems != null)
                foreach (var set in e.NewItems.OfType<PONThresholdSet>())
                    OnThresholdSetAdded(set);
        }

        void OnThresholdSetAdded(PONThresholdSet set)
        {
            // The culture argument is not used by the group description, so null is passed.
            var groupName = (string)_customGroupDescription.GroupNameFromItem(set, 0, null);
            // Groups are matched by the string form of their name, so the name must be built
            // exactly as during grouping.
            var group1 = _listBox.Items.Groups.OfType<CollectionViewGroup>().FirstOrDefault(g => g.Name.TryToString() == groupName);
            if (group1 != null)
            {
                // The container is null when the group's item has not been generated yet, and then
                // nothing is expanded.
                var c = _listBox.ItemContainerGenerator.ContainerFromItem(group1) as GroupItem;
                if (c != null)
                {
                    // The Expander is looked up among the GroupItem's visual children, so it
                    // depends on the group style containing one.
                    var expander = c.VisualChildren().OfType<Expander>().FirstOrDefault();
                    if (expander != null)
                        expander.IsExpanded = true;
                }
            }
        }

        void listBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var setup = this.DataContext as FiberChek.Application.ENI.IPONThresholdSetsSetup;
            if (setup != null)
                setup.EditItem.Execute();
        }
    }
}
