namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A service that provides Open File, Save File, and Browse For Folder dialog.
    /// </summary>
    public interface IFileDialogService
    {
        /// <summary>
        /// Shows Open File dialog and gets the selected file path.
        /// </summary>
        string GetOpenFilePath();

        /// <summary>
        /// Shows Open File dialog and gets the selected file path with given parameters.
        /// </summary>
        /// <param name="params">Paremters to use when showing the dialog</param>
        string GetOpenFilePath(FileDialogParams @params);

        /// <summary>
        /// Shows Save File dialog and gets the selected file path.
        /// </summary>
        string GetSaveFilePath();

        /// <summary>
        /// Shows Save File dialog and gets the selected file path with given parameters.
        /// </summary>
        /// <param name="params">Paremters to use when showing the dialog</param>
        string GetSaveFilePath(FileDialogParams @params);

        /// <summary>
        /// Shows Open File dialog and get an array of full file paths
        /// </summary>
        string[] GetOpenFilePaths();

        /// <summary>
        /// Shows Open File dialog and get an array of full file paths with given parameters.
        /// </summary>
        /// <param name="params">Paremters to use when showing the dialog</param>
        string[] GetOpenFilePaths(FileDialogParams @params);

        /// <summary>
        /// Shows Browse For Folder dialog and gets selected folder path.
        /// </summary>
        string ChooseFolder();
    }
}
