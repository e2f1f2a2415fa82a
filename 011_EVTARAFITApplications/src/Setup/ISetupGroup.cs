using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// A node of the setup tree: selects among its children, closes with or without committing, and may be
    /// protected by a password.
    /// </summary>
    public interface ISetupGroup : INotifyPropertyChanged
    {
        LocalizedString Name { get; }

        ISetupGroup Parent { get; }

        void AttachParent(ISetupGroup parent);

        bool IsSelected { get; }

        ISetupGroup SelectedChild { get; }

        ICATCommand<ISetupGroup> SetSelectedChild { get; }

        ReadOnlyCollection<ISetupGroup> Children { get; }

        void AddChild(ISetupGroup setupGroup);

        bool IsClosed { get; }

        ICATCommand<bool> Close { get; }

        void CommitChanges();

        bool DoPreviewClose(bool commitChanges);

        void DoFinalClose(bool changesCommitted);

        IEvent<SetupCloseEventArgs> PreviewClosed { get; }

        IEvent<SetupCloseEventArgs> FinalClosed { get; }

        bool IsPasswordProtected { get; }

        bool DoPasswordVerify();

        bool IsLoaded { get; }

        bool IsLoading { get; }

        void Load();
    }
}
