/*
 * Lets the user pick a file and broadcasts the chosen path as a "FilePathSelected" message. An
 * "OpenFileDialogSet" message supplies the title, filter and previous path. An
 * "OpenFileDialogEnable" message toggles UpdatePathSelEn. The dialog reads the received settings,
 * so a settings message must arrive before the open command runs.
 */
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using System;
using System.IO;
using VA500Config;

namespace VA500CalDev.UserControls.ViewModel
{
    public class OpenFileDialogVM : ObservableObject
    {
        #region Variables
        /// <summary>
        /// Static, so each new instance replaces the shared command with one bound to itself.
        /// </summary>
        public static RelayCommand OpenCommand { get; set; }
        private string _selectedPath;
        public string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                // Every assignment, including the preselection made from settings, sends the path
                // to other listeners before notifying the view.
                App.Messenger.NotifyColleagues("FilePathSelected", _selectedPath);
                RaisePropertyChanged("SelectedPath");
            }
        }
        OpenFileDialogSet set = null;
        string _defaultPath = "";
        private Boolean _UpdatePathSelEn = true;
        #endregion Variables
        #region Constructor
        public OpenFileDialogVM()
        {
            RegisterCommands();
            App.Messenger.Register<OpenFileDialogSet>("OpenFileDialogSet", SetFileDialogSetting);
            App.Messenger.Register<bool>("OpenFileDialogEnable", EnableFileDialog);
        }
        #endregion Constructor
        #region Register Relay Command
        private void RegisterCommands()
        {
            OpenCommand = new RelayCommand(() => ExecuteOpenFileDialog());
        }
        #endregion
        #region Command Functions
        private void ExecuteOpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = _defaultPath
            };
            // Requires settings from an OpenFileDialogSet message; set starts as null.
            if (set.Title != null) openFileDialog.Title = set.Title;
            if (set.Filter != null) openFileDialog.Filter = set.Filter;
            openFileDialog.ShowDialog();
            // Cancelling leaves FileName empty, so the previous selection stays.
            if (openFileDialog.FileName != "") SelectedPath = openFileDialog.FileName;
        }

        private void SetFileDialogSetting(OpenFileDialogSet set)
        {
            this.set = set;
            // Preselects the earlier path only when that file still exists.
            if (File.Exists(set.OldFilePath)) SelectedPath = set.OldFilePath;
        }
        private void EnableFileDialog(bool stat)
        {
            UpdatePathSelEn = stat;
        }
        public Boolean UpdatePathSelEn
        {
            get { return _UpdatePathSelEn; }
            private set
            {
                _UpdatePathSelEn = value;
                RaisePropertyChanged("UpdatePathSelEn");
            }
        }
        #endregion
    }
}
