namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// Represents the <see cref="ITreeSettingsNode"/> method that handles what to do when a <see cref="ISettingLeafEx">settings
    ///  leaf</see>'s value changes.
    /// </summary>
    public delegate void SettingChangedEventHandler(ITreeSettingsNode sender, string pathToLeaf);
}
