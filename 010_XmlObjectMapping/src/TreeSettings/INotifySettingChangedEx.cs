using System;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Allows an interested client to implment extended handling for when the value
    /// of any <see cref="ITreeSettingsNode"/> leaf in this object's collection changes.
    /// </summary>
    /// <remarks>
    /// Because this interface provides access to the old and new values of the <see cref="ITreeSettingsNode"/>
    /// that has changed, it implements a <see cref="SettingChangedEventArgs"/> event-styl handler
    /// instead of a <see cref="SettingChangedEventHandler"/> (.NET-styl) handler.
    /// </remarks>
    public interface INotifySettingChangedEx : INotifySettingChanged
    {
        /// <summary>
        /// Raised with the old and new values of the changed leaf. It sits alongside
        /// SettingChanged, which implementers still have to provide because this interface extends
        /// INotifySettingChanged.
        /// </summary>
        event EventHandler<SettingChangedEventArgs> SettingChangedEx;
    }
}
