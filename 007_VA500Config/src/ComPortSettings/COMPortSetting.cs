/*
 * Wraps a System.IO.Ports SerialPort for WPF binding. Parity, stop bits, baud rate, port name and
 * data bits are exposed as properties that read and write the port object directly rather than
 * keeping their own copies. Each setting pairs a list of choices with a value property. Parity and
 * stop bits also have a string form, which is mapped back to the enum by its position in the
 * enum's name list. Changing the port name, or re-reading the port list, broadcasts a
 * "CheckConnection" message on the application messenger, and the update command re-raises the
 * port list change so bound views fetch a fresh list while Enabled is true.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using MvvmFoundation.Wpf;
using System.Windows;
using VA500Config;

namespace ComPortSettings
{
    public class ComPortSetting : ObservableObject
    {
        #region Variables
        private SerialPort _serialport;
        private List<string> _portnamelist;
        private bool _Enabled = true;
        #endregion Variables
        #region Constructor
        /// <summary>
        /// Adopts the caller's port as it is, including its current settings, or falls back to a
        /// new SerialPort with the library defaults when null is passed.
        /// </summary>
        public ComPortSetting(SerialPort serialPort)
        {
            if (serialPort != null)
                _serialport = serialPort;
            else
                _serialport = new SerialPort();
        }
        /// <summary>
        /// Takes the first name SerialPort.GetPortNames returns, which is unsorted, with even
        /// parity, one stop bit, 19200 baud and 8 data bits. With no ports present the name is
        /// null, so it goes through the null branch of portname and sends CheckConnection false.
        /// </summary>
        public ComPortSetting()
        {
            _serialport = new SerialPort();
            portname = SerialPort.GetPortNames().FirstOrDefault();
            parity = Parity.Even;
            stopbits = StopBits.One;
            baudrate = 19200;
            databits = 8;
        }
        #endregion Constructor
        #region SerialPort
        public SerialPort serialport
        {
            get
            {
                return _serialport;
            }
        }
        #endregion
        #region ParityName
        /// <summary>
        /// Built fresh from the Parity names on each read, leaving None, Odd and Even.
        /// </summary>
        public List<string> parityList
        {
            get
            {
                List<string> lst = Enum.GetNames(typeof(Parity)).ToList();
                lst.Remove(Parity.Mark.ToString());
                lst.Remove(Parity.Space.ToString());
                return lst;
            }
        }

        public string parityValue
        {
            get
            {
                return serialport.Parity.ToString();
            }
            set
            {
                // Works because Enum.GetNames lists the Parity names in value order, so the index
                // equals the enum value: "Even" sits at index 2, which is Parity.Even. The full
                // name list is searched rather than parityList, so removed entries do not shift
                // the index; an unknown name gives -1.
                parity = (Parity)Enum.GetNames(typeof(Parity)).ToList().IndexOf(value);
            }
        }

        public Parity parity
        {
            get
            {
                return serialport.Parity;
            }
            set
            {
                serialport.Parity = value;
                // Raises the change for the string form so bound selectors follow enum writes,
                // including those made in the constructor.
                RaisePropertyChanged("parityValue");
            }
        }
        #endregion ParityName

        #region StopBits
        public List<string> stopbitList
        {
            get
            {
                // Leaves None, One and Two. The index mapping in stopbitValue holds because
                // GetNames yields None, One, Two, OnePointFive in value order, so "Two" is at
                // index 2, which is StopBits.Two.
                List<string> lst = Enum.GetNames(typeof(StopBits)).ToList();
                lst.Remove(StopBits.OnePointFive.ToString());
                lst.Remove(StopBits.None.ToString());
                return lst;
            }
        }

        public string stopbitValue
        {
            get
            {
                return serialport.StopBits.ToString();
            }
            set
            {
                stopbits = (StopBits)Enum.GetNames(typeof(StopBits)).ToList().IndexOf(value);
            }
        }

        public StopBits stopbits
        {
            get
            {
                return serialport.StopBits;
            }
            set
            {
                serialport.StopBits = value;
                RaisePropertyChanged("stopbitValue");
            }
        }
        #endregion StopBits
        #region BaudRate
        public List<int> baudrateList
        {
            get
            {
                // These are fixed choices; the baudrate setter does not check against them.
                return new List<int> { 1200, 2400, 4800, 9600, 19200, 38400, 56000, 57600, 115200 };
            }
        }
        public int baudrate
        {
            get
            {
                return serialport.BaudRate;
            }
            set
            {
                serialport.BaudRate = value;
                RaisePropertyChanged("baudrate");
            }
        }
        #endregion BaudRate
        #region PortName
        public List<string> portnameList
        {
            get
            {
                // Rescans and sorts the system's port names each time the list is read;
                // _portnamelist only holds the latest result.
                _portnamelist = SerialPort.GetPortNames().ToList();
                _portnamelist.Sort();
                // Signals CheckConnection true if the configured port is still listed; nothing is
                // sent when it has gone.
                foreach (string s in _portnamelist)
                {
                    if (s.Equals(portname))
                    {
                        App.Messenger.NotifyColleagues("CheckConnection", true);
                        break;
                    }
                }
                return _portnamelist;
            }

        }
        public string portname
        {
            get
            {
                return serialport.PortName;
            }
            set
            {
                // A null name, as when no port exists, stores a single space and reports
                // CheckConnection false. Any other name reports true without checking that the
                // port exists.
                if (value == null)
                {
                    serialport.PortName = " ";
                    App.Messenger.NotifyColleagues("CheckConnection", false);
                }
                else
                {
                    serialport.PortName = value;
                    App.Messenger.NotifyColleagues("CheckConnection", true);
                }
                RaisePropertyChanged("portname");
            }
        }
        #endregion Portname
        #region Databits
        public List<int> databitsList
        {
            get
            {
                // Only 7 and 8 are offered; the databits setter writes whatever value it is given.
                return new List<int>() { 7, 8 };
            }
        }
        public int databits
        {
            get
            {
                return serialport.DataBits;
            }
            set
            {
                serialport.DataBits = value;
                RaisePropertyChanged("databits");
            }
        }
        #endregion Databits

        #region Serial Port Handling
        /// <summary>
        /// Computed from the port's open state on each read; nothing in this class raises a change
        /// for it.
        /// </summary>
        public string Buttonlabel
        {
            get
            {
                if (serialport.IsOpen)
                    return "Disconnect"; else
                    return "Connect";
            }
        }
        /// <summary>
        /// Raising a change for portnameList makes bindings re-read it, which rescans the ports and
        /// may send CheckConnection.
        /// </summary>
        public void refresh_PortNameList()
        {
            /*
            Notifies the GUI to update the port String automatically
            */
            RaisePropertyChanged("portnameList");
        }
        #endregion

        #region Control buttons
        private RelayCommand _UpdateCommand;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }
        public RelayCommand UpdatePortListCommand
        {
            get
            {
                // Created on first access and then cached; CanUpdate ties the command's
                // availability to Enabled.
                if (_UpdateCommand == null)
                    _UpdateCommand = new RelayCommand(() => UpdatePortList(), () => CanUpdate());
                return _UpdateCommand;
            }
        }
        private bool CanUpdate()
        {
            return Enabled;
        }
        private void UpdatePortList()
        {
            refresh_PortNameList();
        }
        #endregion Control buttons


    }

}
