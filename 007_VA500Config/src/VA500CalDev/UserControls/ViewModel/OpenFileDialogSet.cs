namespace VA500CalDev.UserControls.ViewModel
{
    /// <summary>
    /// Sent as "OpenFileDialogSet" to set up OpenFileDialogVM's dialog.
    /// </summary>
    public class OpenFileDialogSet
    {
        /// <summary>
        /// Taken as the selection when that file still exists.
        /// </summary>
        public string OldFilePath;
        public string Title;
        public string Filter;
    }
}
