using ComPortSettings;
using FAxxCommon.Data;
using ModbusLib;
using MvvmFoundation.Wpf;
using NModbus;
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VA500_ModbusLib;
using VA500Config.View;

namespace VA500Config.ViewModel
{
    /// <summary>
    /// Unit names of the connected sensor's flow and temperature.
    /// </summary>
    public class SensorUnitSet
    {
        public string UnitFlow { get; set; }
        public string UnitTemp { get; set; }
    }

    /// <summary>
    /// View model of the main window: connects to a sensor by COM port or Ethernet, polls its live
    /// values and opens the windows that work on the sensor, each with the polling stopped.
    /// </summary>
    public partial class VA500ConfigVM : ObservableObject
    {
        #region Fields
        private readonly VA500_Modbus _VA500Sens = new VA500_Modbus();
        private SensorBasicData _BasicData = new SensorBasicData();
        private SensorUnitSet _SensorSet = new SensorUnitSet();
        private byte _SlaveId = 1;
        private float _Flow;
        private float _Temp;
        private bool _IsConnected;
        private bool _PortChosen;
        private Window _UpdateLanguageView;
        private RelayCommand _ConnectCommand, _ChartCommand, _UpdateLanguageCommand, _UpdateSensorCommand;
        #endregion Fields

        #region Constructor
        public VA500ConfigVM()
        {
            // Registered before the port setting exists, so its first "CheckConnection" arrives.
            App.Messenger.Register<bool>("CheckConnection", CheckConnection);
            App.Messenger.Register("ReturnUpdate", CloseUpdateLanguage);
            App.Messenger.Register<DnsEndPoint>("EthernetConnect", ConnectEthernet);
            ComPort = new ComPortSetting();
            RegisterServiceWindows();
        }

        /// <summary>
        /// Registers the advanced options' messages (VA500ConfigVM.Service.cs).
        /// </summary>
        partial void RegisterServiceWindows();
        #endregion Constructor

        #region Properties
        /// <summary>
        /// The COM port panel's setting; it wraps serialPort.
        /// </summary>
        public ComPortSetting ComPort { get; private set; }

        public SerialPort serialPort
        {
            get { return ComPort.serialport; }
        }

        public VA500_Modbus getSensor()
        {
            return _VA500Sens;
        }

        public SensorBasicData BasicData
        {
            get { return _BasicData; }
            private set { _BasicData = value; RaisePropertyChanged("BasicData"); }
        }

        public SensorUnitSet SensorSet
        {
            get { return _SensorSet; }
            private set { _SensorSet = value; RaisePropertyChanged("SensorSet"); }
        }

        /// <summary>
        /// Modbus slave address of the sensor.
        /// </summary>
        public byte SlaveId
        {
            get { return _SlaveId; }
            set { _SlaveId = value; RaisePropertyChanged("SlaveId"); }
        }

        public float Flow
        {
            get { return _Flow; }
            private set { _Flow = value; RaisePropertyChanged("Flow"); }
        }

