/*
 * Drives a font update of a connected sensor from a dialog. The constructor takes the sensor,
 * basic data and serial port from the main window's view model. It then registers for
 * "FilePathSelected" messages and sends the file dialog its settings. Choosing a file reads its
 * font header, shows the version and enables Start only when the signature matches. Start runs
 * SensorUpdate.UpdateFont on a background task, and SensorUpdate's events feed progress, sector
 * and byte positions, the result and exceptions back into the bound properties. SetBusyStat
 * switches the Start and Close commands and the file dialog off while an update runs and back on
 * when it ends.
 */
using MvvmFoundation.Wpf;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FontHeader = FA450_ModBusLib.FontHeader;
using VA500_ModbusLib;
using VA500CalDev.UserControls.ViewModel;
using FAxxCommon.Data;
using VA500Config.Settings;
using Xceed.Wpf.Toolkit;

namespace VA500Config.ViewModel
{
    public class UpdateLanguageVM : ObservableObject
    {
        /// <summary>
        /// Lets the result and exception handlers be passed to Dispatcher.BeginInvoke with their
        /// argument.
        /// </summary>
        delegate void delReportConRes(bool res);
        delegate void delReportUpEx(Exception e);

        #region Fields
        /// <summary>
        /// Dispatcher of the thread that built this view model, used to show result dialogs on that
        /// thread.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        /// <summary>
        /// Read by CanClose; false while an update runs.
        /// </summary>
        bool IsClosable = true;
        SensorBasicData _BasicData;
        SensorUpdate SensUp;
        VA500_Modbus _VA500Sens;
        string _selUpPath;
        SerialPort _serial;

        private int _Progress;
        private string _Sector;
        private string _DataByte;
        private string imagePath;
        public BitmapImage logo;
        private string _UpFileSwV;
        private string _SwInfo;

        /// <summary>
        /// Read by CanStart; set by header validation and reset by SetBusyStat.
        /// </summary>
        bool IsStartAble = false;
        #endregion Fields

        #region Constructor
        public UpdateLanguageVM(object reference)
        {
            OpenFileDialogSet setOpen = new OpenFileDialogSet();
            _dispatcher = Dispatcher.CurrentDispatcher;

            //Get Reference from MainWindow to use
            _BasicData = ((VA500ConfigVM)reference).BasicData;
            // Throws InvalidCastException if reference is not a VA500ConfigVM.
            _VA500Sens = ((VA500ConfigVM)reference).getSensor();
            _serial = ((VA500ConfigVM)reference).serialPort;

            // Wraps the sensor so UpdateFont and getFontHdr can use it.
            SensUp = new SensorUpdate(_VA500Sens);

            //Register with the messaging service.
            App.Messenger.Register<string>("FilePathSelected", SelectedFilePath);
           
            //Open File Dialog Settings
            setOpen.OldFilePath = ProgramSettings.Instance.UpdatePath;
            setOpen.Title = "Open Update File";
            setOpen.Filter = "bin file|*.bin";
            // Passes the title, filter and last used folder to the file dialog through the
            // messenger.
            App.Messenger.NotifyColleagues("OpenFileDialogSet", setOpen);

            //Register Event Handlers for SensorUpdate Class
            SensUp.ReportUpdateProgress += ShowUpdateProgress;
            // These handlers may run on the update task's thread, so the result and exception
            // handlers hand their dialogs to _dispatcher.
            SensUp.ReportUpdateSectorPos += UpdateSectorPos;
            SensUp.ReportUpdateDataBytePos += UpdateDataBytePos;
            SensUp.ReportUpdateResult += ReportUpdateResult;
            SensUp.ReportUpdateException += ReportUpdateException;
        }
        #endregion Constructor

        #region EventHandlers
        /// <summary>
        /// Handles a path sent with the "FilePathSelected" message. It stores the path, reads the
        /// font header, shows its version and decides whether Start is allowed.
        /// </summary>
        void SelectedFilePath(string fp)
        {
            FontHeader hdr = new FontHeader();

            //Save path of selected path for persistence
            ProgramSettings.Instance.UpdatePath = fp;
            // Start later passes this path to UpdateFont.
            _selUpPath = fp;

            try
            {
                // If reading the header throws, the error is shown and Start stays off until a
                // good file is chosen.
                hdr = SensUp.getFontHdr(fp);

                // The upper 16 bits give the major number and the lower 16 bits the two-digit
                // minor. For example, 0x0001000C gives "1.12" and 0x00020005 gives "2.05".
                UpFileSwV = ((ushort)(hdr.Version >> 16)).ToString() + "." + ((ushort)hdr.Version).ToString("D2");

                //Check Font File Signature
                if(hdr.Signature == 0x53544E46)
                {
                    // The header signature matches the expected font value, so the update may
                    // start.
                    IsStartAble = true;
                }
                else
                {
                    IsStartAble = false;
                }
            }
            catch (Exception ex)
            {
                // If the header cannot be read, the error is shown and Start stays disabled until
                // a good file is chosen.
                IsStartAble = false;
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
            }
        }
        void ShowUpdateProgress(int prog)
        {
            Progress = prog;
            // Asks WPF to run CanExecute again so the buttons follow the current busy state.
            CommandManager.InvalidateRequerySuggested();
        }

