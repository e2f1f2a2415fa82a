/*
 * Tab contract with hidden and selected flags, minimum and actual sizes, and a cancelable
 * PreviewSelected event.
 */
using System.ComponentModel;
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    public interface ITabView
    {
        bool IsHidden { get; set; }
        bool IsSelected { get; set; }
        Size MinimumSize { get; }
        Size ActualSize { get; }
        event CancelEventHandler PreviewSelected;
    }
}
