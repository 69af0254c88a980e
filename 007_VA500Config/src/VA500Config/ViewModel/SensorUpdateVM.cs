using Firmware;
using ModbusLib;
using MvvmFoundation.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using VA500CalDev.UserControls.ViewModel;
using VA500Config.Settings;

namespace VA500Config.ViewModel
{
    /// <summary>
    /// View model for the sensor firmware update: checks the chosen .bin file, uploads it on a
    /// background task (serial or Ethernet, as the main window is connected) and shows progress and
    /// the result.
    /// </summary>
    public class SensorUpdateVM : ObservableObject
    {
        #region Fields
        private readonly Dispatcher _dispatcher;
        // FirmwareUploadSerial follows FA500Update step by step, so these are FA500Update's values;
        // the Ethernet upload erases the external flash in 1k blocks.
        private readonly FirmwareUploadSettings _settings = new FirmwareUploadSettings
        {
            HeaderOffset = 312,
            Baudrate = 115200,
            WordOrder = eMbWordOrder.MB_WORDORDER_LITTLEENDIAN,
            Pagesize = 2048,
            StartPage = 4,
            ExternalFlashBlocksize = 1024
        };
        private readonly FirmwareUpload _upload;
        private string _selUpPath;
        private bool _IsStartAble;
        private bool _IsIdle = true;
        private int _Progress;
        private string _Sector, _DataByte, _UpFileSwV, _Result;
        private RelayCommand _StartCommand;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// reference is the main window's VA500ConfigVM, sent with "UpdateSensor".
        /// </summary>
        public SensorUpdateVM(object reference)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            VA500ConfigVM configVM = (VA500ConfigVM)reference;
            // An open port means the main window is connected by COM port, otherwise by Ethernet.
            if (configVM.serialPort.IsOpen)
                _upload = new FirmwareUploadSerial(configVM.getSensor(), configVM.serialPort, _settings);
            else
                _upload = new FirmwareUploadEthernet(configVM.getSensor(), _settings);
            _upload.ReportUploadProgress += p => Progress = p;
            _upload.ReportUpdateSectorPos += p => Sector = p.ToString("X4");
            _upload.ReportUpdateDataBytePos += p => DataByte = p.ToString("X4");
            _upload.ReportUpdateException += ex => _dispatcher.BeginInvoke(new Action(() => Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message)));
            _upload.ReportUploadResult += res => _dispatcher.BeginInvoke(new Action(() => UploadResult(res)));

            App.Messenger.Register<string>("FilePathSelected", SelectedFilePath);
            OpenFileDialogSet setOpen = new OpenFileDialogSet();
            setOpen.OldFilePath = ProgramSettings.Instance.UpdatePath;
            setOpen.Title = "Open Firmware File";
            setOpen.Filter = "bin file|*.bin";
            App.Messenger.NotifyColleagues("OpenFileDialogSet", setOpen);
        }
        #endregion Constructor

        #region Binding Properties
        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; RaisePropertyChanged("Progress"); }
        }
        public string Sector
        {
            get { return _Sector; }
            private set { _Sector = value; RaisePropertyChanged("Sector"); }
        }
        public string DataByte
        {
            get { return _DataByte; }
            private set { _DataByte = value; RaisePropertyChanged("DataByte"); }
        }
        /// <summary>
        /// Version of the chosen file, from its program header.
        /// </summary>
        public string UpFileSwV
        {
            get { return _UpFileSwV; }
            private set { _UpFileSwV = value; RaisePropertyChanged("UpFileSwV"); }
        }
        public string Result
        {
            get { return _Result; }
            private set { _Result = value; RaisePropertyChanged("Result"); }
        }
        /// <summary>
        /// False while an upload runs: no other file, no second start, no closing.
        /// </summary>
        public bool IsIdle
        {
            get { return _IsIdle; }
            private set
            {
                _IsIdle = value;
                RaisePropertyChanged("IsIdle");
                App.Messenger.NotifyColleagues("OpenFileDialogEnable", value);
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion Binding Properties

        #region File
        /// <summary>
        /// Reads and checks the file's program header; only a good file can be started.
        /// </summary>
        private void SelectedFilePath(string fp)
        {
            _selUpPath = fp;
            _IsStartAble = false;
            UpFileSwV = "";
            try
            {
                ProgramSettings.Instance.UpdatePath = fp;
                ProgramSettings.Instance.Save();
                ProgramFile prg = new ProgramFile();
                prg.Read(fp, _settings.HeaderOffset);
                UpFileSwV = prg.Header.CodeVersionString;
                _IsStartAble = true;
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
            }
        }
        #endregion File

        #region Commands
        public RelayCommand StartCommand
        {
            get { return _StartCommand ?? (_StartCommand = new RelayCommand(Start, () => _IsStartAble && IsIdle)); }
        }

        private void Start()
        {
            Progress = 0;
            Sector = "";
            DataByte = "";
            Result = "";
            IsIdle = false;
            // The outcome comes back only through the upload's events.
            Task.Factory.StartNew(() => _upload.Upload(_selUpPath));
        }

        private void UploadResult(bool res)
        {
            IsIdle = true;
            if (res)
            {
                Result = "OK";
                Xceed.Wpf.Toolkit.MessageBox.Show("Update Successful!\nPlease Press Connect Button");
            }
            else
            {
                Result = "Failed";
                Xceed.Wpf.Toolkit.MessageBox.Show("Update error please try again");
            }
        }
        #endregion Commands
    }
}