        void UpdateSectorPos(int pos)
        {
            // Shown as four hex digits, so position 255 becomes "00FF".
            Sector = pos.ToString("X4");
            CommandManager.InvalidateRequerySuggested();
        }

        void UpdateDataBytePos(int pos)
        {
            DataByte = pos.ToString("X4");
            CommandManager.InvalidateRequerySuggested();
        }

        private void ReportUpdateResult(bool res)
        {
            // Clears the busy state first, so Start and Close work again once the result is shown.
            SetBusyStat(false);

            // Queued with BeginInvoke so the message box opens on the dispatcher thread without
            // blocking the caller.
            _dispatcher.BeginInvoke(
               new delReportConRes(UpdateResult), res);
        }
        void UpdateResult(bool res)
        {
            if (res)
            {
                ImagePath = "/Resources/Images/ok.png";
                // The success message asks the user to reconnect.
                Xceed.Wpf.Toolkit.MessageBox.Show("Update Successful!\nPlease Press Connect Button");
            }
            else
            {
                ImagePath = "/Resources/Images/failt.png";
                Xceed.Wpf.Toolkit.MessageBox.Show("Update error please try again");
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private void ReportUpdateException(Exception ex)
        {
            // Ends the busy state when the update fails with an exception, the same way as for a
            // normal result.
            SetBusyStat(false);

            _dispatcher.BeginInvoke(
               new delReportUpEx(UpdateException), ex);
        }

        void UpdateException(Exception ex)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
        }

        /// <summary>
        /// A single switch for the busy state: true turns off Close, Start and the file dialog, and
        /// false turns all three back on.
        /// </summary>
        void SetBusyStat(bool stat)
        {
            IsClosable = !stat;
            IsStartAble = !stat;
            App.Messenger.NotifyColleagues("OpenFileDialogEnable", !stat);
        }
        #endregion EventHandlers


        #region BindingProperties
        public int Progress
        {
            get
            {
                return _Progress;
            }
            // Only this class sets the progress, from update events and the reset in Start.
            private set
            {
                _Progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string Sector
        {
            get
            {
                return _Sector;
            }
            set
            {
                _Sector = value;
                RaisePropertyChanged("Sector");
            }
        }

        public string DataByte
        {
            get
            {
                return _DataByte;
            }
            set
            {
                _DataByte = value;
                RaisePropertyChanged("DataByte");
            }
        }
        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                // The bitmap is only rebuilt when the path changes; an empty path clears it.
                if (imagePath != value)
                {
                    imagePath = value;
                    // An empty path sets the image to null, which is how Start clears the previous
                    // ok or fail icon.
                    if (string.IsNullOrEmpty(imagePath)) { imgSource = null; return; }
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // A relative URI, so the path is resolved against the application's resources.
                    bi.UriSource = new Uri(imagePath, UriKind.Relative);
                    bi.EndInit();
                    imgSource = bi;
                }
            }
        }
        public ImageSource imgSource
        {
            get { return logo; }
            set
            {
                if (logo != value)
                {
                    // The cast needs a BitmapImage. ImagePath only ever passes a BitmapImage or
                    // null.
                    logo = (BitmapImage)value;
                    RaisePropertyChanged("imgSource");

                }
            }
        }
        public string UpFileSwV
        {
            get
            {
                return _UpFileSwV;
            }
            set
            {
                _UpFileSwV = value;
                RaisePropertyChanged("UpFileSwV");
            }
        }

        public string SwInfo
        {
            get
            {
                return _SwInfo;
            }
            set
            {
                _SwInfo = value;
                RaisePropertyChanged("SwInfo");
            }
        }
        #endregion BindingProperties
        #region Commands
        RelayCommand _StartCommand;
        public RelayCommand StartCommand
        {
            get
            {
                if (_StartCommand == null)
                {
                    // Created once on first access. Its enabled state comes from CanStart.
                    _StartCommand = new RelayCommand(Start, CanStart);
                }
                return _StartCommand;
            }
        }

        bool CanStart()
        {
            return IsStartAble;
        }

        /// <summary>
        /// Resets the result display, sets the busy state, then runs the update on a background
        /// task so the UI stays responsive. The update reports back only through the SensUp events.
        /// </summary>
        void Start()
        {
            Task t;

            ImagePath = "";
            Sector = "";
            DataByte = "";
            Progress = 0;

            SetBusyStat(true);

            t = new Task(() =>
            {
                // Uses the path and serial port stored earlier, so a valid file must have been
                // chosen first.
                SensUp.UpdateFont(_selUpPath, _serial);
            });

            t.Start();
        }

        RelayCommand _CloseCommand;

        public RelayCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                {
                    // Disabled while an update runs, so the dialog cannot be left in the middle of
                    // a transfer.
                    _CloseCommand = new RelayCommand(() => Close(), CanClose);
                }
                return _CloseCommand;
            }
        }

        bool CanClose()
        {
            return IsClosable;
        }

        /// <summary>
        /// Saves settings, including the last update path set in SelectedFilePath, then sends
        /// "ReturnUpdate" to its colleagues.
        /// </summary>
        void Close()
        {
            //Save Settings
            ProgramSettings.Instance.Save();

            App.Messenger.NotifyColleagues("ReturnUpdate");
        }
        #endregion Commands
    }
}
