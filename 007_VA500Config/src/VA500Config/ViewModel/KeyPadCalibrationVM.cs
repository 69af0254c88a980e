/*
 * Drives a keypad calibration screen. A background task puts the device into factory mode and
 * loads the stored thresholds, then polls the keypad's raw and difference readings without pause,
 * keeping each reading's running minimum and maximum in bindable properties. SetKeys turns the
 * left and right difference maxima into threshold pairs and writes them as one packed 32-bit
 * value; GetCalVals reads that value back with the same byte layout. Reset reseeds the extremes
 * from a fresh reading. Close stops the poll by swapping in a cancelled token and waiting for the
 * task, and only then leaves factory mode.
 */
using MvvM_Helpers;
using MvvmFoundation.Wpf;
using ModbusLib;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using VA500_ModbusLib;


namespace VA500Config.ViewModel
{
  public class KeyPadCalibrationVM:ObservableObject
  { private VA500_Modbus _VA5xxModbus;
    /// <summary>
    /// Each reading keeps its latest value plus the extremes seen since the last InitMinMax;
    /// getMinMax compares new readings against these backing fields directly.
    /// </summary>
    private ushort _RawLeft;
    private ushort _RawLeftMin;
    private ushort _RawLeftMax;
    private ushort _RawRight;
    private ushort _RawRightMin;
    private ushort _RawRightMax;
    
    private ushort _DifLeft;
    private ushort _DifLeftMin;
    private ushort _DifLeftMax;
    private ushort _DifRight;
    private ushort _DifRightMin;
    private ushort _DifRightMax;

    /// <summary>
    /// One byte each of the packed calibration value, in the order LH, LD, RH, RD from the low byte
    /// up.
    /// </summary>
    private ushort _LH;
    private ushort _LD;
    private ushort _RH;
    private ushort _RD;

    private RelayCommand _CloseCommand;
    private RelayCommand _ResetCommand;
    private RelayCommand _SetKeyCommand;
    
    private Task KeyPadT;
    /// <summary>
    /// The source is not kept, so this token is never cancelled; StopKPTask ends the loop by
    /// replacing the field with an already-cancelled token, which the loop reads on its next pass.
    /// </summary>
    private System.Threading.CancellationToken KeyPadCancelToken = new System.Threading.CancellationTokenSource().Token;

    // Constructor                                                 
    public KeyPadCalibrationVM(Object mb)
    { _VA5xxModbus = (VA500_Modbus)mb;
      // Polling starts at once on a thread-pool task and runs until CloseCommand stops it or an
      // exception ends it.
      StartKPTask();
    }  
//***************************************************************************
    public ushort RawLeft
    { get { return _RawLeft; }
      // Setters run on the polling task's thread as well as the UI thread, and each set raises
      // PropertyChanged even when the value is unchanged.
      set { _RawLeft = value;
            RaisePropertyChanged("RawLeft");
      }
    }
    public ushort RawLeftMin
    { get { return _RawLeftMin; }
      set { _RawLeftMin = value;
            RaisePropertyChanged("RawLeftMin");
      }
    }
    public ushort RawLeftMax
    { get { return _RawLeftMax; }
      set { _RawLeftMax = value;
            RaisePropertyChanged("RawLeftMax");
      }
    }

    public ushort RawRight
    { get { return _RawRight; }
      set { _RawRight = value;
            RaisePropertyChanged("RawRight");
      }
    }
    public ushort RawRightMin
    { get { return _RawRightMin; }
      set { _RawRightMin = value;
            RaisePropertyChanged("RawRightMin");
      }
    }
    public ushort RawRightMax
    { get { return _RawRightMax; }
      set { _RawRightMax = value;
            RaisePropertyChanged("RawRightMax");
      }
    }
//***************************************************************************

    public ushort DifLeft
    { get { return _DifLeft; }
      set { _DifLeft = value;
            RaisePropertyChanged("DifLeft");
      }
    }
    public ushort DifLeftMin
    { get { return _DifLeftMin; }
      set { _DifLeftMin = value;
            RaisePropertyChanged("DifLeftMin");
      }
    }
    public ushort DifLeftMax
    { get { return _DifLeftMax; }
      set { _DifLeftMax = value;
            RaisePropertyChanged("DifLeftMax");
      }
    }

    public ushort DifRight
    { get { return _DifRight; }
      set { _DifRight = value;
            RaisePropertyChanged("DifRight");
      }
    }
    public ushort DifRightMin
    { get { return _DifRightMin; }
      set { _DifRightMin = value;
            RaisePropertyChanged("DifRightMin");
      }
    }
    public ushort DifRightMax
    { get { return _DifRightMax; }
      set { _DifRightMax = value;
            RaisePropertyChanged("DifRightMax");
      }
    }
//***************************************************************************
    
