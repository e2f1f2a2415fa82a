// Stand-in for the WPF Toolkit's DataGrid (Microsoft.Windows.Controls): the toolkit's names over the
// DataGrid that WPF itself holds since .NET 4. Rows are built of the toolkit's cells so that styles whose
// TargetType is the toolkit's DataGridCell apply to them.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls.Primitives")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }

    /// <summary>A row whose cells presenter makes the toolkit's <see cref="DataGridCell"/>.</summary>
    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
        private static System.Windows.Controls.ControlTemplate _template;

        public DataGridRow()
        {
            if (_template == null)
            {
                _template = (System.Windows.Controls.ControlTemplate)XamlReader.Parse(
                    "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'" +
                    " xmlns:tk='http://schemas.microsoft.com/wpf/2008/toolkit' TargetType='DataGridRow'>" +
                    "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}'" +
                    " BorderThickness='{TemplateBinding BorderThickness}' SnapsToDevicePixels='True'>" +
                    "<SelectiveScrollingGrid><SelectiveScrollingGrid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='*'/>" +
                    "</SelectiveScrollingGrid.ColumnDefinitions><SelectiveScrollingGrid.RowDefinitions><RowDefinition Height='*'/><RowDefinition Height='Auto'/>" +
                    "</SelectiveScrollingGrid.RowDefinitions>" +
                    "<tk:DataGridCellsPresenter Grid.Column='1' ItemsPanel='{TemplateBinding ItemsPanel}' SnapsToDevicePixels='{TemplateBinding SnapsToDevicePixels}'/>" +
                    "<DataGridDetailsPresenter Grid.Column='1' Grid.Row='1' SelectiveScrollingGrid.SelectiveScrollingOrientation='Vertical'" +
                    " Visibility='{TemplateBinding DetailsVisibility}'/>" +
                    "<DataGridRowHeader Grid.RowSpan='2' SelectiveScrollingGrid.SelectiveScrollingOrientation='Vertical'/>" +
                    "</SelectiveScrollingGrid></Border></ControlTemplate>");
            }
            // Assigned as a local value, which outranks style setters, so a Template setter in a
            // row style does not apply in this stub, whereas the toolkit's rows take their
            // template from their style.
            Template = _template;
        }
    }

    public class DataGridCell : System.Windows.Controls.DataGridCell
    {
    }

    /// <summary>Named in this namespace, as the callers' XAML names it.</summary>
    public class DataGridColumnHeader : System.Windows.Controls.Primitives.DataGridColumnHeader
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>Makes the toolkit's <see cref="Microsoft.Windows.Controls.DataGridCell"/> for each column of a row.</summary>
    public class DataGridCellsPresenter : System.Windows.Controls.Primitives.DataGridCellsPresenter
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is Microsoft.Windows.Controls.DataGridCell;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Microsoft.Windows.Controls.DataGridCell();
        }
    }
}
