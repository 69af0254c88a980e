using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;
using VA500_ModbusLib;

namespace VA500Config.ViewModel
{
  /// <summary>
  /// One calibration point of a gas: Save writes raw and velocity to the sensor, and both Save and
  /// Cancel close the window with "CalibClose".
  /// </summary>
  public class CalibPointVM : ObservableObject
  {
    private VA500_Modbus _Sensor;
    private byte _GasIndex;
    private byte _PointNo;
    private RelayCommand _SaveCommand;
    private RelayCommand _CancelCommand;

    public CalibPointVM(object sensor, object calPoint, object calPointList, object gasIndex, string FlowUnit)
    {
      _Sensor = (VA500_Modbus)sensor;
      SCalPoint point = (SCalPoint)calPoint;
      // The point number is the point's place in the gas's list of points.
      _PointNo = (byte)((List<SCalPoint>)calPointList).IndexOf(point);
      _GasIndex = (byte)(uint)gasIndex;
      Raw = point.raw;
      Velocity = point.velocity;
      this.FlowUnit = FlowUnit;
    }

    public byte PointNo { get { return _PointNo; } }
    public float Raw { get; set; }
    public float Velocity { get; set; }
    public string FlowUnit { get; private set; }

    public RelayCommand SaveCommand
    {
      get { return _SaveCommand ?? (_SaveCommand = new RelayCommand(() => Save())); }
    }

    public RelayCommand CancelCommand
    {
      get { return _CancelCommand ?? (_CancelCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("CalibClose"))); }
    }

    void Save()
    {
      try
      {
        _Sensor.setCalPnt(_GasIndex, _PointNo, Raw, Velocity);
        App.Messenger.NotifyColleagues("CalibClose");
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }
  }
}
