/*
 * Caps the width a grid cell's content may measure at. The cap comes from the column widths kept
 * by the grid editor stored in the cell style's Tag, and falls back to the editor's overall
 * maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using Syncfusion.Windows.Controls.Grid;
using MC = System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Provides the content for a <see cref="ContentControl" /> that has a header. 
    /// </summary>
    public class CellContentControl : ContentControl
    {
        static CellContentControl()
        {
            // Points the default style key at ContentControl, so the plain ContentControl style is
            // used rather than one keyed to this subclass.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CellContentControl), new FrameworkPropertyMetadata(typeof(ContentControl)));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            GridCellBoundWrapper cellItem = DataContext as GridCellBoundWrapper;
            GridDataEditor editor;
            double maxWidth;
            if (cellItem != null && (editor = cellItem.Style.Tag as GridDataEditor) != null)
            {
                int colIndex = cellItem.Style.ColumnIndex;
                maxWidth = editor.UserColumnWidths[colIndex];
                // NaN marks a column with no user-set width, so the editor-wide maximum applies.
                // For example, a 300 constraint and a 120 user width measure at 120.
                if (double.IsNaN(maxWidth))
                {
                    maxWidth = editor.ColumnMaxWidth;
                } 
                constraint = new Size(Math.Min(constraint.Width, maxWidth), constraint.Height);
            }
            // A cell that is not a bound wrapper, or has no editor in its Tag, is measured with
            // the constraint unchanged.
            return base.MeasureOverride(constraint);
        }
    }
}
