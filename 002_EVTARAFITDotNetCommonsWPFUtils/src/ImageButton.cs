using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A button showing an image; IsHighlighted (also attachable to other buttons) marks it for a highlighted look in styles.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.RegisterAttached("IsHighlighted", typeof(bool), typeof(ImageButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static bool GetIsHighlighted(DependencyObject d)
        {
            return (bool)d.GetValue(IsHighlightedProperty);
        }

        public static void SetIsHighlighted(DependencyObject d, bool value)
        {
            d.SetValue(IsHighlightedProperty, value);
        }
    }
}
