using ModbusLib;
using MvvmFoundation.Wpf;
using NModbus;
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using VA500_ModbusLib;

namespace VA500Config.ViewModel
{
    /// <summary>
    /// View model for the Ethernet search: asks the sensor at a host and port by Modbus TCP who it
    /// is, and hands that host and port to the main view model as "EthernetConnect".
    /// </summary>
    public class EthernetSearchVM : ObservableObject
    {
        private string _Host = "";
        private int _Port = 502;
        private string _SensorFound;
        private RelayCommand _SearchCommand;

        public string Host
        {
            get { return _Host; }
            set { _Host = value; RaisePropertyChanged("Host"); }
        }
        public int Port
        {
            get { return _Port; }
            set { _Port = value; RaisePropertyChanged("Port"); }
        }
        /// <summary>
        /// Type name and serial of the sensor that answered.
        /// </summary>
        public string SensorFound
        {
            get { return _SensorFound; }
            private set { _SensorFound = value; RaisePropertyChanged("SensorFound"); }
        }

        public RelayCommand SearchCommand
        {
            get { return _SearchCommand ?? (_SearchCommand = new RelayCommand(Search)); }
        }

        private void Search()
        {
            SensorFound = "";
            try
            {
                VA500_Modbus sens = new VA500_Modbus();
                sens.MBMaster = new ModbusFactory().CreateMaster(new TcpClient(Host, Port));
                sens.WordOrder = eMbWordOrder.ABCD;
                try
                {
                    SensorFound = sens.getTypeName(sens.GetCodeSignature()) + ", serial " + sens.getSerial();
                }
                finally
                {
                    sens.MBMaster.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Search", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Connect()
        {
            App.Messenger.NotifyColleagues("EthernetConnect", new DnsEndPoint(Host, Port));
        }
    }
}
