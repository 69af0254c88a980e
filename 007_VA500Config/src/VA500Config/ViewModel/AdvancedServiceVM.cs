using System.Collections.Generic;
using System.Linq;
using MvvmFoundation.Wpf;
using VA500_ModbusLib;
using VA500Config.View;

namespace VA500Config.ViewModel
{
  /// <summary>
  /// Gas calibration: the sensor's gas with its calibration conditions and points. The selected
  /// point is edited in CalibPointView, and the points are read again when that window closes.
  /// </summary>
  public class AdvancedServiceVM : ObservableObject
  {
    private VA500ConfigVM _ConfigVM;
    private VA500_Modbus _Sensor;
    private SCalGas _Gas;
    private RelayCommand _EditCommand;

    public AdvancedServiceVM(object reference)
    {
      _ConfigVM = (VA500ConfigVM)reference;
      _Sensor = _ConfigVM.getSensor();
      GasIndex = _Sensor.getGasIndex();
      _Gas = _Sensor.LoadGas(GasIndex);
      GasName = _Sensor.getGasName(GasIndex);
      // One "name: value" line per field of the calibration conditions.
      CalConditions = typeof(SCALCONDITIONS).GetFields()
        .Select(f => f.Name + ": " + f.GetValue(_Gas.CalConditions)).ToList();
      SelectedPoint = -1;
    }

    public uint GasIndex { get; private set; }
    public string GasName { get; private set; }
    public List<string> CalConditions { get; private set; }
    public int SelectedPoint { get; set; }

    public List<string> CalPoints
    {
      get { return _Gas.CalPoints.Select((p, i) => i + ": raw " + p.raw + ", velocity " + p.velocity).ToList(); }
    }

    public RelayCommand EditCommand
    {
      get { return _EditCommand ?? (_EditCommand = new RelayCommand(() => Edit(), () => SelectedPoint >= 0)); }
    }

    void Edit()
    {
      CalibPointView view = new CalibPointView(_Sensor, _Gas.CalPoints[SelectedPoint], _Gas.CalPoints, GasIndex, _ConfigVM.SensorSet.UnitFlow);
      view.ShowDialog();
      _Gas.CalPoints = _Sensor.GetCalPnts(_Gas.CalConditions.NoCalPoints);
      RaisePropertyChanged("CalPoints");
    }
  }
}
