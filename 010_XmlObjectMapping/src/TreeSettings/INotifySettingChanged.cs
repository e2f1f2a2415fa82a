namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Allows an interested client to implement handling for when the value of any <see cref="ITreeSettingsNode"/> leaf in this object's collection changes.
    /// </summary>
    public interface INotifySettingChanged
    {
        /// <summary>
        /// Reports the path of the changed leaf but not its old or new value.
        /// </summary>
        event SettingChangedEventHandler SettingChanged;
    }
}
