/*
 * Service window for a connected sensor's production data: serial, hardware version, production
 * code, production date and software option bits. Each set command wraps one secure register write
 * in WriteCommand, which then runs ReadValues to refresh every bound property from the sensor.
 * After a write, the window therefore shows what the sensor reports rather than what was typed.
 * The options are rebuilt from the eOption enum on every read, and SetOptions merges the check
 * boxes into the word last read.
 */
using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;
using ModbusLib;
using VA500_ModbusLib;

namespace VA500Config.ViewModel
{
  /// <summary>
  /// Production values and software options. Each value is written as a secure write to its
  /// production address, and all values are then read back from their read addresses.
  /// </summary>
  public class ProductionServiceVM : ObservableObject
  {
    private VA500_Modbus _Sensor;
    private uint _Serial;
    private string _HwVersion;
    private uint _ProdCode;
    private DateTime _ProdDate;
    private uint _SWOptions;

    /// <summary>
    /// reference must be the main VA500ConfigVM. ReadValues runs here, so a failed read throws out
    /// of the constructor.
    /// </summary>
    public ProductionServiceVM(object reference)
    {
      _Sensor = ((VA500ConfigVM)reference).getSensor();
      SetSerialCommand = WriteCommand(() => _Sensor.writeSecureRegister(CS_Modbus.MOD_ADR_SERIAL_PROD, Serial));
      // The version text is turned into a number before the write. Writes go to the _PROD
      // addresses, while ReadValues reads the plain ones.
      SetHwVersionCommand = WriteCommand(() => _Sensor.writeSecureRegister(CS_Modbus.MOD_ADR_HW_VERSION_PROD, _Sensor.VersionStringToUlong(HwVersion)));
      SetProdCodeCommand = WriteCommand(() => _Sensor.writeSecureRegister(CS_Modbus.MOD_ADR_PRODUCTION_CODE_PROD, ProdCode));
      SetProdDateCommand = WriteCommand(() => _Sensor.writeSecureRegister(CS_Modbus.MOD_ADR_PRODUCTION_DATE_PROD, _Sensor.ToUnixtime(ProdDate)));
      SetOptionsCommand = WriteCommand(() => SetOptions());
      ReadValues();
    }

    /// <summary>
    /// One software option bit of VA500_Modbus.eOption.
    /// </summary>
    public class SWOption
    {
      public string Name { get; set; }
      public uint Bit { get; set; }
      public bool IsSet { get; set; }
    }

    public uint Serial
    {
      get { return _Serial; }
      set { _Serial = value; RaisePropertyChanged("Serial"); }
    }
    public string HwVersion
    {
      get { return _HwVersion; }
      set { _HwVersion = value; RaisePropertyChanged("HwVersion"); }
    }
    public uint ProdCode
    {
      get { return _ProdCode; }
      set { _ProdCode = value; RaisePropertyChanged("ProdCode"); }
    }
    public DateTime ProdDate
    {
      get { return _ProdDate; }
      set { _ProdDate = value; RaisePropertyChanged("ProdDate"); }
    }
    public List<SWOption> Options { get; private set; }

    public RelayCommand SetSerialCommand { get; private set; }
    public RelayCommand SetHwVersionCommand { get; private set; }
    public RelayCommand SetProdCodeCommand { get; private set; }
    public RelayCommand SetProdDateCommand { get; private set; }
    public RelayCommand SetOptionsCommand { get; private set; }

    /// <summary>
    /// If the write throws, ReadValues is skipped. Any error from the write or the read-back is
    /// shown in a message box instead of leaving the command.
    /// </summary>
    private RelayCommand WriteCommand(Action write)
    {
      return new RelayCommand(() =>
      {
        try
        {
          write();
          ReadValues();
        }
        catch (Exception ex)
        {
          System.Windows.MessageBox.Show(ex.Message);
        }
      });
    }

    private void ReadValues()
    {
      Serial = _Sensor.getU32(CS_Modbus.MOD_ADR_SERIAL);
      // The hardware version is read as two holding registers and formatted back into text.
      HwVersion = _Sensor.ToVersionString(_Sensor.ReadHoldingRegisters(CS_Modbus.MOD_ADR_HW_VERSION, 2));
      ProdCode = _Sensor.getU32(CS_Modbus.MOD_ADR_PRODUCTION_CODE);
      ProdDate = _Sensor.ToCSharpTime(_Sensor.getU32(CS_Modbus.MOD_ADR_PRODUCTION_DATE));
      _SWOptions = _Sensor.getSWOptions();
      // A new list replaces the old one on each read, so check box changes that were not yet saved
      // are lost after any write.
      Options = new List<SWOption>();
      foreach (VA500_Modbus.eOption o in Enum.GetValues(typeof(VA500_Modbus.eOption)))
      {
        // None and End are excluded. Every other value counts as set when any of its bits is set
        // in the word read.
        if (o != VA500_Modbus.eOption.None && o != VA500_Modbus.eOption.End)
          Options.Add(new SWOption { Name = o.ToString(), Bit = (uint)o, IsSet = (_SWOptions & (uint)o) != 0 });
      }
      RaisePropertyChanged("Options");
    }

    /// <summary>
    /// Bits that no check box shows keep the value read from the sensor.
    /// </summary>
    private void SetOptions()
    {
      uint options = _SWOptions;
      foreach (SWOption o in Options)
      {
        // Example: the word read is 1010b, one box with Bit 0010b is cleared and one with Bit
        // 0100b is checked, giving 1100b.
        options = o.IsSet ? (options | o.Bit) : (options & ~o.Bit);
      }
      _Sensor.SetSWOptions(options);
    }
  }
}
