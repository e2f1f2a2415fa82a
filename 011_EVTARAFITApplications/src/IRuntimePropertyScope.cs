/*
 * Typed properties stored by name in scopes that link to a parent and a root, with set, clear and
 * presence checks and a change event.
 */
using System;

namespace EVTARA.FIT.Applications
{

    public interface IRuntimePropertyScope
    {
        T GetProperty<T>(string propertyName);
        void SetProperty<T>(T value, string propertyName);
        void ClearProperty<T>(string propertyName);
        bool IsPropertySet<T>(string propertyName);

        IRuntimePropertyScope Parent { get; }
        IRuntimePropertyScope Root { get; }

        event EventHandler<RuntimePropertyChangedEventArgs> PropertyChanged;
    }
}
