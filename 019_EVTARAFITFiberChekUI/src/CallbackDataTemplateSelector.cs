/*
 * Lets a caller supply the template through a delegate: the item and container are ignored, and
 * the result is whatever Callback returns, or null when no callback is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
    public class CallbackDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (Callback != null)
            {
                return Callback();
            }

            return null;
        }

        public Func<DataTemplate> Callback { get; set; }
    } 
}
