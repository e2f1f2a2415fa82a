/*
 * A TextBlock whose Text follows LookupKey. On each key change, the static callback forwards to a
 * virtual instance method. That method shows the translation when TranslationTables has the key,
 * and otherwise shows the key itself.
 */
#region

using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;

#endregion
namespace EVTARA.FIT.FiberChek.UI
{
    public class TranslatedTextBlock : TextBlock
    {
        public string LookupKey
        {
            get { return (string) GetValue(LookupKeyProperty); }
            set { SetValue(LookupKeyProperty, value); }
        }

        private static void OnLookupKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TranslatedTextBlock) d).OnLookupKeyChanged(e);
        }

        /// <summary>
        /// This is virtual, so derived blocks can change how the key becomes text.
        /// </summary>
        protected virtual void OnLookupKeyChanged(DependencyPropertyChangedEventArgs e)
        {
            // This runs only when the key value changes, so setting the same key again does not
            // repeat the lookup.
            if (TranslationTables.ContainsKey((string) e.NewValue))
            {
                Text = TranslationTables.Lookup((string) e.NewValue);
            }
            else
            {
                Text = (string) e.NewValue;
            }
        }

        public static readonly DependencyProperty LookupKeyProperty =
            DependencyProperty.Register("LookupKey", typeof (string), typeof (TranslatedTextBlock),
                                        new FrameworkPropertyMetadata(null, OnLookupKeyChanged));
    }
}