    public ushort LH
    { get { return _LH; }
      set { _LH = value;
            RaisePropertyChanged("LH");
      }
    }
    public ushort LD
    { get { return _LD; }
      set { _LD = value;
            RaisePropertyChanged("LD");
      }
    }
    public ushort RH
    { get { return _RH; }
      set { _RH = value;
            RaisePropertyChanged("RH");
      }
    }
    public ushort RD
    { get { return _RD; }
      set { _RD = value;
            RaisePropertyChanged("RD");
      }
    }
//***************************************************************************
    public RelayCommand CloseCommand
    { get
      { return _CloseCommand ?? (_CloseCommand = new RelayCommand(() => Close()));
      }
    }
//---------------------------------------------------------------------------
    void Close()
    { StopKPTask();
      // Runs after StopKPTask has waited for the task, so no poll is still in flight when factory
      // mode ends.
      _VA5xxModbus.quitFactoryMode();
    }
//***************************************************************************
    public RelayCommand ResetCommand
    { get
      { return _ResetCommand ?? (_ResetCommand = new RelayCommand(() => Reset()));
      }
    }
//---------------------------------------------------------------------------
    void Reset()
    { InitMinMax();
    }
//***************************************************************************
    public RelayCommand SetKeyCommand
    { get
      { return _SetKeyCommand ?? (_SetKeyCommand = new RelayCommand(() => SetKeys()));
      }
    }
//---------------------------------------------------------------------------
    void SetKeys()
    { uint val = 0;

      // Thresholds come from the peak difference seen: a maximum of 90 gives LD = 30 and LH = 60.
      // Each is packed into a byte, so LD stops at 127 and LH at 254.
      LD = (byte)Math.Min(DifLeftMax / 3, byte.MaxValue / 2);
       LH = (byte)(LD * 2);
      RD = (byte)Math.Min(DifRightMax / 3, byte.MaxValue / 2);
       RH = (byte)(RD * 2);

      // Packs low byte first: LH, LD, RH, RD; GetCalVals undoes this with the same shifts.
      // Example: LH=60, LD=30, RH=40, RD=20 gives 0x14281E3C.
      val |= (uint)LH;
      val |= ((uint)LD << 8);
      val |= ((uint)RH << 16);
      val |= ((uint)RD << 24);
      _VA5xxModbus.setKeyPadCalValues(val);
    }
//***************************************************************************
    void getKeyPadActuals()
    {
      // One Modbus read per loop pass; the current values are shown first, then the same reading
      // widens the extremes.
      KeyPadValues dat = _VA5xxModbus.getKeyPadValues();
      RawLeft = dat.LedRawLeft;
      RawRight = dat.LedRawRight;
      DifLeft = dat.LedDifLeft;
      DifRight = dat.LedDifRight;
      getMinMax(dat);
    }
    //***************************************************************************
    void InitMinMax()
    { KeyPadValues dat = _VA5xxModbus.getKeyPadValues();
      ushort v;
      // Seeds minimum, maximum and current value from one reading, so each range starts at zero
      // width; Reset uses this to drop earlier extremes.
      RawLeftMax = v = dat.LedRawLeft;
      RawLeftMin = RawLeft = v;

      RawRightMax = v = dat.LedRawRight;
      RawRightMin = RawRight = v;      

      DifLeftMax = v = dat.LedDifLeft;
      DifLeftMin = DifLeft = v;

      DifRightMax = v = dat.LedDifRight;
      DifRightMin = DifRight = v;
    }
    //***************************************************************************
    void getMinMax(KeyPadValues dat)
    {
      // Example: with a minimum of 100 and maximum of 110, a reading of 95 lowers the minimum to
      // 95, while a reading of 120 leaves it and raises the maximum to 120.
      RawLeftMin = getMin(_RawLeftMin, dat.LedRawLeft);
      RawLeftMax = getMax(_RawLeftMax, dat.LedRawLeft);

      RawRightMin = getMin(_RawRightMin, dat.LedRawRight);
      RawRightMax = getMax(_RawRightMax, dat.LedRawRight);

      DifLeftMin = getMin(_DifLeftMin, dat.LedDifLeft);
      DifLeftMax = getMax(_DifLeftMax, dat.LedDifLeft);

      DifRightMin = getMin(_DifRightMin, dat.LedDifRight);
      DifRightMax = getMax(_DifRightMax, dat.LedDifRight);
    }
    //***************************************************************************
    ushort getMin(ushort actMin, ushort value)
    { if (value < actMin)
        return value;
      else
        return actMin;
    }
    //***************************************************************************
    ushort getMax(ushort actMax, ushort value)
    { if (value > actMax)
        return value;
      else
        return actMax;
    }
    //***************************************************************************
    void GetCalVals()
    { uint calVals = _VA5xxModbus.getKeyPadCalValues();
     
     // Each byte cast keeps only the low 8 bits after the shift, reversing the packing in SetKeys.
     LH = (byte)calVals;
     LD = (byte)(calVals >> 8);
     RH = (byte)(calVals >> 16);
     RD = (byte)(calVals >> 24);
    }
    //***************************************************************************
    void KeyPadTask()
    { try
      {
        // Order matters: factory mode is entered first, then after a 500 ms pause the extremes are
        // seeded and the stored thresholds loaded, all before the loop begins.
        _VA5xxModbus.setFactoryMode();
        Task.Delay(500).Wait();
        InitMinMax();
        GetCalVals();
        // No delay between passes, so the poll rate is bound only by the Modbus round trip. Any
        // error other than cancellation ends the task after its message is shown, and polling does
        // not restart.
        while (true)
        { KeyPadCancelToken.ThrowIfCancellationRequested();
          
          getKeyPadActuals();                  
        }
      }
      catch(OperationCanceledException)
      { }
      catch(Exception ex)
      { System.Windows.MessageBox.Show(ex.Message);
      }
    }
    //***************************************************************************
    void StartKPTask()
    { KeyPadT = Task.Factory.StartNew(()=>KeyPadTask());
    }
    //***************************************************************************
    void StopKPTask()
    {
      // KeyPadT stays null only if StartKPTask never ran; a task that already finished, for
      // example after an error, needs no wait.
      if (KeyPadT != null)
      { if (KeyPadT.IsCompleted ==false && KeyPadT.IsCanceled==false)
        { KeyPadCancelToken = new System.Threading.CancellationToken(true);
          // Blocks the caller, usually the UI thread, until the loop sees the new token; any other
          // exception has already ended the task with its message shown.
          KeyPadT.Wait();
        } 
      }
    }
  }
}