        public float Temp
        {
            get { return _Temp; }
            private set { _Temp = value; RaisePropertyChanged("Temp"); }
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
            private set
            {
                _IsConnected = value;
                // No port changes while connected.
                ComPort.Enabled = !value;
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("ConnectLabel");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The port's own label; a TCP connection leaves the port closed.
        /// </summary>
        public string ConnectLabel
        {
            get { return IsConnected && !serialPort.IsOpen ? "Disconnect" : ComPort.Buttonlabel; }
        }
        #endregion Properties

        #region Connection
        public RelayCommand ConnectCommand
        {
            get { return _ConnectCommand ?? (_ConnectCommand = new RelayCommand(ConnectOrDisconnect, () => IsConnected || _PortChosen)); }
        }

        /// <summary>
        /// ComPortSetting tells whether a port is chosen.
        /// </summary>
        private void CheckConnection(bool portChosen)
        {
            _PortChosen = portChosen;
            CommandManager.InvalidateRequerySuggested();
        }

        private void ConnectOrDisconnect()
        {
            if (IsConnected)
            {
                Disconnect();
                return;
            }
            try
            {
                serialPort.Open();
                Connect(new ModbusFactory().CreateRtuMaster(serialPort));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// "EthernetConnect" from the Ethernet search: host and port of the sensor.
        /// </summary>
        private void ConnectEthernet(DnsEndPoint endPoint)
        {
            if (IsConnected)
                Disconnect();
            try
            {
                Connect(new ModbusFactory().CreateMaster(new TcpClient(endPoint.Host, endPoint.Port)));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Reads who the sensor is and its units, then starts polling. On an error the connection is
        /// closed again and the caller shows it.
        /// </summary>
        private void Connect(IModbusMaster master)
        {
            try
            {
                _VA500Sens.MBMaster = master;
                _VA500Sens.SlaveId = SlaveId;
                _VA500Sens.WordOrder = eMbWordOrder.ABCD;
                _VA500Sens.setConnectionMode(SlaveId);

                SensorBasicData basic = new SensorBasicData();
                basic.CodeSignature = _VA500Sens.GetCodeSignature();
                basic.Type = _VA500Sens.getTypeName(basic.CodeSignature);
                basic.Serial = _VA500Sens.getSerial();
                BasicData = basic;

                SSensorSettings settings = _VA500Sens.getSensorSettings();
                SensorSet = new SensorUnitSet
                {
                    UnitFlow = SSUnits.getUnitName(settings.UnitFlow),
                    UnitTemp = SSUnits.getUnitName(settings.UnitTemp)
                };
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
            IsConnected = true;
            StartRealTimeTask();
        }

        /// <summary>
        /// Stops polling and closes the port or the TCP connection.
        /// </summary>
        public void Disconnect()
        {
            StopRealTimeTask();
            if (serialPort.IsOpen)
                serialPort.Close();
            if (_VA500Sens.MBMaster != null)
            {
                _VA500Sens.MBMaster.Dispose();
                _VA500Sens.MBMaster = null;
            }
            IsConnected = false;
        }

        private static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion Connection

        #region Real-Time Task
        private Task RealTimeT;
        /// <summary>
        /// Stopped as ChartVM stops its task: the field is replaced with a cancelled token.
        /// </summary>
        private CancellationToken RealTimeCancelToken = new CancellationToken(false);

        /// <summary>
        /// Polls flow and temperature into Flow and Temp while connected; a second start while it
        /// runs does nothing.
        /// </summary>
        public void StartRealTimeTask()
        {
            if (!IsConnected || (RealTimeT != null && !RealTimeT.IsCompleted))
                return;
            RealTimeCancelToken = new CancellationToken(false);
            RealTimeT = Task.Factory.StartNew(() => RealTimeTask());
        }

        /// <summary>
        /// Waits until the poll in progress has ended.
        /// </summary>
        public void StopRealTimeTask()
        {
            if (RealTimeT != null && !RealTimeT.IsCompleted)
            {
                RealTimeCancelToken = new CancellationToken(true);
                RealTimeT.Wait();
            }
        }

        private void RealTimeTask()
        {
            try
            {
                while (true)
                {
                    RealTimeCancelToken.ThrowIfCancellationRequested();
                    Flow = _VA500Sens.getFlow();
                    Temp = _VA500Sens.getTemp();
                    Thread.Sleep(200);
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }
        #endregion Real-Time Task

        #region Windows
        /// <summary>
        /// The chart polls the sensor itself; ChartVM starts the real-time task again on close.
        /// </summary>
        public RelayCommand ChartCommand
        {
            get { return _ChartCommand ?? (_ChartCommand = new RelayCommand(ShowChart, () => IsConnected)); }
        }

        private void ShowChart()
        {
            StopRealTimeTask();
            new ChartView(this, _VA500Sens).ShowDialog();
        }

        /// <summary>
        /// The sensor restarts after a font update, so the connection is closed afterwards ("Please
        /// Press Connect Button").
        /// </summary>
        public RelayCommand UpdateLanguageCommand
        {
            get { return _UpdateLanguageCommand ?? (_UpdateLanguageCommand = new RelayCommand(UpdateLanguage, () => IsConnected)); }
        }

        private void UpdateLanguage()
        {
            StopRealTimeTask();
            _UpdateLanguageView = new UpdateLanguageView(this);
            _UpdateLanguageView.ShowDialog();
            _UpdateLanguageView = null;
            Disconnect();
        }

        /// <summary>
        /// "ReturnUpdate": the language update's Close.
        /// </summary>
        private void CloseUpdateLanguage()
        {
            if (_UpdateLanguageView != null)
                _UpdateLanguageView.Close();
        }

        /// <summary>
        /// The main window opens SensorUpdateView on "UpdateSensor"; the sensor restarts after the
        /// update, so the connection is closed afterwards.
        /// </summary>
        public RelayCommand UpdateSensorCommand
        {
            get { return _UpdateSensorCommand ?? (_UpdateSensorCommand = new RelayCommand(UpdateSensor, () => IsConnected)); }
        }

        private void UpdateSensor()
        {
            StopRealTimeTask();
            App.Messenger.NotifyColleagues("UpdateSensor", this);
            Disconnect();
        }
        #endregion Windows
    }
}
