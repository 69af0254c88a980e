/*
 * Reads a device's serial and material numbers over Modbus when constructed, and offers two
 * commands that write the edited values back. The constructor builds a ModbusEvrato from the
 * sensor of its first argument and fills EvratoData under a wait cursor. The commands send
 * EvratoData's current fields and show any exception's message in a message box rather than
 * rethrowing.
 */
using System;
using MvvmFoundation.Wpf;
using ModbusLib;
using System.Windows.Threading;
using MvvM_Helpers;
using VAEvrato.Data;

namespace VA500Config.ViewModel
{
  public class EvratoServiceVM : ObservableObject
  { protected readonly Dispatcher _dispatcher;
    public EvratoServiceVM(Object reference, Object sensor)
    { _dispatcher = Dispatcher.CurrentDispatcher;
      EvratoData = new EvratoData();
      // Throws InvalidCastException unless reference is a VA500ConfigVM; read failures in the
      // block below are not caught here and reach the caller.
      _ModBusEvrato = new ModbusEvrato(((VA500ConfigVM)reference).getSensor());
      using (new WaitCursor())
      { EvratoData.Serial = _ModBusEvrato.GetSerialEvrato();
        EvratoData.MaterialNo = _ModBusEvrato.GetMaterialNumber();
      }
    }
    private ModbusEvrato _ModBusEvrato;
    private EvratoData _EvratoData;
    public EvratoData EvratoData
    { get { return _EvratoData; }
      set { _EvratoData = value;}
    }

    // Commands **********************
    private RelayCommand _SetEvratoSerialCommand;
    public RelayCommand SetEvratoSerialCommand
    { get { return _SetEvratoSerialCommand ?? (_SetEvratoSerialCommand = new RelayCommand(() => SetEvratoSerial())); }
    }
    void SetEvratoSerial()
    { try
      { _ModBusEvrato.SetSerialEvrato(EvratoData.Serial);
      }
      catch (Exception ex)
      { System.Windows.MessageBox.Show(ex.Message);
      }
    }
    
    private RelayCommand _SetEvratoMaterialNoCommand;
    public RelayCommand SetEvratoMaterialNoCommand
    { get { return _SetEvratoMaterialNoCommand ?? (_SetEvratoMaterialNoCommand = new RelayCommand(() => SetMaterialNo())); }
    }
    void SetMaterialNo()
    { try
      { _ModBusEvrato.SetMaterialNumber(EvratoData.MaterialNo);
      }
      catch (Exception ex)
      { System.Windows.MessageBox.Show(ex.Message);
      }
    }
  }
}
