using System.ComponentModel;
using System.Collections.ObjectModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.Applications
{
    public interface ILeftRightChooser<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Callers cannot add or remove items through these read-only collections; the commands
        /// below change them.
        /// </summary>
        ReadOnlyObservableCollection<T> LeftItems { get; }
        ReadOnlyObservableCollection<T> RightItems { get; }

        /// <summary>
        /// SelectedItem is derived from these two together with AllowDualSelection.
        /// </summary>
        T LeftSelectedItem { get; set; }
        T RightSelectedItem { get; set; }

        /// <summary>
        /// Gets the effective selected item as intended by the bound UI.
        /// </summary>
        /// <value>Null if no selection has been made, the current left hand selection, the current right hand selection, or the current left and right selections if <see cref="AllowDualSelection"/> is <c>true.</c></value>
        T SelectedItem { get; }

        ICATCommand MoveLeft { get; }
        ICATCommand MoveRight { get; }
        ICATCommand MoveUp { get; }
        ICATCommand MoveDown { get; }

        /// <summary>
        /// Enables left and right hand selection.
        /// </summary>
        /// <value>Default is <c>false</c>.</value>
        bool AllowDualSelection { get; set; }

        /// <summary>
        /// Determines whether the left and right collections are sorted alphabetically after changes.
        /// </summary>
        /// <value>Default is <c>true</c>.</value>
        bool EnableAutoSort { get; set; }

        ICATCommand CopyLeft { get; }
        ICATCommand CopyRight { get; }

        /// <summary>
        /// Determines whether any changes have been made to the left or right collections between the last time the property was accessed or the Reset() command was called.
        /// </summary>
        /// <value>Default is <c>false</c>.</value>
        bool CollectionsChanged { get; }

        /// <summary>
        /// Determines whether any changes have been made to the left collection between the last time the property was accessed or the Reset() command was called.
        /// </summary>
        /// <value>Default is <c>false</c>.</value>
        bool LeftCollectionChanged { get; }

        /// <summary>
        /// Determines whether any changes have been made to the right collection between the last time the property was accessed or the Reset() command was called.
        /// </summary>
        /// <value>Default is <c>false</c>.</value>
        bool RightCollectionChanged { get; }
    }
}
